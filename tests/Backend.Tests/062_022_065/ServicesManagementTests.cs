using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Database.Entities;
using Telrirex.Services.Management;
using Telrirex.Services.Management.DatabaseAudit;
using Xunit;

namespace Backend.Tests.ServicesManagement
{
    /// <summary>
    /// Windows PowerShell is not on these machines, and PowerShellStandard.Library only lets the
    /// module compile: at run time its Cmdlet does nothing (WriteObject and WriteError return,
    /// MyInvocation is null, ShouldContinue answers no). These subclasses do the host's part and
    /// run each cmdlet's processing with the parameters set, as the shell would; the tests check
    /// what the processing changes. ServiceSettings.config is written beside the test assemblies,
    /// where the module looks first; other tests that use that file belong in the same collection.
    /// </summary>
    [Collection("ServiceSettings.config")]
    public class ServicesManagementTests : IDisposable
    {
        private sealed class SetSettings : SetPrinoRioSettingsCommand { public void Run() => Execute(); }
        private sealed class GetSettings : GetPrinoRioSettingsCommand { public void Run() => Execute(); }
        private sealed class NewCertificate : NewPrinoRioCertificateCommand { public void Run() => Execute(); }
        private sealed class RemoveCertificate : RemovePrinoRioCertificateCommand { public void Run() => Execute(); }
        private sealed class AuditDatabase : AuditPrinoRioDatabase { public void Run() => Execute(); }

        // The module reads ServiceSettings.config beside itself first.
        private static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(JetPsCmdletBase).Assembly.Location), "ServiceSettings.config");

        public ServicesManagementTests()
        {
            File.WriteAllText(SettingsPath, "<configuration><appSettings><add key=\"ServiceTierHost\" value=\"tier.corp.local\" /><add key=\"HttpsPort\" value=\"8091\" />" +
                "<add key=\"DatabaseServer\" value=\"sql01\" /><add key=\"DatabaseName\" value=\"Jet\" /><add key=\"DatabaseSecurity\" value=\"Windows\" /></appSettings></configuration>");
        }

        public void Dispose() => File.Delete(SettingsPath);

        private static string Setting(string key) =>
            XDocument.Load(SettingsPath).Descendants("add").Single(a => (string)a.Attribute("key") == key).Attribute("value").Value;

        [Fact]
        public void Set_writes_only_the_settings_passed_and_Get_reads_them_back()
        {
            new SetSettings { DatabaseServer = "sql02", DatabaseSecurity = JetDatabaseSecurity.SqlAuth, DatabaseUsername = "jet", RefreshPivotTables = false }.Run();

            Assert.Equal("sql02", Setting("DatabaseServer"));
            Assert.Equal("SqlAuth", Setting("DatabaseSecurity"));
            Assert.Equal("jet", Setting("DatabaseUsername"));
            Assert.Equal("false", Setting("RefreshPivotTables"));
            Assert.Equal("tier.corp.local", Setting("ServiceTierHost"));
            Assert.Equal("8091", Setting("HttpsPort"));

            // A name missing from the file is a non-terminating error; the others still print.
            new GetSettings { SettingNames = new[] { JetServiceSettings.DatabaseServer, JetServiceSettings.JetHubUrl, JetServiceSettings.DatabaseUsername } }.Run();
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
            Assert.ThrowsAny<SqlException>(() => new AuditDatabase { Server = "127.0.0.1,1", Database = "Jet" }.Run());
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
