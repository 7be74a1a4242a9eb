using System.Linq;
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
            info.AdoConnectionString.Value = "Driver={SQLite3 ODBC Driver};Database=sales.db;Uid=ann;Pwd=s3cret";
            var serializer = new DataSourceInfoXmlSerializer();

            var document = serializer.SerializeDataSources(new[] { info }, "Sales");
            var loaded = (AdoDataSourceInfo)serializer.DeserializeDataSources(document).Single();

            // The password is absent from the XML, yet the connection string reads back unchanged.
            Assert.DoesNotContain("s3cret", document.OuterXml);
            Assert.Equal("Sales", loaded.Name);
            Assert.Equal(info.AdoConnectionString.Value, loaded.AdoConnectionString.Value);
        }

        [Fact]
        public void Web_service_source_clone_keeps_request_duration_and_table_filter()
        {
            var info = new NavWebServiceDataSourceInfo("Sales") { MaxRequestDuration = 300, TableListFilter = TableListFilter.Tables };

            // The clone keeps the name given, and it must equal the original in every compared
            // setting.
            var clone = (NavWebServiceDataSourceInfo)info.Clone("Sales");

            Assert.Equal(info, clone);
            Assert.Equal(300, clone.MaxRequestDuration.Value);
            Assert.Equal(TableListFilter.Tables, clone.TableListFilter.Value);
        }

        [Fact]
        public void Sql_sources_equal_but_for_server_case_hash_alike()
        {
            var first = new NavSqlDataSourceInfo("Sales") { Server = "SQL01", Database = "Cronus" };
            var second = new NavSqlDataSourceInfo("Sales") { Server = "sql01", Database = "CRONUS" };

            // Server and database compare ignoring case, and the hash codes must agree, or equal
            // sources would land apart in a set or dictionary.
            Assert.Equal(first, second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
        }
    }
}
