// TEMPORARY (not to stay in 038): the TalbeTia.UI members 038 calls, to check 038 compiles.
namespace TalbeTia.UI.ViewModels
{
    using System.Collections.Generic;
    using GartaDex;
    using Telrirex.Services.Shared.Models.Activation;
    public class AddNewDataSourceViewModel : GartaDex.ViewModelBase
    {
        internal AddNewDataSourceViewModel(bool a, ActivationToken t) { }
        public string DataSourceName { get; set; }
        public DataSourceType ConvertedDataSourceType { get; set; }
        public bool CanSave { get; set; }
    }
    public class ImportExportDataSourcesViewModel : GartaDex.ViewModelBase
    {
        public ImportExportDataSourcesViewModel(string[] names) { }
        public IEnumerable<string> SelectedDataSources { get; set; }
    }
}
namespace TalbeTia.UI.Views
{
    public class ImportExportDataSourcesWindow : System.Windows.Window
    {
        public ImportExportDataSourcesWindow(TalbeTia.UI.ViewModels.ImportExportDataSourcesViewModel vm, bool import) { }
    }
}
