/*
 * Lets a WPF editor view and change a cube data source's settings. Most properties read and write
 * straight through to the CubeDataSourceInfo held by the base class. Changing Server or the
 * authentication type calls Update, which classifies the server as an HTTP server, an Azure
 * Analysis Services server or a desktop cube. From that it sets the credential, domain and
 * authentication-type visibility flags, and for Azure and desktop it also forces a fixed
 * authentication type. The constructor runs Update once so the flags match the loaded settings.
 * The database list is fetched from the server on first read with the current credentials and
 * refetched by ReloadDatabases.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Cubes;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.Shared.Models;
using System.Collections;

namespace Telrirex.Configuration.Console.ViewModels.Cubes
{
    [Obfuscation(Exclude = true)]
    internal class CubeDataSourceViewModel : DataSourceViewModel, IPasswordViewModel
    {
        /// <summary>
        /// Cached wrapper for the stored authentication type, created on the first read of
        /// AuthenticationType and replaced by its setter.
        /// </summary>
        private EnumViewModel<CubeAuthenticationType> myAuthenticationType;
        /// <summary>
        /// Built on first read of AuthenticationTypes; null until then.
        /// </summary>
        private List<EnumViewModel<CubeAuthenticationType>> myAuthenticationTypes;
        private bool myIsConnectionSectionExpanded;
        private bool myIsAuthenticationSectionExpanded;
        private bool myIsDrilldownSectionExpanded;
        /// <summary>
        /// Null until the first read of Databases or a ReloadDatabases call; while it is null,
        /// reading Databases goes to the server.
        /// </summary>
        private IEnumerable<string> myDatabases;
        private bool myCanSpecifyCredentials;
        private bool myIsDomainVisible;
        private bool myIsAuthenticationTypeVisible;

        #region Connection Section

        public string Server
        {
            get 
            {
                return CubeDataSource.Server.Value;
            }
            set
            {
                if (CubeDataSource.Server.Value != value)
                {
                    CubeDataSource.Server.Value = value;
                    // Update runs before the notification, so the flags that depend on the kind of
                    // server are already set when listeners react to the new Server value.
                    Update();
                    OnPropertyChanged(nameof(Server));
                }
            }
        }

        /// <summary>Select the desired database. (read/write) </summary>
        public string Database
        {
            get 
            { 
                return CubeDataSource.Database.Value; 
            }
            set
            {
                if (CubeDataSource.Database.Value != value)
                {
                    CubeDataSource.Database.Value = value;
                    OnPropertyChanged(nameof(Database));
                }
            }
        }

        #endregion

        #region Authentication Section

        /// <summary>
        /// Gets a list of AuthenticationTypes supported by the cube viewmodel.
        /// </summary>
        public IEnumerable<EnumViewModel<CubeAuthenticationType>> AuthenticationTypes
        {
            get
            {
                // The list is built once with the two Windows options in this order, so First() in
                // the AuthenticationType setter yields WindowsCurrentUser.
                if (myAuthenticationTypes == null)
                {
                    myAuthenticationTypes = new List<EnumViewModel<CubeAuthenticationType>>();
                    myAuthenticationTypes.Add(new EnumViewModel<CubeAuthenticationType>(CubeAuthenticationType.WindowsCurrentUser));
                    myAuthenticationTypes.Add(new EnumViewModel<CubeAuthenticationType>(CubeAuthenticationType.WindowsOtherUser));
                }

                return myAuthenticationTypes;
            }
        }

        /// <summary>Select the authentication type. (read/write) </summary>
        public EnumViewModel<CubeAuthenticationType> AuthenticationType
        {
            get 
            {
                // The first read wraps the stored value; later reads return the same wrapper until
                // the setter replaces it, so the stored value is read here only once.
                return myAuthenticationType ?? (myAuthenticationType = new EnumViewModel<CubeAuthenticationType>(CubeDataSource.AuthenticationType.Value));
            }
            set
            {
                // A null selection falls back to WindowsCurrentUser, the first listed type. The
                // wrapper is replaced even when the value is unchanged, but Update and the
                // notifications run only when the stored value differs. For example, changing
                // WindowsCurrentUser to WindowsOtherUser stores the new value, lets Update show
                // Domain for an HTTP server, and announces both AuthenticationType and
                // IsWindowsAuthenticationOtherUser.
                myAuthenticationType = value ?? AuthenticationTypes.First();
                if (CubeDataSource.AuthenticationType.Value != myAuthenticationType.Value)
                {
                    CubeDataSource.AuthenticationType.Value = myAuthenticationType.Value;
                    Update();
                    base.OnPropertyChanged(nameof(AuthenticationType));
                    OnPropertyChanged(nameof(IsWindowsAuthenticationOtherUser));
                }
            }
        }

        /// <summary>Specify the user ID. (read/write) </summary>
        public string UserId
        {
            get 
            { 
                return CubeDataSource.UserId.Value; 
            }
            set
            {
                if (CubeDataSource.UserId.Value != value)
                {
                    CubeDataSource.UserId.Value = value;
                    OnPropertyChanged(nameof(UserId));
                }
            }
        }

        /// <summary>Specify the password. (write only) </summary>
        public SecureString Password
        {
            get
            {
                TelrirexLogger.Instance.Log();
                // A null stored password is replaced by an empty string before conversion, so
                // reading this property can write to the data source.
                if (CubeDataSource.Password.Value == null)
                {
                    CubeDataSource.Password.Value = String.Empty;
                }

                // This makes a copy of the password as a SecureString that we need to specify the Password property.
                return CubeDataSource.Password.Value.ConvertToSecureString();
            }
            set
            {
                // The incoming secure string is converted to plain text for the comparison and
                // again for storage; matching text stores nothing and raises no notification.
                if (CubeDataSource.Password.Value != value.ConvertToUnsecureString())
                {
                    TelrirexLogger.Instance.Log();
                    CubeDataSource.Password.Value = value.ConvertToUnsecureString();
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        /// <summary>Gets or sets the domain. (read/write) </summary>
        public string Domain
        {
            get 
            {
                return CubeDataSource.Domain.Value;
            }
            set
            {
                if (CubeDataSource.Domain.Value != value)
                {
                    CubeDataSource.Domain.Value = value;
                    OnPropertyChanged(nameof(Domain));
                }
            }
        }

        public IEnumerable<string> Databases
        {
            get
            {
                // The first read contacts the server synchronously through ReloadDatabases, which
                // fills the list through the private setter.
                if (myDatabases == null)
                {
                    ReloadDatabases();
                }

                return myDatabases;
            }
            private set
            {
                myDatabases = value;
                // Raising the notification here lets a bound list refresh after ReloadDatabases
                // replaces the collection.
                OnPropertyChanged(nameof(Databases));
            }
        }

        public bool LookupSelectsValueKeys
        {
            get { return CubeDataSource.LookupSelectsValueKeys.Value; }
            set
            {
                if (CubeDataSource.LookupSelectsValueKeys.Value != value)
                {
                    CubeDataSource.LookupSelectsValueKeys.Value = value;
                    OnPropertyChanged(nameof(LookupSelectsValueKeys));
                }
            }
        }

        public bool IsConnectionSectionExpanded
        {
            get { return myIsConnectionSectionExpanded; }
            set
            {
                if (myIsConnectionSectionExpanded != value)
                {
                    myIsConnectionSectionExpanded = value;
                    OnPropertyChanged(nameof(IsConnectionSectionExpanded));
                }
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
        /// Indicates if this data source uses a cube technology that allows users to specify their credentials.
        /// </summary>
        /// <remarks>
        /// For example, an HTTP or Azure cube data source allows users to enter their username/password, but a desktop cube does not.
        /// </remarks>
        public bool CanSpecifyCredentials
        {
            get { return myCanSpecifyCredentials; }
            set
            {
                if (myCanSpecifyCredentials != value)
                {
                    myCanSpecifyCredentials = value;
                    // This branch changes only the cached wrapper, not the stored data source
                    // value. In Update's desktop branch, AuthenticationType is assigned first, so
                    // the stored value is already WindowsCurrentUser and the wrapper exists before
                    // this line reads it.
                    if (!myCanSpecifyCredentials)
                    {
                        // Reset authentication type to "Windows" if we can not specify credentials.
                        myAuthenticationType.Value = CubeAuthenticationType.WindowsCurrentUser;
                        OnPropertyChanged(nameof(AuthenticationType));
                    }
                    OnPropertyChanged(nameof(CanSpecifyCredentials));
                }
            }
        }

        /// <summary>
        /// Indicates if the UI displays the Domain property.
        /// </summary>
        /// <remarks>
        /// We display the Domain property if the url points to an HTTP server AND we have authentication type "Windows (other user)" selected.
        /// </remarks>
        public bool IsDomainVisible
        {
            get { return myIsDomainVisible; }
            set
            {
                if (myIsDomainVisible != value)
                {
                    myIsDomainVisible = value;
                    OnPropertyChanged(nameof(IsDomainVisible));
                }
            }
        }

        /// <summary>
        /// Indicates if the UI displays the authentication type viewmodel.
        /// </summary>
        /// <returns>
        /// True if the cube is NOT an Azure Analysis Services cube.
        /// </returns>
        public bool IsAuthenticationTypeVisible
        {
            get { return myIsAuthenticationTypeVisible; }
            set
            {
                if (myIsAuthenticationTypeVisible != value)
                {
                    myIsAuthenticationTypeVisible = value;
                    OnPropertyChanged(nameof(IsAuthenticationTypeVisible));
                }
            }
        }

        /// <summary>
        /// Returns true if the selected authentication type is "Windows (other user)"
        /// </summary>
        public bool IsWindowsAuthenticationOtherUser
        {
            // Reads through AuthenticationType, so the first call also creates the cached wrapper.
            get { return AuthenticationType.Value == CubeAuthenticationType.WindowsOtherUser; }
        }

        private CubeDataSourceInfo CubeDataSource
        {
            // The constructor passes a CubeDataSourceInfo to the base, so this cast is expected to
            // succeed; with any other type it yields null.
            get { return DataSourceInfo as CubeDataSourceInfo; }
        }

        #endregion

        #region Drilldown Section

        /// <summary>Gets or sets the pivot table drilldown limit.</summary>
        public int PivotTableDrilldownLimit
        {
            get { return CubeDataSource.PivotTableDrilldownLimit.Value; }
            set
            {
                if (CubeDataSource.PivotTableDrilldownLimit.Value != value)
                {
                    CubeDataSource.PivotTableDrilldownLimit.Value = value;
                    OnPropertyChanged(nameof(PivotTableDrilldownLimit));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected state of the drilldown section of the cube view.
        /// </summary>
        public bool IsDrilldownSectionExpanded
        {
            get { return myIsDrilldownSectionExpanded; }
            set
            {
                if (myIsDrilldownSectionExpanded != value)
                {
                    myIsDrilldownSectionExpanded = value;
                    OnPropertyChanged(nameof(IsDrilldownSectionExpanded));
                }
            }
        }

        #endregion

        /// <summary>Copy constructor.</summary>
        public CubeDataSourceViewModel(CubeDataSourceInfo dataSource, IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            IsConnectionSectionExpanded = true; // This is needed when creating a new data source, because at that point in time, IsSelected is true.
            // Sets the credential and visibility flags from the loaded server, because their
            // fields start out false. For desktop and Azure servers, this call may also write a
            // forced authentication type into the data source.
            Update();
        }

        /// <summary>Updates the scopes of the cube settings for viewing.</summary>
        protected override void UpdateScopes()
        {
            base.UpdateScopes();

            // A throwaway settings object with the same name and shared flag supplies freshly
            // initialised scopes. Only the scopes are copied onto the edited settings; their
            // values stay as they are.
            var defaultSettings = new CubeDataSourceInfo(new DataSourceSettings(Name, DataSourceType.Cube, IsShared, false));
            CubeDataSource.BlankFilterMatchesNull.Scope = defaultSettings.BlankFilterMatchesNull.Scope;
            CubeDataSource.DisplayEmptyTables.Scope = defaultSettings.DisplayEmptyTables.Scope;
            CubeDataSource.DisplayFavorites.Scope = defaultSettings.DisplayFavorites.Scope;
            CubeDataSource.DisplayRecordCount.Scope = defaultSettings.DisplayRecordCount.Scope;
            CubeDataSource.Server.Scope = defaultSettings.Server.Scope;
            CubeDataSource.Database.Scope = defaultSettings.Database.Scope;
            CubeDataSource.LookupSelectsValueKeys.Scope = defaultSettings.LookupSelectsValueKeys.Scope;
            CubeDataSource.PivotTableDrilldownLimit.Scope = defaultSettings.PivotTableDrilldownLimit.Scope;

            // Runs after every cube scope is copied, so it works on the final set of scopes.
            ReloadScopes();
        }

        public override string GetPropertyCaption(string propertyName)
        {
            // Each cube-specific property name is tested in turn with IsEquivalentTo; any name not
            // matched here falls through to the base class.
            if (propertyName.IsEquivalentTo(nameof(AuthenticationType)))
            {
                return StringResources.AuthenticationTypePropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(UserId)))
            {
                return StringResources.UserIdPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(Password)))
            {
                return StringResources.PasswordPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(Domain)))
            {
                return StringResources.DomainPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(Server)))
            {
                return StringResources.ServerPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(Database)))
            {
                return StringResources.DatabasePropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(LookupSelectsValueKeys)))
            {
                return StringResources.LookupSelectsValueKeysPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(PivotTableDrilldownLimit)))
            {
                return StringResources.PivotTableDrilldownLimitPropertyCaption;
            }

            return base.GetPropertyCaption(propertyName);
        }

        public void ReloadDatabases()
        {
            TelrirexLogger.Instance.Log();
            using (new WpfWaitCursor())
            {
                // The second argument is true unless "Windows (other user)" is selected. Reading
                // Password can store an empty string in place of a null one. The wait cursor is
                // disposed when the using block ends, including when the call throws.
                Databases = DatabaseUtility.GetCubeDatabases(Server, !IsWindowsAuthenticationOtherUser, Domain, UserId, Password.ConvertToUnsecureString());
            }
        }

        /// <summary>Updates the cube viewmodel based on the values in the Cube data source.</summary>
        private void Update()
        {
            // HTTP is checked before Azure, so a server that counts as both takes the HTTP branch.
            if (CubeDataSource.IsHttpServer)
            {
                // HTTP server.
                CanSpecifyCredentials = true;
                // Domain shows only for HTTP with WindowsOtherUser; an HTTP server with
                // WindowsCurrentUser hides it.
                IsDomainVisible = CubeDataSource.AuthenticationType.Value == CubeAuthenticationType.WindowsOtherUser;
                IsAuthenticationTypeVisible = true;
            }
            else if (CubeDataSource.IsAzureAnalysisServices)
            {
                // Azure.
                CanSpecifyCredentials = true;
                // The Domain setter raises its notification only if the domain was not already
                // empty.
                Domain = String.Empty;
                IsDomainVisible = false;
                IsAuthenticationTypeVisible = false;
                // The selection is forced to WindowsOtherUser. Assigning through the property
                // calls Update again only when the stored type changes; on that nested call the
                // type already matches, so the setter does not recurse further.
                AuthenticationType = AuthenticationTypes.FirstOrDefault(a => a.Value == CubeAuthenticationType.WindowsOtherUser);
                // Raised explicitly because the AuthenticationType setter raises it only when the
                // stored type actually changed.
                OnPropertyChanged(nameof(IsWindowsAuthenticationOtherUser));
            }
            else
            {
                // Desktop.
                AuthenticationType = AuthenticationTypes.FirstOrDefault(a => a.Value == CubeAuthenticationType.WindowsCurrentUser);
                CanSpecifyCredentials = false;
                IsDomainVisible = false;
                IsAuthenticationTypeVisible = true;
            }
        }
    }
}
