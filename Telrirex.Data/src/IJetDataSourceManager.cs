/*
 * Opens a data source by name, or opens a given instance.
 */
namespace Telrirex.Data
{
	internal interface IJetDataSourceManager
	{
        IJetDataSource OpenDataSource(string name, bool preloadingDataSourceSchema = false);

		void OpenDataSource(IJetDataSource dataSource);
	}
}
