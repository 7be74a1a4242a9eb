/*
 * Backs one authentication choice on the web-service data source settings page. Each credential
 * property wraps a value from the shared NavWebServiceDataSourceInfo in a SettingViewModel, built
 * on first read, and copies every edit straight back into that Info, so the page and the stored
 * settings stay in step. For sign-in based types the class builds an
 * Office365AuthenticationProvider from those live values and uses it to check or end a cached
 * sign-in. LoginDynamics365 runs the data source initializer off the UI thread and then copies the
 * resulting user and account values back. IsLoggingIn and IsLoggedIn expose that progress to the
 * UI.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

using TalbeTia.UI.ViewModels;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavWebServiceAuthenticationTypeViewModel : NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>
    {
        private SettingViewModel<string> myUserName;

        /// <summary>
        /// Built from Info.UserId on first read, with IsShared true when that setting is
        /// server-scoped, and every edit is written back to Info.UserId. Later reads return the
        /// same instance, so the handler is attached only once.
        /// </summary>
        public SettingViewModel<string> UserName
        {
            get
            {
                if (myUserName == null)
                {
                    myUserName = new SettingViewModel<string> { Value = Info.UserId.Value, IsShared = Info.UserId.Scope == SettingScope.Server };
                    myUserName.ValueChanging += (sender, e) =>
                    {
                        Info.UserId.Value = e.Value;

                        // Update Domain in Nav DataSource when DomainVisible
                        if (DomainVisible)
                        {
                            ((IDomainViewModel)this).SetDomain(e.Value);
                        }
                    };
                }

                return myUserName;
            }
        }

        private SettingViewModel<string> myPassword;

        /// <summary>
        /// Follows the same pattern as UserName over Info.Password, with no further side effect on
        /// edit.
        /// </summary>
        public SettingViewModel<string> Password
        {
            get
            {
                if (myPassword == null)
                {
                    myPassword = new SettingViewModel<string> { Value = Info.Password.Value, IsShared = Info.Password.Scope == SettingScope.Server };
                    myPassword.ValueChanging += (sender, e) => { Info.Password.Value = e.Value; };
                }

                return myPassword;
            }
        }

        private SettingViewModel<string> myOffice365AzureActiveDirectoryTenantId;

        /// <summary>
        /// This and the six settings after it follow one pattern: each is built on first read from
        /// the matching Info setting, is shared when that setting's scope is Server, and is written
        /// back to Info on every ValueChanging.
        /// </summary>
        public SettingViewModel<string> Office365AzureActiveDirectoryTenantId
        {
            get
            {
                if (myOffice365AzureActiveDirectoryTenantId == null)
                {
                    myOffice365AzureActiveDirectoryTenantId = new SettingViewModel<string>() { Value = Info.Office365AzureActiveDirectoryTenantId.Value, IsShared = Info.Office365AzureActiveDirectoryTenantId.Scope == SettingScope.Server };
                    myOffice365AzureActiveDirectoryTenantId.ValueChanging += (sender, e) =>
                    {
                        Info.Office365AzureActiveDirectoryTenantId.Value = e.Value;
                    };
                }

                return myOffice365AzureActiveDirectoryTenantId;
            }
        }

        private SettingViewModel<string> myOffice365ClientApplicationId;

        public SettingViewModel<string> Office365ClientApplicationId
        {
            get
            {
                if (myOffice365ClientApplicationId == null)
                {
                    myOffice365ClientApplicationId = new SettingViewModel<string> { Value = Info.Office365ClientApplicationId.Value, IsShared = Info.Office365ClientApplicationId.Scope == SettingScope.Server };

                    myOffice365ClientApplicationId.ValueChanging += (sender, e) =>
                    {
                        Info.Office365ClientApplicationId.Value = e.Value;
                    };
                }
                return myOffice365ClientApplicationId;
            }
        }

        private SettingViewModel<string> myDynamics365AuthenticationTenant;

        public SettingViewModel<string> Dynamics365AuthenticationTenant
        {
            get
            {
                if (myDynamics365AuthenticationTenant == null)
                {
                    myDynamics365AuthenticationTenant = new SettingViewModel<string> { Value = Info.Dynamics365AuthenticationTenant.Value, IsShared = Info.Dynamics365AuthenticationTenant.Scope == SettingScope.Server };
                    myDynamics365AuthenticationTenant.ValueChanging += (sender, e) => { Info.Dynamics365AuthenticationTenant.Value = e.Value; };
                }

                return myDynamics365AuthenticationTenant;
            }
        }

        private SettingViewModel<string> myOffice365ClientApplicationUri;

        public SettingViewModel<string> Office365ClientApplicationUri
        {
            get
            {
                if (myOffice365ClientApplicationUri == null)
                {
                    myOffice365ClientApplicationUri = new SettingViewModel<string> { Value = Info.Office365ClientApplicationUri.Value, IsShared = Info.Office365ClientApplicationUri.Scope == SettingScope.Server };
                    myOffice365ClientApplicationUri.ValueChanging += (sender, e) => { Info.Office365ClientApplicationUri.Value = e.Value; };
                }

                return myOffice365ClientApplicationUri;
            }
        }

        private SettingViewModel<string> myOffice365ServerApplicationIdUri;

        public SettingViewModel<string> Office365ServerApplicationIdUri
        {
            get
            {
                if (myOffice365ServerApplicationIdUri == null)
                {
                    myOffice365ServerApplicationIdUri = new SettingViewModel<string> { Value = Info.Office365ServerApplicationIdUri.Value, IsShared = Info.Office365ServerApplicationIdUri.Scope == SettingScope.Server };
                    myOffice365ServerApplicationIdUri.ValueChanging += (sender, e) => { Info.Office365ServerApplicationIdUri.Value = e.Value; };
                }

                return myOffice365ServerApplicationIdUri;
            }
        }

        private SettingViewModel<string> myMicrosoft365UserAccountId;

        /// <summary>
        /// Holds the account key that IsLoggedIn and SignOut are called with; an empty value means
        /// no sign-in is remembered. The constructor and SetLoggedInStatus read this view-model
        /// value, while CheckLoggedInStatus reads Info's copy.
        /// </summary>
        public SettingViewModel<string> Microsoft365UserAccountId
        {
            get
            {
                if (myMicrosoft365UserAccountId == null)
                {
                    myMicrosoft365UserAccountId = new SettingViewModel<string> { Value = Info.Microsoft365UserAccountId.Value, IsShared = Info.Microsoft365UserAccountId.Scope == SettingScope.Server };
                    myMicrosoft365UserAccountId.ValueChanging += (sender, e) => { Info.Microsoft365UserAccountId.Value = e.Value; };
                }

                return myMicrosoft365UserAccountId;
            }
        }

        private SettingViewModel<string> myMicrosoft365AzureActiveDirectorySecret;

        public SettingViewModel<string> Microsoft365AzureActiveDirectorySecret
        {
            get
            {
                if (myMicrosoft365AzureActiveDirectorySecret == null)
                {
                    myMicrosoft365AzureActiveDirectorySecret = new SettingViewModel<string> { Value = Info.Microsoft365AzureActiveDirectorySecret.Value, IsShared = Info.Microsoft365AzureActiveDirectorySecret.Scope == SettingScope.Server };
                    myMicrosoft365AzureActiveDirectorySecret.ValueChanging += (sender, e) => { Info.Microsoft365AzureActiveDirectorySecret.Value = e.Value; };
                }

                return myMicrosoft365AzureActiveDirectorySecret;
            }
        }

        private bool myIsLoggingIn;

        /// <summary>
        /// PropertyChanged is raised only when the value actually changes. LoginDynamics365 keeps
        /// this true from before the background work until its finally block.
        /// </summary>
        public bool IsLoggingIn
        {
            get
            {
                return myIsLoggingIn;
            }

            set
            {
                if (myIsLoggingIn != value)
                {
                    myIsLoggingIn = value;
                    OnPropertyChanged(nameof(IsLoggingIn));
                }
            }
        }

        private bool myIsLoggedIn;

        /// <summary>
        /// Uses the same change-only notification; the class sets it through SetLoggedInStatus.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return myIsLoggedIn;
            }

            set
            {
                if (myIsLoggedIn != value)
                {
                    myIsLoggedIn = value;
                    OnPropertyChanged(nameof(IsLoggedIn));
                }
            }
        }

        /// <summary>
        /// Every lazy getter above dereferences this, so it must be assigned before any of them is
        /// read.
        /// </summary>
        internal NavWebServiceDataSourceInfo Info { get; private set; }

        public string UserCaption { get; } = StringResources.UserCaption + ":";

        public NavWebServiceAuthenticationTypeViewModel(NavWebServiceDataSourceInfo info, string name, NavWebServiceAuthenticationType authenticationType, bool domainVisible)
            : base(info, name, authenticationType, domainVisible)
        {
            // Must come before the next line, because the Microsoft365UserAccountId getter reads
            // Info and would throw a NullReferenceException while Info is still null.
            Info = info;

            // Asks the provider about a cached sign-in only for the Dynamics365 and Office365
            // types, and only when an account id is already stored.
            if (!string.IsNullOrEmpty(Microsoft365UserAccountId?.Value))
            {
                if (authenticationType == NavWebServiceAuthenticationType.Dynamics365 || authenticationType == NavWebServiceAuthenticationType.Office365)
                {
                    var provider = GetDataSourceProvider();
                    // With signOut false, a negative answer only sets IsLoggedIn to false and
                    // leaves the stored account id in place, so opening the page never clears
                    // stored credentials.
                    SetLoggedInStatus(provider.IsLoggedIn(Microsoft365UserAccountId?.Value, false), false);
                }
            }
        }

        /// <summary>
        /// The stored user is cleared only when isLoggedIn is false, the account id is non-empty
        /// and signOut is true. For example, (false, true) with an id set signs that account out of
        /// the provider, empties the user fields and saves. (false, false) only sets IsLoggedIn,
        /// and (true, anything) never signs out.
        /// </summary>
        public void SetLoggedInStatus(bool isLoggedIn, bool signOut = true)
        {
            if (!isLoggedIn && !string.IsNullOrEmpty(Microsoft365UserAccountId?.Value) && signOut)
            {
                GetDataSourceProvider().SignOut(Microsoft365UserAccountId?.Value, false);
                ClearUser();
            }

            IsLoggedIn = isLoggedIn;
        }

        /// <summary>
        /// The wait cursor, IsLoggingIn and the disabled settings page all last through the awaited
        /// background work, because the using block and the try statement both span the await.
        /// </summary>
        public async Task LoginDynamics365()
        {
            using (new GartaDex.WpfWaitCursor())
            {
                IsLoggingIn = true;

                try
                {
                    Mediator.Instance.NotifyAction(MediatorNotifications.SetDataSourceSettingsEnabled, false);

                    // UpdateDataSource runs on a pool thread and writes its results into Info; the
                    // lines after the await read those results back.
                    await Task.Run(() =>
                    {
                        var initializer = GetBusinessCentralDataSourceInitializer();
                        initializer.UpdateDataSource(Info);
                    });

                    // Assigning these raises each setting's ValueChanging handler, which writes
                    // the same value to Info again; for UserName it may also update the domain.
                    Office365ClientApplicationId.Value = Info.Office365ClientApplicationId;
                    UserName.Value = Info.UserId.Value;
                    Microsoft365UserAccountId.Value = Info.Microsoft365UserAccountId.Value;

                    // Because isLoggedIn is true, the default signOut argument has no effect here.
                    SetLoggedInStatus(true);
                }
                catch (Exception e)
                {
                    // On any failure the account is signed out when an id is set, the user fields
                    // are cleared and saved, and the error is shown. The finally block then
                    // re-enables the page and ends IsLoggingIn whether or not login succeeded.
                    JetLogger.Instance.Log(e);
                    SetLoggedInStatus(false);
                    ClearUser();
                    TalbeTia.ErrorHandler.ShowError(e);
                }
                finally
                {
                    Mediator.Instance.NotifyAction(MediatorNotifications.SetDataSourceSettingsEnabled, true);
                    IsLoggingIn = false;
                }
            }
        }

        /// <summary>
        /// Empties both the view-model copies and the Info values, then saves all data sources so
        /// the cleared user persists.
        /// </summary>
        private void ClearUser()
        {
            UserName.Value = null;
            Microsoft365UserAccountId.Value = null;
            Info.UserId.Value = null;
            Info.Microsoft365UserAccountId.Value = null;
            JetDataSourceSettings.DataSources.Save();
        }

        /// <summary>
        /// Brings IsLoggedIn back in line with the provider cache for Info's stored account, and
        /// does nothing when Info has no account id. An account that is no longer signed in goes
        /// through SetLoggedInStatus(false) and then ClearUser.
        /// </summary>
        public void CheckLoggedInStatus()
        {
            if (!string.IsNullOrEmpty(Info.Microsoft365UserAccountId?.Value))
            {
                if (GetDataSourceProvider().IsLoggedIn(Info.Microsoft365UserAccountId?.Value, false))
                {
                    SetLoggedInStatus(true);
                    Office365ClientApplicationId.Value = Info.Office365ClientApplicationId;
                    UserName.Value = Info.UserId.Value;
                    Microsoft365UserAccountId.Value = Info.Microsoft365UserAccountId;
                }
                else
                {
                    SetLoggedInStatus(false);
                    ClearUser();
                }
            }
        }

        /// <summary>
        /// A new provider is created on each call. Most arguments are lambdas, so the provider
        /// reads AuthenticationType and the settings as they are when it uses them, not as they
        /// were when it was built.
        /// </summary>
        private Office365AuthenticationProvider GetDataSourceProvider()
        {
            var office365ClientApplicationBrowser = Caller.Excel;
            var webServiceInfo = new Office365AuthenticationProvider(
                () => AuthenticationType,
                () => UserName.Value,
                () => Password.Value,
                () => Office365AzureActiveDirectoryTenantId.Value,
                () => Office365ServerApplicationIdUri.Value,
                () => Office365ClientApplicationId.Value,
                () => Dynamics365AuthenticationTenant.Value,
                false,  // This authentication Forced UI (Used for Graph Login)
                office365ClientApplicationBrowser,
                () => Info.Microsoft365AzureActiveDirectorySecret,
                () => Microsoft365UserAccountId.Value,
                () => string.Empty, //Logout Redirect is not used for Jet desktop
                false // forceRefresh -- the desktop app only uses Acquire Token Silent to create a temporary cache since we don't use OAuth Authorization Code authentication
                );

            return webServiceInfo;
        }

        private BusinessCentralDataSourceInitializer GetBusinessCentralDataSourceInitializer()
        {
            // The initializer gets its own freshly built provider, so it sees whatever settings
            // are current when it runs.
            return new BusinessCentralDataSourceInitializer(GetDataSourceProvider());
        }
    }
}
