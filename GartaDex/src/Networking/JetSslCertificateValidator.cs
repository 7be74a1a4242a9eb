using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace GartaDex.Networking
{

	public class JetSslCertificateValidator
	{
		private readonly string mySerialNumber;

		/// <summary>
		/// serialNumber is hex text with two digits per byte, most significant first. An odd length
		/// makes the last Substring throw.
		/// </summary>
		public JetSslCertificateValidator(string serialNumber)
		{
			if (string.IsNullOrEmpty(serialNumber))
			{
				throw new ArgumentNullException(nameof(serialNumber));
			}
			mySerialNumber = serialNumber;
		}

		public bool ValidateJetGeneratedSslCertHandler(object request, X509Certificate certificate, X509Chain chain, SslPolicyErrors error)
		{
			// This is called for every connection. We only want to apply exceptions to
			// certificates that are not validatable via a root certificate installed
			// on the server. 
			if (error == SslPolicyErrors.None)
			{
				return true;
			}
			// Reversed because X509Certificate.GetSerialNumber returns the serial in little-endian
			// order.
			var expectedSerialNumber = Enumerable.Reverse(StringToByteArray(mySerialNumber));
			// Specific trust is only applied to certificates whose chain ends in an untrusted root
			// and whose serial number matches the expected one.
			var hasUntrustedRoot = chain.ChainStatus.Any(p => p.Status == X509ChainStatusFlags.UntrustedRoot);
			// Both conditions must hold. A matching serial on a chain that fails for other reasons
			// only is rejected.
			return hasUntrustedRoot && expectedSerialNumber.SequenceEqual(certificate.GetSerialNumber());
		}

		/// <summary>
		/// Converts a HEX string into its equivalent bytes.
		/// </summary>
		private static byte[] StringToByteArray(string hex)
		{
			return Enumerable.Range(0, hex.Length)
					 .Where(x => x % 2 == 0)
					 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
					 .ToArray();
		}
	}
}
