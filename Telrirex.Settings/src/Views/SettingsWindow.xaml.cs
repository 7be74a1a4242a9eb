/*
 * Code-behind for the settings dialog. It is owned by the host application's window, and it logs
 * how long it stayed open and whether it closed without a successful OK. OK saves in one of three
 * ways. With online settings it saves directly. With centralized settings it first tests the
 * configuration service and stays open if the test fails. When the configuration service is
 * configured, it also reconciles the usage-statistics opt-in with the service before saving. A
 * mediator notification registered in the constructor enables or disables the whole window, and an
 * activate command opens the licensing dialog.
 */
using TalbeTia;
using TalbeTia.UI.Windows;
using Telrirex.Framework;
using Telrirex.Services.Client;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using Telrirex.Settings.ViewModels;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;
using Telrirex.Licensing.Views;
using Telrirex.Licensing.ViewModels;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Button = System.Windows.Controls.Button;

namespace Telrirex.Settings.Views
{
    [Obfuscation(Exclude = true)]
    internal partial class SettingsWindow : JetWindow
    {
        private SettingsViewModel ViewModel => DataContext as SettingsViewModel;
        /// <summary>
        /// Created and started in Loaded and stopped in Window_Closed; the elapsed seconds go into
        /// the window telemetry event.
        /// </summary>
        private Stopwatch Stopwatch { get; set; }

        public SettingsWindow()
        {
            // Lets other code enable or disable the whole window through the mediator; the
            // matching unregister call is in Window_Closed.
            Mediator.Instance.RegisterAction(MediatorNotifications.SetSettingsEnabled, new Action<bool>(SetEnabled));
            InitializeComponent();
            Loaded += SettingsWindow_Loaded;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Setting the host's native window as owner ties the dialog to it, so CenterOwner
            // centers the dialog against that window.
            var helper = new WindowInteropHelper(this);
            helper.Owner = ExcelContext.Instance.Handle;
        }

        /// <summary>
        /// Runs on every save path: it shows a restart notice if the UI culture changed, and logs
        /// the current update-notification setting when notifications were turned off.
        /// </summary>
        private void PreSaveActions()
        {
            if (DataContext is SettingsViewModel viewModel)
            {
                if (viewModel.CultureChanged)
                {
                    _ = JetMessageBoxNoHeader.Show(StringResources.LanguageChangeRestartMessage, this, JetDialogIcon.Information);
                }

                if (viewModel.SoftwareUpdateNotificationsDisabled)
                {
                    ExcelAddInTelemetryManager.Instance.Log(new SettingEvent("ApplicationSettings", "IsSoftwareUpdateEnabled", JetSettings.Instance.IsSoftwareUpdateEnabled.ToString()));
                }
            }
        }

        private void SetEnabled(bool value)
        {
            IsEnabled = value;
        }

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Stopwatch = new Stopwatch();
            Stopwatch.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Mediator.Instance.UnregisterAction(MediatorNotifications.SetSettingsEnabled, new Action<bool>(SetEnabled));

            Stopwatch.Stop();

            // The last argument is true for any close that did not go through CloseSuccessfully,
            // because DialogResult is then null or false.
            ExcelAddInTelemetryManager.Instance.Log(new WindowEvent("ApplicationSettings", Stopwatch.Elapsed.TotalSeconds, DialogResult != true));
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                JetHelpManager.ShowHelp(JetHelpTopics.ApplicationSettings);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is cleared in finally, so it is reset even when a service call
            // throws or the connection test fails.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // The online-settings path skips the connection test and the service
                // reconciliation, and takes the usage-statistics flag from the local CEIP check.
                if (JetSettings.Instance.UseBelroTiaOnlineSettings)
                {
                    PrepareForSave();
                    JetSettings.Instance.SendUsageStatistics = JetSettings.Instance.IsCeipEnabled();
                    CloseSuccessfully();
                    return;
                }

