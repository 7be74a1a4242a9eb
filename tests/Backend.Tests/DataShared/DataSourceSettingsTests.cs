/*
 * Each test works on one data source info type. The XML serializer must keep a password out of the
 * document yet restore the connection string in full. A clone must match its source while holding
 * settings of its own. Equality and hashing ignore case, and PropertyChanged fires only once the
 * new value can be read. A non-public page-size upgrade is reached through reflection.
 */
using System.Linq;
using System.Reflection;
using GartaDex;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Nav;
using Xunit;

namespace Backend.Tests.DataShared
{
    public class DataSourceSettingsTests
    {
        [Fact]
        public void Odbc_source_is_written_with_its_password_protected_and_read_back()
        {
            var info = new AdoDataSourceInfo("Sales");
            // The password sits inside the connection string itself, so the serializer has to find
            // and protect it there and not only in a separate field.
            info.AdoConnectionString.Value = "Driver={SQLite3 ODBC Driver};Database=sales.db;Uid=ann;Pwd=s3cret";
            var serializer = new DataSourceInfoXmlSerializer();

            var document = serializer.SerializeDataSources(new[] { info }, "Sales");
            var loaded = (AdoDataSourceInfo)serializer.DeserializeDataSources(document).Single();

            // This searches the raw OuterXml, so any form that leaves the password text readable
            // anywhere in the document fails.
            Assert.DoesNotContain("s3cret", document.OuterXml);
            Assert.Equal("Sales", loaded.Name);
            Assert.Equal(info.AdoConnectionString.Value, loaded.AdoConnectionString.Value);
        }

        [Fact]
        public void Web_service_source_clone_keeps_request_duration_and_table_filter()
        {
            // The settings are assigned as plain values and read back through Value.
            var info = new NavWebServiceDataSourceInfo("Sales") { MaxRequestDuration = 300, TableListFilter = TableListFilter.Tables };

            var clone = (NavWebServiceDataSourceInfo)info.Clone("Sales");

            // Equality is checked first, and then the two settings are checked one by one as well.
            Assert.Equal(info, clone);
            Assert.Equal(300, clone.MaxRequestDuration.Value);
            Assert.Equal(TableListFilter.Tables, clone.TableListFilter.Value);
        }

        [Fact]
        public void Remote_service_source_clone_edits_leave_the_original_alone()
        {
            var info = new GpRemoteServiceDataSourceInfo("Sales");
            info.Port.Value = 8443;

            var clone = (GpRemoteServiceDataSourceInfo)info.Clone("Sales");
            // The original keeps 8443, so the clone holds its own Port setting rather than sharing
            // the original's.
            clone.Port.Value = 9443;

            Assert.Equal(8443, info.Port.Value);
            Assert.Equal(9443, clone.Port.Value);
        }

        [Fact]
        public void Cloud_source_stored_page_size_of_1000_upgrades_to_10()
        {
            var info = new NavWebServiceDataSourceInfo("Sales", type: DataSourceType.BusinessCentralWebServicesCloud);
            // GetMethod returns null if the name or the binding flags stop matching, and the test
            // then fails at Invoke.
            var upgrade = typeof(NavWebServiceDataSourceInfo).GetMethod("UpgradePageSize", BindingFlags.NonPublic | BindingFlags.Instance);

            // Invoke returns the result boxed, so it is compared with the double 10.0: a stored
            // 1000 on a Business Central cloud source reads back as 10.
            Assert.Equal(10.0, upgrade.Invoke(info, new object[] { 1000.0 }));
        }

        [Fact]
        public void Sql_sources_equal_but_for_server_case_hash_alike()
        {
            var first = new NavSqlDataSourceInfo("Sales") { Server = "SQL01", Database = "Cronus" };
            var second = new NavSqlDataSourceInfo("Sales") { Server = "sql01", Database = "CRONUS" };

            // Server and database differ only in case, and equal objects must also hash alike, or
            // dictionary and set lookups would miss.
            Assert.Equal(first, second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
        }

        [Fact]
        public void CFront_source_change_handler_reads_the_new_server()
        {
            var info = new NavCFrontDataSourceInfo("Sales");
            string seen = null;
            // The handler reads info.Server rather than the event arguments, so it proves the
            // property already holds the new value when the event fires.
            info.PropertyChanged += (sender, e) => seen = info.Server;

            info.Server = "NAV01";

            Assert.Equal("NAV01", seen);
        }
    }
}
