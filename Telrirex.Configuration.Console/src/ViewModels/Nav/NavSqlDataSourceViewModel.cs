/*
 * Exposes the settings of a SQL data source to the configuration UI as bindable properties. Most
 * properties read and write the Value of a setting on the wrapped NavSqlDataSourceInfo, which is
 * reached by casting the inherited DataSourceInfo, and raise a change notification only when the
 * stored value differs. The settings come in two parallel groups: the main server, database and
 * credentials, and a Multitenant group for an application database whose domain is kept in this
 * view model. Each database list is filled lazily on first read by querying its server with the
 * selected authentication mode, and falls back to the stored database name when SQL fails.
 * UpdateScopes copies scopes from a freshly built default info onto each SQL setting.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;
using System.Security;

namespace Telrirex.Configuration.Console.ViewModels.Nav
{
    /// <summary>
    /// Besides the base data source view model, this class implements IMultiTenantDomainViewModel.
    /// The multitenant domain is set through SetMultitenantDomain at construction and whenever
    /// MultitenantUserId changes.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    class NavSqlDataSourceViewModel : NavRtcDataSourceViewModel, IMultiTenantDomainViewModel
    {
        /// <summary>
        /// Like the other pass-through properties, this writes straight into the setting on
        /// NavSqlDataSource and skips OnPropertyChanged when the value is unchanged, so rewriting
        /// the same server name raises nothing. Changing the server does not clear the cached
        /// Databases list; ReloadDatabases has to be called to refresh it.
        /// </summary>
        public string Server
        {
            get { return NavSqlDataSource.Server.Value; }
            set
            {
                if (NavSqlDataSource.Server.Value != value)
                {
                    NavSqlDataSource.Server.Value = value;
                    OnPropertyChanged("Server");
                }
            }
        }

        public string Database
        {
            get { return NavSqlDataSource.Database.Value; }
            set
            {
                if (NavSqlDataSource.Database.Value != value)
                {
                    NavSqlDataSource.Database.Value = value;
                    OnPropertyChanged("Database");
                }
            }
        }

        public int CommandTimeout
        {
            get { return NavSqlDataSource.CommandTimeout.Value; }
            set
            {
                if (NavSqlDataSource.CommandTimeout.Value != value)
                {
                    NavSqlDataSource.CommandTimeout.Value = value;
                    OnPropertyChanged("CommandTimeout");
                }
            }
        }

        /// <summary>
        /// Null means the list is not loaded yet, and the Databases getter then calls
        /// ReloadDatabases, which queries the server synchronously on the calling thread. If the
        /// reload leaves it null, as with WindowsCurrentUser and a blank user id, every later read
        /// tries again.
        /// </summary>
        private IEnumerable<String> myDatabases;
        public IEnumerable<String> Databases
        {
            get
            {
                if (myDatabases == null)
                    ReloadDatabases();
                return myDatabases;
            }
            // The setter is private, so only the reload methods replace the list. It notifies on
            // every assignment, even when the new list holds the same names.
            private set
            {
                myDatabases = value;
                OnPropertyChanged("Databases");
            }
        }

        private bool myIsConnectionSectionExpanded;
        public bool IsConnectionSectionExpanded
        {
            get
            {
                return myIsConnectionSectionExpanded;
            }
            set
            {
                if (myIsConnectionSectionExpanded != value)
                {
                    myIsConnectionSectionExpanded = value;
                    OnPropertyChanged("IsConnectionSectionExpanded");
                }
            }
        }

        /// <summary>
        /// Cached wrapper around the stored authentication type. It is created on the first read of
        /// AuthenticationType and replaced by that property's setter.
        /// </summary>
        private EnumViewModel<NavSqlAuthenticationType> myAuthenticationType;

        private EnumViewModel<NavSqlAuthenticationType> myMultitenantAuthenticationType;

        /// <summary>
        /// Built once and shared by AuthenticationType and MultitenantAuthenticationType. Its order
        /// matters: First() is WindowsOtherUser, the fallback both setters use when they are given
        /// null.
        /// </summary>
        private List<EnumViewModel<NavSqlAuthenticationType>> myAuthenticationTypes;
        public IEnumerable<EnumViewModel<NavSqlAuthenticationType>> AuthenticationTypes
        {
            get
            {
                if (myAuthenticationTypes == null)
                {
                    myAuthenticationTypes =
                        new List<EnumViewModel<NavSqlAuthenticationType>>()
                        {
                            new EnumViewModel<NavSqlAuthenticationType>(NavSqlAuthenticationType.WindowsOtherUser),
                            new EnumViewModel<NavSqlAuthenticationType>(NavSqlAuthenticationType.WindowsCurrentUser),
                            new EnumViewModel<NavSqlAuthenticationType>(NavSqlAuthenticationType.SqlServer)
                        };
                }
                return myAuthenticationTypes;
            }
        }
        /// <summary>
        /// The getter wraps the stored setting once and returns that same instance afterwards. The
        /// setter always replaces the cached wrapper, but it writes the setting and notifies only
        /// when the enum value differs. For example, assigning null while WindowsOtherUser is
        /// stored sets the cache to the list's first entry and raises nothing.
        /// </summary>
        public EnumViewModel<NavSqlAuthenticationType> AuthenticationType
        {
            get
            {
                if (myAuthenticationType == null)
                {
                    myAuthenticationType =
                        new EnumViewModel<NavSqlAuthenticationType>(
                            NavSqlDataSource.AuthenticationType);
                }
                return myAuthenticationType;
            }
            set
            {
                myAuthenticationType = value ?? AuthenticationTypes.First();

                if (NavSqlDataSource.AuthenticationType.Value != myAuthenticationType.Value)
                {
                    NavSqlDataSource.AuthenticationType.Value = myAuthenticationType.Value;
                    OnPropertyChanged("AuthenticationType");
                }
            }
        }

        private EnumViewModel<NavSqlUserRoleType> myUserRoleType;

        /// <summary>
        /// Two choices, with WindowsCurrentUser first; UserRoleType falls back to that first entry
        /// when set to null.
        /// </summary>
        private List<EnumViewModel<NavSqlUserRoleType>> myUserRoleTypes;
        public IEnumerable<EnumViewModel<NavSqlUserRoleType>> UserRoleTypes
        {
            get
            {
                if (myUserRoleTypes == null)
                {
                    myUserRoleTypes =
                        new List<EnumViewModel<NavSqlUserRoleType>>()
                        {
                            new EnumViewModel<NavSqlUserRoleType>(NavSqlUserRoleType.WindowsCurrentUser),
                            new EnumViewModel<NavSqlUserRoleType>(NavSqlUserRoleType.NavUser)
                        };
                }
                return myUserRoleTypes;
            }
        }
        /// <summary>
        /// Uses the same caching and null fallback as AuthenticationType, backed by the
        /// UserRoleType setting.
        /// </summary>
        public EnumViewModel<NavSqlUserRoleType> UserRoleType
        {
            get
            {
                if (myUserRoleType == null)
                {
                    myUserRoleType =
                        new EnumViewModel<NavSqlUserRoleType>(
                            NavSqlDataSource.UserRoleType);
                }
                return myUserRoleType;
            }
            set
            {
                myUserRoleType = value ?? UserRoleTypes.First();

                if (NavSqlDataSource.UserRoleType.Value != myUserRoleType.Value)
                {
                    NavSqlDataSource.UserRoleType.Value = myUserRoleType.Value;
                    OnPropertyChanged("UserRoleType");
                }
            }
        }

        public string NavUserId
        {
            get
            {
                return NavSqlDataSource.NavUserId.Value;
            }
            set
            {
                if (NavSqlDataSource.NavUserId.Value != value)
                {
                    NavSqlDataSource.NavUserId.Value = value;
                    OnPropertyChanged("NavUserId");
                }
            }
        }

        /// <summary>
        /// The password is held as a plain string on the info object. The getter replaces a null
        /// stored value with an empty string inside the info itself, so merely reading the property
        /// writes the setting, and each read returns a new SecureString. The setter converts the
        /// incoming SecureString to a plain string once to compare it and again to store it.
        /// </summary>
        public SecureString NavPassword
        {
            get
            {
                if (NavSqlDataSource.NavPassword.Value == null)
                    NavSqlDataSource.NavPassword.Value = String.Empty;
                return NavSqlDataSource.NavPassword.Value.ConvertToSecureString();
            }
            set
            {
                if (NavSqlDataSource.NavPassword.Value != value.ConvertToUnsecureString())
                {
                    NavSqlDataSource.NavPassword.Value = value.ConvertToUnsecureString();
                    OnPropertyChanged("NavPassword");
                }
            }
        }

        /// <summary>
        /// Maps to the MultitenantAppServer setting. The view-model names in this Multitenant group
        /// differ from the setting names, and GetPropertyCaption is keyed by the setting names.
        /// </summary>
        public string MultitenantServer
        {
            get
            {
                return NavSqlDataSource.MultitenantAppServer.Value;
            }
            set
            {
                if (NavSqlDataSource.MultitenantAppServer.Value != value)
                {
                    NavSqlDataSource.MultitenantAppServer.Value = value;
                    OnPropertyChanged("MultitenantServer");
                }
            }
        }

        public string MultitenantDatabase
        {
            get
            {
                return NavSqlDataSource.MultitenantAppDatabase.Value;
            }
            set
            {
                if (NavSqlDataSource.MultitenantAppDatabase.Value != value)
                {
                    NavSqlDataSource.MultitenantAppDatabase.Value = value;
                    OnPropertyChanged("MultitenantDatabase");
                }
            }
        }

        public int MultitenantCommandTimeout
        {
            get
            {
                return
                    NavSqlDataSource.MultitenantAppCommandTimeout.Value;
            }
            set
            {
                if (NavSqlDataSource.MultitenantAppCommandTimeout.Value != value)
                {
                    NavSqlDataSource.MultitenantAppCommandTimeout.Value = value;
                    OnPropertyChanged("MultitenantCommandTimeout");
                }
            }
        }

        /// <summary>
        /// Lazy list for the application database. ReloadApplicationDatabases loads it on first
        /// read, with the same null-means-not-loaded rule as myDatabases.
        /// </summary>
        private IEnumerable<String> myMultitenantDatabases;
        public IEnumerable<String> MultitenantDatabases
        {
            get
            {
                if (myMultitenantDatabases == null)
                    ReloadApplicationDatabases();
                return myMultitenantDatabases;
            }
            private set
            {
                myMultitenantDatabases = value;
                OnPropertyChanged("MultitenantDatabases");
            }
        }

        /// <summary>
        /// Follows the same pattern as AuthenticationType but works against
        /// MultitenantAppAuthenticationType. It reuses the AuthenticationTypes list, so a null
        /// assignment falls back to WindowsOtherUser.
        /// </summary>
        public EnumViewModel<NavSqlAuthenticationType> MultitenantAuthenticationType
        {
            get
            {
                if (myMultitenantAuthenticationType == null)
                {
                    myMultitenantAuthenticationType =
                        new EnumViewModel<NavSqlAuthenticationType>(
                            NavSqlDataSource.MultitenantAppAuthenticationType);
                }
                return myMultitenantAuthenticationType;
            }
            set
            {
                myMultitenantAuthenticationType = value ?? AuthenticationTypes.First();

                if (NavSqlDataSource.MultitenantAppAuthenticationType.Value != myMultitenantAuthenticationType.Value)
                {
                    NavSqlDataSource.MultitenantAppAuthenticationType.Value = myMultitenantAuthenticationType.Value;
                    OnPropertyChanged("MultitenantAuthenticationType");
                }
            }
        }

        /// <summary>
        /// Only a real change updates the domain: after the notification, SetMultitenantDomain is
        /// called with the new user id, so MultitenantDomain follows it. Assigning the same id
        /// leaves the domain as it is.
        /// </summary>
        public string MultitenantUserId
        {
            get
            {
                return NavSqlDataSource.MultitenantAppUserId.Value;
            }
            set
            {
                if (NavSqlDataSource.MultitenantAppUserId.Value != value)
                {
                    NavSqlDataSource.MultitenantAppUserId.Value = value;
                    OnPropertyChanged("MultitenantUserId");
                    this.SetMultitenantDomain(value);
                }
            }
        }

        public SecureString MultitenantPassword
        {
            get
            {
                if (NavSqlDataSource.MultitenantAppPassword.Value == null)
                    NavSqlDataSource.MultitenantAppPassword.Value = String.Empty;
                return NavSqlDataSource.MultitenantAppPassword.Value.ConvertToSecureString();
            }
            set
            {
                if (NavSqlDataSource.MultitenantAppPassword.Value != value.ConvertToUnsecureString())
                {
                    NavSqlDataSource.MultitenantAppPassword.Value = value.ConvertToUnsecureString();
                    OnPropertyChanged("MultitenantPassword");
                }
            }
        }

        /// <summary>
        /// The domain lives in this field rather than in a setting of NavSqlDataSource. It starts
        /// null and is filled by SetMultitenantDomain, which is called from the constructor and
        /// from MultitenantUserId.
        /// </summary>
        private string myMultitenantDomain;
        public string MultitenantDomain
        {
            get { return myMultitenantDomain; }
            set
            {
                if (MultitenantDomain != value)
                {
                    myMultitenantDomain = value;
                    OnPropertyChanged("MultitenantDomain");
                }
            }
        }

        /// <summary>
        /// The view-model name AddNoLock maps to the UseNoLockHint setting, which is also the key
        /// GetPropertyCaption uses for its caption.
        /// </summary>
        public bool AddNoLock
        {
            get
            {
                return NavSqlDataSource.UseNoLockHint.Value;
            }
            set
            {
                if (NavSqlDataSource.UseNoLockHint.Value != value)
                {
                    NavSqlDataSource.UseNoLockHint.Value = value;
                    OnPropertyChanged("AddNoLock");
                }
            }
        }

        /// <summary>
        /// Derived from the data source type on every read and never notifies, so it only reflects
        /// the type the info object carries.
        /// </summary>
        public bool IsMultitenant
        {
            get
            {
                return this.DataSourceInfo.Type == DataSourceType.NavisionSqlMultitenant
                    || this.DataSourceInfo.Type == DataSourceType.BusinessCentralSqlMultitenant;
            }
        }

        /// <summary>
        /// The constructor hands a NavSqlDataSourceInfo to the base, so this cast is expected to
        /// succeed. If DataSourceInfo held any other type, the cast would yield null and each
        /// pass-through property would throw a NullReferenceException.
        /// </summary>
        private NavSqlDataSourceInfo NavSqlDataSource
        {
            get { return this.DataSourceInfo as NavSqlDataSourceInfo; }
        }

        /// <summary>
        /// Runs after the base constructor. The legacy domain upgrade comes before
        /// SetMultitenantDomain, so the domain is derived from the user id setting as it stands
        /// after that upgrade.
        /// </summary>
        public NavSqlDataSourceViewModel(NavSqlDataSourceInfo dataSource,
            IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            this.IsAuthenticationSectionExpanded = true;
            this.UpgradeLegacyDomainSetting(dataSource.MultitenantAppDomain, dataSource.MultitenantAppUserId);
            this.SetMultitenantDomain(dataSource.MultitenantAppUserId);
        }

        /// <summary>
        /// Reloads the list of databases from database server.
        /// </summary>
        public void ReloadDatabases()
        {
            JetLogger.Instance.Log();

            try
            {
                // The wait cursor is disposed at the end of the using block, including when a
                // SqlException escapes to the catch below.
                using (new WpfWaitCursor())
                {
                    // A null server is replaced through the Server property, which also raises its
                    // change notification, so GetSqlDatabases is never handed null.
                    if (this.Server == null)
                        this.Server = String.Empty;
                    switch (AuthenticationType.Value)
                    {
                        // SQL Server authentication passes the inherited UserId and Password
                        // explicitly, with the password turned back into a plain string for the
                        // call.
                        case NavSqlAuthenticationType.SqlServer:
                            {
                                this.Databases =
                                    DatabaseUtility.GetSqlDatabases(this.Server,
                                        false,
                                        this.UserId, this.Password.ConvertToUnsecureString());
                            }
                            break;
                        // Only the server name is passed; no credentials or impersonation are used
                        // in this case.
                        case NavSqlAuthenticationType.WindowsOtherUser:
                            {
                                this.Databases =
                                    DatabaseUtility.GetSqlDatabases(this.Server);
                            }
                            break;
                        // Impersonates the inherited Domain, UserId and Password identity for the
                        // query, and the inner using ends the impersonation before the
                        // impersonator is disposed. With a blank UserId nothing is queried, and
                        // Databases keeps its previous value, which is null on a first load.
                        case NavSqlAuthenticationType.WindowsCurrentUser:
                            {
                                if (!string.IsNullOrWhiteSpace(this.UserId))
                                {
                                    using (var impersonator =
                                            new WindowsUserImpersonator(this.Domain, this.UserId, this.Password.ConvertToUnsecureString()))
                                    {
                                        using (impersonator.Impersonate())
                                        {
                                            this.Databases =
                                            DatabaseUtility.GetSqlDatabases(this.Server);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here; other exceptions reach the caller. On failure
                // the list shrinks to the one currently stored Database name, so the bound
                // selection keeps its value; if Database is null, the list holds a single null
                // entry.
                JetLogger.Instance.Log(ex);
                this.Databases = new List<String>()
                {
                    this.Database
                };
            }
        }

        /// <summary>
        /// Reloads the list of databases from database server.
        /// </summary>
        public void ReloadApplicationDatabases()
        {
            // Mirrors ReloadDatabases for the application database. It uses the Multitenant
            // server, authentication type and credentials, and impersonates with the domain held
            // in MultitenantDomain.
            JetLogger.Instance.Log();

            try
            {
                using (new WpfWaitCursor())
                {
                    // As in ReloadDatabases, a null server is replaced through the property
                    // setter, which raises the MultitenantServer notification.
                    if (this.MultitenantServer == null)
                        this.MultitenantServer = String.Empty;
                    switch (MultitenantAuthenticationType.Value)
                    {
                        case NavSqlAuthenticationType.SqlServer:
                            {
                                this.MultitenantDatabases =
                                    DatabaseUtility.GetSqlDatabases(this.MultitenantServer,
                                        false,
                                        this.MultitenantUserId, this.MultitenantPassword.ConvertToUnsecureString());
                            }
                            break;
                        case NavSqlAuthenticationType.WindowsOtherUser:
                            {
                                this.MultitenantDatabases =
                                    DatabaseUtility.GetSqlDatabases(this.MultitenantServer);
                            }
                            break;
                        case NavSqlAuthenticationType.WindowsCurrentUser:
                            {
                                // With a blank MultitenantUserId nothing is queried, and
                                // MultitenantDatabases keeps its previous value.
                                if (!string.IsNullOrWhiteSpace(this.MultitenantUserId))
                                {
                                    using (var impersonator =
                                            new WindowsUserImpersonator(this.MultitenantDomain, this.MultitenantUserId, this.MultitenantPassword.ConvertToUnsecureString()))
                                    {
                                        using (impersonator.Impersonate())
                                        {
                                            this.MultitenantDatabases =
                                            DatabaseUtility.GetSqlDatabases(this.MultitenantServer);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (SqlException ex)
            {
                // On a SqlException the list falls back to the stored MultitenantDatabase name
                // alone.
                JetLogger.Instance.Log(ex);
                this.MultitenantDatabases = new List<String>()
                {
                    this.MultitenantDatabase
                };
            }
        }

        /// <summary>
        /// Recomputes scopes from the current Name, Type and IsShared. A throwaway
        /// NavSqlDataSourceInfo is built from those three values, with false as the fourth
        /// argument, only so that the Scope of each of its settings can be read; none of its values
        /// are copied.
        /// </summary>
        protected override void UpdateScopes()
        {
            JetLogger.Instance.Log();

            var scope = new NavSqlDataSourceInfo(
                new Services.Shared.Models.DataSourceSettings(Name, DataSourceInfo.Type, IsShared, false));

            // The base overload handles the inherited settings first. The lines below copy the
            // scope of each SQL-specific setting one by one, so a new setting on
            // NavSqlDataSourceInfo gets a scope here only if a line is added for it.
            this.UpdateScopes(scope);
            this.NavSqlDataSource.Server.Scope = scope.Server.Scope;
            this.NavSqlDataSource.Database.Scope = scope.Database.Scope;
            this.NavSqlDataSource.CommandTimeout.Scope = scope.CommandTimeout.Scope;
            this.NavSqlDataSource.WindowsAuthentication.Scope = scope.WindowsAuthentication.Scope;
            this.NavSqlDataSource.UserId.Scope = scope.UserId.Scope;
            this.NavSqlDataSource.Password.Scope = scope.Password.Scope;
            this.NavSqlDataSource.MultitenantAppAuthenticationType.Scope
                = scope.MultitenantAppAuthenticationType.Scope;
            this.NavSqlDataSource.MultitenantAppCommandTimeout.Scope
                = scope.MultitenantAppCommandTimeout.Scope;
            this.NavSqlDataSource.MultitenantAppDatabase.Scope
                = scope.MultitenantAppDatabase.Scope;
            this.NavSqlDataSource.MultitenantAppDomain.Scope
                = scope.MultitenantAppDomain.Scope;
            this.NavSqlDataSource.MultitenantAppPassword.Scope
                = scope.MultitenantAppPassword.Scope;
            this.NavSqlDataSource.MultitenantAppServer.Scope
                = scope.MultitenantAppServer.Scope;
            this.NavSqlDataSource.MultitenantAppUserId.Scope
                = scope.MultitenantAppUserId.Scope;
            this.NavSqlDataSource.NavUserId.Scope = scope.NavUserId.Scope;
            this.NavSqlDataSource.NavPassword.Scope = scope.NavPassword.Scope;
            this.NavSqlDataSource.UseNoLockHint.Scope = scope.UseNoLockHint.Scope;

            // Called last, after every scope has been copied, so whatever it refreshes sees the
            // new scopes.
            ReloadScopes();
        }

        #region GetPropertyCaption

        /// <summary>
        /// Maps setting names, not view-model property names, to localized captions: for example,
        /// "UseNoLockHint" gets the AddNoLock caption and "UserRoleType" gets the
        /// NavAuthenticationCaption resource. Names are compared with IsEquivalentTo, and the first
        /// match wins.
        /// </summary>
        public override string GetPropertyCaption(string propertyName)
        {
            if (propertyName.IsEquivalentTo("Server"))
                return StringResources.ServerPropertyCaption;
            else if (propertyName.IsEquivalentTo("Database"))
                return StringResources.DatabasePropertyCaption;
            else if (propertyName.IsEquivalentTo("CommandTimeout"))
                return StringResources.CommandTimeoutPropertyCaption;
            else if (propertyName.IsEquivalentTo("MultitenantAppCommandTimeout"))
                return StringResources.MultitenantAppCommandTimeoutPropertyCaption;
            else if (propertyName.IsEquivalentTo("MultitenantAppAuthenticationType"))
                return StringResources.MultitenantAppAuthenticationTypePropertyCaption;
            else if (propertyName.IsEquivalentTo("MultitenantAppDatabase"))
                return StringResources.MultitenantAppDatabasePropertyCaption;
            else if (propertyName.IsEquivalentTo("MultitenantAppDomain"))
                return StringResources.MultitenantAppDomainPropertyCaption;
            else if (propertyName.IsEquivalentTo("MultitenantAppPassword"))
                return StringResources.MultitenantAppPasswordPropertyCaption;
            else if (propertyName.IsEquivalentTo("MultitenantAppServer"))
                return StringResources.MultitenantAppServerPropertyCaption;
            else if (propertyName.IsEquivalentTo("MultitenantAppUserId"))
                return StringResources.MultitenantAppUserIdPropertyCaption;
            else if (propertyName.IsEquivalentTo("NavUserId"))
                return StringResources.NavUserIdPropertyCaption;
            else if (propertyName.IsEquivalentTo("NavPassword"))
                return StringResources.NavPasswordPropertyCaption;
            else if (propertyName.IsEquivalentTo("UserRoleType"))
                return StringResources.NavAuthenticationCaption;
            else if (propertyName.IsEquivalentTo("UseNoLockHint"))
                return StringResources.AddNoLockCaption;
            // Any name not listed above is resolved by the base class.
            return base.GetPropertyCaption(propertyName);
        }

        #endregion
    }
}
