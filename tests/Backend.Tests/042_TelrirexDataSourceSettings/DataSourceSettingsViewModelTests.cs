using System.IO;
using System.Linq;
using GartaDex;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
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
            var add = new AddNewDataSourceViewModel(true, null) { SelectedDataSourceType = NewDataSourceType.Other, DataSourceName = "Sales" };
            Assert.True(add.CanSave);

            var info = (AdoDataSourceInfo)DataSourceInfo.Create(add.DataSourceName, add.ConvertedDataSourceType, false);
            var display = new AdoDisplayViewModel(info, "Display", "Display");
            var recordCount = !display.DisplayRecordCount.Value;
            display.DisplayRecordCount.Value = recordCount;

            var serializer = new DataSourceInfoXmlSerializer();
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
            Assert.False(string.IsNullOrEmpty(advanced[nameof(advanced.CFrontTempFilesDirectory)]));

            advanced.CFrontTempFilesDirectory = string.Empty;
            Assert.Null(advanced[nameof(advanced.CFrontTempFilesDirectory)]);
        }
    }
}
