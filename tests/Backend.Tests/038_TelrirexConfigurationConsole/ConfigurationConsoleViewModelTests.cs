using System.Reflection;
using Telrirex.Configuration.Console.Properties;
using Telrirex.Configuration.Console.ViewModels;
using Xunit;

namespace Backend.Tests.ConfigurationConsole
{
    public class ConfigurationConsoleViewModelTests
    {
        // The console checks the service tier through the 061 system service client; a service that
        // does not answer leaves the connection marked invalid (no message when none is asked for).
        [Fact]
        public void ValidateConnections_ServiceUnreachable_MarksConnectionInvalid()
        {
            Settings.Default.ConfigurationServiceHost = "127.0.0.1";
            Settings.Default.DataSourceServicePort = 1;
            var viewModel = new ConfigurationConsoleViewModel();

            typeof(ConfigurationConsoleViewModel)
                .GetMethod("ValidateConnections", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(viewModel, new object[] { false });

            Assert.False(ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid);
        }
    }
}
