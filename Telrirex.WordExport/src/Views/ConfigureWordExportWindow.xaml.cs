using System.Windows.Input;
using TalbeTia.UI.Windows;
using Telrirex.WordExport.ViewModels;

namespace Telrirex.WordExport.Views
{
    /// <summary>
    /// Interaction logic for ConfigureWordExportWindow.xaml: the four export pages, saved into the
    /// report through the view model.
    /// </summary>
    internal partial class ConfigureWordExportWindow : JetWindow
    {
        private ConfigureWordExportViewModel ViewModel { get; }

        public ConfigureWordExportWindow(ConfigureWordExportViewModel viewModel)
        {
            InitializeComponent();
            DataContext = ViewModel = viewModel;
        }

        /// <summary>
        /// The window stays open while a page fails validation; the page shows why.
        /// </summary>
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ViewModel.Save())
            {
                Close();
            }
        }
    }
}
