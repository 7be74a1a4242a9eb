using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Data;
using BelviDor.Database;
using BelviDor.Database.Entities;
using BelviDor.Migration;
using BelviDor.Migration.Domain;
using BelviDor.Migration.Migrations;
using Xunit;

namespace Backend.Tests.ServicesManagement
{
    /// <summary>
    /// No SQL Server here: the migrations run up to their database connection.
    /// </summary>
    public class MigrationTests
    {
        private const string Unreachable = "Data Source=127.0.0.1,1;Initial Catalog=Jet;User ID=u;Password=p;Connect Timeout=2";

        /// <summary>Hands out one install and records that the log was saved.</summary>
        private sealed class InstallLog : IMigrationUnitOfWork
        {
            public Install Install { get; }
            public bool Saved { get; private set; }
            public InstallLog(Version from) => Install = new Install(DateTime.UtcNow, from, new Version(20, 0));
            public Install GetNextInstall() => Install;
            public void Complete() => Saved = true;
            public void Dispose() { }
        }

        private static InstallLog Migrate(Version from)
        {
            var admin = new AdminModel { AuthenticationType = AuthenticationType.Jet, FullName = "Ann Lee", LoginUsername = "ann", Username = "ann", Email = "ann@corp.test", Password = "Secret#123" };
            var log = new InstallLog(from);
            using (var accounts = new UnitOfWork(new AccountsContext(Unreachable)))
            using (var entities = new JetServiceEntities(ServiceDatabaseUtility.CreateEntityConnectionString(Unreachable)))
            {
                new DataMigrationService(log, new DataMigrationProvider(admin, accounts, entities)).PerformMigrations();
            }
            return log;
        }

        [Fact]
        public void A_fresh_install_initializes_the_databases_and_an_upgrade_stops_at_its_first_failure()
        {
            var fresh = Migrate(null);
            var upgrade = Migrate(new Version(19, 0));

            var initialize = Assert.Single(fresh.Install.MigrationRecordsCollection);
            Assert.Equal("InitializeDatabases", initialize.Name);
            Assert.False(initialize.IsSuccess);
            Assert.True(fresh.Saved);

            // 19.0 would also get the 20.0 account upgrade, but the report conversion before it fails.
            var conversion = Assert.Single(upgrade.Install.MigrationRecordsCollection);
            Assert.Equal("UpdateReportConversion", conversion.Name);
            Assert.False(conversion.IsSuccess);
            Assert.True(upgrade.Saved);
        }

        [Fact]
        public void Upgrades_from_20_0_on_only_convert_reports()
        {
            using (var accounts = new UnitOfWork(new AccountsContext(Unreachable)))
            using (var entities = new JetServiceEntities(ServiceDatabaseUtility.CreateEntityConnectionString(Unreachable)))
            {
                var provider = new DataMigrationProvider(null, accounts, entities);

                Assert.Equal(new[] { "UpdateReportConversion", "_20_0_Upgrade" }, provider.GetDataMigrations(new Version(10, 0)).Select(m => m.Name));
                Assert.Equal(new[] { "UpdateReportConversion" }, provider.GetDataMigrations(new Version(20, 0)).Select(m => m.Name));
            }
        }
    }
}
