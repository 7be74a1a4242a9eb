/*
 * Exception type with no data of its own, created either empty or around an inner exception, and
 * rebuilt through the protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class BinaryFieldNotSupportedWithCalcFiltersException : BelroTiaException
    {
        /// <summary>
        /// Chains to the inner-exception constructor with null, so both public constructors end in
        /// the same base call.
        /// </summary>
        public BinaryFieldNotSupportedWithCalcFiltersException() : this( null )
        {
        }

        public BinaryFieldNotSupportedWithCalcFiltersException( Exception inner ) : base( innerException: inner )
        {
        }

        protected BinaryFieldNotSupportedWithCalcFiltersException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
