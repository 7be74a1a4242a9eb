using System;
using Telrirex.Configuration.Console.Properties;
using Telrirex.Configuration.Console.ViewModels;
using Telrirex.Services.Client.ServiceClientProviders;
using Xunit;

namespace Backend.Tests.ConfigurationConsole
{
    public class ConfigurationConsoleViewModelTests
    {
        // The settings page sends the service's logging level through the 061 data source service
        // client, built as the console builds it; a service that does not answer leaves the box unticked.
        [Fact]
        public void ServiceVerboseLogging_ServiceUnreachable_ThrowsAndKeepsOldValue()
        {
            Telrirex.Configuration.Console.Properties.Settings.Default.ConfigurationServiceHost = "127.0.0.1";
            Telrirex.Configuration.Console.Properties.Settings.Default.DataSourceServicePort = 1;
            ServiceConfigurationManagerViewModel viewModel = null;
            viewModel = new ServiceConfigurationManagerViewModel(
                () => new WindowsAuthServiceClientProvider(viewModel.Configurator).GetDataSourceServiceClient(), null);

            Assert.ThrowsAny<Exception>(() => viewModel.IsServiceUsingVerboseLogging = true);

            Assert.False(viewModel.IsServiceUsingVerboseLogging);
        }
    }
}
