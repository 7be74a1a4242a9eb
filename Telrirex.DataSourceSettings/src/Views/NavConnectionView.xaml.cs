/*
 * Code-behind for a connection panel that lets the user pick a database file and writes the chosen
 * name into the text box and the view model's Database value.
 */
#pragma warning disable 1591
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using GartaDex.Resources;
using Telrirex.DataSourceSettings.ViewModels;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for NavConnectionView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class NavConnectionView : UserControl
    {
        public NavConnectionView()
        {
            InitializeComponent();
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // The filter yields two entries, localized captions for *.fdb and for all files;
            // FileName starts from the current text.
            var openFileDialog = new OpenFileDialog()
            {
                Filter = string.Format("{0} (*.fdb)|*.fdb|{1} (*.*)|*.*", StringResources.NavisionDatabaseFilesCaption, StringResources.AllFilesCaption),
                FileName = databaseDirectory.Text
            };

            // ShowDialog returns bool?, so a null result counts as cancel.
            if (openFileDialog.ShowDialog() == true)
            {
                databaseDirectory.Text = openFileDialog.FileName;
                if (this.DataContext is NavConnectionViewModel viewModel)
                {
                    viewModel.Database.Value = openFileDialog.FileName;
                }
            }
        }
    }
}
