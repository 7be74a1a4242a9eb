/*
 * Exercises the data source settings view models directly on DataSourceInfo objects. Each view
 * model writes through to the info it wraps, so the tests set values on the view model and check
 * the info itself, or a copy serialised and read back. Cases cover adding a source, checking a
 * folder path, cube authentication taken from stored values, the Nav server type, and a web
 * service authentication type the view does not offer.
 */
using System.IO;
using System.Linq;
using GartaDex;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using Telrirex.DataSourceSettings.ViewModels;
using Xunit;

namespace Backend.Tests.DataSourceSettingsPart
{
    public class DataSourceSettingsViewModelTests
    {
        [Fact]
        public void Source_added_and_edited_through_the_view_models_is_saved_with_its_setting()
        {
            // The Other type plus a name is enough for CanSave.
            var add = new AddNewDataSourceViewModel(true, null) { SelectedDataSourceType = NewDataSourceType.Other, DataSourceName = "Sales" };
            Assert.True(add.CanSave);

            // ConvertedDataSourceType turns Other into the Universal type, as the loaded source
            // shows below.
            var info = (AdoDataSourceInfo)DataSourceInfo.Create(add.DataSourceName, add.ConvertedDataSourceType, false);
            var display = new AdoDisplayViewModel(info, "Display", "Display");
            // Flips the current value, so the saved value is known to have come from this edit.
            var recordCount = !display.DisplayRecordCount.Value;
            display.DisplayRecordCount.Value = recordCount;

            var serializer = new DataSourceInfoXmlSerializer();
            // Serialises the one source, naming "Sales" as the default, and reads back exactly one
            // source.
            var loaded = serializer.DeserializeDataSources(serializer.SerializeDataSources(new[] { info }, "Sales")).Single();

            Assert.Equal(DataSourceType.Universal, loaded.Type);
            Assert.Equal("Sales", loaded.Name);
            Assert.Equal(recordCount, loaded.DisplayRecordCount.Value);
        }

        [Fact]
        public void Temp_files_folder_that_does_not_exist_is_rejected_and_empty_is_accepted()
        {
            var advanced = new NavCFrontAdvancedViewModel(new NavCFrontDataSourceInfo("Nav", false), "Advanced", "Advanced");

            advanced.CFrontTempFilesDirectory = Path.Combine(Path.GetTempPath(), "no-such-folder-042");
            // The view model's indexer returns an error message for a folder that does not exist,
            // and null for an empty path.
            Assert.False(string.IsNullOrEmpty(advanced[nameof(advanced.CFrontTempFilesDirectory)]));

            advanced.CFrontTempFilesDirectory = string.Empty;
            Assert.Null(advanced[nameof(advanced.CFrontTempFilesDirectory)]);
        }

        [Fact]
        public void Azure_cube_source_opens_with_its_stored_credentials()
        {
            var info = new CubeDataSourceInfo("Cube");
            info.Server.Value = "asazure://westeurope.example/cube";
            info.UserId.Value = "ann";

            // Building the view model is enough: with an asazure server and a stored user id it
            // sets WindowsOtherUser and keeps the user id.
            new CubeAuthenticationViewModel(info, "Authentication", "Authentication");

            Assert.Equal(CubeAuthenticationType.WindowsOtherUser, info.AuthenticationType.Value);
            Assert.Equal("ann", info.UserId.Value);
        }

        [Fact]
        public void Switching_to_sql_server_stores_a_sql_protocol()
        {
            var info = new NavCFrontDataSourceInfo("Nav", false);
            var connection = new NavConnectionViewModel(info, "Connection", "Connection");
            // Choosing the Sql server type writes SqlDefault into the info's net type.
            connection.CurrentServerType.Value = connection.ServerTypes.Single(t => t.ServerType == NavServerType.Sql);

            Assert.Equal(NavNetType.SqlDefault, info.NetType.Value);
        }

        [Fact]
        public void Web_service_source_with_a_type_not_offered_opens_with_no_selection()
        {
            var info = new NavWebServiceDataSourceInfo("Cloud", false, DataSourceType.BusinessCentralWebServicesCloud);
            info.AuthenticationType.Value = NavWebServiceAuthenticationType.Windows;

            // For a Business Central cloud source with Windows authentication stored, the view
            // model shows no selection, while the info keeps Windows.
            var authentication = new NavWebServiceAuthenticationViewModel(info);

            Assert.Null(authentication.CurrentAuthenticationType.Value);
            Assert.Equal(NavWebServiceAuthenticationType.Windows, info.AuthenticationType.Value);
        }
    }
}
