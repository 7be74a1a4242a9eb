using System.Collections.Generic;
using System.Linq;
using Telrirex.Data.Shared;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.ServiceClientProviders;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Client
{
    /// <summary>
    /// Data source store kept by the settings service (centralized settings).
    /// </summary>
    internal class DataSourceSettingsServiceSerializer : IDataSourceSettingsSerializer
    {
        public DataSourceSettingsServiceSerializer(IServiceClientProvider serviceClientProvider)
        {
            ServiceClientProvider = serviceClientProvider;
        }

        private IServiceClientProvider ServiceClientProvider { get; }

        /// <summary>
        /// Tests the connection to the settings service; a failure throws.
        /// </summary>
        public static TestConnectionResult TestConnection(IServiceClientProvider serviceClientProvider)
        {
            using (SystemServiceClient client = serviceClientProvider.GetSystemServiceClient())
            {
                return client.TestServiceConnection();
            }
        }

        /// <summary>
        /// Data sources without an id are created on the service, which gives them their id; the
        /// others are updated.
        /// </summary>
        public void SaveDataSources(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName)
        {
            using (DataSourceServiceClient client = ServiceClientProvider.GetDataSourceServiceClient())
            {
                var updates = new List<DataSourceSettings>();
                foreach (DataSourceInfo info in dataSources)
                {
                    DataSourceSettings settings = info.ToSettings(info.Name == defaultDataSourceName);
                    if (info.Id.HasValue)
                    {
                        updates.Add(settings);
                    }
                    else
                    {
                        info.Id = client.CreateDataSource(settings);
                    }
                }

                if (updates.Count > 0)
                {
                    client.UpdateDataSources(updates);
                }
            }
        }

        /// <summary>
        /// Writes nothing: the definitions on the service are changed only by SaveDataSources.
        /// </summary>
        public void SaveDefaults(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName)
        {
        }

        /// <summary>
        /// Data sources of a type this client does not know are left out.
        /// </summary>
        public IEnumerable<DataSourceInfo> LoadDataSources()
        {
            using (DataSourceServiceClient client = ServiceClientProvider.GetDataSourceServiceClient())
            {
                return client.ReadDataSources().Select(DataSourceInfo.Create).Where(info => info != null).ToList();
            }
        }

        public void DeleteDataSource(DataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo.Id.HasValue)
            {
                using (DataSourceServiceClient client = ServiceClientProvider.GetDataSourceServiceClient())
                {
                    client.DeleteDataSource(dataSourceInfo.Id.Value);
                }
            }
        }

        public string GetDefaultDataSourceName()
        {
            using (DataSourceServiceClient client = ServiceClientProvider.GetDataSourceServiceClient())
            {
                return client.ReadDataSources().FirstOrDefault(settings => settings.IsDefault)?.Name;
            }
        }

        /// <summary>
        /// The copy has no id, so the next save creates it on the service.
        /// </summary>
        public DataSourceInfo CopyDataSource(DataSourceInfo toCopy, string name)
        {
            DataSourceInfo copy = toCopy.Clone();
            copy.Rename(name);
            copy.Id = null;
            return copy;
        }
    }
}
