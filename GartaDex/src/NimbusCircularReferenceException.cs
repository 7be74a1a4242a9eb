/*
 * Exception that records a cell address. The address is passed to the base as the message argument
 * and stored in Data, and CellAddress reads it back.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class NimbusCircularReferenceException : BelroTiaException
    {
        /// <summary>
        /// nameof makes the key the text CellAddress, so renaming the property also renames the
        /// Data key that readers must use.
        /// </summary>
        private const string CellAddressKey = nameof(CellAddress);

        public string CellAddress => (string)this.Data[CellAddressKey];

        public NimbusCircularReferenceException( string cellAddress )
            : this( cellAddress: cellAddress, inner: null )
        {
        }

        /// <summary>
        /// Both the message argument and the Data entry receive the same address; a null address is
        /// stored as null.
        /// </summary>
        public NimbusCircularReferenceException( string cellAddress, Exception inner )
            : base( cellAddress, innerException: inner )
        {
            this.Data[CellAddressKey] = cellAddress;
        }

        protected NimbusCircularReferenceException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
