/*
 * Exception naming a link field. The field becomes the base message argument and a Data entry
 * under FieldKey, and it is exposed again through Field.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidLinkFieldSyntaxException : BelroTiaException
    {
        /// <summary>
        /// The key text LinkField is also used by InvalidLinkSumSyntaxException, so a Data lookup
        /// alone does not identify the type.
        /// </summary>
        public const string FieldKey = "LinkField";
        public InvalidLinkFieldSyntaxException( string field ) : this( field: field, inner: null )
        {
        }

        public InvalidLinkFieldSyntaxException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // Stored as given; a null field produces a null Field.
            this.Data[FieldKey] = field;
        }

        protected InvalidLinkFieldSyntaxException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
