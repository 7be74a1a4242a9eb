/*
 * Runs the cloud-connector data source end to end against a local server on loopback. The Server
 * fixture writes a SQLite file with Customer and Item tables, makes a one-day self-signed
 * certificate with openssl, points gRPC's default roots at it and starts the server. The tests
 * then open either a factory-built data source or a raw connection against the server's port. One
 * fixture is shared by all tests of the class and deletes its folder when disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GartaDex;
using Microsoft.Data.Sqlite;
using SelviZa.Stelvio.Reporting.GrpcClient;
using Telrirex.Data;
using Telrirex.Data.Shared.CloudConnector;
using Telrirex.Functions;
using Xunit;

namespace Backend.Tests.TelrirexData
{
    /// <summary>
    /// The cloud-connector data source, built by the factory from its settings, against the
    /// connector stand-in on loopback: it signs in through the sign-in stand-in, and its
    /// statements reach the server's SQLite file through the gRPC provider.
    /// </summary>
    public sealed class CloudConnectorDataSourceTests : IClassFixture<CloudConnectorDataSourceTests.Server>
    {
        private readonly Server myServer;

        public CloudConnectorDataSourceTests(Server server)
        {
            myServer = server;
        }

        /// <summary>
        /// One server for the process: the sign-in client is made once, for the first host and port.
        /// </summary>
        public sealed class Server : IDisposable
        {
            /// <summary>
            /// Each fixture gets a fresh folder under the temp path, so separate runs never share
            /// the database or the certificate files.
            /// </summary>
            private readonly string myFolder = Path.Combine(Path.GetTempPath(), "cc-" + Guid.NewGuid().ToString("N"));
            private readonly global::CloudConnectorServer.CloudConnectorServer myServer;

            public Server()
            {
                Directory.CreateDirectory(myFolder);
                var database = Path.Combine(myFolder, "data.db");
                using (var connection = new SqliteConnection("Data Source=" + database))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    // Two of the four customers share a city, which the filter tests rely on. The
                    // doubled quote is SQL's escape for an apostrophe and gives the quoted-name
                    // filter a row to find.
                    command.CommandText =
                        "CREATE TABLE Customer (No TEXT PRIMARY KEY, Name TEXT, City TEXT, Balance NUMERIC);" +
                        "INSERT INTO Customer VALUES ('C10', 'Lumen SARL', 'Lyon', 1250.5), ('C20', 'Brandt GmbH', 'Bremen', 80), ('C30', 'Vigne & Fils', 'Lyon', 310), ('C40', 'O''Neill Ltd', 'Cork', 0);" +
                        "CREATE TABLE Item (Code TEXT, Description TEXT);";
                    command.ExecuteNonQuery();
                }

                var certificate = Path.Combine(myFolder, "server.pem");
                var key = Path.Combine(myFolder, "server.key");
                // The certificate names localhost in both its CN and its subjectAltName, matching
                // the host the client connects to. The -nodes option leaves the key unencrypted so
                // the server can load it.
                using (var process = Process.Start(new ProcessStartInfo("openssl",
                    $"req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -addext subjectAltName=DNS:localhost -keyout \"{key}\" -out \"{certificate}\"")
                    { UseShellExecute = false, RedirectStandardError = true }))
                {
                    // Reading standard error to the end before WaitForExit keeps openssl from
                    // blocking on a full pipe.
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }

                // The client trusts the stand-in's certificate as the README has it: through gRPC's default roots.
                Environment.SetEnvironmentVariable("GRPC_DEFAULT_SSL_ROOTS_FILE_PATH", certificate);
                // Port 0 lets the server take any free port, which Open and Connect then read back
                // through Port. The roots variable is set before the server starts and before any
                // test connects.
                myServer = global::CloudConnectorServer.CloudConnectorServer.Start(database, 0, File.ReadAllText(certificate), File.ReadAllText(key));
            }

            internal IJetDataSource Open()
            {
                var info = new CloudConnectorDataSourceInfo("Cloud");
                info.HostName.Value = "localhost";
                info.PortNumber.Value = myServer.Port.ToString();
                var dataSource = JetDataSourceFactory.CreateDataSource(info);
                dataSource.Open();
                return dataSource;
            }

            internal CloudConnectorConnection Connect()
            {
                var connection = new CloudConnectorConnection(new CloudConnectorConnectionStringBuilder { Host = "localhost", Port = myServer.Port.ToString(), Authenticate = true }.ConnectionString);
                connection.Open();
                return connection;
            }

            public void Dispose()
            {
                myServer.Dispose();
                // Clearing the SQLite pools releases pooled handles on the database file, which
                // could otherwise block deleting the folder.
                SqliteConnection.ClearAllPools();
                Directory.Delete(myFolder, true);
            }
        }

        /// <summary>
        /// Runs an NL function with these arguments as a query on the data source. The tests use
        /// the first argument to choose Rows, First, Count or Last.
        /// </summary>
        private static object NL(IJetDataSource dataSource, params object[] args) => dataSource.ExecuteQuery(new NLFunction(args).QueryInfo);

        [Fact]
        public void Lists_tables_and_fields_and_reads_records_by_text_filter_and_by_key()
        {
            using (var dataSource = myServer.Open())
            {
                Assert.Equal(new[] { "Customer", "Item" }, dataSource.Schema.Tables.Select(table => table.Name).OrderBy(name => name));
                var customer = dataSource.Schema.Tables["Customer"];
                // Fields come back sorted by name and include row_id, a column the CREATE TABLE
                // above doesn't declare.
                Assert.Equal(new[] { "Balance", "City", "Name", "No", "row_id" }, customer.Fields.Select(field => field.Name));

                // Rows returns the Name field of every record whose City is Lyon, which gives two
                // customers.
                Assert.Equal(new object[] { "Lumen SARL", "Vigne & Fils" }, (object[])NL(dataSource, "Rows", "Customer", "Name", "City", "Lyon"));
                Assert.Equal("Lumen SARL", NL(dataSource, "First", "Customer", "Name", "City", "Lyon"));
                // With an empty field, Count counts matching records, and the filter value
                // containing an apostrophe matches exactly one.
                Assert.Equal(1, NL(dataSource, "Count", "Customer", "", "Name", "O'Neill Ltd"));

                // Last with no field returns a record key, which NF then uses to read the Name of
                // the last customer in Lyon.
                var key = NL(dataSource, "Last", "Customer", "", "City", "Lyon");
                Assert.Equal("Vigne & Fils", dataSource.ExecuteQuery(new NFFunction(new[] { key, "Name" }).QueryInfo));
            }
        }

        [Fact]
        public void An_unknown_table_is_refused_and_the_source_keeps_answering()
        {
            using (var dataSource = myServer.Open())
            {
                // The table Vendor isn't in the schema, so the query throws, and the next query on
                // the same source must still answer.
                Assert.Throws<InvalidTableException>(() => NL(dataSource, "Rows", "Vendor", "Name"));
                Assert.Equal("Brandt GmbH", NL(dataSource, "First", "Customer", "Name", "City", "Bremen"));
            }
        }

        [Fact]
        public void A_schema_collection_the_server_refuses_fails_instead_of_giving_an_empty_table()
        {
            using (var connection = myServer.Connect())
            {
                // The server's refusal text must surface in the exception instead of being turned
                // into an empty schema table.
                var error = Assert.ThrowsAny<Exception>(() => connection.GetSchema("Vendors"));
                Assert.Contains("'Vendors' is not supported", error.ToString());
            }
        }
    }
}
