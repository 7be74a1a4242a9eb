/*
 * Declares a serializable exception that adds no fields of its own, so each constructor only
 * passes its arguments to the base Exception.
 */
using System;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace SelviZa.Stelvio.Reporting.Common.Exceptions
{
    [Serializable]

    public class CloudConnectorException : Exception
    {
        public CloudConnectorException()
        {
        }

        public CloudConnectorException(string message) : base(message)
        {
        }

        /// <summary>
        /// Deserialization constructor used by formatter-based serialization to rebuild the
        /// exception from stored data.
        /// </summary>
        protected CloudConnectorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
