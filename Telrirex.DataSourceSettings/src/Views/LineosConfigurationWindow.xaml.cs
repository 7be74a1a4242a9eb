/*
 * Window for configuring a `NavWebServiceDataSourceInfo` through
 * `LineosConfigurationWindowViewModel`, which it creates and binds in the constructor. The
 * Configure button starts the view model's asynchronous assist. The cancel button asks the user to
 * confirm, then cancels the assist and closes the window.
 */
using TalbeTia.UI.Windows;
using Telrirex.Data.Shared.Nav;
using Telrirex.DataSourceSettings.ViewModels;
using GartaDex.Resources;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for LineosConfigurationWindow.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal partial class LineosConfigurationWindow : JetWindow
    {
        #region Private Properties
        /// <summary>
        /// Holds the same instance as `DataContext`, so the handlers reach the view model without
        /// casting.
        /// </summary>
        private LineosConfigurationWindowViewModel ViewModel { get; set; }
        #endregion

        #region Construtors
        public LineosConfigurationWindow(NavWebServiceDataSourceInfo dataSourceInfo)
        {
            InitializeComponent();
            DataContext = ViewModel = new LineosConfigurationWindowViewModel(dataSourceInfo);
        }
        #endregion

        #region Events
        /// <summary>
        /// Any exception from the awaited assist is caught and discarded here, so it never leaves
        /// this `async void` handler.
        /// </summary>
        private async void ConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await ViewModel.OpenConfigureAuthorAssistAsync();
            }
            catch (Exception)
            {
            }
        }

        private void CancelConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            var userDialogResult = JetMessageBoxNoHeader.Show(StringResources.CancelLineosConfigurationConfirmationMessage,
                this, JetDialogIcon.Question, null, null, null, JetDialogButtons.YesNo);

            // Answering No leaves both the assist and the window open.
            if (userDialogResult == JetDialogResult.Yes)
            {
                ViewModel.CancelConfigureAuthorAssist();
                Close();
            }
        }
        #endregion
    }
}
