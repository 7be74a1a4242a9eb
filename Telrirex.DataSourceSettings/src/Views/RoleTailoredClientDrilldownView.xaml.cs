#pragma warning disable 1591
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Telrirex.DataSourceSettings.ViewModels;
using Telrirex.Data.Shared.Nav;
using GartaDex.Resources;
using DialogResult = System.Windows.Forms.DialogResult;
using UserControl = System.Windows.Controls.UserControl;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// This is the View for the RoleTailoredClientDrilldownViewModel.
    /// For a Microsoft Dynamics Nav configuration - this allows the configuration
    /// of a connection to open a Microsoft Dynamics Nav Client form (page) as a drilldown
    /// from Jet BI
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal partial class RoleTailoredClientDrilldownView : UserControl
    {
        public RoleTailoredClientDrilldownView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The server is refreshed only when the view becomes visible, so connection edits made
        /// elsewhere are reflected here.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((bool) e.NewValue) == true)
            {
                if (this.DataContext is RoleTailoredClientDrilldownViewModel dataContext)
                {
                    dataContext.UpdateServer();
                }
            }
        }

        /// <summary>
        /// The chosen folder goes only into the text box; the view model gets it through the
        /// binding.
        /// </summary>
        private void RTCClientFolderBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog
                                          {
                                              Description = StringResources.RTCFolderBrowserDescription,
                                              SelectedPath = this.RTCFolderTextBox.Text
                                          };

            // Cancel keeps the current client folder.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.RTCFolderTextBox.Text = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
