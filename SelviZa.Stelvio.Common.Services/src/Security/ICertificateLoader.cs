using System.Security.Cryptography.X509Certificates;

namespace SelviZa.Stelvio.Common.Services.Security
{
    /// <summary>
    /// Defines a contract for loading certificates. Ie from the File System, Database, etc.
    /// </summary>
    public interface ICertificateLoader
    {
        /// <summary>
        /// Loads a certificates document.
        /// </summary>
        /// <param name="fileName">The file name to be loaded</param>
        /// <param name="password">A password for the certificate file</param>
        /// <returns>A new instance of <see cref="X509Certificate2"/></returns>
        X509Certificate2 Load(string fileName, string password);
    }
}
