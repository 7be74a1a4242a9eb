/*
 * Holds the error identifier for an invalid certificate thumbprint.
 */
namespace Telrirex.Services.Management
{
    internal class ErrorId
    {
        public const string InvalidCertificateThumbprint = "InvalidCertificateThumbprint";
    }
}
