/*
 * Exception carrying a field string. The string is passed to the base as the message argument and
 * stored in Data under FieldKey, and Field returns it.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class LinkSumMissingTableException : BelroTiaException
    {
        /// <summary>
        /// Same key text Field as LinkSumMissingFieldException, so Data alone does not tell the two
        /// apart.
        /// </summary>
        public const string FieldKey = "Field";
        public LinkSumMissingTableException( string field ) : this( field: field, inner: null )
        {
        }

        public LinkSumMissingTableException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // Stored exactly as given, null included.
            this.Data[FieldKey] = field;
        }

        protected LinkSumMissingTableException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
