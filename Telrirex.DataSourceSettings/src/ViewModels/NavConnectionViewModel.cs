/*
 * Backs the connection settings page for a NAV data source. Each SettingViewModel property is
 * created on first read from the settings object in Info, and its ValueChanging handler writes the
 * new value straight back into Info. Handlers that change what the server would return set
 * ReloadCompanies or ReloadDatabases. The two commands refetch their lists only while that flag is
 * set, so running them again without a change makes no round trip. Switching server type also
 * resets the net type to the first one valid for the new type and raises notifications for
 * IsLocal, IsNative, IsSql and NetTypes.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Linq;
using System.Windows.Input;
using TalbeTia.Extensions;
using IoFile = System.IO.File;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Data.SqlClient;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    class NavConnectionViewModel : PageViewModel
    {
        #region Fields

        /// <summary>
        /// Both commands are created on first read and kept, so bindings get the same instance each
        /// time.
        /// </summary>
        private ICommand myGetCompaniesCommand;
        private ICommand myGetDatabasesCommand;

        /// <summary>
        /// These hold the last fetched lists; they are null until first read, when they are seeded
        /// with the saved value alone.
        /// </summary>
        private IEnumerable<String> myCompanies;
        private IEnumerable<String> myDatabases;
        private List<NavServerTypeViewModel> myServerTypes;
        private List<NetTypeViewModel> mySqlNetTypes;
        private List<NetTypeViewModel> myNativeNetTypes;

        /// <summary>
        /// These wrap the Info settings and are built on first read; each one's ValueChanging
        /// handler is attached once, when the wrapper is created.
        /// </summary>
        private SettingViewModel<NavServerTypeViewModel> myCurrentServerType;
        private SettingViewModel<String> myServer;
        private SettingViewModel<String> myDatabase;
        private SettingViewModel<NetTypeViewModel> myCurrentNetType;
        private SettingViewModel<String> myCompany;

        #endregion

        #region Properties

        /// <summary>
        /// Built once. The order is only the display order, because selection is matched by
        /// ServerType.
        /// </summary>
        public IEnumerable<NavServerTypeViewModel> ServerTypes
        {
            get
            {
                if (myServerTypes == null)
                    myServerTypes = new List<NavServerTypeViewModel>
                    {
                        new NavServerTypeViewModel(NavServerType.Local, StringResources.LocalDatabaseFileCaption),
                        new NavServerTypeViewModel(NavServerType.Native,
                            StringResources.NavisionDatabaseServerCaption),
                        new NavServerTypeViewModel(NavServerType.Sql, StringResources.SqlServerCaption)
                    };

                return myServerTypes;
            }
        }

        public SettingViewModel<NavServerTypeViewModel> CurrentServerType
        {
            get
            {
                if (myCurrentServerType == null)
                {
                    // First throws if Info.ServerType is none of Local, Native or Sql, so the
                    // stored value must be one of these three.
                    myCurrentServerType = new SettingViewModel<NavServerTypeViewModel>
                    {
                        Value = ServerTypes.First(serverType => serverType.ServerType == Info.ServerType),
                        IsShared = Info.ServerType.Scope == SettingScope.Shared
                    };

                    myCurrentServerType.ValueChanging += (sender, e) =>
                    {
                        // Only a real switch resets the net type, to the first entry of the new
                        // family. Choosing Sql picks SqlDefault; choosing Local or Native picks
                        // NativeTcp. Equals compares ServerType only, so reselecting the current
                        // type keeps the user's net type.
                        if (myCurrentServerType != null && !myCurrentServerType.Value.Equals(e.Value))
                            CurrentNetType.Value = (e.Value.ServerType == NavServerType.Sql ? SqlNetTypes : NativeNetTypes).First();

                        // Info is updated before the notifications, so IsLocal, IsNative, IsSql
                        // and NetTypes already read the new type when bindings query them again.
                        Info.ServerType.Value = e.Value.ServerType;
                        ReloadCompanies = true;

                        OnPropertyChanged("IsLocal");
                        OnPropertyChanged("IsNative");
                        OnPropertyChanged("IsSql");
                        OnPropertyChanged("NetTypes");
                    };
                }

                return myCurrentServerType;
            }
        }

        public SettingViewModel<String> Server
        {
            get
            {
                if (myServer == null)
                {
                    myServer = new SettingViewModel<String>
                    {
                        Value = Info.Server.Value,
                        IsShared = Info.Server.Scope == SettingScope.Shared
                    };

                    // A new server invalidates both lists, because databases and companies both
                    // come from it.
                    myServer.ValueChanging += (sender, e) =>
                    {
                        Info.Server.Value = e.Value;
                        ReloadDatabases = true;
                        ReloadCompanies = true;
                    };
                }

                return myServer;
            }
        }

        public SettingViewModel<String> Database
        {
            get
            {
                if (myDatabase == null)
                {
                    myDatabase = new SettingViewModel<String>
                    {
                        Value = Info.DatabaseName.Value,
                        IsShared = Info.DatabaseName.Scope == SettingScope.Shared
                    };

                    myDatabase.ValueChanging += (sender, e) =>
                    {
                        // Non-empty paths are rewritten in e.Value to UNC form before storing, so
                        // the setting and Info hold the same converted path; null or empty is
                        // stored unchanged.
                        if (!String.IsNullOrEmpty(e.Value))
                            e.Value = FileUtility.ConvertToUNC(e.Value);

                        Info.DatabaseName.Value = e.Value;
                        ReloadCompanies = true;
                    };
                }

                return myDatabase;
            }
        }

        /// <summary>
        /// Local and Native both get the native list; only Sql gets the SQL list.
        /// </summary>
        public IEnumerable<NetTypeViewModel> NetTypes => Info.ServerType == NavServerType.Sql ? SqlNetTypes : NativeNetTypes;

        public SettingViewModel<NetTypeViewModel> CurrentNetType
        {
            get
            {
                if (myCurrentNetType == null)
                {
                    // Searching both lists finds the stored net type whatever the server type is.
                    // First throws if the stored type is none of the seven listed.
                    myCurrentNetType = new SettingViewModel<NetTypeViewModel>
                    {
                        Value = SqlNetTypes.Union(NativeNetTypes)
                            .First(netType => netType.NetType == Info.NetType),
                        IsShared = Info.NetType.Scope == SettingScope.Shared
                    };

                    myCurrentNetType.ValueChanging += (sender, e) =>
                    {
                        // A null selection is replaced with the first type valid for the current
                        // server type.
                        if (e.Value == null)
                            e.Value = NetTypes.First();

                        Info.NetType.Value = e.Value.NetType;
                        ReloadCompanies = true;
                    };
                }

                return myCurrentNetType;
            }
        }

        public SettingViewModel<String> Company
        {
            get
            {
                // Unlike the other settings, a company change only writes through and sets no
                // reload flag, since it does not change which companies exist.
                return myCompany ??
                       (myCompany = new SettingViewModel<String>
                       {
                           Value = Info.DefaultCompany.Value,
                           IsShared = Info.DefaultCompany.Scope == SettingScope.Shared
                       }).WithCallback(obj =>
                          obj.ValueChanging += (sender, e) => Info.DefaultCompany.Value = e.Value);
            }
        }

        public bool IsLocal => Info.ServerType == NavServerType.Local;

        public bool IsNative => Info.ServerType == NavServerType.Native;

        public bool IsSql => Info.ServerType == NavServerType.Sql;

        public IEnumerable<String> Companies
        {
            get
            {
                if (myCompanies == null)
                {
                    // The first read seeds the list with the saved company alone, so the selection
                    // shows before GetCompaniesCommand fetches the real list. It also flags that
                    // reload.
                    myCompanies = new List<String> { Company.Value };
                    ReloadCompanies = true;
                }
                return myCompanies;
            }
            private set
            {
                myCompanies = value;
                OnPropertyChanged("Companies");
            }
        }

        public ICommand GetCompaniesCommand => myGetCompaniesCommand ??
                                               (myGetCompaniesCommand =
                                                   new Command(
                                                       executeParameter =>
                                                       {
                                                           // Refetches only when a setting the list depends on
                                                           // has changed since the last fetch, or after a
                                                           // failed login. Can-execute is always true.
                                                           if (ReloadCompanies)
                                                               Companies = GetCompanies();
                                                       }, canExecuteParameter => true));

        public IEnumerable<String> Databases
        {
            get
            {
                if (myDatabases == null)
                {
                    // Seeded the same way as Companies: the saved database alone, until
                    // GetDatabasesCommand fetches the server's list.
                    myDatabases = new List<String> { Database.Value };
                    ReloadDatabases = true;
                }
                return myDatabases;
            }
            private set
            {
                myDatabases = value;
                OnPropertyChanged("Databases");
            }
        }

        public ICommand GetDatabasesCommand
        {
            get
            {
                return myGetDatabasesCommand ??
                       (myGetDatabasesCommand = new Command(
                           executeParameter =>
                           {
                               if (ReloadDatabases)
                                   Databases = GetDatabases();
                           }, canExecuteParameter => true));
            }
        }

        /// <summary>
        /// Set by the constructor, by the first read of Companies and by each change to server
        /// type, server, database or net type. GetCompanies clears it except after a login failure.
        /// </summary>
        public Boolean ReloadCompanies { get; set; }

        /// <summary>
        /// Set by the constructor, by the first read of Databases and by server changes.
        /// GetDatabases clears it even when the lookup fails.
        /// </summary>
        public Boolean ReloadDatabases { get; set; }

        /// <summary>
        /// The first entry of each list is the default picked on a server type switch or a null net
        /// type, so the order matters: SqlDefault here, NativeTcp below.
        /// </summary>
        private IEnumerable<NetTypeViewModel> SqlNetTypes => mySqlNetTypes ??
                                                             (mySqlNetTypes = new List<NetTypeViewModel>
                                                             {
                                                                 new NetTypeViewModel(NavNetType.SqlDefault,
                                                                     StringResources.DefaultCaption),
                                                                 new NetTypeViewModel(NavNetType.SqlMultiProtocol,
                                                                     StringResources.MultiprotocolCaption),
                                                                 new NetTypeViewModel(NavNetType.SqlNamedPipe,
                                                                     StringResources.NamedPipesCaption),
                                                                 new NetTypeViewModel(NavNetType.SqlTcpSocket,
                                                                     StringResources.TcpSocketCaption)
                                                             });

        private IEnumerable<NetTypeViewModel> NativeNetTypes => myNativeNetTypes ??
                                                                (myNativeNetTypes = new List<NetTypeViewModel>
                                                                {
                                                                    new NetTypeViewModel(NavNetType.NativeTcp,
                                                                        StringResources.TcpCaption),
                                                                    new NetTypeViewModel(NavNetType.NativeSecureTcp,
                                                                        StringResources.SecureTcpCaption),
                                                                    new NetTypeViewModel(NavNetType.NativeNetB,
                                                                        StringResources.NetBCaption)
                                                                });

        /// <summary>
        /// The settings object the page edits; every change handler above writes into it.
        /// </summary>
        private NavCFrontDataSourceInfo Info { get; set; }

        #endregion Properties

        #region Ctors

        public NavConnectionViewModel(NavCFrontDataSourceInfo info, String header, String caption)
            : base(header, caption)
        {
            this.Info = info;
            // Both flags start set, so the first run of each command fetches from the server.
            ReloadDatabases = true;
            ReloadCompanies = true;
        }

        #endregion Ctors

        #region Methods

        /// <summary>
        /// Opens a temporary data source built from the current settings and reads its companies.
        /// After a failed login it returns whatever was collected; any other error is reported and
        /// the saved company stays in the list.
        /// </summary>
        private IEnumerable<String> GetCompanies()
        {
            using (new WpfWaitCursor())
            {
                var companies = new List<String>();
                var isloginfailed = false;

                try
                {
                    // The data source is built from the current Info settings and opened through
                    // the shared manager before its companies are read. It is disposed right
                    // after.
                    using (var dataSource = (INavDataSource)JetDataSourceFactory.CreateDataSource(Info))
                    {
                        DataSourceManager.Instance.OpenDataSource(dataSource);
                        companies.AddRange(dataSource.GetCompanies());
                    }

                    // If the saved company is not on the server, the selection moves to the first
                    // returned company, or to empty when none came back. Because sorting comes
                    // later, companies[0] is in the data source's own order. An empty saved
                    // company is left alone.
                    if (!String.IsNullOrEmpty(Company.Value) && !companies.Contains(Company.Value))
                        Company.Value = companies.Count == 0
                            ? String.Empty
                            : companies[0];
                }
                catch (NavLoginFailedException)
                {
                    // The list below keeps any companies already read, and the flag stays set so
                    // the next command run tries again.
                    isloginfailed = true;
                }
                catch (BelroTiaException ex)
                {
                    // The saved company stays selectable and the user is told why the list is
                    // incomplete.
                    if (!String.IsNullOrEmpty(Company.Value) && !companies.Contains(Company.Value))
                        companies.Add(Company.Value);

                    TalbeTia.ErrorHandler.ShowError(ex);
                }
                finally
                {
                    // After success or a reported error the flag clears, so the list is not
                    // refetched until a setting changes; only a failed login leaves it set.
                    ReloadCompanies = isloginfailed;
                }

                // Sorting last, ignoring case, places a saved company added in the error path
                // among the others.
                companies.Sort(StringComparer.OrdinalIgnoreCase);

                return companies;
            }
        }

        private IEnumerable<String> GetDatabases()
        {
            var databases = new List<String>();
            try
            {
                // Queries the server named in Info, using its Windows authentication flag and
                // credentials.
                using (new WpfWaitCursor())
                    databases.AddRange(
                        DatabaseUtility.GetSqlDatabases(Info.Server, Info.WindowsAuthentication, Info.UserId,
                            Info.Password));
            }
            catch (SqlException)
            {
                // Do nothing
            }
            finally
            {
                // Cleared even after a SqlException, so a failed lookup is not retried until a
                // server change marks the list dirty again.
                ReloadDatabases = false;
            }
            // After a SqlException this holds only what was added before the failure, so it can be
            // empty.
            return databases;
        }

        #endregion Methods
    }
}
