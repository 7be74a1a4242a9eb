using System;
using System.Data.Odbc;
using System.Linq;
using Telrirex.Browser.ViewModels;
using Telrirex.Data.Shared.Ado;
using Telrirex.Framework;
using Xunit;

namespace Backend.Tests.Browser
{
    /// <summary>
    /// Runs against the PostgreSQL server that CI starts, through unixODBC (see 040's ODBC tests).
    /// </summary>
    public class BrowserTests : IDisposable
    {
        private readonly string myOdbc = Environment.GetEnvironmentVariable("TELRIREX_TEST_ODBC")
            ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=telrirex_test;Uid=telrirex;Pwd=telrirex";

        private readonly string myTable = "browse_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public BrowserTests()
        {
            Execute($"CREATE TABLE {myTable} (no VARCHAR(10) PRIMARY KEY, descr VARCHAR(30), qty INTEGER);" +
                    $"INSERT INTO {myTable} VALUES ('I1', 'Bolt', 5), ('I2', 'Rope', 7);");
        }

        public void Dispose()
        {
            DataSourceManager.Instance.CloseAll();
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
        public void Browser_lists_the_tables_of_a_data_source_and_the_fields_of_a_table()
        {
            var info = new AdoDataSourceInfo("Browse " + myTable);
            info.AdoConnectionString.Value = "Provider=MSDASQL;Extended Properties=\"" + myOdbc + "\"";
            JetDataSourceSettings.DataSources.Add(info);
            JetDataSourceSettings.DataSources.SetDefault(info.Name);

            var schemaSet = new SchemaSetViewModel(info, null);
            var table = schemaSet.Tables.Single(t => t.Name == myTable);

            Assert.Equal(new[] { "descr", "no", "qty" }, table.Fields.Select(field => field.Name));
        }
    }
}
