using System;
using GartaDex;
using TalbeTia.UI.ViewModels;
using Telrirex.Configuration.Console.Properties;
using Telrirex.Configuration.Console.ViewModels;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Client.ServiceClientProviders;
using Xunit;

namespace Backend.Tests.ConfigurationConsole
{
    public class ConfigurationConsoleViewModelTests
    {
        // The settings page sends the service's logging level through the Telrirex.Services.Client data source service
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

        // Without a data source service connection, Reset keeps no users and no data sources.
        [Fact]
        public void DataSourceUsersPage_NoServiceConnection_HasNoDataSources()
        {
            var viewModel = new DataSourceUsersManagerViewModel(null, null, null);

            Assert.False(viewModel.HasDataSources);
        }

        [Fact]
        public void SettingScope_SetBeforeItIsRead_TakesTheNewScope()
        {
            var setting = new DataSourceSettingViewModel<string>(new SettingValue<string>("value", SettingScope.User));

            setting.Scope = new EnumViewModel<SettingScope>(SettingScope.Machine);

            Assert.Equal(SettingScope.Machine, setting.Scope.Value);
        }
    }
}
