/*
 * Code-behind for a settings panel whose single handler lets the user pick a folder with the
 * Windows Forms folder browser and puts the chosen path into the directory text box.
 */
#pragma warning disable 1591
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Telrirex.DataSourceSettings.ViewModels;
using GartaDex.Resources;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for NavAdvancedView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class NavAdvancedView : UserControl
    {
        public NavAdvancedView()
        {
            this.InitializeComponent();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog
            {
                Description = StringResources.CFrontFolderBrowserDescription,
                SelectedPath = this.CfrontDirectoryTextBox.Text,
            };

            // Only OK copies the path back; Cancel leaves the existing text as it was.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.CfrontDirectoryTextBox.Text = folderBrowserDialog.SelectedPath;
            }

            // Runs on both outcomes, so focus returns to the text box even after Cancel.
            this.CfrontDirectoryTextBox.Focus();
        }
    }
}
