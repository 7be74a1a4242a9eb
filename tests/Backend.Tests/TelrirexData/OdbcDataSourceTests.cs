/*
 * Integration test of the ODBC data source against a live database. xUnit builds a new instance
 * for each test, so each test creates its own uniquely named three-row table in the constructor
 * and drops it in Dispose. The test reaches the source through the factory with an OLE DB-style
 * connection string, then checks schema listing and a filtered lookup.
 */
using System;
using System.Data.Odbc;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Xunit;

namespace Backend.Tests.TelrirexData
{
    /// <summary>
    /// Runs against the PostgreSQL server that CI starts, through unixODBC and the Debian
    /// "PostgreSQL Unicode" driver. TELRIREX_TEST_ODBC overrides the ODBC connection string.
    /// </summary>
    public class OdbcDataSourceTests : IDisposable
    {
        /// <summary>
        /// The environment variable replaces the default ODBC connection string when it is set.
        /// </summary>
        internal readonly string myOdbc = Environment.GetEnvironmentVariable("TELRIREX_TEST_ODBC")
            ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=telrirex_test;Uid=telrirex;Pwd=telrirex";

        /// <summary>
        /// A random eight-character suffix keeps concurrent runs and leftover tables from
        /// colliding.
        /// </summary>
        internal readonly string myTable = "item_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public OdbcDataSourceTests()
        {
            // Rows: I1 metal 5, I2 fibre 7, I3 metal 9.
            Execute($"CREATE TABLE {myTable} (no VARCHAR(10) PRIMARY KEY, descr VARCHAR(30), kind VARCHAR(10), qty INTEGER);" +
                    $"INSERT INTO {myTable} VALUES ('I1', 'Bolt', 'metal', 5), ('I2', 'Rope', 'fibre', 7), ('I3', 'Nail', 'metal', 9);");
        }

        public void Dispose()
        {
            Execute($"DROP TABLE {myTable}");
        }

        private void Execute(string sql)
        {
            using (var connection = new OdbcConnection(myOdbc))
            {
                connection.Open();
                using (var command = new OdbcCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void Lists_tables_and_fields_and_reads_filtered_records()
        {
            var info = new AdoDataSourceInfo("Odbc");
            // The ODBC string is wrapped in an MSDASQL provider string. The info is expected to
            // resolve that to the Odbc provider, so the factory returns an OdbcDataSource.
            info.AdoConnectionString.Value = "Provider=MSDASQL;Extended Properties=\"" + myOdbc + "\"";
            Assert.Equal(DataProviders.Odbc, info.Provider);

            using (var dataSource = JetDataSourceFactory.CreateDataSource(info))
            {
                Assert.IsType<OdbcDataSource>(dataSource);
                dataSource.Open();
                var table = dataSource.Schema.Tables[myTable];
                // Fields are expected in name order, not in the table's column order (no, descr,
                // kind, qty).
                Assert.Equal(new[] { "descr", "kind", "no", "qty" }, table.Fields.Select(field => field.Name));
                Assert.Equal(new[] { "no" }, table.PrimaryKey.ToArray());

                var query = new QueryInfo(QueryTypes.Lookup, myTable, new[] { "no", "qty" });
                // Filtering on kind = metal keeps I1 and I3.
                query.StringFilters.Add("kind", "metal");
                var rows = (object[,])dataSource.ExecuteQuery(query);

                // A two-dimensional array enumerates row by row, so rows [I1, 5] and [I3, 9]
                // flatten to I1, 5, I3, 9.
                Assert.Equal(new object[] { "I1", 5, "I3", 9 }, rows.Cast<object>().ToArray());
            }
        }
    }
}
