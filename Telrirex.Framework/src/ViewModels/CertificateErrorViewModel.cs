using Telrirex.Services.Shared;
using GartaDex;
using GartaDex.Resources;

using System.Security.Cryptography.X509Certificates;

namespace Telrirex.Framework.ViewModels
{
    /// <summary>
    /// ViewModel for the certificate error to be shown in the UI
    /// </summary>
    internal class CertificateErrorViewModel : ViewModelBase
    {
        /// <summary>
        /// What caused the error
        /// </summary>
        public string CertificateError { get; private set; }
        /// <summary>
        /// Certificate or Certificate Error that was returned from the connection
        /// </summary>
        public X509Certificate2 Certificate { get; private set; }
        /// <summary>
        /// What action did the user take?
        /// </summary>
        private CertificateAcceptance myCertificateAcceptance;
        /// <summary>
        /// The view writes the user's decision here; the setter raises a change notification only
        /// when the value actually differs.
        /// </summary>
        public CertificateAcceptance CertificateAcceptance
        {
            get
            {
                return this.myCertificateAcceptance;
            }
            set
            {
                if (this.myCertificateAcceptance != value)
                {
                    this.myCertificateAcceptance = value;
                    this.OnPropertyChanged(nameof(this.CertificateAcceptance));
                }
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateErrorViewModel"/> class.
        /// </summary>
        /// <param name="certificate"> The certificate from the server. </param>
        /// <param name="certificateError"> The Details on the Certificate Error. </param>
        public CertificateErrorViewModel(X509Certificate2 certificate, string certificateError)
        {
            // Neither argument is checked; null values are stored as given.
            this.Certificate = certificate;
            this.CertificateError = certificateError;
        }
    }
}
