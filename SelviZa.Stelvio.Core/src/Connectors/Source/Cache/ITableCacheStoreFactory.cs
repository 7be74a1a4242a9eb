/*
 * Declares creating a table cache store from connector settings.
 */
using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
    public interface ITableCacheStoreFactory
    {
        ITableCacheStore Create(SettingsBase settings);
    }
}
