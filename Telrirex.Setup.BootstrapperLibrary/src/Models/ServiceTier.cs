using System;
using System.Reflection;
using System.Security;
using GartaDex;

namespace Telrirex.Setup.BootstrapperLibrary.Models
{
    /// <summary>
    /// The service tier settings gathered by the wizard pages: the account the service runs as,
    /// its port and its database.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class ServiceTier
    {
        public string RunAsAccount { get; set; }

        public SecureString RunAsPassword { get; set; }

        public int? ServiceTierPort { get; set; }

        public bool AllowSelfSignedJetHubSSLCertificates { get; set; }

        public string DatabaseServer { get; set; }

        public string DatabaseName { get; set; }

        public bool UseDatabaseAuthentication { get; set; }

        public string DatabaseUser { get; set; }

        public SecureString DatabasePassword { get; set; }

        /// <summary>
        /// The built-in accounts are stored qualified with the NT Authority name, for example
        /// "NT AUTHORITY\NETWORK SERVICE", and take no password.
        /// </summary>
        public bool IsUsingBuiltInAccount()
        {
            return RunAsAccount != null && RunAsAccount.StartsWith(ServiceInstallerUtility.GetLocalizedNtAuthorityString() + "\\", StringComparison.OrdinalIgnoreCase);
        }
    }
}
