/*
 * Serializable exception types derived from BelroTiaException, each marking a distinct failure in
 * Office 365 authorization for NAV web service calls. Three carry no state of their own. The
 * auth-code-to-access-token exception stores a data source id, a data source name and an error
 * message as entries in the exception's Data dictionary rather than in fields.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    class NavWebServiceOffice365AuthorizationMultiFactorAuthenticationException : BelroTiaException
    {
        public NavWebServiceOffice365AuthorizationMultiFactorAuthenticationException() : base() { }

        /// <summary>
        /// Passes a null message, so only the inner exception records the cause.
        /// </summary>
        public NavWebServiceOffice365AuthorizationMultiFactorAuthenticationException(Exception inner) : base(null, inner) { }

        /// <summary>
        /// Deserialization constructor that a [Serializable] exception uses when it is rebuilt from
        /// serialized data.
        /// </summary>
        protected NavWebServiceOffice365AuthorizationMultiFactorAuthenticationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }


    [Serializable]
    class NavWebServiceOffice365AuthorizationAadConsentRequiredException : BelroTiaException
    {
        public NavWebServiceOffice365AuthorizationAadConsentRequiredException() : base() { }

        public NavWebServiceOffice365AuthorizationAadConsentRequiredException(Exception inner) : base(null, inner) { }

        protected NavWebServiceOffice365AuthorizationAadConsentRequiredException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }


    [Serializable]
    class NavWebServiceOffice365AuthorizationWsTrustAdfsException : BelroTiaException
    {
        public NavWebServiceOffice365AuthorizationWsTrustAdfsException() : base() { }

        public NavWebServiceOffice365AuthorizationWsTrustAdfsException(Exception inner) : base(null, inner) { }

        protected NavWebServiceOffice365AuthorizationWsTrustAdfsException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    class NavWebServiceOffice365AuthCodeToAccessTokenException : BelroTiaException
    {
        /// <summary>
        /// Keys under which the three properties below are stored in Data.
        /// </summary>
        private const string DataSourceIdKey = "DataSourceId";
        private const string DataSourceNameKey = "DataSourceName";
        private const string ErrorMessageKey = "ErrorMessage";

        public long DataSourceId
        {
            // Unboxing a missing entry throws, for example when the exception was built with the
            // inner-exception constructor, which never sets this key.
            get => (long)Data[DataSourceIdKey];
            set => Data[DataSourceIdKey] = value;
        }

        public string DataSourceName
        {
            // When the key is unset this returns null instead of throwing, unlike DataSourceId.
            get => (string)Data[DataSourceNameKey];
            set => Data[DataSourceNameKey] = value;
        }

        public string ErrorMessage
        {
            get => (string)Data[ErrorMessageKey];
            set => Data[ErrorMessageKey] = value;
        }

        /// <summary>
        /// Chains to the base parameterless constructor, so there is no message and no inner
        /// exception, and the details exist only in Data.
        /// </summary>
        public NavWebServiceOffice365AuthCodeToAccessTokenException(
            long dataSourceId, 
            string dataSourceName, 
            string errorMessage)
        {
            DataSourceId = dataSourceId;
            DataSourceName = dataSourceName;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Sets none of the Data-backed properties.
        /// </summary>
        public NavWebServiceOffice365AuthCodeToAccessTokenException(Exception inner) : base(null, inner) { }

        protected NavWebServiceOffice365AuthCodeToAccessTokenException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
