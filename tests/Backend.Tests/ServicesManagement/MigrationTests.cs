/*
 * Tests the data migration service without a database server. The connection string points at
 * loopback port 1, where no SQL Server answers. A full run must read the install log before
 * anything else and fail at that first database access. The choice of data migrations by installed
 * version needs no database.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Data;
using BelviDor.Database;
using BelviDor.Database.Entities;
using BelviDor.Migration;
using BelviDor.Migration.Domain.Data;
using BelviDor.Migration.Migrations;
using Xunit;

namespace Backend.Tests.ServicesManagement
{
    /// <summary>
    /// No SQL Server here: the migrations run up to their database connection.
    /// </summary>
    public class MigrationTests
    {
        /// <summary>
        /// Port 1 follows the comma; Connect Timeout=2 keeps each refused connection to about two
        /// seconds.
        /// </summary>
        private const string Unreachable = "Data Source=127.0.0.1,1;Initial Catalog=Jet;User ID=u;Password=p;Connect Timeout=2";

        [Fact]
        public void A_run_reads_the_install_log_first_and_stops_at_its_database()
        {
            // As the set-up runs it after installing the service: the product's install log, accounts and entities.
            var admin = new AdminModel { AuthenticationType = AuthenticationType.Jet, FullName = "Ann Lee", LoginUsername = "ann", Username = "ann", Email = "ann@corp.test", Password = "Secret#123" };
            using (var log = new MigrationUnitOfWork(true, new MigrationContext(Unreachable)))
            using (var accounts = new UnitOfWork(new AccountsContext(Unreachable)))
            using (var entities = new JetServiceEntities(ServiceDatabaseUtility.CreateEntityConnectionString(Unreachable)))
            {
                // Record.Exception captures the failure instead of throwing, so its stack trace
                // and inner exceptions can be inspected.
                var error = Record.Exception(() => new DataMigrationService(log, new DataMigrationProvider(admin, accounts, entities)).PerformMigrations());

                // GetNextInstall in the trace shows that reading the install log was the database
                // access that failed.
                Assert.Contains(nameof(MigrationUnitOfWork.GetNextInstall), error.StackTrace);
                // The root cause sits at the bottom of the chain of inner exceptions.
                while (error.InnerException != null)
                    error = error.InnerException;
                Assert.IsType<SqlException>(error);
            }
        }

        [Fact]
        public void Upgrades_from_20_0_on_only_convert_reports()
        {
            using (var accounts = new UnitOfWork(new AccountsContext(Unreachable)))
            using (var entities = new JetServiceEntities(ServiceDatabaseUtility.CreateEntityConnectionString(Unreachable)))
            {
                // No admin is passed, because choosing migrations by version doesn't use it.
                var provider = new DataMigrationProvider(null, accounts, entities);

                // From 10.0 both migrations apply, in this order. From 20.0 only the report
                // conversion remains, since Assert.Equal compares the sequences in order.
                Assert.Equal(new[] { "UpdateReportConversion", "_20_0_Upgrade" }, provider.GetDataMigrations(new Version(10, 0)).Select(m => m.Name));
                Assert.Equal(new[] { "UpdateReportConversion" }, provider.GetDataMigrations(new Version(20, 0)).Select(m => m.Name));
            }
        }
    }
}
