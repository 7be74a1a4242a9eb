/*
 * Code-behind for the general settings panel. It fills the snippets folder box from a folder
 * picker and opens the customer experience opt-in dialog, then copies the user's choice back to
 * the GeneralViewModel in DataContext. It also opens the user maintenance page.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Extensions;
using Telrirex.Framework.Views;
using Telrirex.PlatformIntegration;
using Telrirex.Settings.ViewModels;
using GartaDex.Resources;

namespace Telrirex.Settings.Views
{
    [Obfuscation(Exclude = true)]
    partial class GeneralView : System.Windows.Controls.UserControl
    {
        public GeneralView()
        {
            InitializeComponent();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowser = new FolderBrowserDialog()
            {
                Description = StringResources.SnippetsFolderBrowserDescription,
                SelectedPath = SnippetsFolderTextBox.Text
            };

            // The text box changes only on OK, so a cancelled dialog leaves the current path as it
            // is.
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                SnippetsFolderTextBox.Text = folderBrowser.SelectedPath;
            }
        }


        private void CustomerExperienceImprovementProgramHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // DataContext must be a GeneralViewModel, because the direct cast throws for any other
            // type.
            var viewModel = (GeneralViewModel) DataContext;

            var owner = this.FindParent<Window>();

            var optInWindow =
                new CustomerExperienceImprovementProgramWindow(
                    viewModel.EnableCustomerExperienceImprovementProgram, TelrirexSettingsServiceClientProvider.Instance)
                {
                    DataContext = DataContext,
                    Owner = owner
                };

            // ShowDialog blocks until the opt-in window closes, so its final choice is read
            // afterwards.
            optInWindow.ShowDialog();

            // The view model is written only when the dialog's choice differs from its current
            // value.
            if (optInWindow.CustomerExperienceImprovementProgramEnabled !=
                    viewModel.EnableCustomerExperienceImprovementProgram)
            {
                viewModel.EnableCustomerExperienceImprovementProgram =
                    optInWindow.CustomerExperienceImprovementProgramEnabled;
            }
        }

        private void UserManagement_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the maintenance URL to the shell, which opens it with the
            // registered handler.
            Process.Start(PlatformIntegrationService.Instance.UserMaintenanceUrl);
        }
    }
}
