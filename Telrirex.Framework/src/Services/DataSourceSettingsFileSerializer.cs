using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Telrirex.Data.Shared;

namespace Telrirex.Services.Client
{
    /// <summary>
    /// Data source store kept in one XML file (the registration file, or a file the user imports
    /// from or exports to), written by <see cref="DataSourceInfoXmlSerializer"/>.
    /// </summary>
    internal class DataSourceSettingsFileSerializer : IDataSourceSettingsSerializer
    {
        private const string DefaultDataSourceAttribute = "default";

        public DataSourceSettingsFileSerializer(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void SaveDataSources(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName)
        {
            XmlDocument document = new DataSourceInfoXmlSerializer().SerializeDataSources(dataSources, defaultDataSourceName);
            string folder = System.IO.Path.GetDirectoryName(Path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            document.Save(Path);
        }

        /// <summary>
        /// The file holds every data source, so saving the defaults writes the whole list.
        /// </summary>
        public void SaveDefaults(IEnumerable<DataSourceInfo> dataSources, string defaultDataSourceName)
        {
            SaveDataSources(dataSources, defaultDataSourceName);
        }

        /// <summary>
        /// A missing file holds no data sources.
        /// </summary>
        public IEnumerable<DataSourceInfo> LoadDataSources()
        {
            XmlDocument document = Load();
            return document == null ? new List<DataSourceInfo>() : new DataSourceInfoXmlSerializer().DeserializeDataSources(document).ToList();
        }

        /// <summary>
        /// Rewrites the file without the data source of the same name. When it was the default,
        /// the first one left becomes the default.
        /// </summary>
        public void DeleteDataSource(DataSourceInfo dataSourceInfo)
        {
            List<DataSourceInfo> dataSources = LoadDataSources().Where(info => info.Name != dataSourceInfo.Name).ToList();
            string defaultName = GetDefaultDataSourceName();
            if (dataSources.Count == 0)
            {
                File.Delete(Path);
                return;
            }

            if (defaultName == null || defaultName == dataSourceInfo.Name)
            {
                defaultName = dataSources[0].Name;
            }

            SaveDataSources(dataSources, defaultName);
        }

        public string GetDefaultDataSourceName()
        {
            return Load()?.DocumentElement?.GetAttribute(DefaultDataSourceAttribute) is string name && name.Length > 0 ? name : null;
        }

        /// <summary>
        /// The copy is not written here; it is saved with the other data sources.
        /// </summary>
        public DataSourceInfo CopyDataSource(DataSourceInfo toCopy, string name)
        {
            DataSourceInfo copy = toCopy.Clone();
            copy.Rename(name);
            return copy;
        }

        private XmlDocument Load()
        {
            if (!File.Exists(Path))
            {
                return null;
            }

            var document = new XmlDocument();
            document.Load(Path);
            return document;
        }
    }
}
