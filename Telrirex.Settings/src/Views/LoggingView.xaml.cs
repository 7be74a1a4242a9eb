/*
 * Code-behind for the logging settings panel; its browse button fills the log path box from a
 * folder picker.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using GartaDex.Resources;

namespace Telrirex.Settings.Views
{
    [Obfuscation(Exclude = true)]
    partial class LoggingView : System.Windows.Controls.UserControl
    {
        public LoggingView()
        {
            InitializeComponent();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The picker opens at the path already typed, and the box is updated only when the
            // user confirms with OK.
            var folderBrowser = new FolderBrowserDialog()
            {
                Description = StringResources.LogFolderBrowserDescription,
                SelectedPath = FilePathTextBox.Text
            };

            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                FilePathTextBox.Text = folderBrowser.SelectedPath;
            }
        }
    }
}
