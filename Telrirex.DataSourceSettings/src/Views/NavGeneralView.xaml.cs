/*
 * Code-behind for a general settings panel with two folder pickers, one for a client folder and
 * one for a language module folder, each starting from the path already typed in its text box. The
 * client choice is written to the text box and to the view model's ClientPath value; the language
 * choice is written to the text box only.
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
    /// Interaction logic for NavGeneralView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class NavGeneralView : UserControl
    {
        public NavGeneralView()
        {
            this.InitializeComponent();
        }

        private void ClientBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog
            {
                Description = StringResources.NavisionClientFolderBrowserDescription,
                SelectedPath = this.ClientFolderTextBox.Text,
            };

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.ClientFolderTextBox.Text = folderBrowserDialog.SelectedPath;

                // The pattern match skips the view model update when DataContext is null or of
                // another type, so the text box still changes.
                if (this.DataContext is NavGeneralViewModel viewModel)
                {
                    viewModel.ClientPath.Value = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void LanguageBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog
            {
                Description = StringResources.LanguageModuleFolderBrowserDescription,
                SelectedPath = this.LanguageFolderTextBox.Text,
            };

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // Only OK replaces the text; Cancel keeps it.
                this.LanguageFolderTextBox.Text = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
