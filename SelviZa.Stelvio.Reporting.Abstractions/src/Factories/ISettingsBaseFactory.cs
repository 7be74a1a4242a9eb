/*
 * Declares a factory contract whose one method returns a SettingsBase from the core configuration
 * namespace.
 */
using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Reporting.Abstractions.Factories
{
    public interface ISettingsBaseFactory
    {
        SettingsBase CreateSettingsBase();
    }
}
