/*
 * Runs NL and NF function queries against a SQLite test database and checks the generated queries'
 * tables and fields. An NL call with an empty field returns a record key, which an NF call then
 * turns back into a name. A helper reads the table and first field that each GL "what" argument
 * selects.
 */
using System;
using Backend.Tests.TelrirexData;
using Telrirex.Functions;
using Xunit;

namespace Backend.Tests.FunctionsPart
{
    public class FunctionQueryTests
    {
        [Fact]
        public void NL_and_NF_functions_run_their_queries_on_a_data_source()
        {
            // The fixture class is created directly and disposed in finally, so its database is
            // removed even when an assertion fails.
            var database = new SqliteDataSourceTests();
            try
            {
                using (var dataSource = database.Open())
                {
                    // "Rows" with a field/value filter (City = Paris) returns every matching Name
                    // as an array.
                    var rows = new NLFunction(new object[] { "Rows", "Customer", "Name", "City", "Paris" });
                    var last = new NLFunction(new object[] { "Last", "Customer", "Name" });
                    // An empty field makes "Last" return the record's key instead of a field
                    // value.
                    var lastKey = new NLFunction(new object[] { "Last", "Customer", "" });

                    Assert.Equal(new object[] { "Ann", "Cid" }, (object[])dataSource.ExecuteQuery(rows.QueryInfo));
                    Assert.Equal("Cid", dataSource.ExecuteQuery(last.QueryInfo));
                    string key = (string)dataSource.ExecuteQuery(lastKey.QueryInfo);
                    // NF looks up the Name field of the record with that key, closing the loop
                    // back to "Cid".
                    Assert.Equal("Cid", dataSource.ExecuteQuery(new NFFunction(new object[] { key, "Name" }).QueryInfo));
                }
            }
            finally
            {
                database.Dispose();
            }
        }

        [Fact]
        public void NL_lookup_headers_skip_a_blank_field_and_keep_the_later_ones()
        {
            // The blank middle field gives no header, and "City" after it is kept.
            var lookup = new NLFunction(new object[] { "Lookup", "Customer", new object[] { "Name", "", "City" } });

            Assert.Equal(new[] { "Name", "City" }, lookup.LookupHeaders);
        }

        [Fact]
        public void GL_what_picks_the_entry_table_and_amount_field()
        {
            // The account is "1000", two empty arguments, then the view; only the table and first
            // field of the query are returned.
            Func<string, string, (string, string)> gl = (what, view) =>
            {
                var query = new NavGLFunction(new object[] { what, "1000", "", "", view }).QueryInfo;
                return (query.Table, query.Fields[0]);
            };

            Assert.Equal(("17", "17"), gl("Balance", ""));
            Assert.Equal(("17", "53"), gl("Debits", ""));
            Assert.Equal(("17", "54"), gl("Credits", ""));
            Assert.Equal(("96", "7"), gl("Budget", ""));
            // With a view, Budget reads a different table and field than without one.
            Assert.Equal(("366", "11"), gl("Budget", "VIEW1"));
            // "Net" is not an accepted what argument.
            Assert.Throws<GartaDex.InvalidWhatArgumentException>(() => gl("Net", ""));
        }
    }
}