                // The connection is tested only with centralized settings. A failed test has
                // already set its error flag and shown the error, so the window stays open and
                // nothing is saved.
                if (!JetSettings.Instance.UseCentralizedSettings || TestConfigurationServiceConnection())
                {
                    PrepareForSave();

                    if (JetSettings.Instance.ConfigurationServiceIsConfigured())
                    {
                        using (SystemServiceClient serviceClient = JetSettingsServiceClientProvider.Instance.GetSystemServiceClient())
                        {
                            CeipInfo ceipInfo = serviceClient.GetCeipInfo();

                            // A null opt-in means the service has no stored choice, so the local
                            // choice is sent to it. Otherwise the service's value replaces the
                            // local one before the save.
                            if (ceipInfo.OptIn == null)
                            {
                                serviceClient.SetCeipInfo(new CeipInfo(JetSettings.Instance.CEIPUserId, JetSettings.Instance.SendUsageStatistics));
                            }
                            else
                            {
                                JetSettings.Instance.SendUsageStatistics = ceipInfo.OptIn.Value;
                            }
                        }
                    }

                    CloseSuccessfully();
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void CloseSuccessfully()
        {
            // Saving comes first, so the settings are persisted before DialogResult ends the
            // dialog.
            JetSettings.Instance.Save(true);
            DialogResult = true;
            Close();
        }

        private void PrepareForSave()
        {
            // Clears both flags that TestConfigurationServiceConnection may have set, so a
            // successful save does not store an earlier failure.
            JetSettings.Instance.ConfigurationServiceConnectionError = false;
            JetSettings.Instance.ServiceTierAuthenticationError = false;
            PreSaveActions();
        }

        #region Activate Command
        private void ActivateCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Both the view model and the window receive the token getter delegate rather than a
            // token.
            var licensingViewModel = new Telrirex.Licensing.ViewModels.LicensingViewModel(LicenseManager.Instance.GetTokenCopy, new JetSettingsServiceClientProviderConfiguration());
            var licensingWindow = new LicensingWindow(LicenseManager.Instance.GetTokenCopy)
            {
                DataContext = licensingViewModel,
                Owner = this
            };

            licensingWindow.ShowDialog();

            // After the licensing dialog closes, the license manager is reset for the current
            // platform, and the license section is shown only if a token now exists.
            LicenseManager.Instance.Reset(JetSettings.Instance.Platform, false);

            if (LicenseManager.Instance.GetTokenCopy() != null)
            {
                ((SettingsViewModel)DataContext).ShowLicense();
            }
        }
        #endregion

        private void SettingsWindow_ContentRendered(object sender, EventArgs e)
        {
            ViewModel.ShowCentralizedSettings();
        }

        private bool TestConfigurationServiceConnection()
        {
            try
            {
                ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("ApplicationSettings_TestServiceConnection"));

                // The provider is reset so the test builds its clients from the settings as they
                // are now. Success means only that the test call returned without throwing.
                JetSettingsServiceClientProvider.Reset();
                DataSourceSettingsServiceSerializer.TestConnection(JetSettingsServiceClientProvider.Instance);

                return true;
            }
            catch (Exception exception)
            {
                // Token problems set the authentication flag and any other failure sets the
                // connection flag. In both cases the error is shown and false is returned.
                if (exception is MissingIdentityServerRefreshTokenException || exception is InvalidAccessTokenException)
                {
                    JetSettings.Instance.ServiceTierAuthenticationError = true;
                }
                else
                {
                    JetSettings.Instance.ConfigurationServiceConnectionError = true;
                }

                ErrorHandler.ShowError(exception);

                return false;
            }
        }
    }

    [Obfuscation(Exclude = true)]
    internal static class SettingsCommands
    {
        /// <summary>
        /// Routed commands referenced by the settings views; the window handles ActivateCommand
        /// through its command binding.
        /// </summary>
        public static RoutedUICommand ActivateCommand = new RoutedUICommand("Opens the activation window.", "ActivateCommand", typeof(FrameworkElement));
        public static RoutedUICommand RestoreDefaultRibbonItemsCommand = new RoutedUICommand("Restores the default visible Jet Ribbon items.", "RestoreDefaultRibbonItemsCommand", typeof(Button));
    }
}
