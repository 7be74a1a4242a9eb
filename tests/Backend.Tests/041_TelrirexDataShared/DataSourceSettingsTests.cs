using System.Linq;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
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

            Assert.DoesNotContain("s3cret", document.OuterXml);
            Assert.Equal("Sales", loaded.Name);
            Assert.Equal(info.AdoConnectionString.Value, loaded.AdoConnectionString.Value);
        }
    }
}
