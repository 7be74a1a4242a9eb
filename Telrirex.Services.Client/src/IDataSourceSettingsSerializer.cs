using Telrirex.Data.Shared;
using System.Collections.Generic;

namespace Telrirex.Services.Client
{
    /// <summary>
    /// Loads and saves data source definitions for the implementing store.
    /// </summary>
    internal interface IDataSourceSettingsSerializer
    {
        void SaveDataSources(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName);

        /// <summary>
        /// Saves only default data source.
        /// Used by console application to have Settings.xml file created.
        /// </summary>
        void SaveDefaults(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName);

        IEnumerable<DataSourceInfo> LoadDataSources();

        void DeleteDataSource(DataSourceInfo dataSourceInfo);
        
        string GetDefaultDataSourceName();

        DataSourceInfo CopyDataSource(DataSourceInfo toCopy, string name);
    }
}
