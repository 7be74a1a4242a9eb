/*
 * Exception with no data of its own; it can be created empty or around an inner exception, and it
 * can be rebuilt through the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidNavCredentialsException : BelroTiaException
    {
        public InvalidNavCredentialsException() : base()
        {
        }

        /// <summary>
        /// Only the inner exception is forwarded, with no message argument.
        /// </summary>
        public InvalidNavCredentialsException( Exception inner ) : base( innerException: inner )
        {
        }

        protected InvalidNavCredentialsException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
