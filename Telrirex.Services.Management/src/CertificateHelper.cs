/*
 * Creates a self-signed server certificate with the SecureBlackbox library and converts it to a
 * .NET X509Certificate2 through a password-protected PFX. The result is added to the LocalMachine
 * Root and My stores; the class also lists and removes these certificates. NewPrinoRioPfx checks
 * its input and builds the certificate description in InitializeTElX509CertificateEx.
 * SelfSignedCertificateGenerator then generates the keys on a worker thread, and the result is
 * installed in both stores. Later lookups use the fixed serial value, and deletion works by
 * thumbprint. Every store operation opens and closes its own X509Store, so no handle is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Jet.Encryption;
using SBConstants;
using SBUtils;
using SBX509;
using SBX509Ex;
using SBX509Ext;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Telrirex.Services.Management
{
    /// <summary>
    /// Creates, installs, finds and deletes the PrinoRio self-signed certificate in
    /// LocalMachine Root and My.
    /// </summary>
    public static class CertificateHelper
    {
        /// <summary>
        /// Input and output serial aren't the same. This is a limitation of the SecureBlackbox library.
        /// We have a different input and output serial number so we don't accidentally create a false
        /// sense of security that certificates will be replaced by serial number match.
        /// </summary>
        private static (string input, string output) InputOutputSerialNumbers
        {
            // The first value is written into each certificate made here, so all of them share one
            // serial. ShowPrinoRioCertificates searches with the second value.
            get { return ("C740630EE3FF1F790AD0", "4337343036333045453346463146373930414430"); }
        }

        /// <summary>
        /// Create's a new PrinoRio SSL certificate.
        /// </summary>
        /// <returns>The thumbprint of the new PrinoRio SSL certificate.</returns>
        public static string NewPrinoRioPfx(string commonName, List<string> subjectAlternativeNames)
        {
            // A null, empty or whitespace name throws ArgumentNullException. An empty SAN list is
            // allowed and leaves out the SAN extension.
            if (string.IsNullOrWhiteSpace(commonName))
            {
                throw new ArgumentNullException("commonName");
            }

            if (subjectAlternativeNames == null)
            {
                throw new ArgumentNullException("subjectAlternativeNames");
            }

            var validFrom = DateTime.UtcNow;
            // Validity runs from the current UTC time to three years later.
            var validTo = validFrom.AddYears(3);
            X509Certificate2 certificate = GeneratePfx(commonName, subjectAlternativeNames, validFrom, validTo);
            // Installs into Root first, then My. An exception in the second step leaves the
            // certificate in Root and propagates to the caller.
            InstallPrinoRioCert(certificate);
            return certificate.Thumbprint;
        }

        /// <summary>
        /// Gets the thumbprint for the PrinoRio SSL certificate.
        /// </summary>
        public static IEnumerable<string> ShowPrinoRioCertificates()
        {
            var thumbprints = new List<string>();
            foreach(var cert in FindCertificates(X509FindType.FindBySerialNumber, InputOutputSerialNumbers.output, StoreName.Root, StoreLocation.LocalMachine))
            {
                thumbprints.Add(cert.Thumbprint);
            }
            foreach(var cert in FindCertificates(X509FindType.FindBySubjectName, InputOutputSerialNumbers.output, StoreName.My, StoreLocation.LocalMachine))
            {
                thumbprints.Add(cert.Thumbprint);
            }
            // Distinct merges a thumbprint found in both stores, since NewPrinoRioPfx adds the
            // same certificate to Root and My.
            return thumbprints.Distinct();
        }

        public static bool DeletePrinoRioCertificates(IEnumerable<string> thumbprints)
        {
            if (thumbprints == null)
            {
                throw new ArgumentNullException("thumbprints");
            }
            var succeeded = true;
            // Each thumbprint is removed from Root, then from My. A store exception ends the loop
            // and propagates, leaving later thumbprints in place.
            foreach (var thumbprint in thumbprints)
            {
                DeleteCertificates(X509FindType.FindByThumbprint, thumbprint, StoreName.Root, StoreLocation.LocalMachine);
                DeleteCertificates(X509FindType.FindByThumbprint, thumbprint, StoreName.My, StoreLocation.LocalMachine);
            }
            return succeeded;
        }

        private static void InstallPrinoRioCert(X509Certificate2 cert)
        {
            InstallCertficate(cert, StoreName.Root, StoreLocation.LocalMachine);
            InstallCertficate(cert, StoreName.My, StoreLocation.LocalMachine);
        }

        private static void DeleteCertificates(X509FindType searchType, string searchString, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(storeName, storeLocation);
                // IncludeArchived also matches archived certificates. validOnly false matches
                // certificates that don't pass chain validation.
                store.Open(OpenFlags.ReadWrite | OpenFlags.IncludeArchived);
                var certs = store.Certificates.Find(searchType, searchString, validOnly: false);
                if (certs.Count > 0)
                {
                    foreach (var cert in certs)
                    {
                        store.Remove(cert);
                    }
                }
            }
            finally
            {
                // Close runs even when Open or Remove throws; store is null only if the
                // constructor itself failed.
                store?.Close();
            }
        }

        private static void InstallCertficate(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }
            finally
            {
                store?.Close();
            }
        }

        private static X509Certificate2Collection FindCertificates(X509FindType searchType, string searchString, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(storeName, storeLocation);
                // Passing only IncludeArchived opens the store read-only, since OpenFlags.ReadOnly
                // is zero. The collection is found before the finally block closes the store.
                store.Open(OpenFlags.IncludeArchived);
                return store.Certificates.Find(searchType, searchString, validOnly: false);
            }
            finally
            {
                store?.Close();
            }
        }

        private static X509Certificate2 GeneratePfx(string commonName, List<string> subjectAlternativeNames, DateTime validFrom, DateTime validTo)
        {
            // The license key is set before any SecureBlackbox certificate object is created.
            SBUtils.__Global.SetLicenseKey(EncryptedConstants.GetConstant("SBBLicenseKey"));
            return GenerateX509Certificate2(InitializeTElX509CertificateEx(commonName, subjectAlternativeNames, validFrom, validTo));
        }

        private static TElX509CertificateEx InitializeTElX509CertificateEx(string commonName, List<string> subjectAlternativeNames, DateTime validFrom, DateTime validTo)
        {
            // create a certificate
            TElX509CertificateEx cert = new TElX509CertificateEx((TSBComponentBase)null);
            cert.SerialNumber = SBUtils.__Global.BytesOfString(InputOutputSerialNumbers.input);
            cert.ValidFrom = validFrom;
            cert.ValidTo = validTo;
            cert.CAAvailable = false;

            // set the necessary extensions
            ((TElX509Certificate)(cert)).Extensions.Included = TElX509Extensions.extBasicConstr | TElX509Extensions.extKeyUsage;
            ((TElX509Certificate)(cert)).Extensions.KeyUsage.KeyEncipherment = true;
            ((TElX509Certificate)(cert)).Extensions.KeyUsage.NonRepudiation = true;
            ((TElX509Certificate)(cert)).Extensions.KeyUsage.DigitalSignature = true;
            ((TElX509Certificate)(cert)).Extensions.ExtendedKeyUsage.ServerAuthentication = true;
            // Only a non-empty list adds the SAN extension, and each entry becomes one DNS name.
            if (subjectAlternativeNames != null && subjectAlternativeNames.Count > 0)
            {
                ((TElX509Certificate)(cert)).Extensions.Included = ((TElX509Certificate)(cert)).Extensions.Included | TElX509Extensions.extSubjectAltName;
                // Content.Add appends an entry, and dnsNameIterator addresses that entry by index
                // starting at 0. This relies on the name list being empty on a freshly created
                // certificate.
                var dnsNameIterator = 0;
                foreach (var dNSName in subjectAlternativeNames)
                {
                    ((TElX509Certificate)(cert)).Extensions.SubjectAlternativeName.Content.Add();
                    ((TElX509Certificate)(cert)).Extensions.SubjectAlternativeName.Content.get_Names(dnsNameIterator).NameType = TSBGeneralName.gnDNSName;
                    ((TElX509Certificate)(cert)).Extensions.SubjectAlternativeName.Content.get_Names(dnsNameIterator).DNSName = dNSName;
                    dnsNameIterator++;
                }
            }

            // Add subject name
            ((TElX509Certificate)(cert)).SubjectRDN.Count = 1;
            for (int i = 0; i < ((TElX509Certificate)(cert)).SubjectRDN.Count; i++)
            {
                // set the tag: printable string
                ((TElX509Certificate)(cert)).SubjectRDN.set_Tags(i, 19);
            }
            // SB_CERT_OID_COMMON_NAME common name
            ((TElX509Certificate)(cert)).SubjectRDN.set_OIDs(0, ((byte[])(SBConstants.__Global.SB_CERT_OID_COMMON_NAME)));
            // set common name
            ((TElX509Certificate)(cert)).SubjectRDN.set_Values(0, SBUtils.__Global.BytesOfString(commonName));

            // add to the issuer RDN
            ((TElX509Certificate)(cert)).IssuerRDN.Count = 1;
            // The issuer gets the same single common-name entry as the subject, so the certificate
            // names itself as its issuer.
            for (int i = 0; i < ((TElX509Certificate)(cert)).IssuerRDN.Count; i++)
            {
                // set tag - printable string
                ((TElX509Certificate)(cert)).IssuerRDN.set_Tags(i, 19);
            }
            // SB_CERT_OID_COMMON_NAME common name
            ((TElX509Certificate)(cert)).IssuerRDN.set_OIDs(0, ((byte[])(SBConstants.__Global.SB_CERT_OID_COMMON_NAME)));

            // set common name
            ((TElX509Certificate)(cert)).IssuerRDN.set_Values(0, SBUtils.__Global.BytesOfString(commonName));

            return cert;
        }

        private static X509Certificate2 GenerateX509Certificate2(TElX509CertificateEx certEx)
        {
            var dwords = 64;
            var generator = new SelfSignedCertificateGenerator(certEx, 8, dwords);
            // Key generation runs on its own thread while this one polls Join every 200 ms. The
            // loop ends once Join reports that the thread has finished.
            var thread = new Thread(generator.Execute);
            try
            {
                thread.Start();
                while (!thread.Join(200))
                {
                    if (!thread.IsAlive)
                    {
                        break;
                    }
                }
            }
            finally
            {
                thread = null;
            }
            // Cert returns the same object that was handed to the generator, now after Generate
            // has run on it.
            certEx = generator.Cert;
            // The same password protects the PFX and unlocks it again when it is loaded as an
            // X509Certificate2 below.
            var password = EncryptedConstants.GetConstant("SSLCertPasswordKey");
            X509Certificate2 certNet;
            using (var byteBuffer = new MemoryStream())
            {

                certEx.SaveToStreamPFX(byteBuffer, password);
                // MachineKeySet and PersistKeySet keep the private key available to the service
                // after this process exits. ToArray passes the PFX data only: GetBuffer would add
                // the stream's unused bytes, which Mono refuses to decode.
                certNet = new X509Certificate2(byteBuffer.ToArray(), password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }
            return certNet;
        }
    }
}
