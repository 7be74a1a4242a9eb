// Stand-in for SecureBlackbox (X.509 part), which NuGet does not serve. Only the members that
// Telrirex.Services.Management calls: a self-signed RSA certificate built and signed with
// BouncyCastle and saved as PFX, which System.Security.Cryptography.X509Certificates then loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SBUtils;
using SBX509;
using SBX509Ext;

namespace SBUtils
{
    public class TSBComponentBase
    {
    }

    public static class __Global
    {
        /// <summary>The library's key is not checked by this stand-in.</summary>
        public static void SetLicenseKey(string key)
        {
        }

        public static byte[] BytesOfString(string value) => Encoding.ASCII.GetBytes(value);
    }
}

namespace SBConstants
{
    public static class __Global
    {
        /// <summary>DER content of OID 2.5.4.3 (commonName).</summary>
        public static readonly byte[] SB_CERT_OID_COMMON_NAME = { 0x55, 0x04, 0x03 };
    }
}

namespace SBX509Ext
{
    [Flags]
    public enum TElX509Extensions
    {
        extBasicConstr = 1,
        extKeyUsage = 2,
        extSubjectAltName = 4,
    }

    public enum TSBGeneralName
    {
        gnDNSName,
    }

    public class TElKeyUsageExtension
    {
        public bool DigitalSignature { get; set; }
        public bool NonRepudiation { get; set; }
        public bool KeyEncipherment { get; set; }
    }

    public class TElExtendedKeyUsageExtension
    {
        public bool ServerAuthentication { get; set; }
    }

    public class TElGeneralName
    {
        public TSBGeneralName NameType { get; set; }
        public string DNSName { get; set; }
    }

    public class TElGeneralNames
    {
        private readonly List<TElGeneralName> myNames = new List<TElGeneralName>();

        public int Add()
        {
            myNames.Add(new TElGeneralName());
            return myNames.Count - 1;
        }

        public TElGeneralName get_Names(int index) => myNames[index];

        internal IEnumerable<TElGeneralName> Names => myNames;
    }

    public class TElAlternativeNameExtension
    {
        public TElGeneralNames Content { get; } = new TElGeneralNames();
    }

    public class TElCertificateExtensions
    {
        public TElX509Extensions Included { get; set; }
        public TElKeyUsageExtension KeyUsage { get; } = new TElKeyUsageExtension();
        public TElExtendedKeyUsageExtension ExtendedKeyUsage { get; } = new TElExtendedKeyUsageExtension();
        public TElAlternativeNameExtension SubjectAlternativeName { get; } = new TElAlternativeNameExtension();
    }
}

namespace SBX509
{
    /// <summary>A relative distinguished name: parallel lists of OIDs, string tags and values.</summary>
    public class TElRelativeDistinguishedName
    {
        private DerObjectIdentifier[] myOids = new DerObjectIdentifier[0];
        private byte[][] myValues = new byte[0][];

        public int Count
        {
            get { return myOids.Length; }
            set
            {
                Array.Resize(ref myOids, value);
                Array.Resize(ref myValues, value);
            }
        }

        /// <summary>Values are written as PrintableString whatever the tag.</summary>
        public void set_Tags(int index, byte tag)
        {
        }

        public void set_OIDs(int index, byte[] oid) => myOids[index] = DerObjectIdentifier.GetInstance(new byte[] { 0x06, (byte)oid.Length }.Concat(oid).ToArray());

        public void set_Values(int index, byte[] value) => myValues[index] = value;

        internal X509Name ToX509Name() =>
            new X509Name(myOids.ToList(), myValues.Select(v => Encoding.ASCII.GetString(v)).ToList());
    }

    public class TElX509Certificate
    {
        public byte[] SerialNumber { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public bool CAAvailable { get; set; }
        public TElCertificateExtensions Extensions { get; } = new TElCertificateExtensions();
        public TElRelativeDistinguishedName SubjectRDN { get; } = new TElRelativeDistinguishedName();
        public TElRelativeDistinguishedName IssuerRDN { get; } = new TElRelativeDistinguishedName();
    }
}

namespace SBX509Ex
{
    public class TElX509CertificateEx : TElX509Certificate
    {
        private X509Certificate myCertificate;
        private AsymmetricKeyParameter myPrivateKey;

        public TElX509CertificateEx(TSBComponentBase owner)
        {
        }

        /// <summary>
        /// Makes an RSA key of dwords * 32 bits and a self-signed SHA-256 certificate for it.
        /// </summary>
        public void Generate(int algorithm, int dwords)
        {
            // The algorithm argument is ignored: the key is always RSA and the signature is always
            // SHA-256 with RSA, whereas SecureBlackbox chooses the signature algorithm from this
            // argument.
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, dwords * 32));
            var keyPair = keyGenerator.GenerateKeyPair();

            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(1, SerialNumber));
            generator.SetSubjectDN(SubjectRDN.ToX509Name());
            generator.SetIssuerDN(IssuerRDN.ToX509Name());
            generator.SetNotBefore(ValidFrom);
            generator.SetNotAfter(ValidTo);
            generator.SetPublicKey(keyPair.Public);

            var included = Extensions.Included;
            if (included.HasFlag(TElX509Extensions.extBasicConstr))
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(CAAvailable));
            if (included.HasFlag(TElX509Extensions.extKeyUsage))
            {
                var usage = Extensions.KeyUsage;
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(
                    (usage.DigitalSignature ? KeyUsage.DigitalSignature : 0) |
                    (usage.NonRepudiation ? KeyUsage.NonRepudiation : 0) |
                    (usage.KeyEncipherment ? KeyUsage.KeyEncipherment : 0)));
            }
            if (Extensions.ExtendedKeyUsage.ServerAuthentication)
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            if (included.HasFlag(TElX509Extensions.extSubjectAltName))
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(
                    Extensions.SubjectAlternativeName.Content.Names.Select(n => new GeneralName(GeneralName.DnsName, n.DNSName)).ToArray()));

            myCertificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private, random));
            myPrivateKey = keyPair.Private;
        }

        public void SaveToStreamPFX(Stream stream, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            var entry = new X509CertificateEntry(myCertificate);
            store.SetKeyEntry("certificate", new AsymmetricKeyEntry(myPrivateKey), new[] { entry });
            store.Save(stream, (password ?? string.Empty).ToCharArray(), new SecureRandom());
        }
    }
}
