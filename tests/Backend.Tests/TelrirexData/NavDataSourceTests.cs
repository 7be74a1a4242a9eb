/*
 * Checks the NAV data sources that JetDataSourceFactory builds and the NAV filter parser. It
 * covers which concrete source each info kind yields, and that a disposed remote client leaves no
 * certificate callback behind. It also covers how NavSqlFilterParser rewrites ranges, dates, date
 * formulas, decimals and times. Smaller checks cover time bytes, batching of array filters for the
 * web service, loading table details from XML, and equality of CFront values. Every parser case
 * goes through one helper that builds a fresh parser per call, so no test shares parser state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using GartaDex;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Nav;
using Telrirex.Data.Nav.CFront;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Nav;
using Xunit;

namespace Backend.Tests.TelrirexData
{
    /// <summary>
    /// The NAV data sources as the factory builds them, and the filter parser the NAV SQL source
    /// uses to turn NAV filters into the filters of its SQL queries. (The SQL Server the NAV SQL
    /// source reads is not available here.)
    /// </summary>
    public class NavDataSourceTests
    {
        /// <summary>
        /// Builds a new parser over a newly made NavDataSourceSchema for each call and parses with
        /// the invariant culture, so dates are read and written month first, as the expected
        /// strings show.
        /// </summary>
        private static string Parse(NavFieldInfo field, string filter)
        {
            var parser = new NavSqlFilterParser(new NavDataSourceSchema());
            return parser.Parse(new NavFilterInfo<string>(field, filter), CultureInfo.InvariantCulture);
        }

        [Fact]
        public void Factory_builds_the_data_source_of_each_kind_of_info()
        {
            var odbc = new AdoDataSourceInfo("Odbc");
            // An ODBC provider string with a PostgreSQL driver; the factory is expected to turn
            // this ADO info into an OdbcDataSource.
            odbc.AdoConnectionString.Value = "Provider=MSDASQL;Extended Properties=\"Driver={PostgreSQL Unicode}\"";

            using (var navSql = JetDataSourceFactory.CreateDataSource(new NavSqlDataSourceInfo("NavSql")))
            using (var navWebService = JetDataSourceFactory.CreateDataSource(new NavWebServiceDataSourceInfo("NavWs")))
            using (var navRemote = JetDataSourceFactory.CreateDataSource(new NavRemoteServiceDataSourceInfo("NavRemote")))
            using (var ado = JetDataSourceFactory.CreateDataSource(odbc))
            {
                Assert.IsType<NavSqlDataSource>(navSql);
                Assert.IsType<NavWebServiceDataSource>(navWebService);
                Assert.IsType<NavRemoteServiceDataSource>(navRemote);
                Assert.IsType<OdbcDataSource>(ado);
            }

            // A null info is rejected with ArgumentNullException rather than giving a null source.
            Assert.Throws<ArgumentNullException>(() => JetDataSourceFactory.CreateDataSource(null));
        }

        [Fact]
        public void A_disposed_remote_client_removes_its_certificate_handler()
        {
            var info = new NavRemoteServiceDataSourceInfo("NavRemote");
            info.Server.Value = "localhost";
            // The client type is a non-public nested type, so it is reached by reflection and
            // built through its constructor that takes the info.
            var clientType = typeof(NavRemoteServiceDataSource).GetNestedType("NavRemoteServiceClient", BindingFlags.NonPublic);
            var client = (IDisposable)Activator.CreateInstance(clientType, info);

            // The reliable-session channel cannot be built on this runtime, so teardown throws here.
            client.Dispose();

            // With no callback registered the property is null, so an empty list is used instead;
            // the test passes only if no remaining handler has the client as its target.
            Assert.DoesNotContain(ServicePointManager.ServerCertificateValidationCallback?.GetInvocationList() ?? new Delegate[0],
                handler => ReferenceEquals(handler.Target, client));
        }

        [Fact]
        public void Parses_ranges_alternatives_and_closing_dates()
        {
            Assert.Equal("10000..20000|30000", Parse(new NavFieldInfo(1, "No.", NavFieldType.Code, 20), "10000..20000|30000"));
            // Two-digit years are widened: 01/01/25 becomes 01/01/2025 and 12/31/25 becomes
            // 12/31/2025.
            Assert.Equal("01/01/2025..12/31/2025", Parse(new NavFieldInfo(2, "Posting Date", NavFieldType.Date), "01/01/25..12/31/25"));
            // The C prefix of a closing date is kept while its year is widened the same way.
            Assert.Equal("..C12/31/2025", Parse(new NavFieldInfo(2, "Posting Date", NavFieldType.Date), "..C12/31/25"));
        }

        [Fact]
        public void Stores_date_formulas_with_unit_codes_and_reads_WD_as_one_unit()
        {
            var formula = new NavFieldInfo(3, "Due Date Calculation", NavFieldType.DateFormula);

            // Letter units of the formula come out as single control characters; the expected
            // strings are compared as they stand.
            Assert.Equal("\u0001\u0005+1\u0002", Parse(formula, "CM+1D"));
            // 1WD gives the number followed by one code character, so WD is not split into two
            // units.
            Assert.Equal("1\u0003", Parse(formula, "1WD"));
        }

        [Fact]
        public void Rejects_a_decimal_beyond_the_NAV_range()
        {
            var amount = new NavFieldInfo(4, "Amount", NavFieldType.Decimal);

            Assert.Equal("<5&>1", Parse(amount, "<5&>1"));
            // The 16-digit value 1000000000000000 is refused with InvalidFilterException, while
            // the comparison filter above passes unchanged.
            Assert.Throws<InvalidFilterException>(() => Parse(amount, "1000000000000000"));
        }

        [Fact]
        public void Keeps_a_time_range_without_end_as_an_open_range()
        {
            var time = new NavFieldInfo(5, "Starting Time", NavFieldType.Time);

            // An open-ended range must not be turned into an alternative list, so no | may appear
            // in the result.
            Assert.DoesNotContain("|", Parse(time, "10:00:00.."));
        }

        [Fact]
        public void Reads_a_blank_time_literal_as_the_empty_filter()
        {
            // Four zero bytes are read as a blank time and returned as two single quotes.
            Assert.Equal("''", NavByteConverter.GetTimeFromBytes(new byte[4]));
        }

        [Fact]
        public void Sends_a_long_first_value_of_an_array_filter_alone()
        {
            var longValue = new string('A', 300);
            var filter = new NavFilterInfo<string[]>(new NavFieldInfo(1, "No.", NavFieldType.Code, 20), new[] { longValue, "B" });

            // Each step of the iterator yields a batch of filters; taking the first filter's value
            // per batch shows two batches, the 300-character value alone and then B.
            var values = new NavWebServiceArrayFilterIterator(new[] { filter }).Select(filters => filters[0].Value).ToList();

            Assert.Equal(new[] { longValue, "B" }, values);
        }

        [Fact]
        public void Loads_table_details_of_an_unversioned_document()
        {
            var xml = "<tables><table number=\"18\" name=\"Customer\" /></tables>";

            var objects = NavObjects.Load(XmlReader.Create(new StringReader(xml)));

            // The root has no version attribute, and the table is still found by its name.
            Assert.True(objects.TableDetailsDictionary.TryFindTable("Customer", out _));
        }

        [Fact]
        public void CFront_values_with_the_same_bytes_are_equal_and_hash_alike()
        {
            var first = new NavisionValue { Bytes = new byte[] { 65, 66, 0 }, FieldType = NavisionFieldType.Code };
            var second = new NavisionValue { Bytes = new byte[] { 65, 66, 0 }, FieldType = NavisionFieldType.Code };

            // Separate arrays with the same content make the values equal, so equality compares
            // bytes, not array references.
            Assert.True(first == second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            // The hash must also match after the cast to NavisionCode.
            Assert.Equal(((NavisionCode)first).GetHashCode(), ((NavisionCode)second).GetHashCode());
        }

        [Fact]
        public void CFront_boolean_is_not_equal_to_null_or_another_type()
        {
            var value = new NavisionBoolean(true);

            Assert.False(value.Equals(null));
            // A boxed bool with the same truth value is still of a different type and must not be
            // equal.
            Assert.False(value.Equals(true));
        }
    }
}
