/*
 * Exposes a server name and a database name as editable settings that write through to a dynamic
 * info object, and fetches the list of databases on demand. A server edit flags the list as stale.
 * The command then calls the supplied loader only while that flag is set, replaces the list and
 * raises a change notification.
 */
using System.Windows.Input;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class ServerDatabaseConnectionViewModel : PageViewModel
    {
        private IEnumerable<String> myDatabases;
        private SettingViewModel<String> myServer;
        private SettingViewModel<String> myDatabase;
        public SettingViewModel<String> Server {
            get { 
                if (myServer == null) {
                    myServer = new SettingViewModel<String>() {
                        Value = (String)Info.Server.Value, 
                        IsShared = Info.Server.Scope == SettingScope.Server
                    };
                    // A server edit makes the known databases stale, so the next command run
                    // fetches them again.
                    myServer.ValueChanging+=(sender,e)=> {
                        Info.Server.Value = e.Value;
                        ReloadDatabases=true;
                    };
                }
                return myServer;
            }
        }
        public SettingViewModel<String> Database {
            get { 
                if (myDatabase == null) {
                    myDatabase = new SettingViewModel<String>() {
                        Value = (String)Info.Database.Value, 
                        IsShared = Info.Database.Scope == SettingScope.Server
                    };
                    // Database edits only write through; they leave the database list as it is.
                    myDatabase.ValueChanging+=(sender,e)=> {
                        Info.Database.Value = e.Value;
                    };
                }
                return myDatabase;
            }
        }
        public IEnumerable<String> Databases { 
            get 
            {
                if (myDatabases == null) {
                    // The first read seeds the list with just the current database and sets the
                    // reload flag, so the first command run replaces it with the loaded list.
                    myDatabases = new List<String>(new [] { Database.Value });
                    ReloadDatabases=true;
                }
                return myDatabases ;
            }
            private set {
                myDatabases = value;
                OnPropertyChanged(nameof(Databases));
            }
        }
        public ICommand GetDatabasesCommand {
            get { 
                return myGetDatabasesCommand ??= new Command(
                    executeParameter => {
                        // With no server edit in between, a second run skips the loader: one edit
                        // gives one GetDatabases call.
                        if (ReloadDatabases) {
                            Databases = GetDatabases();
                            ReloadDatabases = false;
                        }
                    }, canExecuteParameter => true );
            }
        }
        public bool ReloadDatabases{get;set;}
        private ICommand myGetDatabasesCommand;
        protected dynamic Info { get; set; }
        private Func<IEnumerable<String>> GetDatabases{get;set;}
        /// <summary>
        /// The info object must expose Server and Database, each with Value and Scope; the getters
        /// read these lazily on first access.
        /// </summary>
        public ServerDatabaseConnectionViewModel(dynamic info, Func<IEnumerable<String>> getDatabases, String header, String caption):base(header,caption){
            Info =info;
            GetDatabases=getDatabases;
        }
    }
}
