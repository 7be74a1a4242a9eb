using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Connectors
{
    /// <summary>
    /// Supplies starting settings for a connector type picked by name.
    /// </summary>
    public interface IDefaultSettingsProvider
    {
        /// <summary>
        /// If given the name of an existing ConnectorType, it will return a default SettingsBase object.
        /// </summary>
        /// <param name="connectorTypeName">The name of the connectorType that has default SettingsBase implementation.</param>
        /// <returns>A default SettingsBase instance.</returns>
        Task<Core.Configuration.SettingsBase> GetDefaultSettingsAsync(string connectorTypeName);
    }
}
