using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using TalbeTia.UI.Windows;
using Telrirex.Framework;
using Telrirex.WordExport.ViewModels;

namespace Telrirex.WordExport.Views
{
    /// <summary>
    /// Interaction logic for GenerateWordDocumentWindow.xaml: runs the export as soon as the
    /// window shows and follows its status.
    /// </summary>
    internal partial class GenerateWordDocumentWindow : JetWindow
    {
        private GeneratedWordDocumentViewModel ViewModel { get; }

        public GenerateWordDocumentWindow()
        {
            InitializeComponent();
            DataContext = ViewModel = new GeneratedWordDocumentViewModel();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await ViewModel.Export();
        }

        /// <summary>
        /// Shown after a file-exists error: runs the export again, replacing the file.
        /// </summary>
        private async void OverwriteButton_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.Export(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelExport();
        }

        /// <summary>
        /// Opens the generated document, named as the export settings name it.
        /// </summary>
        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            var settings = ExcelContext.Instance.Report.GetWordExportSettings();
            string fileName = settings.FileName.EndsWith(".docx", StringComparison.CurrentCultureIgnoreCase) ? settings.FileName : settings.FileName + ".docx";
            Process.Start(Path.Combine(settings.ExportDirectory, fileName));
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
