/*
 * Exception naming a field. The field is passed to the base as the message argument and stored in
 * Data under FieldKey, and the Field property reads it back.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class LinkSumMissingFieldException : BelroTiaException
    {
        /// <summary>
        /// The key text Field is shared with LinkSumMissingTableException and
        /// SpecialFieldMissingFilterException.
        /// </summary>
        public const string FieldKey = "Field";

        public LinkSumMissingFieldException( string field ) : this( field: field, inner: null )
        {
        }

        public LinkSumMissingFieldException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // A null field is stored as null, and Field then returns null.
            this.Data[FieldKey] = field;
        }

        protected LinkSumMissingFieldException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
