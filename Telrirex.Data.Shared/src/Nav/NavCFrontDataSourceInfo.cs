/*
 * Holds the settings of a Navision data source: server, server type, network type, database,
 * cache, client and temp directories, and the language module directory. It also works out which
 * drilldown form to open for a table. Most settings live in SettingValue fields serialized as data
 * members, and each setter raises a change notification only when the value really changes.
 * Drilldown lookups go through a per-instance cache, filled from centralized-metadata event
 * handlers, a local XML file, or built-in defaults chosen by the installed client's major version.
 * Equals and GetHashCode compare the connection settings, and the conversion methods turn stored
 * client directory and exe name values into paths.
 */
using System;
using System.IO;

using System.Runtime.Serialization;

using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Attributes;
using Telrirex.Services.Shared.Models;
using System.Reflection;


namespace Telrirex.Data.Shared.Nav
{
    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class NavCFrontDataSourceInfo : NavDataSourceInfoBase
    {
        /// <summary>
        /// Used as the field default and as the fallback whenever CacheSize is given zero or a
        /// negative number.
        /// </summary>
        public const Int32 DefaultCacheSize = 8192;
        public const Int32 DefaultBudgetUploadForm = 14086200;
        /// <summary>
        /// Client file names returned by ClientExeName when ClientPath does not itself name an
        /// .exe; the choice follows ServerType.
        /// </summary>
        public const String NativeClientExeName = "fin.exe";
        public const String SqlClientExeName = "finsql.exe";
        /// <summary>
        /// Format strings with a single placeholder; DrillFormsFileName is passed to
        /// CreateLocalPath when DrilldownFormsPath is empty.
        /// </summary>
        public const string DrillFormsFileName = "{0} Drilldown Forms.xml";
        public const string TableDetailsFileName = "{0} Table Details.xml";

        /// <summary>
        /// Drilldown defaults are loaded for this major version when no client executable is found,
        /// so ClientVersion is null.
        /// </summary>
        private const Int32 DefaultDrilldownFormVersion = 5;
        private const Int32 MaxCFrontFilterLength = 375;
        #region Properties

        #region Serializable Properties
        [DataMember]
        public String TempUserId { get; set; }

        [DataMember]
        public String TempPassword { get; set; }

        [DataMember]
        private SettingValue<Int32> myCacheSize = DefaultCacheSize;

        [DataMember]
        private SettingValue<String> myClientDirectory = string.Empty;

        [DataMember]
        private SettingValue<String> myClientExeName = (string.Empty);

        [DataMember]
        private String myDrilldownFormsPath = String.Empty;

        [DataMember]
        private SettingValue<Data.Shared.Nav.NavServerType> myServerType = NavServerType.Native;

        /// <summary>
        /// This and the fields below it have no initializer, so they stay null until
        /// LoadDefaultValues, a copy or deserialization assigns them.
        /// </summary>
        [DataMember]
        private SettingValue<String> myCFrontDirectory;

        [DataMember]
        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.Machine)]
        public SettingValue<String> CFrontTempFilesDirectory { get; set; }

        [DataMember]
        private SettingValue<String> myLanguageModuleDirectory;

        [DataMember]
        private SettingValue<String> myServer;

        [DataMember]
        private SettingValue<NavNetType> myNetType;

        [DataMember]
        private SettingValue<String> myDatabaseName;

        [DataMember]
        private SettingValue<Boolean> myCommitCache;
        
        [DataMember]
        private SettingValue<Int32> myBudgetUploadForm;

        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User)]
        public SettingValue<String> CFrontDirectory
        {
            get { return myCFrontDirectory; }
            set
            {
                // Change notification is raised after the field is updated, so handlers reading
                // the property during the event see the new value. The other setters follow the
                // same order.
                var changed = myCFrontDirectory != value;
                myCFrontDirectory = value;
                if (changed)
                { OnPropertyChanged("CFrontDirectory"); }
            }
        }

        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<String> Server
        {
            get { return myServer; }
            set
            {
                var changed = myServer != value;
                myServer = value;
                if (changed)
                { OnPropertyChanged("Server"); }
            }
        }
        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<NavServerType> ServerType
        {
            get { return myServerType; }
            set
            {
                var changed = myServerType != value;
                myServerType = value;
                if (changed)
                { OnPropertyChanged("ServerType"); }
            }
        }

        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<NavNetType> NetType
        {
            get { return myNetType; }
            set
            {
                var changed = myNetType != value;
                myNetType = value;
                if (changed)
                { OnPropertyChanged("NetType"); }
            }
        }
        
        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<String> DatabaseName
        {
            get { return myDatabaseName; }
            set
            {
                var changed = myDatabaseName != value;
                myDatabaseName = value;
                if (changed)
                { OnPropertyChanged("DatabaseName"); }
            }
        }

        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<Int32> CacheSize
        {
            get { return myCacheSize; }
            set {
                // A non-positive size is replaced before the comparison, so setting 0 stores 8192
                // and raises a notification only if the old value was not already 8192.
                if (value <= 0) { value = DefaultCacheSize; }
                var changed = myCacheSize != value;
                myCacheSize = value;
                if (changed) { OnPropertyChanged("CacheSize"); }
            }
        }

        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<bool> CommitCache
        {
            get { return myCommitCache; }
            set
            {
                var changed = myCommitCache != value;
                myCommitCache = value;
                if (changed)
                { OnPropertyChanged("CommitCache"); }
            }
        }

        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User)]
        public SettingValue<String> LanguageModuleDirectory
        {
            get { return myLanguageModuleDirectory; }
            set
            {
                var changed = myLanguageModuleDirectory != value;
                myLanguageModuleDirectory = value;
                if (changed)
                { OnPropertyChanged("LanguageModuleDirectory"); }
            }
        }

        [Serialize(SerializeMemberType.ServerSetting, "")]
        [DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<Int32> BudgetUploadForm
        {
            get { return myBudgetUploadForm; }
            set
            {
                var changed = myBudgetUploadForm != value;
                myBudgetUploadForm = value;
                if (changed)
                { OnPropertyChanged("BudgetUploadForm"); }
            }
        }
        
        [Serialize(SerializeMemberType.Field, "myDrilldownFormsPath")]
        [DefaultScope(SettingScope.Machine)]
        public string DrilldownFormsPath
        {
            get
            {
                // Lazily fills in a default location built from DrillFormsFileName, so the getter
                // never returns an empty path and the filled value is kept in the field.
                if (string.IsNullOrEmpty(myDrilldownFormsPath))
                {
                    myDrilldownFormsPath = CreateLocalPath(DrillFormsFileName);
                }
                return myDrilldownFormsPath;
            }
            set
            {
                // Drops the cached drilldown forms when the path changes or is cleared, so the
                // next GetDrilldownForm reads the new file instead of entries loaded from the old
                // one.
                if (value == null || !value.Equals(myDrilldownFormsPath)) myDrilldownForms = null;

                var changed = myDrilldownFormsPath != value;
                myDrilldownFormsPath = value;

                if (changed)
                {
                    OnPropertyChanged("DrilldownFormsPath");
                }
            }
        }
        
        
        #endregion

        private NavHelpTopicCollection myHelpTopics = new NavHelpTopicCollection();

        public NavHelpTopicCollection HelpTopics
        {
            // A HelpTopics value set to null is replaced by a new empty collection on the next
            // read.
            get { return myHelpTopics ?? (myHelpTopics = new NavHelpTopicCollection()); }
            set { myHelpTopics = value; }
        }

        public String ClientExeName
        {
            get
            {
                // A ClientPath that already names an .exe wins; for example "C:\Nav\fin.exe"
                // yields "fin.exe". Otherwise the name follows ServerType, so Sql gives finsql.exe
                // and every other type gives fin.exe.
                if(System.IO.Path.HasExtension(ClientPath) &&
                   System.IO.Path.GetExtension(ClientPath).IsEquivalentTo(".exe"))
                { return System.IO.Path.GetFileName(ClientPath); }

                return (ServerType == NavServerType.Sql) ? SqlClientExeName : NativeClientExeName;
            }
            set
            {
                var changed = myClientExeName != value;
                // The stored name is not read by the getter above, which derives the name from
                // ClientPath and ServerType.
                myClientExeName = value;
                if (changed) { OnPropertyChanged("ClientExeName"); }
            }
        }
        
        public NavVersionInfo ClientVersion
        {
            get
            {
                // Checks the file system on every read and builds a new NavVersionInfo each time;
                // a missing executable gives null, not an exception.
                var clientFile = System.IO.Path.Combine(ClientDirectory, ClientExeName);
                return System.IO.File.Exists(clientFile) ? new NavVersionInfo(clientFile) : (NavVersionInfo)null;
            }
        }

        private NavDrilldownForms myDrilldownForms;

        private NavDrilldownForms DrilldownForms
        {
            get { return myDrilldownForms ?? (myDrilldownForms = new NavDrilldownForms()); }
        }
        private NavDrilldownForms myDefaultDrilldownForms;

        private NavDrilldownForms DefaultDrilldownForms
        {
            get
            {
                // Loaded once per instance and kept for its lifetime, unlike GetDrilldownForms,
                // which loads a fresh default set on every call.
                if (myDefaultDrilldownForms == null)
                {
                    Int32 version = DefaultDrilldownFormVersion;

                    if (ClientVersion != null) version = ClientVersion.MajorVersion;

                    myDefaultDrilldownForms = NavDrilldownForms.LoadDefault(version);
                }

                return myDefaultDrilldownForms;
            }
        }

        #endregion

        public NavCFrontDataSourceInfo(String name, Boolean isShared = false) : base(name, DataSourceType.Navision, isShared) { }
        /// <summary>
        /// Each setting is cloned and assigned through its setter, so change notifications fire,
        /// and CacheSize goes through the non-positive check again.
        /// </summary>
        public NavCFrontDataSourceInfo(String name, NavCFrontDataSourceInfo copyFrom) : base(name, copyFrom)
        {
            this.Server = copyFrom.Server.Clone();
            this.ServerType = copyFrom.ServerType.Clone();
            this.DatabaseName = copyFrom.DatabaseName.Clone();
            this.NetType = copyFrom.NetType.Clone();
            this.CacheSize = copyFrom.CacheSize.Clone();
            this.CommitCache = copyFrom.CommitCache.Clone();
            this.CFrontDirectory = copyFrom.CFrontDirectory.Clone();
            this.CFrontTempFilesDirectory = copyFrom.CFrontTempFilesDirectory.Clone();
            this.LanguageModuleDirectory = copyFrom.LanguageModuleDirectory.Clone();
            this.BudgetUploadForm = copyFrom.BudgetUploadForm.Clone();
            // Reading the source's DrilldownFormsPath fills in the source's default path if it was
            // empty, so the copy always receives a non-empty path.
            this.DrilldownFormsPath = copyFrom.DrilldownFormsPath;
            this.HelpTopics = (NavHelpTopicCollection)copyFrom.HelpTopics.Clone();
            this.TableDetailsPath = copyFrom.TableDetailsPath;
        }
        public NavCFrontDataSourceInfo(DataSourceSettings settings) : base(settings) { }
        
        public NavNetType[] GetAvailableNetTypes()
        {
            // Native servers offer three network types and Sql servers four; any other server type
            // returns null, so callers must handle a null array.
            switch(ServerType.Value)
            {
                case NavServerType.Native:
                    return new[]
                    {
                        NavNetType.NativeTcp,
                        NavNetType.NativeSecureTcp,
                        NavNetType.NativeNetB
                    };
                case NavServerType.Sql:
                    return new[]
                    {
                        NavNetType.SqlDefault,
                        NavNetType.SqlMultiProtocol,
                        NavNetType.SqlNamedPipe,
                        NavNetType.SqlTcpSocket
                    };
            }
            return null;
        }

        #region Drilldown Form Settings

        /// <summary>
        /// Returns a new collection on every call: defaults for the client's major version, or
        /// version 5 without a client, then overlaid from one source. With centralized metadata,
        /// DrilldownFormsRequested handlers get the collection and fill it in place; otherwise the
        /// local file is loaded into it if it exists.
        /// </summary>
        public NavDrilldownForms GetDrilldownForms()
        {
            var version = DefaultDrilldownFormVersion;

            if (ClientVersion != null) { version = ClientVersion.MajorVersion; }

            var drilldownForms = NavDrilldownForms.LoadDefault(version);

            if (UseCentralizedMetadata)
            {
                var e = new DrilldownFormsRequestedEventArgs(drilldownForms);
                OnDrilldownFormsRequested(e);
            }
            else if (System.IO.File.Exists(DrilldownFormsPath))
            {
                drilldownForms.Load(System.IO.File.Open(DrilldownFormsPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
            }

            return drilldownForms;
        }

        /// <summary>
        /// Resolution order is the cache, then the centralized-metadata handler or the local file,
        /// then the version defaults; a hit from the handler or the defaults is written into the
        /// cache so later calls return at the first check.
        /// </summary>
        public Int32? GetDrilldownForm(Int32 table)
        {
            DrilldownFormRequestedEventArgs e;

            if (DrilldownForms.Contains(table))
            {
                return DrilldownForms[table];
            }
            if (UseCentralizedMetadata)
            {
                e = new DrilldownFormRequestedEventArgs(table);
                OnDrilldownFormRequested(e);
                // A handler that leaves FormId null does not stop the lookup; it falls through to
                // the defaults below.
                if (e.FormId != null)
                {
                    return DrilldownForms[table] = e.FormId.Value;
                }
            }
            else if (System.IO.File.Exists(DrilldownFormsPath) && DrilldownForms.Count == 0)
            {
                DrilldownForms.Load(System.IO.File.Open(DrilldownFormsPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
                if (DrilldownForms.Contains(table))
                {
                    return DrilldownForms[table];
                }
            }
            if (DefaultDrilldownForms.Contains(table))
            {
                DrilldownForms[table] = DefaultDrilldownForms[table];
                return DrilldownForms[table];
            }
            // Null means no source, default included, knows a form for this table.
            return null;
        }

        #endregion

        /// <summary>
        /// Returns a fixed 375 for every instance, whatever the server or network type.
        /// </summary>
        public override Int32 MaxFilterLength { get { return MaxCFrontFilterLength; } }
        public override DataSourceInfo Clone(String name) { return new NavCFrontDataSourceInfo(name, this); }
        #region Overrides

        public override Boolean Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null || GetType() != obj.GetType()) return false;

            // The run-time type check above means a subclass instance never equals a plain
            // NavCFrontDataSourceInfo, even with the same settings.
            var target = (NavCFrontDataSourceInfo)obj;

            if (!base.Equals(target)) return false;
            // Text settings are compared with IsEquivalentTo, and GetHashCode hashes them
            // ignoring case the same way; keep the two consistent if the comparison rules change.
            if (!((string)Server).IsEquivalentTo(target.Server)) return false;
            if (!((string)DatabaseName).IsEquivalentTo(target.DatabaseName)) return false;
            if (!((string)CFrontDirectory).IsEquivalentTo(target.CFrontDirectory)) return false;
            if (!((string)CFrontTempFilesDirectory).IsEquivalentTo(target.CFrontTempFilesDirectory)) return false;
            if (!((string)LanguageModuleDirectory).IsEquivalentTo(target.LanguageModuleDirectory)) return false;

            // Non-text settings are compared with the SettingValue inequality operator, so these
            // must match exactly.
            if (ServerType != target.ServerType) return false;
            if (NetType != target.NetType) return false;
            if (CacheSize != target.CacheSize) return false;
            if (CommitCache != target.CommitCache) return false;
            if (BudgetUploadForm != target.BudgetUploadForm) return false;
            
            return true;
        }


        public override int GetHashCode()
        {
            // Combines with XOR; null text settings hash as empty strings so they do not throw,
            // and the leading 0 does not change the result.
            return 0
            ^ base.GetHashCode()
            ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string)Server ?? string.Empty)
            ^ ServerType.GetHashCode()
            ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string)DatabaseName ?? string.Empty)
            ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string)CFrontDirectory ?? string.Empty)
            ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string)CFrontTempFilesDirectory ?? string.Empty)
            ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string)LanguageModuleDirectory ?? string.Empty)
            ^ NetType.GetHashCode()
            ^ CacheSize.GetHashCode()
            ^ CommitCache.GetHashCode()
            ^ BudgetUploadForm.GetHashCode();
        }
        /// <summary>
        /// Base defaults are applied first, then every setting here is reset through its setter,
        /// which raises change notifications for values that differ.
        /// </summary>
        protected override void LoadDefaultValues()
        {
            base.LoadDefaultValues();
            Server = String.Empty;
            ServerType = NavServerType.Native;
            NetType = NavNetType.NativeTcp;
            DatabaseName = String.Empty;
            CacheSize = DefaultCacheSize;
            CommitCache = false;
            CFrontDirectory = String.Empty;
            CFrontTempFilesDirectory = String.Empty;
            LanguageModuleDirectory = String.Empty;
            BudgetUploadForm = DefaultBudgetUploadForm;
            DrilldownFormsPath = String.Empty;

            int localeId;

            // LCID is only filled in when still 0 after the resets above, and only if a default
            // locale can be read for ClientDirectory; otherwise it stays 0.
            if (LCID == 0 && NavLanguageModule.TryGetDefaultLocaleId(ClientDirectory, out localeId))
            {
                LCID = localeId;
            }
        }

        protected override String GetClientInstallationPath()
        {
            try
            {
                // The install directory is the folder of the program registered to open .fdb
                // files; any exception during the lookup is swallowed and gives an empty string.
                var executablePath = EnvironmentUtility.GetExecutableOfFileType(".fdb");

                if (!String.IsNullOrEmpty(executablePath))
                { return System.IO.Path.GetDirectoryName(executablePath); }
            }
            catch { }

            return String.Empty;
        }
        #endregion

        #region Setting Conversions
        /// <summary>
        /// When the stored client path names an .exe and the old value is a non-empty directory,
        /// the result keeps the new directory and the old file name: "D:\Nav" with "C:\Old\fin.exe"
        /// becomes "D:\Nav\fin.exe". Otherwise the old value is returned unchanged.
        /// </summary>
        protected override Object ConvertClientDirectory(Object previousValue)
        {
            String currentDirectory = (String)previousValue;

            if (!String.IsNullOrEmpty(myClientPath) &&
                !String.IsNullOrEmpty(currentDirectory) &&
                System.IO.Path.HasExtension(myClientPath) &&
                System.IO.Path.GetExtension(myClientPath).IsEquivalentTo(".exe"))
            {
                return System.IO.Path.Combine(currentDirectory, System.IO.Path.GetFileName(myClientPath));
            }

            return previousValue;
        }

        /// <summary>
        /// A non-standard exe name is joined to the client path, so "C:\Nav" with "custom.exe"
        /// gives "C:\Nav\custom.exe". An empty name, or one equivalent to Fin.exe or FinSql.exe,
        /// returns the client path's value alone, or null when there is no client path.
        /// </summary>
        protected Object ConvertClientExeName(Object previousValue)
        {
            String currentClientExeName = (String)previousValue;

            if (!String.IsNullOrEmpty(myClientPath) &&
                !String.IsNullOrEmpty(currentClientExeName) &&
                !currentClientExeName.IsEquivalentTo("Fin.exe") &&
                !currentClientExeName.IsEquivalentTo("FinSql.exe"))
            {
                return System.IO.Path.Combine(myClientPath, currentClientExeName);
            }
            return myClientPath !=null?myClientPath.Value:null;
        }


        #endregion

        #region Events
        /// <summary>
        /// Raised only when UseCentralizedMetadata is set; with no subscriber the Invoke calls
        /// below do nothing, so lookups fall back to the defaults.
        /// </summary>
        public event EventHandler<DrilldownFormsRequestedEventArgs> DrilldownFormsRequested;
        public event EventHandler<DrilldownFormRequestedEventArgs> DrilldownFormRequested;

        protected virtual void OnDrilldownFormsRequested(DrilldownFormsRequestedEventArgs e)
        {
            DrilldownFormsRequested?.Invoke(this, e);
        }

        protected virtual void OnDrilldownFormRequested(DrilldownFormRequestedEventArgs e)
        {
            DrilldownFormRequested?.Invoke(this, e);
        }

        #endregion
    }

    class DrilldownFormsRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// The same collection GetDrilldownForms will return, so handlers add entries to it
        /// directly rather than replacing it.
        /// </summary>
        public NavDrilldownForms DrilldownForms { get; private set; }
                
        public DrilldownFormsRequestedEventArgs(NavDrilldownForms drilldownForms)
        {
            this.DrilldownForms = drilldownForms;
        }
    }

    class DrilldownFormRequestedEventArgs : EventArgs
    {
        public Int32 TableId { get; private set; }
        /// <summary>
        /// Settable so a handler can answer the request; GetDrilldownForm caches the answer for
        /// TableId.
        /// </summary>
        public Int32? FormId { get; set; }

        public DrilldownFormRequestedEventArgs(Int32 tableId)
        {
            this.TableId = tableId;
        }
    }
}
