/*
 * Drives the service connection dialog. The constructor snapshots host, port, Windows-auth flag
 * and hub address from the configurator. TestConnection resets the client provider, asks the
 * service tier to test the connection and saves settings on success. Close writes the snapshot
 * back to TelrirexSettings and saves unless DoSaveSettings has been set. The window calls Close
 * and then TestConnection when it closes.
 */
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Services.Client.Clients;
using GartaDex;
using GartaDex.Resources;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Telrirex.DashboardBuilder.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class ServiceConnectionWindowViewModel : ViewModelBase
    {
        private ICommand myTestConnectionCommand;
        private bool myCanTestConnection;

        public ICommand TestConnectionCommand
        {
            get
            {
                // Built once on first read; its can-execute check reads CanTestConnection each
                // time it is queried.
                if (myTestConnectionCommand == null)
                {
                    myTestConnectionCommand = new Command(() => TestConnection(), (_) => CanTestConnection);
                }
                return myTestConnectionCommand;
            }
        }

        public bool CanTestConnection
        {
            get { return myCanTestConnection; }
            set
            {
                // Raises the change notification only when the value actually differs.
                if (myCanTestConnection != value)
                {
                    myCanTestConnection = value;
                    OnPropertyChanged("CanTestConnection");
                }
            }
        }

        public string ConnectMessage => string.Format(StringResources.ConnectToPrinoRioForDashboardBuilderMessage, "Telrirex Service Tier", "Telrirex Dashboard Builder");

        public IServiceClientProviderConfigurator Configurator { get; } = new TelrirexSettingsServiceClientProviderConfiguration();

        /// <summary>
        /// Captured here so Close can write back the values read from the configurator when the
        /// dialog opened.
        /// </summary>
        public ServiceConnectionWindowViewModel()
        {
            Server = Configurator.Host;
            Port = Configurator.Port;
            UseWindowsAuth = Configurator.UseWindowsAuth;
            TelrirexHubUrl = Configurator.JetHubUri;
        }

        private string Server { get; set; }
        private int Port { get; set; }
        private bool UseWindowsAuth { get; set; }
        private string TelrirexHubUrl { get; set; }
        public bool DoSaveSettings { get; set; }

        public void Close()
        {
            if (!DoSaveSettings)
            {
                TelrirexSettings.Instance.ConfigurationServiceServer = Server;
                TelrirexSettings.Instance.ConfigurationServicePort = Port;
                TelrirexSettings.Instance.UseWindowsAuth = UseWindowsAuth;
                TelrirexSettings.Instance.JetHubUri = TelrirexHubUrl;
                TelrirexSettings.Instance.Save(false);
            }
        }

        /// <summary>
        /// Shows a wait cursor for the whole call and returns true only if the test call completes
        /// without throwing; on success with showError set, the service build reported in the
        /// result is shown in a message box.
        /// </summary>
        public bool TestConnection(bool showError = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Reset runs before Instance is read, so the client is obtained only after the
                // provider has been reset.
                TelrirexSettingsServiceClientProvider.Reset();
                using (SystemServiceClient systemClient = TelrirexSettingsServiceClientProvider.Instance.GetSystemServiceClient())
                {
                    var result = systemClient.TestServiceConnection(false);
                    TelrirexSettings.Instance.Save(false);
                    if (showError)
                    {
                        string serviceBuild = result.Properties["ServiceBuild"];
                        TelrirexMessageBox.Show(string.Format(StringResources.ServiceTierTestConnectionSucceededMessage, serviceBuild),
                            title: StringResources.TestConnectionSucceededCaption);
                    }
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // Passes showError on to the error handler before handing over the exception, so a
                // silent test with showError false still goes through the handler.
                ErrorHandler.ShowNextError = showError;
                ErrorHandler.Handle(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            return false;
        }

        /// <summary>
        /// True with Windows authentication, or when both the hub address and the identity token
        /// are non-empty; for example, Windows auth off with a hub address set and an empty token
        /// gives false.
        /// </summary>
        public bool CanSaveSettings()
        {
            return Configurator.UseWindowsAuth || (!string.IsNullOrEmpty(Configurator.JetHubUri) && !string.IsNullOrEmpty(Configurator.IdentityToken));
        }
    }
}
