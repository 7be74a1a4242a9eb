/*
 * Builds connectors and settings objects, reports a connector type, matches settings, and tests
 * connections through ITestConnection.
 */
using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface IConnectorFactory : ITestConnection
    {
        IConnector Create(SettingsBase settings);

        SettingsBase CreateSettings();

        IConnectorType GetConnectorType();

        bool IsMatch(SettingsBase settings);
    }
}
