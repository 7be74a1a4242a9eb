/*
 * Exception without data of its own, built empty, around an inner exception, or through the
 * protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class LinkSumNotAllowedOnPrimaryTableException : BelroTiaException
    {
        public LinkSumNotAllowedOnPrimaryTableException() : base()
        {
        }

        /// <summary>
        /// Named argument forwards the inner exception with no message.
        /// </summary>
        public LinkSumNotAllowedOnPrimaryTableException( Exception inner ) : base( innerException: inner )
        {
        }

        protected LinkSumNotAllowedOnPrimaryTableException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
