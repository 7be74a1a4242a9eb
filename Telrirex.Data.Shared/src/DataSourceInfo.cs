/*
 * Describes one configured data source: its identity, sharing flag, impersonation details,
 * per-source display settings held as scoped SettingValue properties, and its favorite tables. The
 * two Create factories map a DataSourceType to a concrete subclass, built either from a name with
 * defaults or from a persisted DataSourceSettings. Settings move by reflection. LoadSettings
 * copies named string settings into the typed SettingValue and SettingCollection properties, and
 * ToSettings, through SetProperties, writes them back as strings. Both directions match on
 * property names and the DefaultScope attribute. Favorite tables load lazily, from a local XML
 * file or through the FavoriteTablesRequested event when metadata is centralized.
 */
namespace Telrirex.Data.Shared
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;

    using Telrirex.Data.Shared.Ado;
    using Telrirex.Data.Shared.CloudConnector;
    using Telrirex.Data.Shared.Cubes;
    using Telrirex.Data.Shared.Nav;
    using Telrirex.Data.Shared.SynapseWithFandSC;
    using Telrirex.Services.Shared.Models;
    using GartaDex;
    using GartaDex.Attributes;
    using GartaDex.Resources;

    /// <summary>
    /// Abstract base for every data source kind; subclasses override the capability flags and
    /// settings, and supply Clone(string). Serialization is opt-in through DataContract, so only
    /// members marked DataMember are persisted, and unknown members are kept in ExtensionData.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract]
    internal abstract class DataSourceInfo : IExtensibleDataObject, IDataSourceDisplayInfo
    {
        /// <summary>
        /// Format strings whose {0} is replaced by the cleaned data source name in CreateLocalPath.
        /// </summary>
        private const string FavoriteTablesFileName = "{0} Favorite Tables.xml";
        private const string DrilldownViewsFileName = "{0} Drilldown Views.xml";

        /// <summary>
        /// Backing fields for the path properties; an empty value is replaced lazily by a
        /// name-derived path in the getters.
        /// </summary>
        [DataMember] private string myFavoriteTablesPath;

        [DataMember] private string myDrilldownViewsPath;

        /// <summary>
        /// Backing fields for the scoped display settings; LoadDefaultValues fills them, and
        /// LoadDefaultScopes then sets their scopes by reflection.
        /// </summary>
        [DataMember] private SettingValue<bool> myDisplayFavorites;

        [DataMember] private SettingValue<bool> myDisplayEmptyTables;

        [DataMember] private SettingValue<bool> myDisplayRecordCount;

        [DataMember] private SettingValue<bool> myBlankFilterMatchesNull;

        [DataMember] private SettingValue<TableListFilter> myTableListFilter;

        /// <summary>
        /// Cached favorite tables, filled on first read of FavoriteTables and left null until then.
        /// </summary>
        [DataMember] private FavoriteTableCollection myFavoriteTables;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<EventArgs<FavoriteTableCollection>> FavoriteTablesRequested;

        [DataMember]
        public long? Id
        {
            get;

            set;
        }

        [DataMember]
        public string Name
        {
            get;

            private set;
        }

        [DataMember]
        public DataSourceType Type
        {
            get;

            protected set;
        }

        [DataMember]
        public bool UseCentralizedMetadata
        {
            get;

            set;
        }

        [DataMember]
        public bool IsShared
        {
            get;

            set;
        }

        /// <summary>
        /// This property and the following ones carry no DataMember attribute, so a DataContract
        /// round trip does not keep their values.
        /// </summary>
        public bool IsJetHubDataSource
        {
            get;

            set;
        }

        public string JetHubUrl
        {
            get;

            set;
        }

        public bool NeedForceImpersonation
        {
            get;

            set;
        }

        public bool IsLocalDatasource
        {
            get;

            set;
        }

        public bool PreloadingDataSourceSchema
        {
            get;

            set;
        }

        [Serialize(SerializeMemberType.LocalPath, "myFavoriteTablesPath")]
        [DefaultScope(SettingScope.User)]
        public virtual string FavoriteTablesPath
        {
            get
            {
                // DataContract deserialization does not run constructors, so a deserialized
                // instance may arrive with no path; the getter derives one from the name and
                // caches it in the field.
                if (string.IsNullOrEmpty(this.myFavoriteTablesPath))
                {
                    this.myFavoriteTablesPath = this.CreateLocalPath(FavoriteTablesFileName);
                }

                return this.myFavoriteTablesPath;
            }

            set
            {
                // PropertyChanged is raised after the field is assigned, so handlers that read
                // the property see the new value. Every setter in this type keeps that order.
                var changed = this.myFavoriteTablesPath != value;
                this.myFavoriteTablesPath = value;

                if (changed)
                {
                    this.OnPropertyChanged("FavoriteTablesPath");
                }
            }
        }

        [Serialize(SerializeMemberType.LocalPath, "myDrilldownViewsPath")]
        [DefaultScope(SettingScope.User)]
        public virtual string DrilldownViewsPath
        {
            get
            {
                // Same lazy derivation as FavoriteTablesPath, using the drilldown views file name
                // format.
                if (string.IsNullOrEmpty(this.myDrilldownViewsPath))
                {
                    this.myDrilldownViewsPath = this.CreateLocalPath(DrilldownViewsFileName);
                }

                return this.myDrilldownViewsPath;
            }

            set
            {
                var changed = this.myDrilldownViewsPath != value;
                this.myDrilldownViewsPath = value;

                if (changed)
                {
                    this.OnPropertyChanged("DrilldownViewsPath");
                }
            }
        }

        [DataMember]
        [Serialize(SerializeMemberType.Property, null)]
        [DefaultScope(SettingScope.Machine)]
        public virtual SettingValue<string> DefaultCompany
        {
            get
            {
                // In this base type the getter always yields an empty company and the setter
                // discards its value, so only overriding subclasses hold a real company. The empty
                // string becomes a SettingValue through its implicit conversion.
                return string.Empty;
            }

            set
            {
            }
        }

        [Serialize(SerializeMemberType.Property, null)]
        [DefaultScope(SettingScope.Machine)]
        public virtual SettingValue<bool> DisplayEmptyTables
        {
            get
            {
                return this.myDisplayEmptyTables;
            }

            set
            {
                var changed = this.myDisplayEmptyTables != value;
                this.myDisplayEmptyTables = value;

                if (changed)
                {
                    this.OnPropertyChanged("DisplayEmptyTables");
                }
            }
        }

        [Serialize(SerializeMemberType.Property, null)]
        [DefaultScope(SettingScope.Machine)]
        public virtual SettingValue<bool> DisplayRecordCount
        {
            get
            {
                return this.myDisplayRecordCount;
            }

            set
            {
                var changed = this.myDisplayRecordCount != value;
                this.myDisplayRecordCount = value;

                if (changed)
                {
                    this.OnPropertyChanged("DisplayRecordCount");
                }
            }
        }

        [Serialize(SerializeMemberType.Property, null)]
        [DefaultScope(SettingScope.Machine)]
        public virtual SettingValue<bool> DisplayFavorites
        {
            get
            {
                // In Express or simulated Express editions the getter reports false whatever is
                // stored, and the stored value is left unchanged. Callers that copy through this
                // getter, such as the copying constructor, therefore receive false in those
                // editions.
                if (ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsExpress)
                {
                    return false;
                }

                return this.myDisplayFavorites;
            }

            set
            {
                var changed = this.myDisplayFavorites != value;
                this.myDisplayFavorites = value;

                if (changed)
                {
                    this.OnPropertyChanged("DisplayFavorites");
                }
            }
        }

        [Serialize(SerializeMemberType.Property, null)]
        [DefaultScope(SettingScope.Machine, SettingScope.Shared)]
        public virtual SettingValue<bool> BlankFilterMatchesNull
        {
            get
            {
                return this.myBlankFilterMatchesNull;
            }

            set
            {
                var changed = this.myBlankFilterMatchesNull != value;
                this.myBlankFilterMatchesNull = value;

                if (changed)
                {
                    this.OnPropertyChanged("BlankFilterMatchesNull");
                }
            }
        }

        [Serialize(SerializeMemberType.Property, null)]
        [DefaultScope(SettingScope.Machine)]
        public virtual SettingValue<TableListFilter> TableListFilter
        {
            get
            {
                return this.myTableListFilter;
            }

            set
            {
                var changed = this.myTableListFilter != value;
                this.myTableListFilter = value;

                if (changed)
                {
                    this.OnPropertyChanged("TableListFilter");
                }
            }
        }

        /// <summary>
        /// Capability flags with base defaults; subclasses override the ones their source supports
        /// differently, and callers read them to enable or hide features.
        /// </summary>
        public virtual bool SupportsCompanies
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsGL
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsKeySpecification
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsFriendlyNames
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsFormulaFields
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsFlowFields
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsCubeValues
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsLimitPercentage
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsSubQueries
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsBinaryQueries
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsCountQueries
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsCaptionQueries
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsLinks
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// int.MaxValue means no filter length limit is applied at this level.
        /// </summary>
        public virtual int MaxFilterLength
        {
            get
            {
                return int.MaxValue;
            }
        }

        public virtual bool IsCompanyCaseSensitive
        {
            get
            {
                return true;
            }
        }

        public FavoriteTableCollection FavoriteTables
        {
            get
            {
                // Loaded once and then cached, so later changes to UseCentralizedMetadata or to
                // the local file have no effect while the field is set.
                if (this.myFavoriteTables == null)
                {
                    if (this.UseCentralizedMetadata)
                    {
                        // The empty collection is handed to handlers, which may fill it or replace
                        // eventArgs.Data. If no handler is attached, the empty collection is
                        // cached as the result.
                        this.myFavoriteTables = new FavoriteTableCollection();

                        var eventArgs = new EventArgs<FavoriteTableCollection>(this.myFavoriteTables);
                        this.OnFavoriteTablesRequested(eventArgs);
                        this.myFavoriteTables = eventArgs.Data;
                    }
                    else
                    {
                        // Local mode reads the XML file at FavoriteTablesPath; a missing or
                        // unreadable file yields an empty collection.
                        this.myFavoriteTables = this.LoadLocalFavorites();
                    }
                }

                return this.myFavoriteTables;
            }
        }

        public bool IsNavDataSource
        {
            get
            {
                // These type checks delegate to DataSourceSettings' static classifiers and depend
                // only on Type.
                return DataSourceSettings.IsDataSourceTypeNav(this.Type);
            }
        }

        public bool IsBusinessCentralDataSource
        {
            get
            {
                return DataSourceSettings.IsDataSourceTypeBusinessCentral(this.Type);
            }
        }

        public bool IsNavBusinessCentralWebServicesDataSource
        {
            get
            {
                return DataSourceSettings.IsDataSourceTypeNavBusinessCentralWebServices(this.Type);
            }
        }

        public bool IsGpDataSource
        {
            get
            {
                return DataSourceSettings.IsDataSourceTypeGp(this.Type);
            }
        }

        /// <summary>
        /// The initializer runs only through a constructor, and this property is not a DataMember,
        /// so a DataContract-deserialized instance holds false here.
        /// </summary>
        public bool ShouldCreateConnectionsPerThread { get; set; } = true;

        public virtual Encoding BinaryTextEncoding
        {
            get
            {
                // Encoding.Default depends on the runtime and the machine's settings; subclasses
                // override it when their binary text has a fixed encoding.
                return Encoding.Default;
            }
        }

        public virtual bool ShouldImpersonate
        {
            get
            {
                return false;
            }
        }

        public bool IsRunningInServiceTier { get; set; }

        public string ImpersonationUsername { get; set; }

        public string ImpersonationPassword { get; set; }

        public string ImpersonationDomain { get; set; }

        public bool FavoritesChanged { get; set; }

        public string O365RefreshToken { get; set; }

        public bool SaveO365RefreshTokenToDb { get; set; }

        /// <summary>
        /// Holds members found during DataContract deserialization that this type does not declare,
        /// so they are written back on serialization.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Runs no defaults; the fields stay unset until a caller or deserialization fills them.
        /// </summary>
        protected DataSourceInfo()
        {
        }

        protected DataSourceInfo(string name, DataSourceType type, bool isShared)
        {
            // Null and empty names both raise ArgumentNullException here, while Rename uses a
            // separate exception for the empty case.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            this.Name = name;
            this.Type = type;
            // IsShared must be set before LoadDefaultScopes, which uses it to choose shared or
            // personal scopes. LoadDefaultValues must run first because the scopes are written
            // onto the SettingValue instances it creates. Both methods are virtual and are called
            // from the base constructor, so subclass overrides run before the subclass constructor
            // body.
            this.IsShared = isShared;
            this.UseCentralizedMetadata = false;
            this.LoadDefaultValues();
            this.LoadDefaultScopes();
        }

        protected DataSourceInfo(string name, DataSourceInfo copyFrom)
            : this(name, copyFrom.Type, copyFrom.IsShared)
        {
            // The chained constructor has already applied defaults; these lines overwrite them.
            // The paths are copied from the source rather than derived from the new name, so the
            // copy points at the source's files.
            this.FavoriteTablesPath = copyFrom.FavoriteTablesPath;
            this.DrilldownViewsPath = copyFrom.DrilldownViewsPath;
            this.DefaultCompany = copyFrom.DefaultCompany.Clone();
            this.UseCentralizedMetadata = copyFrom.UseCentralizedMetadata;
            this.BlankFilterMatchesNull = copyFrom.BlankFilterMatchesNull.Clone();
            this.DisplayFavorites = copyFrom.DisplayFavorites.Clone();
            this.DisplayEmptyTables = copyFrom.DisplayEmptyTables.Clone();
            this.DisplayRecordCount = copyFrom.DisplayRecordCount.Clone();
            this.TableListFilter = copyFrom.TableListFilter.Clone();
            this.IsShared = copyFrom.IsShared;
            this.IsRunningInServiceTier = copyFrom.IsRunningInServiceTier;
            this.ImpersonationUsername = copyFrom.ImpersonationUsername;
            this.ImpersonationPassword = copyFrom.ImpersonationPassword;
            this.ImpersonationDomain = copyFrom.ImpersonationDomain;
            // Reading copyFrom.FavoriteTables triggers the source's lazy load, and the copy then
            // shares that same collection instance.
            this.myFavoriteTables = copyFrom.FavoriteTables;
            this.Id = copyFrom.Id;
        }

        protected DataSourceInfo(DataSourceSettings settings)
            : this(settings?.Name ?? string.Empty, settings?.Type ?? 0, settings != null && settings.IsShared)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // The chained constructor applied defaults for this name and type; the values from
            // settings are now assigned, and LoadSettings below overwrites any default that has a
            // matching stored setting.
            this.Name = settings.Name;
            this.Type = settings.Type;
            this.Id = settings.Id;
            this.IsShared = settings.IsShared;
            // Setting-based instances always take favorite tables from the FavoriteTablesRequested
            // event instead of a local file.
            this.UseCentralizedMetadata = true;
            this.IsRunningInServiceTier = settings.IsRunningInServiceTier;
            this.ImpersonationUsername = settings.ImpersonationUsername;
            this.ImpersonationPassword = settings.ImpersonationPassword;
            this.ImpersonationDomain = settings.ImpersonationDomain;
            this.LoadSettings(settings);
        }

        /// <summary>
        /// Several DataSourceType values share one class that receives the type. Any unlisted type
        /// yields a NoDataSourceInfo instance rather than null.
        /// </summary>
        public static DataSourceInfo Create(string name, DataSourceType type, bool isShared = false)
        {
            switch (type)
            {
                case DataSourceType.Navision:
                    return new NavCFrontDataSourceInfo(name, isShared);
                case DataSourceType.SynapseWithFandSC:
                    return new SynapseWithFandSCDataSourceInfo(name, isShared, type);
                case DataSourceType.Universal:
                    return new AdoDataSourceInfo(name, isShared);
                case DataSourceType.GreatPlains:
                    return new GpDataSourceInfo(name, isShared);
                case DataSourceType.Warehouse:
                    return new WarehouseDataSourceInfo(name, isShared);
                case DataSourceType.Cube:
                    return new CubeDataSourceInfo(name, isShared);
                case DataSourceType.NavisionWebService:
                case DataSourceType.BusinessCentralWebServicesOnPrem:
                case DataSourceType.BusinessCentralWebServicesCloud:
                    return new NavWebServiceDataSourceInfo(name, isShared, type);
                case DataSourceType.NavisionSql:
                case DataSourceType.NavisionSqlMultitenant:
                case DataSourceType.BusinessCentralSql:
                case DataSourceType.BusinessCentralSqlMultitenant:
                    return new NavSqlDataSourceInfo(name, isShared, type);
                case DataSourceType.NavisionRemoteDataService:
                    return new NavRemoteServiceDataSourceInfo(name, isShared);
                case DataSourceType.GreatPlainsRemoteDataService:
                    return new GpRemoteServiceDataSourceInfo(name, isShared);
                case DataSourceType.WarehouseRemoteDataService:
                    return new WarehouseRemoteServiceDataSourceInfo(name, isShared);
                case DataSourceType.CloudConnector:
                    return new CloudConnectorDataSourceInfo(name, isShared);
                default:
                    return new NoDataSourceInfo();
            }
        }

        /// <summary>
        /// settings must be non-null, since its Type is read at once. Unlike the name-based
        /// overload, an unlisted type returns null here.
        /// </summary>
        public static DataSourceInfo Create(DataSourceSettings settings)
        {
            switch (settings.Type)
            {
                case DataSourceType.Navision:
                    return new NavCFrontDataSourceInfo(settings);
                case DataSourceType.Universal:
                    return new AdoDataSourceInfo(settings);
                case DataSourceType.GreatPlains:
                    return new GpDataSourceInfo(settings);
                case DataSourceType.Warehouse:
                    return new WarehouseDataSourceInfo(settings);
                case DataSourceType.Cube:
                    return new CubeDataSourceInfo(settings);
                case DataSourceType.NavisionWebService:
                case DataSourceType.BusinessCentralWebServicesOnPrem:
                case DataSourceType.BusinessCentralWebServicesCloud:
                    return new NavWebServiceDataSourceInfo(settings);
                case DataSourceType.NavisionSql:
                case DataSourceType.NavisionSqlMultitenant:
                case DataSourceType.BusinessCentralSql:
                case DataSourceType.BusinessCentralSqlMultitenant:
                    return new NavSqlDataSourceInfo(settings);
                case DataSourceType.NavisionRemoteDataService:
                    return new NavRemoteServiceDataSourceInfo(settings);
                case DataSourceType.GreatPlainsRemoteDataService:
                    return new GpRemoteServiceDataSourceInfo(settings);
                case DataSourceType.WarehouseRemoteDataService:
                    return new WarehouseRemoteServiceDataSourceInfo(settings);
                case DataSourceType.CloudConnector:
                    return new CloudConnectorDataSourceInfo(settings);
                case DataSourceType.SynapseWithFandSC:
                    return new SynapseWithFandSCDataSourceInfo(settings);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the name changes. PropertyChanged is not raised, and already derived file paths
        /// keep the old name.
        /// </summary>
        public void Rename(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name == string.Empty)
            {
                throw new ArgumentException("name");
            }

            this.Name = name;
        }

        /// <summary>
        /// Identity and impersonation fields are copied directly; SetProperties then appends every
        /// scoped setting and non-empty setting collection as strings. Create(settings) reverses
        /// this.
        /// </summary>
        public DataSourceSettings ToSettings(bool isDefault = false)
        {
            var settings = new DataSourceSettings(this.Name, this.Type, this.IsShared, false)
            {
                IsDefault = isDefault,
                Id = this.Id,
                IsRunningInServiceTier = this.IsRunningInServiceTier,
                ImpersonationUsername = this.ImpersonationUsername,
                ImpersonationPassword = this.ImpersonationPassword,
                ImpersonationDomain = this.ImpersonationDomain
            };

            this.SetProperties(settings);

            return settings;
        }

        public virtual DataSourceInfo Clone()
        {
            // The abstract Clone(string) builds the copy, and the service tier and impersonation
            // fields are then assigned from this instance.
            var clone = this.Clone(this.Name);
            clone.IsRunningInServiceTier = this.IsRunningInServiceTier;
            clone.ImpersonationUsername = this.ImpersonationUsername;
            clone.ImpersonationPassword = this.ImpersonationPassword;
            clone.ImpersonationDomain = this.ImpersonationDomain;

            return clone;
        }

        public abstract DataSourceInfo Clone(string name);

        protected virtual void LoadDefaultValues()
        {
            // Plain values are wrapped by SettingValue's implicit conversions. The setters raise
            // PropertyChanged, although during construction no handler can be attached yet.
            this.FavoriteTablesPath = this.CreateLocalPath(FavoriteTablesFileName);
            this.DrilldownViewsPath = this.CreateLocalPath(DrilldownViewsFileName);
            this.DefaultCompany = string.Empty;
            this.DisplayEmptyTables = true;
            this.DisplayRecordCount = false;
            this.DisplayFavorites = false;
            this.BlankFilterMatchesNull = true;
            this.TableListFilter = Telrirex.Data.Shared.TableListFilter.TablesAndViews;
        }

        protected virtual void LoadDefaultScopes()
        {
            foreach (var property in this.GetSettingProperties())
            {
                // Every SettingValue property must carry DefaultScopeAttribute, or indexing [0]
                // throws. The property value must also be non-null, which LoadDefaultValues
                // ensures for the base settings.
                var defaultScopeAttribute = property.GetCustomAttributes(typeof(DefaultScopeAttribute), true)[0] as DefaultScopeAttribute;
                var propertyValue = property.GetValue(this, null);
                // For example, a shared source with DefaultScope(Machine, Shared) gets the shared
                // scope on BlankFilterMatchesNull, and a personal source gets the personal one.
                var scope = this.IsShared ? defaultScopeAttribute.DefaultSharedScope : defaultScopeAttribute.DefaultPersonalScope;
                property.PropertyType.GetProperty("Scope").SetValue(propertyValue, scope, null);
            }

            foreach (var property in this.GetSettingCollectionProperties())
            {
                // Each setting collection property is replaced by a new empty instance, built with
                // the property name as its collection name.
                var instance = Activator.CreateInstance(property.PropertyType, property.Name);

                property.SetValue(this, instance, null);
            }
        }

        private FavoriteTableCollection LoadLocalFavorites()
        {
            var favoriteTables = new FavoriteTableCollection();

            if (File.Exists(this.FavoriteTablesPath))
            {
                using (var reader = XmlReader.Create(this.FavoriteTablesPath))
                {
                    try
                    {
                        // Parsing failures are caught below; on failure favoriteTables keeps the
                        // empty collection created above.
                        favoriteTables = FavoriteTableCollection.Load(reader);
                    }
                    catch (Exception exc)
                    {
                        // The file is deleted after logging, so the next load starts from an empty
                        // list instead of failing again.
                        JetLogger.Instance.Log(exc);

                        // Delete the invalid local favorites file
                        this.DeleteFavoriteTablesFile(reader);
                    }
                }
            }

            return favoriteTables;
        }

        private void DeleteFavoriteTablesFile(XmlReader reader)
        {
            if (reader != null)
            {
                // Closing the reader first releases its hold on the file so that File.Delete can
                // remove it; the enclosing using still disposes the reader afterwards.
                reader.Close();
            }

            File.Delete(this.FavoriteTablesPath);
        }

        private IEnumerable<PropertyInfo> GetSettingProperties()
        {
            // Only properties whose type is exactly a constructed SettingValue<T> match; types
            // derived from SettingValue<T> are not generic definitions of it and are skipped.
            return this.GetType().GetRuntimeProperties().Where(property => property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(SettingValue<>));
        }

        private IEnumerable<PropertyInfo> GetSettingCollectionProperties()
        {
            return this.GetType().GetRuntimeProperties().Where(property => this.IsSettingCollection(property.PropertyType));
        }

        private bool IsSettingCollection(Type propertyType)
        {
            // Walks the base type chain because collection properties may use types derived from
            // SettingCollection<T>; reaching object's null base ends the loop with false.
            while (propertyType != null)
            {
                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(SettingCollection<>))
                {
                    return true;
                }

                propertyType = propertyType.BaseType;
            }

            return false;
        }

        private void LoadSettings(DataSourceSettings settings)
        {
            var properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
            {
                // Only public instance properties marked DefaultScope are loaded; stored settings
                // without a matching property name are ignored.
                if (property.IsDefined(typeof(DefaultScopeAttribute), true))
                {
                    var setting = settings.Settings.FirstOrDefault(s => s.Name == property.Name);
                    var settingCollection = settings.SettingCollections.FirstOrDefault(s => s.Name == property.Name);
                    // When both a single setting and a collection share the property name, the
                    // single setting wins.
                    if (setting != null)
                    {
                        this.LoadSetting(property, setting);
                    }
                    else if (settingCollection != null)
                    {
                        this.LoadSettingCollection(property, settingCollection);
                    }
                }
            }
        }

        private void LoadSetting(PropertyInfo property, Setting<string> setting)
        {
            var type = property.PropertyType;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(SettingValue<>))
            {
                var propertyValue = property.GetValue(this, null);

                // The stored scope is applied before conversion, so if conversion fails the
                // property keeps its default value but takes the stored scope.
                type.GetProperty("Scope").SetValue(propertyValue, setting.Value.Scope, null);

                var valueProperty = type.GetProperty("Value");
                if (setting.Value.Value.TryConvertTo(valueProperty.PropertyType, out var newValue))
                {
                    valueProperty.SetValue(propertyValue, newValue, null);
                }
            }
        }

        private void LoadSettingCollection(PropertyInfo property, SettingCollection<string> settingCollection)
        {
            var type = property.PropertyType;
            if (this.IsSettingCollection(type))
            {
                // The collection type must offer a constructor taking a string name and a Values
                // property whose runtime type has an Add method.
                var newInstance = type.GetConstructor(new[] { typeof(string) }).Invoke(new object[] { property.Name });
                var collectionValues = type.GetProperty("Values").GetValue(newInstance, null);

                var add = collectionValues.GetType().GetMethod("Add");

                // The setting type is read from Add's parameter. For example, if Add takes
                // Setting<int>, settingType is Setting<int> and settingValueType becomes
                // SettingValue<int>.
                var settingType = add.GetParameters()[0].ParameterType;
                var settingValueType = typeof(SettingValue<>).MakeGenericType(settingType.GetGenericArguments());

                var settingValueScope = settingValueType.GetProperty("Scope");
                var settingValueValue = settingValueType.GetProperty("Value");

                var settingIsEncrypted = settingType.GetProperty("IsEncrypted");

                foreach (var item in settingCollection.Values)
                {
                    var addition = Activator.CreateInstance(settingValueType);

                    settingValueScope.SetValue(addition, item.Value.Scope, null);
                    // Items whose string fails to convert keep the new SettingValue's default
                    // value but still carry their stored scope.
                    if (item.Value.Value.TryConvertTo(settingValueValue.PropertyType, out var settingValue))
                    {
                        settingValueValue.SetValue(addition, settingValue, null);
                    }

                    // The setting type must have a constructor taking a name, a SettingValue and
                    // the shared flag; the encrypted flag is copied afterwards.
                    var setting = Activator.CreateInstance(settingType, item.Name, addition, this.IsShared);

                    settingIsEncrypted.SetValue(setting, item.IsEncrypted, null);

                    add.Invoke(collectionValues, new[] { setting });
                }

                // The rebuilt collection replaces the existing one, so items from
                // LoadDefaultScopes are not merged with it.
                property.SetValue(this, newInstance, null);
            }
        }

        private void SetProperties(DataSourceSettings settings)
        {
            var properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
            {
                if (property.IsDefined(typeof(DefaultScopeAttribute), true))
                {
                    var type = property.PropertyType;
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(SettingValue<>))
                    {
                        // The encrypted flag comes from EncryptAttribute on the property, not from
                        // the value.
                        var encryptedAttribute = property.IsDefined(typeof(EncryptAttribute), true);

                        var propertyValue = property.GetValue(this, null);
                        // A null SettingValue writes nothing, so when reloaded that property keeps
                        // the default set up by its constructor.
                        if (propertyValue != null)
                        {
                            var scope = (SettingScope)type.GetProperty("Scope").GetValue(propertyValue, null);
                            // Values are stored as Convert.ToString text; for example,
                            // DisplayEmptyTables true with the Machine scope becomes the setting
                            // "DisplayEmptyTables" with text "True" and scope Machine.
                            var settingValue = new SettingValue<string>(Convert.ToString(type.GetProperty("Value").GetValue(propertyValue, null)), scope);
                            var setting = new Setting<string>(property.Name, settingValue, encryptedAttribute);

                            settings.Settings.Add(setting);
                        }
                    }
                    else if (this.IsSettingCollection(type))
                    {
                        // The as-cast passes only collections whose runtime type is
                        // SettingCollection<string> or derived from it; others are skipped.
                        var propertySettingCollection = property.GetValue(this, null) as SettingCollection<string>;
                        if (propertySettingCollection != null)
                        {
                            // Empty collections are not written at all, and reloading then leaves
                            // the default empty collection in place.
                            if (propertySettingCollection.Values.Any())
                            {
                                // The entry is created on first use, and items are then appended
                                // to it under the same collection name.
                                if (!settings.SettingCollections.Contains(propertySettingCollection.Name))
                                {
                                    settings.SettingCollections.Add(new SettingCollection<string>(propertySettingCollection.Name));
                                }

                                foreach (var item in propertySettingCollection.Values)
                                {
                                    settings.SettingCollections[propertySettingCollection.Name].Values.Add(new Setting<string>(item.Name, item.Value, item.IsEncrypted));
                                }
                            }
                        }
                    }
                }
            }
        }

        protected string CreateLocalPath(string fileNameFormat)
        {
            // For example, Name "Sales" gives "Sales Favorite Tables.xml", combined with the
            // application data folder. The path is then truncated and passed through
            // GetUniqueFileName.
            var fileName = string.Format(fileNameFormat, FileUtility.CleanFilename(this.Name));
            return FileUtility.GetUniqueFileName(FileUtility.TruncatePath(System.IO.Path.Combine(EnvironmentUtility.ApplicationDataPath, fileName)));
        }

        protected virtual void OnFavoriteTablesRequested(EventArgs<FavoriteTableCollection> e)
        {
            // With no subscribers nothing happens, and FavoriteTables keeps the empty collection
            // it passed in.
            this.FavoriteTablesRequested?.Invoke(this, e);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The setters pass explicit names, so CallerMemberName only applies when a caller
            // omits the argument.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override bool Equals(object obj)
        {
            // Runtime types must match exactly, so instances of two different subclasses are never
            // equal.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var target = (DataSourceInfo)obj;
            // string.Equals compares ordinally and case-sensitively. Id, the paths,
            // DefaultCompany, BlankFilterMatchesNull, TableListFilter and the favorites are not
            // compared.
            if (!this.Name.Equals(target.Name))
            {
                return false;
            }

            if (!this.Type.Equals(target.Type))
            {
                return false;
            }

            if (this.IsShared != target.IsShared)
            {
                return false;
            }

            if (this.DisplayEmptyTables != target.DisplayEmptyTables)
            {
                return false;
            }

            if (this.DisplayRecordCount != target.DisplayRecordCount)
            {
                return false;
            }

            if (this.UseCentralizedMetadata != target.UseCentralizedMetadata)
            {
                return false;
            }

            if (this.DisplayFavorites != target.DisplayFavorites)
            {
                return false;
            }

            if (this.IsRunningInServiceTier != target.IsRunningInServiceTier)
            {
                return false;
            }

            if (this.ImpersonationUsername != target.ImpersonationUsername)
            {
                return false;
            }

            if (this.ImpersonationPassword != target.ImpersonationPassword)
            {
                return false;
            }

            if (this.ImpersonationDomain != target.ImpersonationDomain)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // XORs exactly the eleven fields Equals compares, with null impersonation strings
            // contributing 0, so changing any of them changes the hash while the instance sits in
            // a hashed collection.
            return 0 ^ this.Name.GetHashCode() ^ this.Type.GetHashCode() ^ this.IsShared.GetHashCode() ^ this.DisplayEmptyTables.GetHashCode() ^ this.DisplayRecordCount.GetHashCode() ^ this.UseCentralizedMetadata.GetHashCode() ^ this.DisplayFavorites.GetHashCode() ^
                   this.IsRunningInServiceTier.GetHashCode() ^ (this.ImpersonationUsername?.GetHashCode() ?? 0) ^ (this.ImpersonationPassword?.GetHashCode() ?? 0) ^ (this.ImpersonationDomain?.GetHashCode() ?? 0);
        }
    }
}
