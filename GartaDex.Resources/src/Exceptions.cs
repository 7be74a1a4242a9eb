using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    /// <summary>
    /// Thrown when the user cancels a running query or load; callers treat it as a quiet stop,
    /// not an error.
    /// </summary>
    [Serializable]
    internal class CancellationException : BelroTiaException
    {
        public CancellationException() : base() { }

        protected CancellationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Wraps an error raised by the underlying data provider (ADO.NET, ADOMD, gRPC); the
    /// provider's message is kept as the message.
    /// </summary>
    [Serializable]
    internal class DataProviderException : BelroTiaException
    {
        public DataProviderException(string message, Exception inner) : base(message, inner) { }

        protected DataProviderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when a data source has no database configured.
    /// </summary>
    [Serializable]
    internal class DatabaseMissingException : BelroTiaException
    {
        public DatabaseMissingException() : base() { }

        protected DatabaseMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
