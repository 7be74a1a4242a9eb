/*
 * Exception with no data of its own, constructed empty, around an inner exception, or during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class LinkFieldMissingFieldException : BelroTiaException
    {
        public LinkFieldMissingFieldException() : base()
        {
        }

        /// <summary>
        /// Forwards the inner exception by name, without a message.
        /// </summary>
        public LinkFieldMissingFieldException( Exception inner ) : base( innerException: inner )
        {
        }

        protected LinkFieldMissingFieldException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
