/*
 * Exposes the settings of a SQL Server–backed data source as bindable properties for a WPF
 * configuration screen. Each public property reads and writes a value on the GpDataSourceInfo that
 * the base view model holds as DataSourceInfo. A setter raises a change notification only when the
 * stored value actually differs. The list of candidate Dynamics databases is loaded lazily on
 * first read by querying the entered server with the current credentials. If SQL Server reports an
 * error, that list falls back to one entry holding the current selection. UpdateScopes resets each
 * setting's scope to the defaults of a freshly built info object and then calls ReloadScopes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Ado;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Configuration.Console.ViewModels.Ado
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class GpDataSourceViewModel : AdoDataSourceViewModel, IPasswordViewModel
    {
        /// <summary>
        /// Held on the view model and not on the data source info, so the expanded state of the
        /// authentication section is not one of the stored settings.
        /// </summary>
        private bool myIsAuthenticationSectionExpanded;
        /// <summary>
        /// Stays null until DynamicsDbs is first read, and that first read triggers the database
        /// query.
        /// </summary>
        private IEnumerable<string> myDynamicsDbs;

        public string Server
        {
            get
            {
                return GpDataSource.Server.Value;
            }

            set
            {
                if (GpDataSource.Server.Value != value)
                {
                    GpDataSource.Server.Value = value;
                    OnPropertyChanged("Server");
                }
            }
        }

        public string DefaultCompany
        {
            get
            {
                return GpDataSource.DefaultCompany.Value;
            }

            set
            {
                if (GpDataSource.DefaultCompany.Value != value)
                {
                    GpDataSource.DefaultCompany.Value = value;
                    OnPropertyChanged("DefaultCompany");
                }
            }
        }

        public bool WindowsAuthentication
        {
            get
            {
                return GpDataSource.WindowsAuthentication.Value;
            }

            set
            {
                if (GpDataSource.WindowsAuthentication.Value != value)
                {
                    GpDataSource.WindowsAuthentication.Value = value;
                    OnPropertyChanged("WindowsAuthentication");
                }
            }
        }

        public string UserId
        {
            get
            {
                return GpDataSource.UserId.Value;
            }

            set
            {
                if (GpDataSource.UserId.Value != value)
                {
                    GpDataSource.UserId.Value = value;
                    OnPropertyChanged("UserId");
                }
            }
        }

        public SecureString Password
        {
            get
            {
                // A null stored password is replaced with an empty string in the info itself, so
                // reading this property can write to the data source as a side effect.
                if (GpDataSource.Password.Value == null)
                {
                    GpDataSource.Password.Value = string.Empty;
                }
                return GpDataSource.Password.Value.ConvertToSecureString();
            }

            set
            {
                // The info holds the password as a plain string, so the incoming SecureString is
                // converted to plain text once to compare and again to store.
                if (GpDataSource.Password.Value != value.ConvertToUnsecureString())
                {
                    GpDataSource.Password.Value = value.ConvertToUnsecureString();
                    OnPropertyChanged("Password");
                }
            }
        }

        public bool IsAuthenticationSectionExpanded
        {
            get
            {
                return myIsAuthenticationSectionExpanded;
            }

            set
            {
                if (myIsAuthenticationSectionExpanded != value)
                {
                    myIsAuthenticationSectionExpanded = value;
                    OnPropertyChanged("IsAuthenticationSectionExpanded");
                }
            }
        }

        public string DynamicsDb
        {
            get { return GpDataSource.DynamicsDb.Value; }
            set
            {
                if (GpDataSource.DynamicsDb.Value != value)
                {
                    GpDataSource.DynamicsDb.Value = value;
                    OnPropertyChanged("DynamicsDb");
                }
            }
        }

        public IEnumerable<string> DynamicsDbs
        {
            get
            {
                // The first binding read queries the server. Later reads return the cached list
                // until ReloadDynamicsDbs is called again.
                if (myDynamicsDbs == null)
                {
                    ReloadDynamicsDbs();
                }

                return myDynamicsDbs;
            }

            private set
            {
                // There is no equality check here, so every reload raises a notification even when
                // the list is unchanged.
                myDynamicsDbs = value;
                OnPropertyChanged("DynamicsDbs");
            }
        }

        public bool AddNoLock
        {
            get { return GpDataSource.UseNoLockHint.Value; }
            set
            {
                if (GpDataSource.UseNoLockHint.Value != value)
                {
                    GpDataSource.UseNoLockHint.Value = value;
                    OnPropertyChanged("AddNoLock");
                }
            }
        }

        /// <summary>
        /// This is null if DataSourceInfo is not a GpDataSourceInfo. Every accessor above relies on
        /// the constructor having passed one to the base.
        /// </summary>
        private GpDataSourceInfo GpDataSource
        {
            get
            {
                return DataSourceInfo as GpDataSourceInfo;
            }
        }

        public GpDataSourceViewModel(GpDataSourceInfo dataSource, IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            IsConnectionSectionExpanded = false;
            IsAuthenticationSectionExpanded = true;
        }

        public void ReloadDynamicsDbs()
        {
            JetLogger.Instance.Log();
            try
            {
                // The wait cursor is disposed when the using block ends, including when the query
                // throws.
                using (new WpfWaitCursor())
                {
                    // Uses the Server, authentication mode, user id and password currently
                    // entered, so the list reflects edits not yet saved. The password leaves
                    // SecureString form for this call.
                    DynamicsDbs = DatabaseUtility.GetSqlDatabases(Server, WindowsAuthentication, UserId, Password.ConvertToUnsecureString());
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled; other exceptions reach the caller. The list
                // becomes the current DynamicsDb alone, so the selection stays displayable, and if
                // DynamicsDb is null the list holds a single null.
                JetLogger.Instance.Log(ex);
                DynamicsDbs = new List<string>(new[] { DynamicsDb });
            }
        }

        protected override void UpdateScopes()
        {
            base.UpdateScopes();
            // The new info is built from the current Name and IsShared only to supply default
            // scopes. Nothing but the Scope of each of its settings is read.
            var info = new GpDataSourceInfo(new DataSourceSettings(Name, DataSourceType.GreatPlains, IsShared, false));
            GpDataSource.Server.Scope = info.Server.Scope;
            GpDataSource.DefaultCompany.Scope = info.DefaultCompany.Scope;
            GpDataSource.DynamicsDb.Scope = info.DynamicsDb.Scope;
            GpDataSource.UseNoLockHint.Scope = info.UseNoLockHint.Scope;

            // The authentication mode flag is always reset; the user id and password are reset
            // only when SQL authentication is selected.
            GpDataSource.WindowsAuthentication.Scope = info.WindowsAuthentication.Scope;

            if (!WindowsAuthentication)
            {
                GpDataSource.UserId.Scope = info.UserId.Scope;
                GpDataSource.Password.Scope = info.Password.Scope;
                // The password is cleared through the property setter, so a change notification
                // fires when the old password was not empty.
                Password = string.Empty.ConvertToSecureString();
            }

            // Runs only after every scope above has been reassigned, so the reload sees the final
            // set.
            ReloadScopes();
        }

        public override string GetPropertyCaption(string propertyName)
        {
            // Keys are compared with IsEquivalentTo. "UseNoLockHint" is the info's setting name
            // for what this class exposes as AddNoLock. Names not listed here, such as
            // DefaultCompany, fall through to the base caption.
            if (propertyName.IsEquivalentTo("Server"))
            {
                return StringResources.ServerPropertyCaption;
            }
            else if (propertyName.IsEquivalentTo("WindowsAuthentication"))
            {
                return StringResources.WindowsAuthenticationPropertyCaption;
            }
            else if (propertyName.IsEquivalentTo("UserId"))
            {
                return StringResources.UserIdPropertyCaption;
            }
            else if (propertyName.IsEquivalentTo("Password"))
            {
                return StringResources.PasswordPropertyCaption;
            }
            else if (propertyName.IsEquivalentTo("FriendlyNames"))
            {
                return StringResources.FriendlyNamesGpPropertyCaption;
            }
            else if (propertyName.IsEquivalentTo("FriendlyGroupName"))
            {
                return StringResources.FriendlyNamesGroupGpPropertyCaption;
            }
            else if (propertyName.IsEquivalentTo("DynamicsDb"))
            {
                return StringResources.DynamicsDbPropertyCaption;
            }
            else if (propertyName.IsEquivalentTo("UseNoLockHint"))
            {
                return StringResources.AddNoLockCaption;
            }

            return base.GetPropertyCaption(propertyName);
        }
    }
}
