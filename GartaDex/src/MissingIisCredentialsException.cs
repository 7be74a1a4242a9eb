/*
 * Exception with no extra data; it can be created empty, around an inner exception, or through
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class MissingIisCredentialsException : BelroTiaException
    {
        public MissingIisCredentialsException() : base()
        {
        }

        /// <summary>
        /// Only the inner exception is forwarded, with no message.
        /// </summary>
        public MissingIisCredentialsException( Exception inner ) : base( innerException: inner )
        {
        }

        protected MissingIisCredentialsException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
