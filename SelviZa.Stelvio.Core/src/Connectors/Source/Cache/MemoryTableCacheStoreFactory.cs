/*
 * Hands out a fresh, empty in-memory table cache on each call and ignores the settings.
 */
namespace SelviZa.Stelvio.Core.Connectors.Source.Cache
{
	using Configuration;

	public class MemoryTableCacheStoreFactory : ITableCacheStoreFactory
	{
		public ITableCacheStore Create(SettingsBase settings)
		{
			return new MemoryTableCacheStore();
		}
	}
}
