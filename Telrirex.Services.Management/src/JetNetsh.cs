/*
 * Manages HTTP.sys URL reservations and SSL certificate bindings for the service ports by running
 * netsh commands through a hidden powershell.exe process. Each public method first runs a "show"
 * command and checks its text output, deletes an existing entry when one is found, and then adds
 * the new one. Results come only from the process's standard output. Thumbprints are found in that
 * output with a regular expression. The run-as account for URL reservations is read from the
 * "Jet.Services" Windows service via WMI.
 */
namespace Telrirex.Services.Management
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Management;
    using System.Text.RegularExpressions;
    using Logging;
    using Resources;

    public class JetNetsh
    {
        private static string AddUrlAcl { get { return @"netsh http add urlacl url={0} user='{1}'"; } }

        private static string DeleteUrlAcl { get { return @"netsh http delete urlacl url={0}"; } }

        /// <summary>
        /// The doubled braces are string.Format escapes and become a literal script block. The
        /// filter leaves output empty when no line contains the URL, which UpdateUrlAcls treats as
        /// "no entry".
        /// </summary>
        private static string ShowUrlAcl { get { return @"netsh http show urlacl url={0} | Where-Object {{$_ -like '*{0}*' }}"; } }

        /// <summary>
        /// The appid is quoted in single quotes because the whole script is passed to PowerShell in
        /// double quotes.
        /// </summary>
        private static string AddSslCert { get { return @"netsh http add sslcert ipport=0.0.0.0:{0} appid='{1}' certhash={2} certstorename='MY'"; } }

        private static string DeleteSslCert { get { return @"netsh http delete sslcert ipport=0.0.0.0:{0}"; } }

        private static string ShowSslCert { get { return @"netsh http show sslcert ipport=0.0.0.0:{0}"; } }

        private static List<string> JetServices { get { return new List<string> { "DataSourceService", "ActivationServiceProxy", "DashboardService", "ReportService", "BudgetService", "SystemService", "AccountsApi", "FileStreamService" }; } }

        private static string AppId { get { return "{80A8EA34-5859-475F-BA6A-AAEB51EDC3C0}"; } }

        private IServicesManagementLogger myLogger { get; }

        public JetNetsh(IServicesManagementLogger logger = null)
        {
            myLogger = logger;
        }

        public string GetSslCertThumbprint(int port)
        {
            using (myLogger?.LogMethod(nameof(JetNetsh), nameof(GetSslCertThumbprint), port)) {
                var result = this.InvokePowershellScript(string.Format(ShowSslCert, port), out _);
                return ParseThumbprint(result);
            }
        }

        public void UpdateUrlAcls(int oldPort, int newPort)
        {
            using (myLogger?.LogMethod(nameof(JetNetsh), nameof(UpdateUrlAcls), oldPort, newPort)) {
                foreach (var service in JetServices) {
                    var oldUrlAcl = $"https://+:{oldPort}/Jet.Services/{service}/";
                    var newUrlAcl = $"https://+:{newPort}/Jet.Services/{service}/";

                    var existingEntry = this.InvokePowershellScript(string.Format(ShowUrlAcl, oldUrlAcl), out _);

                    if (!string.IsNullOrEmpty(existingEntry)) {
                        myLogger?.Log("Existing UrlAcl entry, delete it");
                        this.InvokePowershellScript(string.Format(DeleteUrlAcl, oldUrlAcl), out _);
                    }

                    // Doubling single quotes keeps the account name valid inside the single-quoted
                    // user='...' argument. The account is looked up again for each service in the
                    // loop.
                    var runAs = this.GetServiceTierRunAsUser().Replace("'", "''");

                    this.InvokePowershellScript(string.Format(AddUrlAcl, newUrlAcl, runAs), out _);
                }
            }
        }

        public void UpdateSslCert(int port, string thumbprint)
        {
            using (myLogger?.LogMethod(nameof(JetNetsh), nameof(UpdateSslCert), thumbprint, port)) {

                // An empty or null thumbprint skips this check. Any other value must be hex only,
                // in either case.
                if (!string.IsNullOrEmpty(thumbprint) && !Regex.IsMatch(thumbprint, "^[a-fA-F0-9]+$")) {
                    throw new ArgumentException(string.Format(CmdletResources.InvalidThumbprintMessage, thumbprint), nameof(thumbprint));
                }

                var result = this.InvokePowershellScript(string.Format(ShowSslCert, port), out _);

                if (!string.IsNullOrEmpty(this.ParseThumbprint(result))) {
                    myLogger?.Log("Existing sslcert, delete it");
                    this.InvokePowershellScript(string.Format(DeleteSslCert, port), out _);
                }

                var hadErrors = false;

                result = this.InvokePowershellScript(string.Format(AddSslCert, port, AppId, thumbprint), out hadErrors);

                // Only the add step raises on errors. The show and delete results are not checked
                // for stderr output.
                if (hadErrors) {
                    throw new Exception(result);
                }
            }
        }

        public void BindSslCertToNewPort(int oldPort, int newPort)
        {
            using (myLogger?.LogMethod(nameof(JetNetsh), nameof(BindSslCertToNewPort), oldPort, newPort)) {

                var result = this.InvokePowershellScript(string.Format(ShowSslCert, oldPort), out _);

                var thumbprint = ParseThumbprint(result);

                if (string.IsNullOrEmpty(thumbprint)) {
                    myLogger?.Log("Existing sslcert not found, can't rebind it");
                    throw new Exception(CmdletResources.SslCertificateRebindErrorMessage);
                }

                // The new port is cleared too, so the add succeeds even if it already had a
                // binding.
                this.InvokePowershellScript(string.Format(DeleteSslCert, oldPort), out _);
                this.InvokePowershellScript(string.Format(DeleteSslCert, newPort), out _);
                this.InvokePowershellScript(string.Format(AddSslCert, newPort, AppId, thumbprint), out _);
            }
        }

        private string GetServiceTierRunAsUser()
        {
            using (var searcher = new ManagementObjectSearcher(
                new SelectQuery(string.Format("select name, startname from Win32_Service where name='{0}'", "Jet.Services")))) {
                // The first matching service's start account is returned; no match falls through
                // to the exception below.
                foreach (ManagementObject service in searcher.Get()) {
                    return service["startname"].ToString();
                }
            }

            throw new Exception(CmdletResources.JetServicesNotFound);
        }

        private string InvokePowershellScript(string script, out bool hadErrors)
        {
            using (myLogger?.LogMethod(nameof(JetNetsh), nameof(InvokePowershellScript), script)) {
                var process = new Process {
                    StartInfo = new ProcessStartInfo {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = "powershell.exe",
                        Arguments = "\"" + script + "\"",
                        RedirectStandardError = true,
                        RedirectStandardOutput = true
                    }
                };

                process.Start();

                var results = process.StandardOutput.ReadToEnd();
                var errors = process.StandardError.ReadToEnd();
                // Any stderr text counts as an error, whatever the exit code.
                hadErrors = !string.IsNullOrEmpty(errors);

                process.WaitForExit();

                myLogger?.Log("StdOut='" + results + "' StdErr='" + errors + "'");
                return results;
            }
        }

        private string ParseThumbprint(string results)
        {
            // Only 40 lowercase hex characters match, and the first match is taken. Output without
            // one yields an empty string, which callers read as "no binding".
            var match = Regex.Match(results, "[a-f0-9]{40}");

            if (match.Success) {
                return match.Value;
            }

            return string.Empty;
        }
    }
}
