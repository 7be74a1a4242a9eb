using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using Jet.Encryption;
using Telrirex.Services.Management.Resources;
using Telrirex.Services.Shared;
using GartaDex;

namespace Telrirex.Services.Management
{
    /// <summary>
    /// Cmdlet that creates and installs a new certificate. With -Bind, it also replaces the HTTPS
    /// port binding and offers to restart the service.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "PrinoRioCertificate")]
    public class NewPrinoRioCertificateCommand : JetPsCmdletBase
    {
        /// <summary>
        ///     The common name of the certificate
        /// </summary>
        [Parameter(Mandatory = true)]
        [Alias("cn")]
        [ValidateNotNullOrEmpty]
        public string CommonName { get; set; }

        [Parameter(Mandatory = true)]
        [Alias("san")]
        [ValidateNotNullOrEmpty]
        public string[] SubjectAlternativeNames { get; set; }

        /// <summary>
        ///     Gets/sets if the Cmdlet should bind the new certificate to the HTTPS port
        ///     with netsh.
        /// </summary>
        [Parameter(Mandatory = false)]
        public SwitchParameter Bind { get; set; }

        /// <summary>
        ///     Gets/sets if the Cmdlet should not obtain confirmation from the user
        /// </summary>
        [Parameter(Mandatory = false)]
        public SwitchParameter NonInteractive { get; set; }

        protected override void Execute()
        {
            ConsoleColor currentSetting = Console.ForegroundColor;
            bool shouldRestart = false;

            var ssf = new ServiceSettingsFile(GetServiceSettingsPath());

            try
            {
                // Create new certificate and install in Trusted Root Certificates and Personal.
                // After this step has succeded it's safe for the user to re-try: it just wastes certificate space.
                var thumbprint = CertificateHelper.NewPrinoRioPfx(CommonName, GetSans());
                WriteObject(thumbprint);

                if (Bind.ToBool())
                {
                    // Get the HTTPS port so we know what port to delete the old and bind the new cert to
                    if (!int.TryParse(ssf["HttpsPort"], out var sslPort))
                    {
                        throw new Exception(CmdletResources.UnableToParseHttpsPort);
                    }

                    var jetNetsh = new JetNetsh(Logger);

                    // Get the old certificate thumbprint so we can delete it if the bind is successful
                    var oldCertThumbprint = jetNetsh.GetSslCertThumbprint(sslPort);

                    // Bind the new certificate with netsh
                    jetNetsh.UpdateSslCert(sslPort, thumbprint);

                    shouldRestart = true;

                    // Delete the old certificate
                    if (!string.IsNullOrEmpty(oldCertThumbprint))
                    {
                        CertificateHelper.DeletePrinoRioCertificates(new List<string> { oldCertThumbprint });
                    }
                }

                if (shouldRestart)
                {
                    // With -NonInteractive, no restart happens and no message is written.
                    if (!NonInteractive)
                    {
                        // Prompt the user to restart
                        try
                        {
                            // The window-size read throws HostException on hosts without a raw UI,
                            // which skips the prompt and falls back to the message.
                            var size = CommandRuntime.Host.UI.RawUI.MaxPhysicalWindowSize;

                            if (ShouldContinue(
                                CmdletResources.RequiresManualServiceRestartMessage + " " +
                                CmdletResources.RestartPrinoRioMessage,
                                ""))
                            {
                                RestartService("PrinoRio", 60000);
                            }
                        }
                        catch (System.Management.Automation.Host.HostException)
                        {
                            WriteObject(CmdletResources.RequiresManualServiceRestartMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var exceptionErrorRecord = new ErrorRecord(ex, null, ErrorCategory.InvalidOperation, null);
                exceptionErrorRecord.ErrorDetails = new ErrorDetails(ex.Message);
                WriteError(exceptionErrorRecord);
            }
            finally
            {
                Console.ForegroundColor = currentSetting;
            }

            EndProcessing();
        }

        /// <summary>
        /// "localhost" is always included. Each name is added along with its DNS host name, or,
        /// when DNS returns the same name, with the machine's domain suffix removed. For example,
        /// web.corp.local with domain corp.local also adds "web". Duplicates are kept.
        /// </summary>
        private List<string> GetSans()
        {
            var domainName = GetDomainName();

            var sans = new List<string> { "localhost" };
            foreach (string value in SubjectAlternativeNames)
            {
                sans.Add(value);
                var hostAndDomain = GetHostEntry(value);
                if (!string.IsNullOrEmpty(hostAndDomain))
                {
                    if (hostAndDomain.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var domainSuffixIndex = hostAndDomain.IndexOf("." + domainName, StringComparison.InvariantCultureIgnoreCase);
                        if (domainSuffixIndex > -1)
                        {
                            sans.Add(hostAndDomain.Remove(domainSuffixIndex));
                        }
                    }
                    else
                    {
                        sans.Add(hostAndDomain);
                    }
                }
            }

            return sans;
        }

        /// <summary>
        /// A name that does not resolve gives an empty string instead of an error.
        /// </summary>
        private string GetHostEntry(string host)
        {
            try
            {
                return Dns.GetHostEntry(host)?.HostName;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// An empty domain makes the search string "." and only the text before the first dot is
        /// added.
        /// </summary>
        private string GetDomainName()
        {
            try
            {
                return IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
