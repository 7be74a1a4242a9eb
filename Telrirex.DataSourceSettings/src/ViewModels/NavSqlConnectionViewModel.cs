/*
 * Backs the connection page of a SQL data source. Each editable setting is a SettingViewModel
 * built on first read from the matching NavSqlDataSourceInfo value, and its ValueChanging handler
 * writes every edit straight back into that info object. Company names and multitenant application
 * databases are fetched on demand through two commands, and each command loads only while its
 * reload flag is set. The flags are raised when a list is first read and by PropertyChanged
 * handlers on the server, database and multitenant server settings, so the next command run
 * queries with the changed connection values.
 */
using TalbeTia.UI;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using GartaDex;
using TalbeTia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavSqlConnectionViewModel : ServerDatabaseConnectionViewModel
    {
        #region Fields
        private IEnumerable<string> myMultitenantDatabases;
        private ICommand myGetMultitenantDatabasesCommand;

        private IEnumerable<string> myCompanies;
        private SettingViewModel<string> myCompany;
        private ICommand myGetCompaniesCommand;

        private SettingViewModel<string> myMultitenantServer;
        private SettingViewModel<string> myMultitenantDatabase;

        private SettingViewModel<bool> myApplicationIntent;
        #endregion

        #region Properties
        public IEnumerable<string> Companies
        {
            get
            {
                // On first read the list holds only the stored company, so a bound selector can
                // show the current choice before any query runs. The flag set here makes the next
                // GetCompaniesCommand run replace this list with the real one.
                if (myCompanies == null)
                {
                    myCompanies = new List<string>(new string[] { Company.Value });

                    // Make sure we update the list.
                    ReloadCompanies = true;
                }

                return myCompanies;
            }
            private set
            {
                myCompanies = value;
                // Raising the change lets bound views pick up a newly loaded list; reading the
                // getter never raises it.
                OnPropertyChanged(nameof(Companies));
            }
        }

        public SettingViewModel<string> Company
        {
            get
            {
                if (myCompany == null)
                {
                    myCompany = new SettingViewModel<string>()
                    {
                        Value = Info.DefaultCompany.Value,
                        IsShared = Info.DefaultCompany.Scope == SettingScope.Shared
                    };

                    // Each edit is copied into Info.DefaultCompany, which is the object
                    // GetCompanies later hands to the data source factory.
                    myCompany.ValueChanging += delegate (object sender, ValueChangingEventArgs<string> e)
                    {
                        Info.DefaultCompany.Value = e.Value;
                    };
                }

                return myCompany;
            }
        }

        public ICommand GetCompaniesCommand
        {
            get
            {
                if (myGetCompaniesCommand == null)
                {
                    // Does nothing unless ReloadCompanies is set; GetCompanies clears the flag
                    // itself, even when loading fails. CanExecute returns true, so the command is
                    // never disabled.
                    myGetCompaniesCommand = new Command(delegate (object executeParameter)
                        {
                            if (ReloadCompanies)
                            {
                                Companies = GetCompanies();
                            }
                        },
                        delegate (object canExecuteParameter)
                        {
                            return true;
                        });
                }

                return myGetCompaniesCommand;
            }
        }

        public SettingViewModel<string> MultitenantServer
        {
            get
            {
                if (myMultitenantServer == null)
                {
                    myMultitenantServer = new SettingViewModel<string>()
                    {
                        Value = Info.MultitenantAppServer.Value,
                        IsShared = Info.MultitenantAppServer.Scope == SettingScope.Shared
                    };
                    // Besides storing the server name, a change here marks the inherited database
                    // list for reload.
                    myMultitenantServer.ValueChanging += delegate (object sender, ValueChangingEventArgs<string> e)
                    {
                        Info.MultitenantAppServer.Value = e.Value;
                        ReloadDatabases = true;
                    };
                }
                return myMultitenantServer;
            }
        }

        public SettingViewModel<string> MultitenantDatabase
        {
            get
            {
                if (myMultitenantDatabase == null)
                {
                    myMultitenantDatabase = new SettingViewModel<string>()
                    {
                        Value = Info.MultitenantAppDatabase.Value,
                        IsShared = Info.MultitenantAppDatabase.Scope == SettingScope.Shared
                    };
                    myMultitenantDatabase.ValueChanging += delegate (object sender, ValueChangingEventArgs<string> e)
                    {
                        Info.MultitenantAppDatabase.Value = e.Value;
                    };
                }
                return myMultitenantDatabase;
            }
        }

        public IEnumerable<string> MultitenantDatabases
        {
            get
            {
                if (myMultitenantDatabases == null)
                {
                    // Seeded with the stored database name for the same reason as Companies, and
                    // flagged so that the next command run queries the server.
                    myMultitenantDatabases = new List<string>(new string[] { MultitenantDatabase.Value });

                    // Make sure we update the list.
                    ReloadMultitenantDatabases = true;
                }

                return myMultitenantDatabases;
            }
            private set
            {
                myMultitenantDatabases = value;
                OnPropertyChanged(nameof(MultitenantDatabases));
            }
        }

        public ICommand GetMultitenantDatabasesCommand
        {
            get
            {
                if (myGetMultitenantDatabasesCommand == null)
                {
                    myGetMultitenantDatabasesCommand = new Command(delegate (object executeParameter)
                    {
                        // The flag is cleared only after the delegate returns; if the delegate
                        // throws, the flag stays set and the next run tries again.
                        if (ReloadMultitenantDatabases)
                        {
                            MultitenantDatabases = GetMultitenantDatabases();

                            // Reset the flag
                            ReloadMultitenantDatabases = false;
                        }
                    },
                        delegate (object canExecuteParameter)
                        {
                            return true;
                        });
                }

                return myGetMultitenantDatabasesCommand;
            }
        }

        /// <summary>
        /// Set by the getters and change handlers here and by NavSqlViewModel when authentication
        /// changes; cleared in GetCompanies.
        /// </summary>
        public bool ReloadCompanies { get; set; }
        public bool ReloadMultitenantDatabases { get; set; }
        /// <summary>
        /// Only the two multitenant DataSourceType values count; every other type gives false.
        /// </summary>
        public bool IsMultitenant => Info.Type == DataSourceType.BusinessCentralSqlMultitenant || Info.Type == DataSourceType.NavisionSqlMultitenant;

        public SettingViewModel<bool> ApplicationIntent
        {
            get
            {
                if (myApplicationIntent == null)
                {
                    // The stored string maps to a checkbox: only the exact text "ReadOnly" reads
                    // as true, so a stored "readonly" or "ReadWrite" shows false, and clearing the
                    // box writes an empty string rather than another intent name.
                    myApplicationIntent = new SettingViewModel<bool>()
                    {
                        Value = Info.ApplicationIntent.Value == "ReadOnly",
                        IsShared = Info.ApplicationIntent.Scope == SettingScope.Shared
                    };
                    myApplicationIntent.ValueChanging += delegate (object sender, ValueChangingEventArgs<bool> e)
                    {
                        Info.ApplicationIntent.Value = e.Value ? "ReadOnly" : string.Empty;
                    };
                }
                return myApplicationIntent;
            }
        }

        /// <summary>
        /// Supplied by the constructor; GetMultitenantDatabasesCommand calls it without a null
        /// check, so it must be set before the command runs.
        /// </summary>
        private Func<IEnumerable<string>> GetMultitenantDatabases { get; set; }
        /// <summary>
        /// Narrowed with as, so it is null when the base holds some other info type; the
        /// constructor accepts only NavSqlDataSourceInfo.
        /// </summary>
        private NavSqlDataSourceInfo Info => base.Info as NavSqlDataSourceInfo;
        #endregion

        #region Constructors
        public NavSqlConnectionViewModel(NavSqlDataSourceInfo info, string header, string caption, Func<IEnumerable<string>> getDatabases, Func<IEnumerable<string>> getApplicationDatabases)
            : base (info, getDatabases, header, caption)
        {
            // Reading MultitenantServer here creates its setting, so the handler is attached
            // before any edit. Server and Database come from the base class; any property change
            // on them, not just a value change, raises the reload flags.
            GetMultitenantDatabases = getApplicationDatabases;
            MultitenantServer.PropertyChanged += MultitenantServer_PropertyChanged;
            Server.PropertyChanged += Server_PropertyChanged;
            Database.PropertyChanged += Database_PropertyChanged;
        }
        #endregion

        #region Methods
        private IEnumerable<string> GetCompanies()
        {
            using (new WpfWaitCursor())
            {
                var result = new List<string>();
                try
                {
                    // A new data source is built from the current Info settings, opened for this
                    // one query and disposed afterwards.
                    using (var dataSource = (INavDataSource)JetDataSourceFactory.CreateDataSource(Info, false))
                    {
                        dataSource.Open();
                        result.AddRange(dataSource.GetCompanies());
                    }

                    // A stored company that the server no longer lists is replaced by the first
                    // company returned, or by an empty string when none come back; an empty stored
                    // company is left as it is. The choice happens before sorting, so with a
                    // stored "Old" and returned ["Zeta", "Alpha"], Company becomes "Zeta" while
                    // the list shows ["Alpha", "Zeta"].
                    if (!string.IsNullOrEmpty(Company.Value) &&
                        result.Contains(Company.Value) == false)
                    {
                        Company.Value = result.Count == 0 ? string.Empty : result[0];
                    }

                }
                catch (Exception ex)
                {
                    // Failures go to the shared error handler instead of propagating, and the
                    // method still returns whatever companies were added before the failure.
                    ErrorHandler.Handle(ex);
                }
                finally
                {
                    // Because the flag is cleared here, the command does not retry a failed load
                    // until a setting change raises the flag again.
                    ReloadCompanies = false;
                }

                result.Sort(StringComparer.OrdinalIgnoreCase);
                return result;
            }
        }

        private void Database_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to the database setting makes the company list stale.
            ReloadCompanies = true;
        }

        private void Server_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A different server invalidates both the database list and the company list.
            ReloadCompanies = true;
            ReloadDatabases = true;
        }

        private void MultitenantServer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the application database list depends on the multitenant server.
            ReloadMultitenantDatabases = true;
        }
        #endregion
    }
}
