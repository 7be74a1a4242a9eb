using System.Windows;
using GartaDex.Resources;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;

namespace TalbeTia.UI.Views
{
    /// <summary>
    /// Lets the user tick the data sources to import or export; DialogResult is true on accept.
    /// </summary>
    public partial class ImportExportDataSourcesWindow : JetWindow
    {
        private ImportExportDataSourcesViewModel ViewModel { get; }

        public ImportExportDataSourcesWindow(ImportExportDataSourcesViewModel viewModel, bool isImport)
        {
            InitializeComponent();

            ViewModel = viewModel;
            DataContext = viewModel;
            Title = isImport ? "Import" : StringResources.ExportCaption;
            AcceptButton.Content = Title;
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing ticked leaves the window open.
            if (ViewModel.CanAccept)
            {
                DialogResult = true;
            }
        }
    }
}
