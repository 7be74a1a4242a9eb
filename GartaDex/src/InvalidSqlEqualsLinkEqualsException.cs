/*
 * Exception with no extra data, available as an empty instance, a wrapper around an inner
 * exception, or a deserialized instance.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidSqlEqualsLinkEqualsException : BelroTiaException
    {
        /// <summary>
        /// Relies on the base's parameterless constructor implicitly.
        /// </summary>
        public InvalidSqlEqualsLinkEqualsException()
        {
        }

        public InvalidSqlEqualsLinkEqualsException( Exception inner ) : base( innerException: inner )
        {
        }

        protected InvalidSqlEqualsLinkEqualsException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
