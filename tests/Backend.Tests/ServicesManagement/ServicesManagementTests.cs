using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Database.Entities;
using Telrirex.Services.Management;
using Telrirex.Services.Management.DatabaseAudit;
using Telrirex.Services.Management.Resources;
using Xunit;

namespace Backend.Tests.ServicesManagement
{
    /// <summary>
    /// The cmdlets run in PowerShell 7 (the .NET tool, `pwsh`, see the README), which imports the built
    /// module, binds and checks the parameters and runs each cmdlet's processing; the tests read what
    /// the shell printed and what the cmdlet wrote. ServiceSettings.config is written beside the
    /// module, where it looks first; other tests that use that file belong in the same collection.
    /// The certificate cmdlets need the machine's personal store, which .NET on Linux lacks: they
    /// run in this process, under Mono, whose PowerShell library only lets the module compile (its
    /// Cmdlet writes nothing and has no invocation), so their processing is called directly.
    /// </summary>
    [Collection("ServiceSettings.config")]
    public class ServicesManagementTests : IDisposable
    {
        private sealed class NewCertificate : NewPrinoRioCertificateCommand { public void Run() => Execute(); }
        private sealed class RemoveCertificate : RemovePrinoRioCertificateCommand { public void Run() => Execute(); }

        private static readonly string ModulePath = typeof(JetPsCmdletBase).Assembly.Location;

        // The module reads ServiceSettings.config beside itself first.
        private static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(ModulePath), "ServiceSettings.config");

        // The file the build copies there (Telrirex.Services'), put back after each test.
        private readonly string myShippedSettings = File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath) : null;

        public ServicesManagementTests()
        {
            File.WriteAllText(SettingsPath, "<configuration><appSettings><add key=\"ServiceTierHost\" value=\"tier.corp.local\" /><add key=\"HttpsPort\" value=\"8091\" />" +
                "<add key=\"DatabaseServer\" value=\"sql01\" /><add key=\"DatabaseName\" value=\"Jet\" /><add key=\"DatabaseSecurity\" value=\"Windows\" /></appSettings></configuration>");
        }

        public void Dispose()
        {
            if (myShippedSettings == null)
                File.Delete(SettingsPath);
            else
                File.WriteAllText(SettingsPath, myShippedSettings);
        }

        private static string Setting(string key) =>
            XDocument.Load(SettingsPath).Descendants("add").Single(a => (string)a.Attribute("key") == key).Attribute("value").Value;

        /// <summary>
        /// Runs the commands in PowerShell 7 after importing the module; returns what it printed,
        /// errors included.
        /// </summary>
        private static string Shell(string commands)
        {
            var pwsh = Environment.GetEnvironmentVariable("PWSH");
            if (string.IsNullOrEmpty(pwsh))
                pwsh = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Select(d => Path.Combine(d, "pwsh")).FirstOrDefault(File.Exists)
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "tools", "pwsh");
            var script = "$PSStyle.OutputRendering = 'PlainText'; Import-Module '" + ModulePath + "' 3>$null; & { " + commands + " } 2>&1 | Out-String -Width 400";
            var start = new ProcessStartInfo(pwsh, "-NoProfile -NonInteractive -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script)))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output.Result + error;
            }
        }

        [Fact]
        public void Set_writes_only_the_settings_passed_and_Get_prints_them()
        {
            var printed = Shell("Set-PrinoRioSettings -DatabaseServer sql02 -DatabaseSecurity SqlAuth -DatabaseUsername jet -RefreshPivotTables $false -NonInteractive; " +
                "Get-PrinoRioSettings -SettingNames DatabaseServer,JetHubUrl,DatabaseUsername");

            Assert.Equal("sql02", Setting("DatabaseServer"));
            Assert.Equal("SqlAuth", Setting("DatabaseSecurity"));
            Assert.Equal("jet", Setting("DatabaseUsername"));
            Assert.Equal("false", Setting("RefreshPivotTables"));
            Assert.Equal("tier.corp.local", Setting("ServiceTierHost"));
            Assert.Equal("8091", Setting("HttpsPort"));

            // A name missing from the file is a non-terminating error; the others still print.
            Assert.Contains("DatabaseServer=sql02", printed);
            Assert.Contains("DatabaseUsername=jet", printed);
            Assert.Contains(string.Format(CmdletResources.InvalidJetSettingName, JetServiceSettings.JetHubUrl), printed);
        }

        [Fact]
        public void A_port_under_1024_is_refused_before_anything_is_written()
        {
            var printed = Shell("Set-PrinoRioSettings -HttpsPort 80 -DatabaseName Other");

            Assert.Contains("Cannot validate argument on parameter 'HttpsPort'", printed);
            Assert.Equal("8091", Setting("HttpsPort"));
            Assert.Equal("Jet", Setting("DatabaseName"));
        }

        [Fact]
        public void New_certificate_goes_to_the_machine_stores_and_Remove_deletes_it_only_when_every_thumbprint_is_known()
        {
            var before = CertificateHelper.ShowPrinoRioCertificates().ToList();
            new NewCertificate { CommonName = "tier.corp.local", SubjectAlternativeNames = new[] { "localhost" } }.Run();
            var created = CertificateHelper.ShowPrinoRioCertificates().Except(before).ToList();
            try
            {
                var thumbprint = Assert.Single(created);

                new RemoveCertificate { Thumbprints = new[] { thumbprint, new string('0', 40) } }.Run();
                Assert.Contains(thumbprint, CertificateHelper.ShowPrinoRioCertificates());

                new RemoveCertificate { Thumbprints = new[] { thumbprint } }.Run();
                Assert.DoesNotContain(thumbprint, CertificateHelper.ShowPrinoRioCertificates());
            }
            finally
            {
                CertificateHelper.DeletePrinoRioCertificates(created);
            }
        }

        [Fact]
        public void Audit_reads_the_schema_version_before_anything_else()
        {
            // No SQL Server here: the audit stops at its first query, before the service is stopped.
            var printed = Shell("Audit-PrinoRioDatabase -Server '127.0.0.1,1' -Database Jet");

            Assert.Contains("Audit-PrinoRioDatabase: A network-related or instance-specific error occurred while establishing a connection to SQL Server", printed);
        }

        [Fact]
        public void User_audit_queues_a_fix_for_each_difference_and_ignores_case()
        {
            var user = new Tenant(Guid.NewGuid()).ProvisionAccount("Ann Lee", "ann@corp.test", AuthenticationType.ActiveDirectory, @"CORP\ann", true);
            var row = new UserEntity { Uuid = user.Uuid, Type = 0, Domain = "corp", Name = "ANN", FullName = "ann lee", EmailAddress = "ann@corp.test", CanCreateDataSources = user.CanCreateDataSources };

            var audit = new UserAudit(user, row);
            var messages = new System.Collections.Generic.List<string>();
            audit.Print(messages.Add);
            audit.Resolve();

            Assert.Equal(new[] { "IsAdmin not equal" }, messages);
            Assert.Equal(1, row.Type);
            Assert.Equal("corp", row.Domain);
        }
    }
}
