using System;
using System.Runtime.Serialization;


namespace SelviZa.Stelvio.Core.Policies
{
    /// <summary>
    /// Use this exception to stop retrying and propogate the exception inward.
    /// </summary>
    [Serializable]
    public class RetryAbandonException : Exception
    {
        public RetryAbandonException(string message) : base(message)
        {
        }

        /// <summary>
        /// Deserialization constructor; without it this [Serializable] exception cannot be rebuilt
        /// from SerializationInfo when passed across a serialization boundary.
        /// </summary>
        protected RetryAbandonException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public RetryAbandonException()
        {
        }

        public RetryAbandonException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
