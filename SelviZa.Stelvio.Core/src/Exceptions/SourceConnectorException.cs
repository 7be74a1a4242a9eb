using System;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Exceptions
{
    /// <summary>
    ///     Represents errors that occur in when fetching log events from a source.
    /// </summary>
    [Serializable]
    public class SourceConnectorException : Exception
    {
        ///<inheritdoc />
        protected SourceConnectorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        ///<inheritdoc />
        public SourceConnectorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
