using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using SelviZa.Stelvio.Reporting.Common.Ado;
using SelviZa.Stelvio.Reporting.GrpcClient;
using Xunit;

namespace Backend.Tests.SelviZa
{
    /// <summary>
    /// The cloud-connector ADO.NET provider against the loopback DataAccess server stand-in,
    /// which serves a SQLite database over TLS.
    /// </summary>
    public sealed class CloudConnectorConnectionTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cc-" + Guid.NewGuid().ToString("N"));
        private readonly global::CloudConnectorServer.CloudConnectorServer _server;

        public CloudConnectorConnectionTests()
        {
            Directory.CreateDirectory(_folder);
            var database = Path.Combine(_folder, "data.db");
            using (var connection = new SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, Balance REAL);" +
                                          "INSERT INTO Customers VALUES (1, 'Ann', 12.5), (2, 'Bob', NULL), (3, 'Cy', 7);";
                    command.ExecuteNonQuery();
                }
            }

            // A self-signed certificate for localhost, which the client trusts through TrustStore.
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -addext subjectAltName=DNS:localhost -keyout \"{Key}\" -out \"{Certificate}\"");
            _server = global::CloudConnectorServer.CloudConnectorServer.Start(database, 0, File.ReadAllText(Certificate), File.ReadAllText(Key));
        }

        private string Certificate => Path.Combine(_folder, "server.pem");
        private string Key => Path.Combine(_folder, "server.key");
        private string ConnectionString => $"Host=localhost;Port={_server.Port};TrustStore={Certificate};Authenticate=false";

        [Fact]
        public void OpensListsTablesAndRunsAParameterizedQuery()
        {
            using (var connection = new CloudConnectorConnection(ConnectionString))
            {
                connection.Open();
                Assert.Equal(ConnectionState.Open, connection.State);

                var views = connection.GetSchema("Views");
                Assert.Contains("Customers", views.Rows.Cast<DataRow>().Select(r => (string)r["TABLE_NAME"]));

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT Id, Name, Balance FROM Customers WHERE Id >= @min ORDER BY Id";
                    command.Parameters.Add(new CloudConnectorDbParameter { ParameterName = "@min", Value = 2 });
                    var table = new DataTable();
                    new CloudConnectorDataAdapter(command).Fill(table);

                    Assert.Equal(new object[] { 2L, 3L }, table.Rows.Cast<DataRow>().Select(r => r["Id"]).ToArray());
                    Assert.Equal("Bob", table.Rows[0]["Name"]);
                    Assert.Equal(DBNull.Value, table.Rows[0]["Balance"]);
                    Assert.Equal(7.0, table.Rows[1]["Balance"]);
                }
            }
        }

        [Fact]
        public void AFailingQueryReportsTheServersError()
        {
            using (var connection = new CloudConnectorConnection(ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Missing";
                    var error = Assert.ThrowsAny<Exception>(() => command.ExecuteReader());
                    Assert.Contains("no such table: Missing", error.Message);
                }
            }
        }

        public void Dispose()
        {
            _server?.Dispose();
            Directory.Delete(_folder, true);
        }

        private static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
