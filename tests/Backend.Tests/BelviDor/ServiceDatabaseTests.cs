/*
 * Tests the service database code with no reachable server. One test only turns a LINQ query over
 * the entity model into SQL text; the other runs an upgrade against a closed loopback port.
 */
using System;
using System.Linq;
using BelviDor.Database;
using BelviDor.Database.Entities;
using Xunit;

namespace Backend.Tests.BelviDor
{
    /// <summary>
    /// No SQL Server here: the database code runs up to its connection.
    /// </summary>
    public class ServiceDatabaseTests
    {
        /// <summary>
        /// Port 1 on the loopback address, with a two-second connect timeout, so any connection
        /// attempt fails quickly.
        /// </summary>
        private const string Unreachable = "Data Source=127.0.0.1,1;Initial Catalog=Jet;User ID=u;Password=p;Connect Timeout=2";

        [Fact]
        public void Entities_read_the_embedded_model_and_map_queries_to_the_service_tables()
        {
            using (var entities = new JetServiceEntities(ServiceDatabaseUtility.CreateEntityConnectionString(Unreachable)))
            {
                var owner = Guid.NewGuid();

                // ToString renders the query's SQL from the embedded model without running it, so
                // no connection is needed.
                var sql = entities.ScheduledTaskEntities.Where(t => t.User.Uuid == owner && t.Reports.Any()).ToString();

                Assert.Contains("[dbo].[ScheduledTask] AS", sql);
                Assert.Contains("[dbo].[User]", sql);
                Assert.Contains("[dbo].[ScheduledTaskReport]", sql);
            }
        }

        [Fact]
        public void Upgrade_of_an_unreachable_database_reports_no_version()
        {
            // An upgrade that cannot connect returns an empty version string instead of throwing.
            Assert.Equal(string.Empty, ServiceDatabaseUtility.UpgradeDatabase(Unreachable));
        }
    }
}
