/*
 * Runs SqliteDataSource against a throwaway SQLite file seeded with three customers. It checks
 * schema reading, filtered lookups, sums and counts, favourites, cache tables, link filters,
 * connection handling, query unions and generated SQL. The constructor writes the file before each
 * test and Dispose removes it, so each test starts from the same rows: C1 Ann Paris 10, C2 Bob
 * Oslo 20, C3 Cid Paris 30. Tests either open the data source through Open or work on the file
 * directly with SqliteConnection and the adapter. Some add their own tables before opening the
 * source so its schema sees them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using GartaDex;
using Microsoft.Data.Sqlite;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Local;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Xunit;

namespace Backend.Tests.TelrirexData
{
    public class SqliteDataSourceTests : IDisposable
    {
        /// <summary>
        /// A unique name per test class instance keeps tests from sharing or overwriting a database
        /// file.
        /// </summary>
        private readonly string myPath = Path.Combine(Path.GetTempPath(), "telrirex-data-" + Guid.NewGuid().ToString("N") + ".db");

        public SqliteDataSourceTests()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Creates Customer with No as primary key and inserts the three rows in one
                // command text holding two statements.
                command.CommandText =
                    "CREATE TABLE Customer (No TEXT PRIMARY KEY, Name TEXT, City TEXT, Balance NUMERIC);" +
                    "INSERT INTO Customer VALUES ('C1', 'Ann', 'Paris', 10), ('C2', 'Bob', 'Oslo', 20), ('C3', 'Cid', 'Paris', 30);";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Pooled connections can keep the file open after their owners are disposed; clearing
            // the pools first lets File.Delete remove it.
            SqliteConnection.ClearAllPools();
            File.Delete(myPath);
        }

        /// <summary>
        /// Returns an opened data source over the test file; callers dispose it to close it.
        /// </summary>
        internal SqliteDataSource Open()
        {
            var info = new AdoDataSourceInfo("Local");
            info.AdoConnectionString.Value = "Data Source=" + myPath;
            var dataSource = new SqliteDataSource(info, string.Empty);
            dataSource.Open();
            return dataSource;
        }

        [Fact]
        public void Lists_tables_and_fields_and_reads_filtered_records()
        {
            using (var dataSource = Open())
            {
                var table = dataSource.Schema.Tables["Customer"];
                // Fields are listed in name order, not in the column order of CREATE TABLE (No,
                // Name, City, Balance).
                Assert.Equal(new[] { "Balance", "City", "Name", "No" }, table.Fields.Select(field => field.Name));
                Assert.Equal(new[] { "No" }, table.PrimaryKey.ToArray());

                var query = new QueryInfo(QueryTypes.Lookup, "Customer", new[] { "No", "Name" });
                query.StringFilters.Add("City", "Paris");
                // The result is a two-dimensional array with one row per record and one column per
                // selected field.
                var rows = (object[,])dataSource.ExecuteQuery(query);

                Assert.Equal(2, rows.GetLength(0));
                // Cast flattens the array row by row, so the two Paris customers give C1, Ann, C3,
                // Cid; Bob in Oslo is left out.
                Assert.Equal(new object[] { "C1", "Ann", "C3", "Cid" }, rows.Cast<object>().ToArray());
            }
        }

        [Fact]
        public void Sums_and_counts_only_the_records_the_filter_keeps()
        {
            using (var dataSource = Open())
            {
                var sum = new QueryInfo(QueryTypes.Sum, "Customer", "Balance");
                // The range C2..C3 includes both ends: 20 + 30 = 50, returned as a double.
                sum.StringFilters.Add("No", "C2..C3");
                var count = new QueryInfo(QueryTypes.Count, "Customer");
                // <>Bob drops C2, leaving 2 of the 3 customers, returned as an int.
                count.StringFilters.Add("Name", "<>Bob");

                Assert.Equal(50d, dataSource.ExecuteQuery(sum));
                Assert.Equal(2, dataSource.ExecuteQuery(count));
            }
        }

        [Fact]
        public void Unmarking_the_last_favourite_field_keeps_the_table_a_favourite()
        {
            using (var dataSource = Open())
            {
                var table = dataSource.Schema.Tables["Customer"];
                table.IsFavorite = true;
                table.Fields["Name"].IsFavorite = true;
                // Marking and then unmarking a field returns it to not favourite; the table's own
                // mark must survive that.
                table.Fields["Name"].IsFavorite = false;

                Assert.True(dataSource.IsFavorite(table));
            }
        }

        [Fact]
        public void A_cache_table_stores_a_missing_number_as_zero()
        {
            using (var dataSource = Open())
            {
                // Creates Item with No as key and writes two rows, the second with a null Qty; the
                // data source is disposed before the file is read back.
                dataSource.CreateTable("Item", new[] { new FieldInfo("No", (int)OleDbType.VarChar), new FieldInfo("Qty", (int)OleDbType.Integer) },
                    new[] { "No" }, new FieldCollection[0], new object[,] { { "I1", 5 }, { "I2", null } });
            }

            // A separate connection reads the stored values, so the check does not go through the
            // data source's own reading.
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // ORDER BY No puts I1 before I2, so the first value read is 5 and the second is
                // what was stored for the null.
                command.CommandText = "SELECT Qty FROM Item ORDER BY No";
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(5L, reader.GetInt64(0));
                    Assert.True(reader.Read());
                    // The null Qty was stored as 0, not as NULL.
                    Assert.Equal(0L, reader.GetInt64(0));
                }
            }
        }

        [Fact]
        public void A_second_update_does_not_run_the_written_rows_again()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                // The insert command has no parameters, so each row it runs for writes the same
                // fixed C4 row.
                var adapter = new SqliteDataAdapter("SELECT No, Name FROM Customer", connection)
                {
                    InsertCommand = new SqliteCommand("INSERT INTO Customer (No, Name) VALUES ('C4', 'Dee')", connection)
                };
                var table = new DataTable("Customer");
                table.Columns.Add("No");
                table.Columns.Add("Name");
                table.Rows.Add("C4", "Dee");

                // The first update writes the one added row; the second reports 0 because that row
                // is no longer pending.
                Assert.Equal(1, adapter.Update(table));
                Assert.Equal(0, adapter.Update(table));
            }
        }

        [Fact]
        public void Update_writes_the_values_of_each_added_row()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                var insert = new SqliteCommand("INSERT INTO Customer (No, Name) VALUES (@No, @Name)", connection);
                // SourceColumn binds each parameter to the column of the same name, so each row
                // supplies its own values.
                insert.Parameters.Add(new SqliteParameter { ParameterName = "@No", SourceColumn = "No" });
                insert.Parameters.Add(new SqliteParameter { ParameterName = "@Name", SourceColumn = "Name" });
                var adapter = new SqliteDataAdapter("SELECT No, Name FROM Customer", connection) { InsertCommand = insert };
                var table = new DataTable("Customer");
                table.Columns.Add("No");
                table.Columns.Add("Name");
                table.Rows.Add("C4", "Dee");
                table.Rows.Add("C5", "Eve");

                // Two added rows give two inserts.
                Assert.Equal(2, adapter.Update(table));

                var read = new DataTable();
                // Reads back only the new keys, ordered, so the flattened rows compare in a fixed
                // order.
                new SqliteDataAdapter("SELECT No, Name FROM Customer WHERE No IN ('C4', 'C5') ORDER BY No", connection).Fill(read);
                Assert.Equal(new object[] { "C4", "Dee", "C5", "Eve" }, read.Rows.Cast<DataRow>().SelectMany(row => row.ItemArray).ToArray());
            }
        }

        [Fact]
        public void A_nested_link_filter_that_matches_blanks_keeps_its_filters_in_every_subquery()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Entry and Line are created in the same file before the data source opens, so its
                // schema includes them.
                command.CommandText =
                    "CREATE TABLE Entry (No TEXT PRIMARY KEY, CustNo TEXT, Kind TEXT);" +
                    "CREATE TABLE Line (EntryNo TEXT, Code TEXT, Grade TEXT);" +
                    "INSERT INTO Entry VALUES ('E1', 'C1', 'B');" +
                    "INSERT INTO Line VALUES ('E1', 'X', '9');";
                command.ExecuteNonQuery();
            }

            using (var dataSource = Open())
            {
                // The inner filter links EntryNo to No and asks for code X and grade 2; both
                // levels match blanks.
                var lines = new LinkFilterInfo { LinkTable = "Line", MatchesBlanks = true };
                lines.Links.Add("EntryNo", "No");
                lines.StringFilters.Add("Code", "X");
                lines.StringFilters.Add("Grade", "2");
                // The outer filter links CustNo to the customer's No and asks for kind A, with the
                // line filter nested under it.
                var entries = new LinkFilterInfo { LinkTable = "Entry", MatchesBlanks = true };
                entries.Links.Add("CustNo", "No");
                entries.StringFilters.Add("Kind", "A");
                entries.NestedLinks.Add(lines);
                var query = new QueryInfo(QueryTypes.Lookup, "Customer", new[] { "No" });
                query.LinkFilters.Add(entries);

                // C1's only entry is not of kind A, and that entry has a line of code X but
                // none of grade 2, so C1 passes the blank branch like the customers without
                // entries.
                var rows = (object[,])dataSource.ExecuteQuery(query);

                // The query does not fix a row order, so the keys are sorted before comparing; all
                // three customers are expected.
                Assert.Equal(new object[] { "C1", "C2", "C3" }, rows.Cast<object>().OrderBy(no => no).ToArray());
            }
        }

        [Fact]
        public void A_nested_link_filter_without_links_or_fields_is_left_out()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Only C1 has an entry.
                command.CommandText =
                    "CREATE TABLE Entry (No TEXT PRIMARY KEY, CustNo TEXT);" +
                    "INSERT INTO Entry VALUES ('E1', 'C1');";
                command.ExecuteNonQuery();
            }

            using (var dataSource = Open())
            {
                var entries = new LinkFilterInfo { LinkTable = "Entry" };
                entries.Links.Add("CustNo", "No");
                // A nested filter with no links and no field filters; it must be skipped rather
                // than narrowing the query.
                entries.NestedLinks.Add(new LinkFilterInfo { LinkTable = "Entry" });
                var query = new QueryInfo(QueryTypes.Lookup, "Customer", new[] { "No" });
                query.LinkFilters.Add(entries);

                var rows = (object[,])dataSource.ExecuteQuery(query);

                // With the empty nested filter left out, the outer link keeps only the customers
                // that have an entry, here C1.
                Assert.Equal(new object[] { "C1" }, rows.Cast<object>().ToArray());
            }
        }

        [Fact]
        public void Reads_share_one_connection_and_close_releases_the_ones_read_while_closed()
        {
            var info = new AdoDataSourceInfo("Local");
            info.AdoConnectionString.Value = "Data Source=" + myPath;
            using (var dataSource = new SqliteDataSource(info, string.Empty))
            {
                // The schema is read before Open is called; the four fields are No, Name, City and
                // Balance.
                Assert.Equal(4, dataSource.Schema.Tables["Customer"].Fields.Count);
                // Close must release the connection that the schema read opened while the source
                // was closed.
                dataSource.Close();
                Assert.Empty(dataSource.SqliteConnections);

                dataSource.Open();
                dataSource.ExecuteQuery(new QueryInfo(QueryTypes.Count, "Customer"));
                dataSource.ExecuteQuery(new QueryInfo(QueryTypes.Count, "Customer"));
                // Two queries after Open share one connection instead of opening one each.
                Assert.Single(dataSource.SqliteConnections);
            }
        }

        [Fact]
        public void Lookups_before_and_after_a_field_query_are_unioned_for_the_cache()
        {
            // The comparer given to the union orders two filters by ordinal string comparison and
            // always returns true.
            var union = new QueryUnion(1000, (string table, string field, string filter1, string filter2, out int result) =>
            {
                result = string.CompareOrdinal(filter1, filter2);
                return true;
            });
            var paris = new QueryInfo(QueryTypes.Lookup, "Customer", new[] { "Name" });
            paris.StringFilters.Add("City", "Paris");
            var oslo = new QueryInfo(QueryTypes.Lookup, "Customer", new[] { "Name" });
            oslo.StringFilters.Add("City", "Oslo");

            union.Add("Customer", paris);
            // A TableFields query added between the two lookups; it must not split them into
            // separate results.
            union.Add("Customer", new QueryInfo(QueryTypes.TableFields, new RecordKey("Local", string.Empty, "Customer"), "Balance"));
            union.Add("Customer", oslo);

            // Single asserts that the two lookups became one query with one string filter.
            var filter = union.GetResults().Single().StringFilters.Cast<StringFilterPair>().Single();
            Assert.Equal("City", filter.Field);
            Assert.Contains("Paris", filter.Value);
            // That City filter holds both values, so the cached result covers the Paris and the
            // Oslo customers.
            Assert.Contains("Oslo", filter.Value);
        }

        [Fact]
        public void Grouped_and_joined_queries_build_sql_the_database_accepts()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Entry gives C1 two amounts (5 and 7) and C2 one (1); Address puts C1 in Rome and
                // C2 and C3 in Paris.
                command.CommandText =
                    "CREATE TABLE Entry (No TEXT PRIMARY KEY, CustNo TEXT, Amount NUMERIC);" +
                    "INSERT INTO Entry VALUES ('E1', 'C1', 5), ('E2', 'C1', 7), ('E3', 'C2', 1);" +
                    "CREATE TABLE Address (CustNo TEXT, City TEXT);" +
                    "INSERT INTO Address VALUES ('C1', 'Rome'), ('C2', 'Paris'), ('C3', 'Paris');";
                command.ExecuteNonQuery();
            }

            using (var dataSource = Open())
            {
                // A selected link field and a Sum sort on another field give a GROUP BY.
                var entries = new LinkFilterInfo { LinkTable = "Entry", IsInclusive = true };
                entries.Links.Add("CustNo", "No");
                // EntrySum sums Amount per customer; IsInclusive keeps customers with no entries,
                // whose sum is null.
                entries.Fields.Add(new SpecialFieldInfo("EntrySum", "Amount", SpecialFieldType.Sum));
                var grouped = new QueryInfo(QueryTypes.Lookup, "Customer", new[] { "No", "EntrySum" });
                grouped.LinkFilters.Add(entries);
                // Summing Balance per customer gives each one's own balance, 10, 20 and 30, which
                // matches the C1, C2, C3 order below.
                grouped.SortFields.Add("Balance", SortTypes.Sum);

                // City is a column of both joined tables.
                var join = new TableJoin("Customer", "Address");
                // Joins each customer to its address rows by No = CustNo.
                join.FieldLinks.Add(new FieldLink("No", "CustNo"));
                var count = new QueryInfo(QueryTypes.Count, "Customer");
                count.JoinTables.Add(join);
                // City is left unqualified: only Customer.City matches Oslo (C2), while C2's
                // address is in Paris.
                count.ArrayFilters.Add("City", new[] { "Oslo" });

                // C1 sums 5 + 7 = 12 and C2 gives 1, both read back as long; C3 has no entries and
                // gets null.
                Assert.Equal(new object[] { "C1", 12L, "C2", 1L, "C3", null }, ((object[,])dataSource.ExecuteQuery(grouped)).Cast<object>().ToArray());
                // A count of 1 shows the City filter was applied to Customer.City; on Address.City
                // no row is in Oslo and the count would be 0.
                Assert.Equal(1, dataSource.ExecuteQuery(count));
            }
        }
    }
}
