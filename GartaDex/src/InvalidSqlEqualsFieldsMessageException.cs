/*
 * Exception with no extra data, offered in an empty form, an inner-exception form and a protected
 * deserialization form.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidSqlEqualsFieldsMessageException : BelroTiaException
    {
        /// <summary>
        /// The base's parameterless constructor runs implicitly here.
        /// </summary>
        public InvalidSqlEqualsFieldsMessageException()
        {
        }

        public InvalidSqlEqualsFieldsMessageException( Exception inner ) : base( innerException: inner )
        {
        }

        protected InvalidSqlEqualsFieldsMessageException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
