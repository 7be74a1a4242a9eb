using System.Security.Cryptography.X509Certificates;

namespace SelviZa.Stelvio.Common.Services.Security
{
    /// <summary>
    /// A Null implementation of the <see cref="ICertificateLoader"/> interface. Will always return null. Usefull for when a certificate is not required to run the service
    /// </summary>
    public class NullCertificateLoader : ICertificateLoader
    {
        /// <inheritdoc />
        public X509Certificate2 Load(string fileName, string password)
        {
            // Callers must accept a null certificate when this loader is registered; both
            // arguments are ignored.
            return null;
        }
    }
}
