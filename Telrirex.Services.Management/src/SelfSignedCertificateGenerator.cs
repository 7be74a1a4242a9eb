/*
 * Runs SecureBlackbox key generation for one certificate. Execute has no parameters, so it can
 * serve as a thread start method. The constructor stores the certificate, algorithm and dword
 * count, Execute passes them to Generate, and Cert returns the same certificate afterwards.
 */
using SBX509Ex;

namespace Telrirex.Services.Management
{
    public class SelfSignedCertificateGenerator
    {
        #region Properties

        public TElX509CertificateEx Cert { get { return FCert; } }

        private TElX509CertificateEx FCert { get; }

        private int FAlg { get; }

        private int FDwords { get; }

        private byte[] FCurve { get; }

        #endregion

        public void Execute()
        {
            FCert.Generate(FAlg, FDwords);
        }

        public SelfSignedCertificateGenerator(TElX509CertificateEx Cert, int SignatureAlgorithm, int Dwords)
        {
            this.FCert = Cert;
            this.FAlg = SignatureAlgorithm;
            this.FDwords = Dwords;
            FCurve = new byte[] {0x2b, 0x81, 0x04, 0, 0x27};
        }
    }
}
