/*
 * Exception naming a field. It passes the field to the base as the message argument and keeps it
 * in Data under FieldKey, where Field finds it.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidLinkSumSyntaxException : BelroTiaException
    {
        /// <summary>
        /// Same key text LinkField as InvalidLinkFieldSyntaxException.
        /// </summary>
        public const string FieldKey = "LinkField";
        public InvalidLinkSumSyntaxException( string field ) : this( field: field, inner: null )
        {
        }

        public InvalidLinkSumSyntaxException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // A null field is kept as null, so Field returns null.
            this.Data[FieldKey] = field;
        }

        protected InvalidLinkSumSyntaxException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
