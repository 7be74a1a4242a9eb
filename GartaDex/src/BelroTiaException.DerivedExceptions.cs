/*
 * Defines exception types derived from BelroTiaException, one for each failure the program
 * reports, each with the usual constructors plus a protected serialization constructor that passes
 * straight to the base. The two credential-related types keep their extra details (data source id
 * and name, plus an error code for the second) as entries in the inherited Exception.Data
 * dictionary instead of in fields. Their properties are therefore thin views over that dictionary,
 * and their serialization constructors add nothing of their own. The remaining types carry only a
 * message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;
using static GartaDex.MsalShared;

namespace GartaDex
{
    [Serializable]
    class BcCredentialsNotFoundException : BelroTiaException
    {
        /// <summary>
        /// Key under which DataSourceId is stored in Data; MsalAuthenticationFailedException uses
        /// the same string, so a handler can read Data["DataSourceId"] from either type.
        /// </summary>
        private const string DataSourceIdKey = "DataSourceId";
        private const string DataSourceNameKey = "DataSourceName";

        public long DataSourceId
        {
            // Unboxes the stored value; if the key is absent the indexer yields null and the cast
            // to long throws, whereas DataSourceName below would simply return null.
            get => (long)Data[DataSourceIdKey];
            set => Data[DataSourceIdKey] = value;
        }
        public string DataSourceName
        {
            get => (string)Data[DataSourceNameKey];
            set => Data[DataSourceNameKey] = value;
        }

        /// <summary>
        /// Sets both values through the property setters, so they are in Data as soon as the
        /// exception is constructed.
        /// </summary>
        public BcCredentialsNotFoundException(string message, long dataSourceId, string dataSourceName) : base(message)
        {
            DataSourceId = dataSourceId;
            DataSourceName = dataSourceName;
        }

        /// <summary>
        /// Restores nothing itself because the class declares no fields; its details live in Data.
        /// </summary>
        protected BcCredentialsNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class MsalAuthenticationFailedException : BelroTiaException
    {
        private const string DataSourceIdKey = "DataSourceId";
        private const string DataSourceNameKey = "DataSourceName";
        private const string MsalErrorCodeKey = "MsalErrorCode";

        public long DataSourceId
        {
            get => (long)Data[DataSourceIdKey];
            set => Data[DataSourceIdKey] = value;
        }
        public string DataSourceName
        {
            get => (string)Data[DataSourceNameKey];
            set => Data[DataSourceNameKey] = value;
        }
        public MsalErrorCodes MsalErrorCode
        {
            // The enum is stored boxed in Data and must be unboxed as MsalErrorCodes; as with
            // DataSourceId, an absent key makes this cast throw.
            get => (MsalErrorCodes)Data[MsalErrorCodeKey];
            set => Data[MsalErrorCodeKey] = value;
        }

        public MsalAuthenticationFailedException(string message, long dataSourceId, string dataSourceName, MsalErrorCodes msalErrorCode) : base(message)
        {
            DataSourceId = dataSourceId;
            DataSourceName = dataSourceName;
            MsalErrorCode = msalErrorCode;
        }

        protected MsalAuthenticationFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class M365EmailAuthenticationFailedException : BelroTiaException
    {
        public M365EmailAuthenticationFailedException(string message) : base(message) { }

        protected M365EmailAuthenticationFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class HostNameMissingException : BelroTiaException
    {
        public HostNameMissingException() { }

        /// <summary>
        /// Passes a null message together with the inner exception, so the resulting message text
        /// is whatever the base class produces for null.
        /// </summary>
        public HostNameMissingException(Exception inner) : base(null, inner) { }

        protected HostNameMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class PortNumberMissingException : BelroTiaException
    {
        public PortNumberMissingException() { }

        public PortNumberMissingException(Exception inner) : base(null, inner) { }

        protected PortNumberMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class DataChangedDuringBatchExecutionException : BelroTiaException
    {
        public DataChangedDuringBatchExecutionException() { }
        public DataChangedDuringBatchExecutionException(string message) : base(message) { }
        public DataChangedDuringBatchExecutionException(string message, Exception inner) : base(message, inner) { }

        protected DataChangedDuringBatchExecutionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class ExcelCalculationException : BelroTiaException
    {
        public ExcelCalculationException() { }
        public ExcelCalculationException(string message) : base(message) { }
        public ExcelCalculationException(string message, Exception inner) : base(message, inner) { }

        protected ExcelCalculationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class JobCompletionException : BelroTiaException
    {
        public JobCompletionException() { }
        public JobCompletionException(string message) : base(message) { }
        public JobCompletionException(string message, Exception inner) : base(message, inner) { }

        protected JobCompletionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class AICollectionNotFoundException : BelroTiaException
    {
        public AICollectionNotFoundException() { }
        public AICollectionNotFoundException(string message) : base(message) { }
        public AICollectionNotFoundException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Like the other types here, this one adds no state, so handing info and context to the
        /// base is all that deserialization needs.
        /// </summary>
        protected AICollectionNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
