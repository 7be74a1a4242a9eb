using System;
using System.IO;
using TalbeTia;
using Telrirex.DashboardBuilder.ViewModels;
using Xunit;

namespace Backend.Tests.DashboardBuilder
{
    /// <summary>
    /// The dashboard builder reaches the service tier through the shared add-in settings (one file,
    /// one singleton), so these tests run with the other settings tests, one after another.
    /// </summary>
    [Collection("JetSettings")]
    public class DashboardBuilderTests : IDisposable
    {
        public DashboardBuilderTests()
        {
            File.Delete(JetSettings.GetSettingsFilePath());
            JetSettings.Instance.Reload();
            JetSettings.Instance.ConfigurationServiceServer = "localhost";
            JetSettings.Instance.ConfigurationServicePort = 1;
            JetSettings.Instance.UseWindowsAuth = true;
            TelrirexSettingsServiceClientProvider.Reset();
        }

        public void Dispose()
        {
            File.Delete(JetSettings.GetSettingsFilePath());
            JetSettings.Instance.Reload();
            TelrirexSettingsServiceClientProvider.Reset();
        }

        // Server settings edited in the service settings window and not saved are put back when
        // the window closes, so the builder keeps connecting where it did.
        [Fact]
        public void ServiceSettingsLeftUnsaved_AreRestoredOnClose()
        {
            var viewModel = new ServiceConnectionWindowViewModel();
            viewModel.Configurator.Host = "elsewhere";
            viewModel.Configurator.Port = 8080;

            viewModel.Close();

            Assert.Equal(("localhost", 1), (JetSettings.Instance.ConfigurationServiceServer, JetSettings.Instance.ConfigurationServicePort));
        }
    }
}
