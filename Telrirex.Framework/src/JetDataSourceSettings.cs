using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using TalbeTia;
using TalbeTia.UI;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using Telrirex.Excel;
using Telrirex.Services.Client;
using Telrirex.Services.Client.AnglesService;
using Telrirex.Services.Client.Clients;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Framework
{
    /// <summary>
    /// Handles registration and persistance of <see cref="DataSourceInfo"/> instances.
    /// </summary>
    internal class JetDataSourceSettings : INotifyPropertyChanged, IJetDataSourceSettings, IEnumerable<DataSourceInfo>
    {

        #region Fields

        private static JetDataSourceSettings myDataSources;
        private static string myPath;
        private string myDefaultDataSourceName;
        private bool myIsConfigureAIAuthorAssist;
        private string myConfigureAIAuthorAssistMessage;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// The file path where the data source registration file is saved.
        /// </summary>
        public static string Path {
            get {
                // Built once per process; the folder is created on first access if it is missing.
                if (myPath == null) {
                    String basePath = EnvironmentUtility.ApplicationDataPath;
                    DirectoryInfo info = new DirectoryInfo(basePath);
                    if (!info.Exists) {
                        info.Create();
                    }
                    myPath = System.IO.Path.Combine(basePath, "Data Sources.xml");
                }

                return myPath;
            }
        }

        /// <summary>
        /// The active <see cref="JetDataSourceSettings"/> instance.
        /// </summary>
        public static JetDataSourceSettings DataSources => myDataSources ?? (myDataSources = new JetDataSourceSettings());

        /// <inheritdoc />
        public DataSourceInfo Default => this[DefaultDataSourceName];

        /// <inheritdoc />
        public int Count => DataSourceCache.Count;

        /// <inheritdoc />
        public DataSourceInfo this[string name] =>
            DataSourceCache.TryGetValue(name, out DataSourceInfo dataSource)
            ? dataSource
            : (DefaultDataSourceName != null && DataSourceCache.TryGetValue(DefaultDataSourceName, out dataSource)
                ? dataSource
                : null);

        /// <inheritdoc />
        public bool ContainsPublishSupportedDataSources =>
            DataSourceCache.Any(ds => ds.Value.Type != DataSourceType.NoDataSource &&
                                        ds.Value.Type != DataSourceType.CubeExcelImplicit); //This is a instanced of type implicit cube

        #region Internal Properties

        private SortedDictionary<string, DataSourceInfo> DataSourceCache { get; set; }

        private string DefaultDataSourceName
        {
            get { return myDefaultDataSourceName; }
            set
            {
                if (myDefaultDataSourceName != value)
                {
                    // Listeners of Default and ConfigureAIAuthorAssistMessage are told only when
                    // the name really changes.
                    myDefaultDataSourceName = value;
                    OnPropertyChanged("Default");
                    OnPropertyChanged("ConfigureAIAuthorAssistMessage");
                }
            }
        }

        public bool IsConfigureAIAuthorAssist
        {
            get { return myIsConfigureAIAuthorAssist; }
            set
            {
                if (myIsConfigureAIAuthorAssist != value)
                {
                    myIsConfigureAIAuthorAssist = value;
                    IsConfigureAIAuthorAssistChanged?.Invoke();
                }
            }
        }
        
        public string ConfigureAIAuthorAssistMessage
        {
            get { return myConfigureAIAuthorAssistMessage; }
            set
            {
                if (myConfigureAIAuthorAssistMessage != value)
                {
                    myConfigureAIAuthorAssistMessage = value;
                    ConfigureAIAuthorAssistMessageChanged?.Invoke();
                }
            }
        }

        #endregion // Internal Properties

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        private JetDataSourceSettings()
        {
            // Names are keys without regard to case and are kept in current-culture order, so
            // "sales" and "Sales" are one source, and every "first source" choice here follows
            // this order.
            DataSourceCache = new SortedDictionary<string, DataSourceInfo>(StringComparer.CurrentCultureIgnoreCase);
        }

        #endregion // Constructors

        public event Action IsConfigureAIAuthorAssistChanged;
        public event Action ConfigureAIAuthorAssistMessageChanged;

        #region Methods

        public void PreloadDefaultDataSource()
        {
            if (DataSources.Default != null)
            {
                try
                {
                    // Schema and Tables are read here only to load the default source's schema
                    // ahead of use; the values are discarded.
                    var dataSource = DataSourceManager.Instance.OpenDataSource(DataSources.Default.Name, true);

                    var schema = dataSource.Schema;
                    var tables = dataSource.Schema.Tables;
                }
                catch (Exception error)
                {
                    DataSourceManager.Instance.Reset();
                    JetLogger.Instance.Log(error);
                }

                DataSources.Default.PreloadingDataSourceSchema = false;
            }
        }

        /// <summary>
        /// Reloads all data sources from the registration file.
        /// </summary>
        public void Reload()
        {
            try
            {
                DataSourceCache.Clear();
                Load();
            }
            finally
            {
                if (GetNames(true).Length == 0)
                {
                    if (ProductManager.Instance.IsSimulatedExpress)
                    {
                        throw new InvalidSimulatedExpressConfigurationException();
                    }

                    var licenseToken = LicenseManager.Instance.GetTokenCopy();
                    
                    // Some Basics and Express users are unable to add data sources, so we'll add the "(No Data Source)" data source
                    // as a placeholder and ensure that users can always open the Data Source Manager to add a data source; note that we do *not*
                    // save this data source to the registry
                    NoDataSourceInfo noDataSource = new NoDataSourceInfo();
                    Add(noDataSource);
                    SetDefault(noDataSource.Name);
                }
            }
        }

        /// <summary>
        /// Saves all data sources to the registration file.
        /// </summary>
        public void Save()
        {
            IDataSourceSettingsSerializer serializer = GetSerializer();
            // The "(No Data Source)" placeholder is left out, so a list holding only the
            // placeholder is never written.
            IEnumerable<DataSourceInfo> dataSources = DataSourceCache.Where(dataSourceEntry => !(dataSourceEntry.Value is NoDataSourceInfo)).Select(dataSourceEntry => dataSourceEntry.Value).ToList();

            // Ensure that we don't save the "(No Data Source)" data source to the registry
            if (dataSources.Any())
            {
                // An implicit Excel cube is not written as the default; the first saved source in
                // sorted order takes its place, which also raises PropertyChanged for Default.
                if (Default.Type == DataSourceType.CubeExcelImplicit)
                {
                    DefaultDataSourceName = dataSources.First().Name;
                }

                // We need to 'remove' the external reporting sample data source when saving
                if (ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsSimulatedFinancials)
                {
                    if (!JetSettings.Instance.UseCentralizedSettings)
                    {
                        dataSources = MergeSimulatedDataSource(dataSources, serializer);
                    }
                }

                serializer.SaveDataSources(dataSources, DefaultDataSourceName);
            }
        }

        /// <summary>
        /// Saves only the default data sources to the registration file.
        /// </summary>
        /// <remarks>
        /// We use this method to ensure that Basics and Express users do not inadvertantly overwrite centralized data source
        /// definitions in SQL Server when they cancel the Data Source Manager dialog, but their data source definitions do need to be
        /// written to the registration file.
        /// </remarks>
        public void SaveDefaults()
        {
            IDataSourceSettingsSerializer serializer = GetSerializer();
            IEnumerable<DataSourceInfo> dataSources = DataSourceCache.Where(dataSourceEntry => !(dataSourceEntry.Value is NoDataSourceInfo)).Select(dataSourceEntry => dataSourceEntry.Value).ToList();

            try
            {
                // Ensure that we don't save the "(No Data Source)" data source to the registry
                if (dataSources.Any())
                {
                    // We need to 'remove' the external reporting sample data source when saving
                    if (ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsSimulatedFinancials)
                    {
                        if (!JetSettings.Instance.UseCentralizedSettings)
                        {
                            dataSources = MergeSimulatedDataSource(dataSources, serializer);
                        }
                    }

                    // Always save the default settings because they might have changed
                    serializer.SaveDefaults(dataSources, DefaultDataSourceName);
                }
            }
            catch (BelroTiaException error)
            {
                // Rethrow error, but with the *correct* error message...
                throw new BelroTiaException(error.GetErrorMessage(false), error);
            }
        }

        /// <summary>
        /// Adds a data source to the data source collection.
        /// </summary>
        /// <param name="info">The data source to copy.</param>
        /// <exception cref="ArgumentException">If there is already a data source with the same name.</exception>
        public void Add(DataSourceInfo info)
        {
            if (Exists(info.Name))
            {
                throw new ArgumentException(string.Format(StringResources.DataSourceAlreadyExistsMessage, info.Name));
            }

            // Exists uses the same case-insensitive comparer, so a name differing only in case is
            // rejected.
            DataSourceCache[info.Name] = info;
        }

        /// <summary>
        /// Deletes a data source from the registry and then from the registration file.
        /// </summary>
        /// <param name="name">The name of the data source to delete.</param>
        /// <exception cref="ArgumentException">If no data source exists with the passed-in <paramref name="name"/>.</exception> 
        /// <exception cref="InvalidOperationException">If the data source for <paramref name="name"/> is the *only* data source.</exception>
        public void Delete(string name)
        {
            if (!DataSourceCache.TryGetValue(name, out DataSourceInfo info))
            {
                throw new ArgumentException($"Data source '{name}' could not be deleted because it does not exist.");
            }

            // Deleting the last source is refused, so the cache is never emptied this way.
            if (DataSourceCache.Count < 2)
            {
                throw new InvalidOperationException($"Data source '{name}' could not be deleted because at least one data source must exist.");
            }

            DeleteDataSource(info);

            // If we just deleted the default data source, we need to set a new default data source
            if (Default == null)
            {
                var enumerator = DataSourceCache.GetEnumerator();
                enumerator.MoveNext();
                SetDefault(enumerator.Current.Key);
            }

        }

        /// <summary>
        /// Copies a data source and renames it.
        /// </summary>
        /// <param name="source">The source data source to copy.</param>
        /// <param name="name">The new name for the copied data source.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"> 
        /// If <paramref name="source"/> is null.
        /// <para>-OR-</para>
        /// If <paramref name="name"/> is null (Nothing in Visual Basic) or String.Empty.
        /// </exception>
        /// <exception cref="BelroTiaException">
        /// If registry key exists with the name <paramref name="name"/>.
        /// </exception>
        public DataSourceInfo Copy(DataSourceInfo source, string name)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Checked before copying, so the store is not touched for a duplicate name.
            if (Exists(name))
            {
                throw new BelroTiaException(string.Format(StringResources.DataSourceAlreadyExistsMessage, name));
            }

            DataSourceInfo newInfo = this.GetSerializer().CopyDataSource(source, name);

            Add(newInfo);

            return newInfo;
        }

        /// <summary>
        /// Renames a data source.
        /// </summary>
        /// <param name="sourceToRename">The current data source.</param>
        /// <param name="name">The new name.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"> 
        /// If <paramref name="sourceToRename"/> is null.
        /// <para>-OR-</para>
        /// If <paramref name="name"/> is null (Nothing in Visual Basic) or String.Empty.
        /// </exception>
        public DataSourceInfo Rename(DataSourceInfo sourceToRename, string name)
        {
            if (sourceToRename == null)
            {
                throw new ArgumentNullException("sourceToRename");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (DataSourceCache.TryGetValue(name, out DataSourceInfo existingSource) && existingSource != sourceToRename)
            {
                throw new ArgumentException(string.Format(StringResources.DataSourceAlreadyExistsMessage, name));
            }

            // Captured before anything is renamed: Default resolves through the old name, so after
            // the cache key changes it would no longer match and the default would be lost.
            var isCurrentDefault = sourceToRename == Default;

            // The Office connection file is renamed by the old name, so this must run before
            // sourceToRename.Rename changes Name.
            if (sourceToRename is CubeDataSourceInfo cubeDataSource)
            {
                OfficeDataConnectionWriter connectionWriter = new OfficeDataConnectionWriter(ExcelApplication.OfficeMajorVersion);
                connectionWriter.Rename(sourceToRename.Name, name);
            }

            DataSourceCache.Remove(sourceToRename.Name);
            // The new name must not already be registered, because Add on the dictionary throws
            // ArgumentException for an existing key.
            DataSourceCache.Add(name, sourceToRename);

            sourceToRename.Rename(name);

            if (isCurrentDefault)
            {
                SetDefault(sourceToRename.Name);
            }

            return sourceToRename;
        }

        /// <summary>
        /// Gets information about whether the given data source name already exists.
        /// </summary>
        /// <param name="name">The name to check for existance.</param>
        /// <returns>True if the data source name exists.</returns>
        public bool Exists(string name)
        {
            return DataSourceCache.ContainsKey(name);
        }

        /// <summary>
        /// Sets the default data source.
        /// </summary>
        /// <param name="name">The name of the data source to set as the default.</param>
        public void SetDefault(string name)
        {
            // The name must already be registered; the check ignores case as the cache does.
            if (!Exists(name))
            {
                throw new ArgumentException($"Data Source {name} does not exist and therefore cannot be set as the default.");
            }

            DefaultDataSourceName = name;
        }

        /// <summary>
        /// Get the enumerator for unique data sources.
        /// </summary>
        /// <returns>Emnumerator object.</returns>
        public IEnumerator<DataSourceInfo> GetEnumerator()
        {
            var infos = DataSourceCache.Select(sourceEntry => sourceEntry.Value);
            return infos.GetEnumerator();
        }

        /// <summary>
        /// Get the list of registered data source names.
        /// </summary>
        /// <param name="includeCubeDataSources">
        /// True if the cube data source names should be included. False if not.
        /// </param>
        /// <returns>An array of strings of the registered data source names.</returns>
        public string[] GetNames(Boolean includeCubeDataSources)
        {
            // Names come out in the cache's sorted order.
            List <String> names = new List<String>();

            foreach (DataSourceInfo info in this)
            {
                if (includeCubeDataSources || !(info is CubeDataSourceInfo))
                {
                    names.Add(info.Name);
                }
            }

            return names.ToArray();
        }

        /// <summary>
        /// Get the data source names from the file at the path.
        /// </summary>
        /// <param name="path">A file path.</param>
        /// <returns>A string array of data source names.</returns>
        public String[] GetNames(String path)
        {
            var fileSerializer = new DataSourceSettingsFileSerializer(path);

            // Reads only the given file; the cache is left unchanged.
            return fileSerializer.LoadDataSources().Select(dataSource => dataSource.Name).ToArray();
        }

        /// <summary>
        /// Imports data sources from a file.
        /// </summary>
        /// <param name="path">The path to the file to import data sources from.</param>
        /// <param name="names">The array of names of data sources to read from the file and import.</param>
        public void Import(string path, string[] names)
        {
            List<string> importDataSourceNameList = new List<string>(names);
            DataSourceSettingsFileSerializer fileSerializer = new DataSourceSettingsFileSerializer(path);
            bool importingToExpressOrBasics = ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress;

            // Selected names not found in the file are ignored, and a source with the same name in
            // the cache is replaced. In Express or Basics, the first selected source that is
            // neither Nav nor GP throws, and sources already taken stay in the cache. Nothing is
            // persisted until Save.
            foreach (DataSourceInfo info in fileSerializer.LoadDataSources())
            {
                if (info != null && importDataSourceNameList.Contains(info.Name))
                {
                    if (importingToExpressOrBasics && !info.IsNavDataSource && !info.IsGpDataSource)
                    {
                        throw new BelroTiaException(StringResources.BasicsUsersCanOnlyImportNavOrGPDataSourcesMessage);
                    }
                    DataSourceCache[info.Name] = info;
                    RemoveLocalPaths(info);
                }
            }
        }

        /// <summary>
        /// Exports data sources to a file.
        /// </summary>
        /// <param name="path">The path to the file to export data sources to.</param>
        /// <param name="dataSourceNames">The array of names of data sources to export.</param>
        public void Export(string path, string[] dataSourceNames)
        {
            List<DataSourceInfo> exportDataSources = new List<DataSourceInfo>();
            foreach (var dataSourceName in dataSourceNames)
            {
                // Cloned so that clearing local paths does not change the registered source. An
                // unknown name throws KeyNotFoundException.
                DataSourceInfo dataSource = DataSourceCache[dataSourceName].Clone();
                RemoveLocalPaths(dataSource);
                exportDataSources.Add(dataSource);
            }

            //Select any data source as the default data source since the struct of this file has the need to have a default.
            DataSourceSettingsFileSerializer fileSerializer = new DataSourceSettingsFileSerializer(path);
            // dataSourceNames must hold at least one name; the first exported source is written as
            // the file's default.
            fileSerializer.SaveDataSources(exportDataSources, exportDataSources[0].Name);
        }

        /// <summary>
        /// Removes any local paths from a given dataSource.
        /// </summary>
        /// <param name="info"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void RemoveLocalPaths(DataSourceInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (PathIsLocal(info.FavoriteTablesPath))
            {
                info.FavoriteTablesPath = String.Empty;
            }

            if (PathIsLocal(info.DrilldownViewsPath))
            {
                info.DrilldownViewsPath = String.Empty;
            }

            if (info is NavCFrontDataSourceInfo navInfo)
            {
                if (PathIsLocal(navInfo.TableDetailsPath))
                {
                    navInfo.TableDetailsPath = String.Empty;
                }
                
                if (PathIsLocal(navInfo.DrilldownFormsPath))
                {
                    navInfo.DrilldownFormsPath = String.Empty;
                }
            }
        }

        /// <summary>
        /// Saves favorite settings.
        /// </summary>
        public void SaveFavorites()
        {
            // Save the files if they are in use
            foreach (DataSourceInfo info in DataSourceCache.Values)
            {
                if (!(info is NoDataSourceInfo) && info.FavoritesChanged)
                {
                    if (info.UseCentralizedMetadata)
                    {
                        SaveCentralizedFavorites(info);
                    }
                    else
                    {
                        SaveLocalFavorites(info);
                    }

                    // Reset only after a save that did not throw, so a failed save is tried again
                    // on the next call.
                    info.FavoritesChanged = false;
                }
            }
        }

        /// <summary>
        /// Loads all registered data sources.
        /// </summary>
        private void Load()
        {
            IDataSourceSettingsSerializer serializer = GetSerializer();

            foreach (DataSourceInfo info in LoadDataSources(serializer))
            {
                // Determine if we want to load the data source based on where we are running 
                //   and if the data source is for the correct back end

                // Basics users can have any data source. Express users can only have data sources for the same back end (e.g., Nav, GP)
                if (ProductManager.Instance.EditionType == EditionType.Basics || 
                    (ProductManager.Instance.IsTelrirexFinancials && info.Type == DataSourceType.BusinessCentralSql) || 
                    ((ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress) && (info.IsNavDataSource || info.IsGpDataSource)) ||
                    (ProductManager.Instance.IsSimulatedFinancials && (info.IsNavDataSource || info.IsBusinessCentralDataSource)))
                {
                    if (ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsSimulatedFinancials)
                    {
                        // Save the first data source name to the registry for Jet.Express.ExcelAddIn to use as the
                        //   initial data source from within Microsoft Excel
                        if (String.IsNullOrEmpty(JetSettings.Instance.ExpressModeDataSourceName))
                        {
                            JetSettings.Instance.ExpressModeDataSourceName = info.Name;
                            JetLogger.Instance.Log(() => "The name of data source is: " + info.Name + ".");
                        }
                    }

                    // When running as Express mode, we need to filter out the VIP sample data sources, because the 
                    //   Jet Express and Financials add-inss should only connect to demo VIP
                    if (!ProductManager.Instance.IsSimulatedExpress && !ProductManager.Instance.IsSimulatedFinancials 
                        || ((ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsSimulatedFinancials) && info.Name == JetSettings.Instance.ExpressModeDataSourceName))
                    {
                        Add(info);
                    }

                    // With centralized settings, favourites and drilldown forms are fetched from
                    // the settings service when a source asks for them, not read from local paths.
                    if (JetSettings.Instance.UseCentralizedSettings)
                    {
                        // Intercept drilldown form and favorite table requests if using centralized settings
                        if (info is NavCFrontDataSourceInfo navDataSource)
                        {
                            navDataSource.DrilldownFormRequested += NavCFrontDataSourceInfo_DrilldownFormRequested;
                            navDataSource.DrilldownFormsRequested += NavCFrontDataSourceInfo_DrilldownFormsRequested;
                        }

                        info.FavoriteTablesRequested += DataSourceInfo_FavoriteTablesRequested;
                    }

                    // Express and simulated Express keep at most one source: loading stops at the
                    // first one added.
                    if (Count > 0 && (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress))
                        break;
                }
            }

            // The stored default is used only if that source survived the edition filter.
            // Otherwise the first name in sorted order is used, and with no sources the default is
            // left unchanged for Reload to handle.
            string registeredDefault = serializer.GetDefaultDataSourceName();
            if (!String.IsNullOrEmpty(registeredDefault) && DataSourceCache.ContainsKey(registeredDefault))
            {
                SetDefault(registeredDefault);
            }
            else
            {
                string[] dataSources = GetNames(true);
                if (dataSources.Length > 0)
                {
                    DefaultDataSourceName = dataSources[0];
                }
            }
        }

        /// <summary>
        /// The first run of digits after "Form" is taken, and the match is not anchored. "Form21"
        /// gives 21, "ListForm7" gives 7, and "Page21" gives false. Digits too large for an int
        /// also give false, and form is 0 whenever false is returned.
        /// </summary>
        private bool TryParseDrilldownFormId(string formId, out int form)
        {
            form = 0;
            if (!string.IsNullOrEmpty(formId))
            {
                var match = Regex.Match(formId, @"Form(?<Form>[\d]+)");
                if (match.Success)
                {
                    return int.TryParse(match.Groups["Form"].Value, out form);
                }
            }

            return false;
        }

        private IEnumerable<DataSourceInfo> LoadDataSources(IDataSourceSettingsSerializer serializer)
        {
            try
            {
                IEnumerable<DataSourceInfo> dataSources = serializer.LoadDataSources();
                ValidateUniqueDataSourceNames(dataSources);

                return dataSources;
            }
            catch (BelroTiaException error)
            {
                //Rethrow error, but with the *correct* error message...
                throw new BelroTiaException(error.GetErrorMessage(false), error);
            }
        }

        private void ValidateUniqueDataSourceNames(IEnumerable<DataSourceInfo> dataSources)
        {
            // Compared with the same case-insensitive comparer as the cache, so "Sales" and
            // "SALES" are rejected here rather than failing later in Add. The message also
            // includes the current Windows user name.
            List<string> dataSourceNames = new List<string>();

            foreach (string dataSourceName in dataSources.Select(dataSourceInfo => dataSourceInfo.Name))
            {
                if (dataSourceNames.Contains(dataSourceName, StringComparer.CurrentCultureIgnoreCase))
                {
                    throw new BelroTiaException(string.Format(StringResources.DuplicateCentralizedDataSourceNamesMessage, Environment.UserName, dataSourceName));
                }

                dataSourceNames.Add(dataSourceName);
            }
        }

        private void DeleteDataSource(DataSourceInfo info)
        {
            // Removed from the cache before the store; leftover local files are cleaned only when
            // the store is the local file.
            DataSourceCache.Remove(info.Name);

            IDataSourceSettingsSerializer serializer = GetSerializer();

            serializer.DeleteDataSource(info);

            CleanupDataSourceFiles(info, serializer is DataSourceSettingsFileSerializer);
        }

        /// <summary>
        /// A path counts as local when it starts with a logical drive root such as "C:\". Mapped
        /// network drives are logical drives too. UNC paths and empty paths are not local.
        /// </summary>
        private Boolean PathIsLocal(String path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            return Environment.GetLogicalDrives().Any(drive => path.StartsWith(drive, StringComparison.CurrentCultureIgnoreCase));
        }

        private void CleanupDataSourceFiles(DataSourceInfo info, Boolean localSettings)
        {
            // The Office connection file of a cube source is deleted whatever store is in use.
            if (info is CubeDataSourceInfo cubeInfo)
            {
                OfficeDataConnectionWriter officeConnectionWriter =
                    new OfficeDataConnectionWriter(ExcelApplication.OfficeMajorVersion);

                officeConnectionWriter.Delete(cubeInfo.Name);
            }

            if (localSettings)
            {
                if ((FileUtility.PathIsLocal(info.FavoriteTablesPath)) && (File.Exists(info.FavoriteTablesPath)))
                    File.Delete(info.FavoriteTablesPath);

                if ((FileUtility.PathIsLocal(info.DrilldownViewsPath)) && (File.Exists(info.DrilldownViewsPath)))
                    File.Delete(info.DrilldownViewsPath);

                if (info is NavCFrontDataSourceInfo navInfo)
                {
                    if ((FileUtility.PathIsLocal(navInfo.DrilldownFormsPath)) && (File.Exists(navInfo.DrilldownFormsPath)))
                        File.Delete(navInfo.DrilldownFormsPath);

                    if ((FileUtility.PathIsLocal(navInfo.TableDetailsPath)) && (File.Exists(navInfo.TableDetailsPath)))
                        File.Delete(navInfo.TableDetailsPath);
                }
            }
        }

        /// <summary>
        /// Precedence: online settings first, then the settings service (except in Express), and
        /// otherwise the local file at Path. A new serializer is made on each call.
        /// </summary>
        private IDataSourceSettingsSerializer GetSerializer()
        {
            if (JetSettings.Instance.UseBelroTiaOnlineSettings)
            {
                return new DataSourceSettingsAnglesSerializer();
            }

            if (JetSettings.Instance.UseCentralizedSettings && !ProductManager.Instance.IsExpress)
            {
                return new DataSourceSettingsServiceSerializer(JetSettingsServiceClientProvider.Instance);
            }

            return new DataSourceSettingsFileSerializer(Path);
        }

        /// <summary>
        /// In simulated Express or Financials mode, Load keeps only the one source named by
        /// ExpressModeDataSourceName, so saving the cache alone would drop every other stored
        /// source. This reloads the stored list and replaces or appends that one entry by name. For
        /// example, stored A, B, C and cached B' gives A, B', C; stored A, C and cached B' gives A,
        /// C, B'.
        /// </summary>
        private IEnumerable<DataSourceInfo> MergeSimulatedDataSource(IEnumerable<DataSourceInfo> dataSources, IDataSourceSettingsSerializer serializer)
        {
            List<DataSourceInfo> savedDataSources = LoadDataSources(serializer).ToList();

            // With nothing stored yet, the cached list is saved as it is.
            if (savedDataSources.Any())
            {
                // Only the first cached source is merged, and names are compared with ==, so the
                // match is case-sensitive, unlike the cache.
                int newDataSourceIndex = savedDataSources.FindIndex(i => i.Name == dataSources.First().Name);

                if (newDataSourceIndex >= 0)
                {
                    savedDataSources[newDataSourceIndex] = dataSources.First();
                }
                else
                {
                    savedDataSources.Add(dataSources.First());
                }

                dataSources = savedDataSources;
            }

            return dataSources;
        }

        private void SaveCentralizedFavorites(DataSourceInfo dataSource)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
                {
                    dataSource.FavoriteTables.Write(writer);
                    writer.Flush();

                    // Rewinds the stream after writing; otherwise the reader would start at the
                    // end and send an empty string.
                    stream.Position = 0;

                    using (DataSourceServiceClient serviceClient = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // Sources without an Id are not sent to the service.
                            if (dataSource.Id != null)
                            {
                                serviceClient.UpdateFavorites((long)dataSource.Id, reader.ReadToEnd());
                            }
                        }
                    }
                }
            }
        }

        private void SaveLocalFavorites(DataSourceInfo dataSource)
        {
            if (!File.Exists(dataSource.FavoriteTablesPath))
            {
                dataSource.FavoriteTablesPath = String.Empty;
            }

            bool saved = false;

            // Make 10 attemps over one second
            for (int i = 0; i < 10; i++)
            {
                saved = TrySaveFavorites(dataSource, dataSource.FavoriteTablesPath, false);

                if (saved)
                {
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            if (!saved)
            {
                // If we couldn't overwrite the file, save it to a file with a unique name
                string path = FileUtility.GetUniqueFileName(dataSource.FavoriteTablesPath);
                TrySaveFavorites(dataSource, path, false);

                // Try one last time to save to the last used location, so that an error is raised if it still fails.
                TrySaveFavorites(dataSource, dataSource.FavoriteTablesPath, true);
            }
        }

        private Boolean TrySaveFavorites(DataSourceInfo dataSourceInfo, String path, Boolean throwException)
        {
            try
            {
                // Create truncates an existing file. FileShare.Read lets other readers open the
                // file while it is written.
                using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    XmlTextWriter xmlWriter = new XmlTextWriter(stream, System.Text.Encoding.UTF8);

                    dataSourceInfo.FavoriteTables.Write(xmlWriter);

                    xmlWriter.Flush();
                }

                return true;
            }
            catch
            {
                if (throwException)
                {
                    throw;
                }
                return false;
            }
        }

        private void DataSourceInfo_FavoriteTablesRequested(object sender, EventArgs<FavoriteTableCollection> e)
        {
            if (JetSettings.Instance.UseCentralizedSettings)
            {
                if (sender is DataSourceInfo dataSource)
                {
                    string data = string.Empty;

                    using (DataSourceServiceClient serviceClient = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                    {
                        // Sources without an Id have no server record, so data stays empty and
                        // nothing is loaded.
                        if (dataSource.Id != null)
                        {
                            data = serviceClient.ReadFavorites((long)dataSource.Id);
                        }

                        if (!string.IsNullOrEmpty(data))
                        {
                            using (var reader = XDocument.Parse(data).CreateReader())
                            {
                                // If deserialization fails just clear all existing favorites and continue
                                try
                                {
                                    e.Data = FavoriteTableCollection.Load(reader);
                                }
                                catch (Exception ex)
                                {
                                    ErrorHandler.Handle(ex);

                                    serviceClient.ClearFavorites((long)dataSource.Id);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void NavCFrontDataSourceInfo_DrilldownFormsRequested(object sender, DrilldownFormsRequestedEventArgs e)
        {
            if (JetSettings.Instance.UseCentralizedSettings)
            {
                if (sender is NavCFrontDataSourceInfo dataSourceInfo)
                {
                    if (dataSourceInfo.Id != null)
                    {
                        using (DataSourceServiceClient serviceClient = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                        {
                            // Put the in memory saved forms synced with the forms on the server
                            XElement element = serviceClient.ReadTableDetails((long)dataSourceInfo.Id);
                            e.DrilldownForms.Load(element);
                        }
                    }
                }
            }
        }

        private void NavCFrontDataSourceInfo_DrilldownFormRequested(object sender, DrilldownFormRequestedEventArgs e)
        {
            if (JetSettings.Instance.UseCentralizedSettings)
            {
                if (sender is NavCFrontDataSourceInfo dataSourceInfo)
                {
                    if (dataSourceInfo.Id != null)
                    {
                        using (DataSourceServiceClient serviceClient = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                        {
                            // Put the in memory saved forms synced with the forms on the server
                            XElement element = serviceClient.ReadSingleTableDetails((long)dataSourceInfo.Id, e.TableId);
                            // When the service has no details for the table, e.FormId is left as
                            // the caller set it.
                            if (element != null)
                            {
                               XmlDocument document = new XmlDocument();
                               document.Load(element.CreateReader());

                               NavTableDetails tableDetails = NavTableDetails.LoadXml(document.DocumentElement);
                               // The drilldown form id is tried first; the lookup form id is used
                               // only when that does not parse.
                               if (TryParseDrilldownFormId(tableDetails.DrilldownFormId, out var form)
                                   || TryParseDrilldownFormId(tableDetails.LookupFormId, out form))
                               {
                                   e.FormId = form;
                               }
                            }
                        }
                    }
                }
            }
        }

        #endregion // Methods

        #region IEnumerable Implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion // IEnumerable Implementation

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Implementation
        public static readonly string InitialDataSourceName = StringResources.DataSourceType_NoDataSource;
    }
}
