/*
 * Exception with no extra data; it can be created empty, around an inner exception, or through
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class LinkFieldMissingTableException : BelroTiaException
    {
        public LinkFieldMissingTableException() : base()
        {
        }

        /// <summary>
        /// Only the inner exception is passed on, by name.
        /// </summary>
        public LinkFieldMissingTableException( Exception inner ) : base( innerException: inner )
        {
        }

        protected LinkFieldMissingTableException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
