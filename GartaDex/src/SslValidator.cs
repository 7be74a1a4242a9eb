using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace GartaDex
{
	/// <summary>
	///  This class overrides the default .NET SSL validation procedure.  This class should be used in
	/// a using block (most importantly on the client-side) to ensure that if the web browser is allowing
	/// invalid SSL connection.  Additionally, this class can be used to delegate out the decision for invalid
	/// SSL connections to client code.
	/// </summary>
	internal class SslValidator : IDisposable
	{
		#region Static Properties

		/// <summary>
		/// Shared by all instances; the process-wide validation callback is cleared only when this
		/// count drops back to zero.
		/// </summary>
		private static int ReferenceCount { get; set; }

		#endregion

		#region Public Properties/Methods

        #region IDisposable Implementation

        private bool Disposed { get; set; }

        #endregion

        #endregion

        #region Private Fields

        private bool AcceptAll { get; set; }

		private SecurityProtocolType PreviousSecurityProtocol { get; }

		private readonly Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool> CustomSslValidator;

		#endregion

		#region Constructors

		public SslValidator(bool acceptAll = true)
		{
			AcceptAll = acceptAll;

			// Each new instance replaces the process-wide callback, so the most recently created
			// validator decides for every connection until it is cleared.
			ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
			SslValidator.ReferenceCount++;

			PreviousSecurityProtocol = ServicePointManager.SecurityProtocol;
			// Adds TLS 1.2 and 1.3 to whatever protocols were already enabled; the value captured
			// just above is restored on dispose.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
		}

		/// <summary>
		/// Chains to the constructor with acceptAll false, which already hooks the callback and
		/// raises the reference count.
		/// </summary>
		public SslValidator(Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool> customSslValidator) : this(false)
		{
			PreviousSecurityProtocol = ServicePointManager.SecurityProtocol;
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

			CustomSslValidator = customSslValidator;
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Without a custom delegate the result is AcceptAll, or, when AcceptAll is false, whether
		/// the certificate had no policy errors at all.
		/// </summary>
		private bool ValidateCertificate(object request, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			// If the user provided a custom SSL validator, delegate the decision to the user's code
			return CustomSslValidator?.Invoke(request, certificate, chain, errors) ?? this.AcceptAll || errors == SslPolicyErrors.None;
		}

		#endregion

		#region IDisposable Implementation

        /// <summary>
		/// Releases the validator and restores the previous SSL settings.
		/// </summary>
		public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation for IDisposable.Dispose().
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (Disposed == false)
            {
                if (disposing == true)
				{
                    // Runs only on explicit Dispose; the finalizer path leaves the count and the
                    // global settings untouched.
                    SslValidator.ReferenceCount--;

					ServicePointManager.SecurityProtocol = PreviousSecurityProtocol;

                    // While other instances are alive, the callback stays hooked.
                    if (ReferenceCount == 0)
						ServicePointManager.ServerCertificateValidationCallback = null;
				}

                Disposed = true;
            }
        }

        /// <summary>
		/// Finalizer for the SslValidator class.
		/// </summary>
		~SslValidator()
        {
            Dispose(false);
        }

        #endregion
    }
}
