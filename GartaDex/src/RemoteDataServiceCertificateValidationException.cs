/*
 * Exception that captures the details of a failed certificate check: the SslPolicyErrors flags,
 * the certificate and the chain status entries. These are held in auto-properties with private
 * setters, so they are fixed once the constructor runs.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace GartaDex
{
    [Serializable]
    internal class RemoteDataServiceCertificateValidationException : BelroTiaException
    {
        /// <summary>
        /// Flags enum, so several policy errors can be combined in one value.
        /// </summary>
        public SslPolicyErrors SslPolicyErrors { get; private set; }
        public X509Certificate2 Certificate { get; private set; }
        public IEnumerable<X509ChainStatus> ChainStatus { get; private set; }

        /// <summary>
        /// Passes an empty message to the base, so the details are only in the properties. The
        /// chainStatus sequence is kept as the same reference, not copied, and a lazy sequence is
        /// evaluated only when it is enumerated.
        /// </summary>
        public RemoteDataServiceCertificateValidationException(
            SslPolicyErrors sslPolicyErrors,
            X509Certificate2 certificate,
            IEnumerable<X509ChainStatus> chainStatus,
            Exception inner = null )
            : base( message: string.Empty, innerException: inner )
        {
            SslPolicyErrors = sslPolicyErrors;
            Certificate = certificate;
            ChainStatus = chainStatus;
        }

        protected RemoteDataServiceCertificateValidationException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
