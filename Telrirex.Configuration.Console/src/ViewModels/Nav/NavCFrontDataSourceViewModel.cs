/*
 * Exposes the settings of a CFront-based Nav data source as bindable properties for the
 * configuration form, built on NavDataSourceViewModel. Most scalar properties read and write
 * straight through to the NavCFrontDataSource info object and raise PropertyChanged only when the
 * stored value actually differs. Enum-valued properties instead cache an EnumViewModel wrapper on
 * first read and push the wrapped value back on set. ServerType decides which list NetTypes
 * returns and whether IsSql is true, so setting it also notifies those two dependent properties.
 * Databases is filled lazily through ReloadDatabases, and UpdateScopes resets every setting's
 * scope from a freshly built default info object.
 */
namespace Telrirex.Configuration.Console.ViewModels.Nav
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using TalbeTia.UI.ViewModels;
    using Data.Shared.Nav;
    using GartaDex;
    using Services.Shared.Models;
    using Resources = GartaDex.Resources;

    [Obfuscation(Exclude = true)]
    internal class NavCFrontDataSourceViewModel : NavDataSourceViewModel
    {
        /// <summary>
        /// Cached wrapper for the server type, built from the stored value on the first read of
        /// ServerType and replaced by every set that passes the inequality check.
        /// </summary>
        private EnumViewModel<NavServerType> myServerType;
        private EnumViewModel<NavNetType> myNetType;
        /// <summary>
        /// Built once on the first read of DrilldownTypes and never rebuilt afterwards.
        /// </summary>
        private IEnumerable<EnumViewModel<NavDrilldownType>> myDrilldownTypes;
        /// <summary>
        /// Expansion state of the form's General and Connection sections; it is held only in this
        /// view model and never written to the data source info.
        /// </summary>
        private bool myIsGeneralSectionExpanded;
        private bool myIsConnectionSectionExpanded;
        /// <summary>
        /// Stays null until Databases is first read or ReloadDatabases runs; the null check in the
        /// Databases getter is what triggers the first load.
        /// </summary>
        private IEnumerable<string> myDatabases;
        /// <summary>
        /// The two candidate lists that NetTypes chooses between by server type. Each is built once
        /// and reused, so the same EnumViewModel instances come back on every read.
        /// </summary>
        private IEnumerable<EnumViewModel<NavNetType>> myNativeNetTypes;
        private IEnumerable<EnumViewModel<NavNetType>> mySqlNetTypes;

        public NavCFrontDataSourceViewModel(NavCFrontDataSourceInfo dataSource, IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            // Only the General section starts expanded; the Connection section flag keeps its
            // default of false.
            IsGeneralSectionExpanded = true;
        }

        public string Server
        {
            // Reads straight from the stored setting, so there is no local copy to keep in sync
            // with the info object.
            get => NavCFrontDataSource.Server.Value;
            set
            {
                // The comparison keeps an assignment of the same string from writing again or
                // raising PropertyChanged.
                if (NavCFrontDataSource.Server.Value != value)
                {
                    NavCFrontDataSource.Server.Value = value;
                    OnPropertyChanged(nameof(Server));
                }
            }
        }

        public EnumViewModel<NavServerType> ServerType
        {
            get
            {
                // The wrapper is created lazily from the stored value. After that the cached
                // wrapper, not the stored value, is what the getter returns.
                if (myServerType == null)
                {
                    myServerType = new EnumViewModel<NavServerType>(NavCFrontDataSource.ServerType.Value);
                }
                return myServerType;
            }
            set
            {
                if (myServerType != value)
                {
                    myServerType = value;
                    // Writes the underlying enum into the stored setting, so the choice persists
                    // in the info object and not only in the wrapper.
                    NavCFrontDataSource.ServerType.Value = value.Value;
                    OnPropertyChanged(nameof(ServerType));
                    // NetTypes and IsSql are both derived from the server type, so bindings to
                    // them must be told to re-read. The net-type list swaps between the native and
                    // SQL lists when the type changes.
                    OnPropertyChanged(nameof(NetTypes));
                    OnPropertyChanged(nameof(IsSql));
                }
            }
        }

        public EnumViewModel<NavNetType> NetType
        {
            get
            {
                if (myNetType == null)
                {
                    // Built from the stored net type through an explicit cast to NavNetType,
                    // unlike ServerType, which reads the stored setting's Value.
                    myNetType = new EnumViewModel<NavNetType>((NavNetType)NavCFrontDataSource.NetType);
                }
                return myNetType;
            }
            set
            {
                // A null value represents the fact that the drop-down list didn't find a value for NetType, but NetType must always have a value. 
                myNetType = value ?? NetTypes.First();
                // The cached wrapper is replaced even when the stored value is unchanged. Only
                // this comparison of stored values decides whether to write and notify.
                if (NavCFrontDataSource.NetType.Value != myNetType.Value)
                {
                    NavCFrontDataSource.NetType.Value = myNetType.Value;
                    OnPropertyChanged(nameof(NetType));
                }
            }
        }

        /// <summary>
        /// Returns or sets the name of the database.
        /// </summary>
        /// <returns>Returns the database name.</returns>
        /// <param name="value">The database name.</param>
        public string DatabaseName
        {
            get => NavCFrontDataSource.DatabaseName.Value;
            set
            {
                // Same pass-through pattern as Server. DatabaseName is also the single fallback
                // entry ReloadDatabases puts into Databases when the server query fails.
                if (NavCFrontDataSource.DatabaseName.Value != value)
                {
                    NavCFrontDataSource.DatabaseName.Value = value;
                    OnPropertyChanged(nameof(DatabaseName));
                }
            }
        }

        /// <summary>
        /// Returns or sets the directory with the C/FRONT import files.
        /// </summary>
        /// <returns>Returns the directory name with the C/FRONT import files.</returns>
        /// <param name="value">The directory name with the C/FRONT import files.</param>
        public string CFrontDirectory
        {
            get => NavCFrontDataSource.CFrontDirectory.Value;
            set
            {
                if (NavCFrontDataSource.CFrontDirectory.Value != value)
                {
                    NavCFrontDataSource.CFrontDirectory.Value = value;
                    OnPropertyChanged(nameof(CFrontDirectory));
                }
            }
        }

        /// <summary>
        /// Returns or sets the default or possibly custom directory that C/FRONT should use for
        /// temp files when transferring data for export to or import from Excel.
        /// </summary>
        /// <returns>
        /// Returns the default or possibly custom directory that C/FRONT should use for temp
        /// files when transferring data for export to or import from Excel.
        /// </returns>
        /// <param name="value">
        /// The default or possibly custom directory that C/FRONT should use for temp files when
        /// transferring data for export to or import from Excel.
        /// </param>
        public string CFrontTempFilesDirectory
        {
            get => NavCFrontDataSource.CFrontTempFilesDirectory.Value;
            set
            {
                if (NavCFrontDataSource.CFrontTempFilesDirectory.Value != value)
                {
                    NavCFrontDataSource.CFrontTempFilesDirectory.Value = value;
                    OnPropertyChanged(nameof(CFrontTempFilesDirectory));
                }
            }
        }

        /// <summary>
        /// Computed once, when the instance is constructed, by formatting a fixed name into the
        /// resource text. It does not change with any setting.
        /// </summary>
        public string CFrontTempFileDirectoryMessage { get; } = string.Format(Resources.StringResources.NonDefaultCFrontTempFilesDirectoryMessageV2, "Contoso Analytics");

        /// <summary>
        /// Returns or sets the directory that contains the NAV language module.
        /// </summary>
        /// <returns>Returns the directory that contains the NAV language module.</returns>
        /// <param name="value">The directory that contains the NAV language module.</param>
        public string LanguageModuleDirectory
        {
            get => NavCFrontDataSource.LanguageModuleDirectory.Value;
            set
            {
                if (NavCFrontDataSource.LanguageModuleDirectory.Value != value)
                {
                    NavCFrontDataSource.LanguageModuleDirectory.Value = value;
                    OnPropertyChanged(nameof(LanguageModuleDirectory));
                }
            }
        }

        /// <summary>
        /// Returns or sets the C/FRONT import form that will be used when extracting upload
        /// files for NAV budget entries.
        /// </summary>
        /// <returns>
        /// Returns the C/FRONT import form that will be used when extracting upload files
        /// for NAV budget entries.
        /// </returns>
        /// <param name="value">
        /// The C/FRONT import form that will be used when extracting upload files for NAV
        /// budget entries.
        /// </param>
        public int BudgetUploadForm
        {
            get => NavCFrontDataSource.BudgetUploadForm.Value;
            set
            {
                // Compared by value, so writing the same form number again raises no notification.
                if (NavCFrontDataSource.BudgetUploadForm.Value != value)
                {
                    NavCFrontDataSource.BudgetUploadForm.Value = value;
                    OnPropertyChanged(nameof(BudgetUploadForm));
                }
            }
        }

        public IEnumerable<string> Databases
        {
            get
            {
                if (myDatabases == null)
                {
                    // The first read triggers a load through ReloadDatabases. That method assigns
                    // through the private setter, so PropertyChanged for Databases is raised while
                    // this getter is still running.
                    ReloadDatabases();
                }
                return myDatabases;

            }
            // Private, so only ReloadDatabases replaces the list. Unlike most setters here, it
            // notifies without comparing the old and new values.
            private set
            {
                myDatabases = value;
                OnPropertyChanged(nameof(Databases));
            }
        }

        public bool IsGeneralSectionExpanded
        {
            get => myIsGeneralSectionExpanded;
            set
            {
                if (myIsGeneralSectionExpanded != value)
                {
                    myIsGeneralSectionExpanded = value;
                    OnPropertyChanged(nameof(IsGeneralSectionExpanded));
                }
            }
        }

        public bool IsConnectionSectionExpanded
        {
            get => myIsConnectionSectionExpanded;
            set
            {
                if (myIsConnectionSectionExpanded != value)
                {
                    myIsConnectionSectionExpanded = value;
                    OnPropertyChanged(nameof(IsConnectionSectionExpanded));
                }
            }
        }

        public IEnumerable<EnumViewModel<NavDrilldownType>> DrilldownTypes
        {
            get
            {
                if (myDrilldownTypes == null)
                {
                    // Only these two client kinds are offered, regardless of the stored drilldown
                    // type or the server type.
                    myDrilldownTypes =
                        new List<EnumViewModel<NavDrilldownType>>
                        {
                            new EnumViewModel<NavDrilldownType>(NavDrilldownType.ClassicClient),
                            new EnumViewModel<NavDrilldownType>(NavDrilldownType.RoleTailoredClient)
                        };
                }
                return myDrilldownTypes;
            }
        }

        public IEnumerable<EnumViewModel<NavNetType>> NetTypes
        {
            get
            {
                // Both lists are built on first access, whichever one is about to be returned.
                if (myNativeNetTypes == null)
                {
                    myNativeNetTypes =
                        new List<EnumViewModel<NavNetType>>
                        {
                            new EnumViewModel<NavNetType>(NavNetType.NativeSecureTcp),
                            new EnumViewModel<NavNetType>(NavNetType.NativeTcp),
                            new EnumViewModel<NavNetType>(NavNetType.NativeNetB)
                        };
                }

                if (mySqlNetTypes == null)
                {
                    mySqlNetTypes =
                        new List<EnumViewModel<NavNetType>>
                        {
                            new EnumViewModel<NavNetType>(NavNetType.SqlDefault),
                            new EnumViewModel<NavNetType>(NavNetType.SqlMultiProtocol),
                            new EnumViewModel<NavNetType>(NavNetType.SqlNamedPipe),
                            new EnumViewModel<NavNetType>(NavNetType.SqlTcpSocket)
                        };
                }
                // Native and NativeV5 select the native list; every other server type gets the SQL
                // list. Example: with ServerType Native the result is NativeSecureTcp, NativeTcp,
                // NativeNetB, so NativeSecureTcp is the fallback NetType uses.
                if (NavCFrontDataSource.ServerType.Value == NavServerType.Native || NavCFrontDataSource.ServerType.Value == NavServerType.NativeV5)
                {
                    return myNativeNetTypes;
                }
                return mySqlNetTypes;
            }
        }

        /// <summary>
        /// Reads through the ServerType wrapper rather than the stored value. It is true only for
        /// Sql, while NetTypes chooses its list by testing for the native types instead.
        /// </summary>
        public bool IsSql => ServerType.Value == NavServerType.Sql;

        /// <summary>
        /// Typed view of the base DataSourceInfo. The as-cast yields null if the info is of another
        /// type, and every property in this class dereferences it.
        /// </summary>
        private NavCFrontDataSourceInfo NavCFrontDataSource => DataSourceInfo as NavCFrontDataSourceInfo;

        /// <summary>
        /// Reloads the databases property from the connection POV
        /// </summary>
        public void ReloadDatabases()
        {
            JetLogger.Instance.Log();
            {
                try
                {
                    // The wait cursor stays up for the duration of the query and is removed when
                    // the using block ends, even if the query throws.
                    using (new WpfWaitCursor())
                    {
                        // Passes the current Server, authentication mode, user id and password.
                        // The SecureString returned by Password is converted back to a plain
                        // string for this call.
                        Databases = DatabaseUtility.GetSqlDatabases(Server, WindowsAuthentication, UserId,
                            Password.ConvertToUnsecureString());
                    }
                }
                catch (System.Data.SqlClient.SqlException e)
                {
                    // On a SqlException the error is logged and the list falls back to the
                    // configured DatabaseName alone, so the picker still shows the current value.
                    // Other exception types are not caught here and propagate to the caller.
                    JetLogger.Instance.Log(e);
                    Databases = new List<string> { DatabaseName };
                }
            }
        }

        protected override void UpdateScopes()
        {
            // Builds a separate info object from the current name and shared flag with the
            // Navision type. Its settings carry the default scopes that are copied onto the real
            // settings below.
            var defaults = new NavCFrontDataSourceInfo(new DataSourceSettings(Name, DataSourceType.Navision, IsShared, false));
            // The base overload resets the scopes of the settings common to all Nav data sources
            // before the CFront-specific settings are handled here.
            UpdateScopes(defaults);
            NavCFrontDataSource.BudgetUploadForm.Scope = defaults.BudgetUploadForm.Scope;
            NavCFrontDataSource.CFrontDirectory.Scope = defaults.CFrontDirectory.Scope;
            NavCFrontDataSource.CFrontTempFilesDirectory.Scope = defaults.CFrontTempFilesDirectory.Scope;
            NavCFrontDataSource.DatabaseName.Scope = defaults.DatabaseName.Scope;
            NavCFrontDataSource.LanguageModuleDirectory.Scope = defaults.LanguageModuleDirectory.Scope;
            NavCFrontDataSource.NetType.Scope = defaults.NetType.Scope;
            NavCFrontDataSource.Password.Scope = defaults.Password.Scope;
            NavCFrontDataSource.Server.Scope = defaults.Server.Scope;
            NavCFrontDataSource.ServerType.Scope = defaults.ServerType.Scope;
            // Which credential scopes are reset depends on the authentication mode. With Windows
            // authentication on, only its own scope is reset. With it off, the user id and
            // password scopes are reset instead.
            if (WindowsAuthentication)
            {
                NavCFrontDataSource.WindowsAuthentication.Scope = defaults.WindowsAuthentication.Scope;
            }
            if (WindowsAuthentication == false)
            {
                NavCFrontDataSource.UserId.Scope = defaults.UserId.Scope;
                NavCFrontDataSource.Password.Scope = defaults.Password.Scope;
                // Clears the stored password through the Password setter, which raises
                // PropertyChanged for Password only if it was not already empty.
                Password = string.Empty.ConvertToSecureString();
            }
            // Called after every scope assignment above.
            ReloadScopes();
        }

        public override string GetPropertyCaption(string propertyName)
        {
            // Only CFront-specific names are matched here. Any other name, including UserId and
            // Password, falls through to NavDataSourceViewModel.GetPropertyCaption.
            if (propertyName.IsEquivalentTo(nameof(Server)))
            {
                return Resources.StringResources.ServerPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(ServerType)))
            {
                return Resources.StringResources.ServerTypePropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(NetType)))
            {
                return Resources.StringResources.NetTypePropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(DatabaseName)))
            {
                return Resources.StringResources.DatabaseNamePropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(CFrontDirectory)))
            {
                return Resources.StringResources.CFrontDirectoryPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(CFrontTempFilesDirectory)))
            {
                return Resources.StringResources.CFrontTempFilesDirectoryPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(LanguageModuleDirectory)))
            {
                return Resources.StringResources.LanguageModuleDirectoryPropertyCaption;
            }

            return base.GetPropertyCaption(propertyName);
        }
    }
}
