/*
 * Edits a warehouse data source in the console. The server, database, login mode, SQL login and
 * password of the wrapped WarehouseDataSourceInfo are exposed as bindable properties, and each
 * raises a change notification only when the stored value actually changes. The database list
 * loads lazily on first read through ReloadDatabases, which queries the server with the current
 * credentials. UpdateScopes resets setting scopes to those of a freshly built default source, and
 * GetPropertyCaption maps property names to localized captions.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Configuration.Console.ViewModels.Ado
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class WarehouseDataSourceViewModel : AdoDataSourceViewModel, IPasswordViewModel
    {
        /// <summary>
        /// Null means the list is not loaded yet, so the Databases getter triggers a load when it
        /// sees null.
        /// </summary>
        private IEnumerable<string> myDatabases;
        private bool myIsAuthenticationSectionExpanded;

        public string Server
        {
            get { return WarehouseDataSource.Server.Value; }
            set
            {
                if (WarehouseDataSource.Server.Value != value)
                {
                    WarehouseDataSource.Server.Value = value;
                    OnPropertyChanged(nameof(Server));
                }
            }
        }

        public string Database
        {
            get { return WarehouseDataSource.Database.Value; }
            set
            {
                if (WarehouseDataSource.Database.Value != value)
                {
                    WarehouseDataSource.Database.Value = value;
                    OnPropertyChanged(nameof(Database));
                }
            }
        }

        public bool WindowsAuthentication
        {
            get { return WarehouseDataSource.WindowsAuthentication.Value; }
            set
            {
                if (WarehouseDataSource.WindowsAuthentication.Value != value)
                {
                    WarehouseDataSource.WindowsAuthentication.Value = value;
                    OnPropertyChanged(nameof(WindowsAuthentication));
                }
            }
        }

        public string UserId
        {
            get { return WarehouseDataSource.UserId.Value; }
            set
            {
                if (WarehouseDataSource.UserId.Value != value)
                {
                    WarehouseDataSource.UserId.Value = value;
                    OnPropertyChanged(nameof(UserId));
                }
            }
        }

        public SecureString Password
        {
            get
            {
                // A null stored password is replaced with an empty string before conversion, so
                // reading this property can write to the data source.
                if (WarehouseDataSource.Password.Value == null)
                    WarehouseDataSource.Password.Value = string.Empty;
                return WarehouseDataSource.Password.Value.ConvertToSecureString();
            }
            set
            {
                // The comparison is made on plain text, so assigning an equal password raises no
                // notification.
                if (WarehouseDataSource.Password.Value != value.ConvertToUnsecureString())
                {
                    WarehouseDataSource.Password.Value = value.ConvertToUnsecureString();
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        public IEnumerable<string> Databases
        {
            get
            {
                if (myDatabases == null)
                    ReloadDatabases();
                return myDatabases;
            }

            private set
            {
                myDatabases = value;
                OnPropertyChanged(nameof(Databases));
            }
        }

        public bool IsAuthenticationSectionExpanded
        {
            get { return myIsAuthenticationSectionExpanded; }
            set
            {
                if (myIsAuthenticationSectionExpanded != value)
                {
                    myIsAuthenticationSectionExpanded = value;
                    OnPropertyChanged(nameof(IsAuthenticationSectionExpanded));
                }
            }
        }

        /// <summary>
        /// Casts the base class's DataSourceInfo, and yields null if the wrapped info is another
        /// type, so every accessor here relies on a warehouse source.
        /// </summary>
        private WarehouseDataSourceInfo WarehouseDataSource
        {
            get { return DataSourceInfo as WarehouseDataSourceInfo; }
        }

        public WarehouseDataSourceViewModel(WarehouseDataSourceInfo dataSource,
                                            IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            // The view opens with the connection section collapsed and the authentication section
            // expanded.
            IsConnectionSectionExpanded = false;
            IsAuthenticationSectionExpanded = true;
        }

        public void ReloadDatabases()
        {
            JetLogger.Instance.Log();
            try
            {
                // The using block disposes the wait cursor even when the query throws.
                using (new WpfWaitCursor())
                {
                    // The SecureString password is turned back into plain text because the query
                    // helper takes a string.
                    Databases = DatabaseUtility.GetSqlDatabases(Server, WindowsAuthentication, UserId, Password.ConvertToUnsecureString());
                }
            }
            catch (SqlException exception)
            {
                JetLogger.Instance.Log(exception);
                // Only SqlException is caught. On that failure the list falls back to one entry,
                // the current database name, so the current selection still has a matching item.
                // Other exceptions propagate to the caller.
                Databases = new List<string>(new[] { Database });
            }
        }

        protected override void UpdateScopes()
        {
            base.UpdateScopes();
            // Builds a fresh default from this source's name, the Warehouse type and the sharing
            // flag. Its property scopes are the defaults copied below.
            var defaultDataSource = new WarehouseDataSourceInfo(new Services.Shared.Models.DataSourceSettings(Name, DataSourceType.Warehouse, IsShared, false));
            WarehouseDataSource.Server.Scope = defaultDataSource.Server.Scope;
            WarehouseDataSource.Database.Scope = defaultDataSource.Database.Scope;
            // The login mode flag always gets its scope reset; the SQL login fields only when
            // that mode is active.
            WarehouseDataSource.WindowsAuthentication.Scope = defaultDataSource.WindowsAuthentication.Scope;
            if (!WindowsAuthentication)
            {
                WarehouseDataSource.UserId.Scope = defaultDataSource.UserId.Scope;
                WarehouseDataSource.Password.Scope = defaultDataSource.UserId.Scope;
                // Clears the stored password through the setter, which raises a notification only
                // if the password was non-empty.
                Password = string.Empty.ConvertToSecureString();
            }

            // Runs after all scopes are assigned, so the reload sees the new values.
            ReloadScopes();
        }

        public override string GetPropertyCaption(string propertyName)
        {
            if (propertyName.IsEquivalentTo("Server"))
                return StringResources.ServerPropertyCaption;
            if (propertyName.IsEquivalentTo("Database"))
                return StringResources.DatabasePropertyCaption;
            if (propertyName.IsEquivalentTo("WindowsAuthentication"))
                return StringResources.WindowsAuthenticationPropertyCaption;
            if (propertyName.IsEquivalentTo("UserId"))
                return StringResources.UserIdPropertyCaption;
            if (propertyName.IsEquivalentTo("Password"))
                return StringResources.PasswordPropertyCaption;
            // Names not matched above fall through to the base class captions.
            return base.GetPropertyCaption(propertyName);
        }
    }
}
