/*
 * Backs a settings page for a SynapseWithFandSC data source by exposing each connection and
 * sign-in setting of one SynapseWithFandSCDataSourceInfo as a lazily built SettingViewModel whose
 * edits are written straight back into that shared info object. Sign-in goes through
 * LoginDynamics365, which hands the info to a FandSCDatasourceInitializer on a worker thread and
 * then copies the resulting user fields back into the view models, while SetLoggedInStatus and
 * ClearUser keep the IsLoggedIn flag and the stored user in step. The ADO connection string is
 * edited through one shared MSDASC data-link dialog and merged attribute by attribute in
 * SetConnectionString, which refuses to change or drop any server-scoped attribute. Authentication
 * providers are built fresh for each use and read the current setting values through delegates.
 */
namespace Telrirex.DataSourceSettings.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using ADODB;
    using Telrirex.Data.Shared;
    using Telrirex.Data.Shared.Ado;
    using Telrirex.Data.Shared.Nav;
    using GartaDex;
    using TalbeTia;
    using GartaDex.Resources;
    using Telrirex.Framework;
    using TalbeTia.UI;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Runtime.InteropServices;
    using Telrirex.Data.Shared.SynapseWithFandSC;
    using System.Reflection;

    /// <summary>
    /// One instance serves one page, and the constructor must receive the info object, because
    /// every setting property dereferences Info the first time it is read.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class SynapseWithFandSCConnectionViewModel : PageViewModel
    {

        private ICommand myShowAdoPropertiesCommand;

        public ICommand ShowAdoPropertiesCommand
        {
            // Built on first read and reused; it can always execute and calls ShowAdoProperties,
            // which assigns no owner window, so the dialog keeps whatever hWnd an earlier
            // ShowAdoPropertiesForm call left on it.
            get => myShowAdoPropertiesCommand ?? (myShowAdoPropertiesCommand = new Command(executeParameter => ShowAdoProperties(), canExecuteParameter => true));
        }

        private global::Interop.MSDASC.DataLinks myDataLinkDialog;

        private global::Interop.MSDASC.DataLinks DataLinkDialog
        {
            // Created once per view model and shared by both dialog paths, so an hWnd set on it
            // stays set for later prompts.
            get => myDataLinkDialog ?? (myDataLinkDialog = new global::Interop.MSDASC.DataLinks());
        }

        private bool myIsLoggingIn;

        private bool myIsLoggedIn;

        /// <summary>
        /// Each setting property below follows this pattern: on first read it copies the current
        /// value from Info, marks it shared when its scope is Server, and hooks ValueChanging so
        /// that every edit is written into Info at once. The same instance is returned afterwards,
        /// so later changes made directly in Info reach the view only when assigned explicitly, as
        /// LoginDynamics365 does.
        /// </summary>
        public SettingViewModel<string> Office365ClientApplicationId
        {
            get
            {
                if (myOffice365ClientApplicationId == null)
                {
                    myOffice365ClientApplicationId = new SettingViewModel<string>
                    {
                        Value = Info.Office365ClientApplicationId.Value,
                        IsShared = Info.Office365ClientApplicationId.Scope == SettingScope.Server,
                    };

                    myOffice365ClientApplicationId.ValueChanging += (sender, e) => Info.Office365ClientApplicationId.Value = e.Value;
                }

                return myOffice365ClientApplicationId;
            }
        }

        private SettingViewModel<string> myOffice365ClientApplicationId;

        public SettingViewModel<string> Office365AzureActiveDirectoryTenantId
        {
            get
            {
                if (myOffice365AzureActiveDirectoryTenantId == null)
                {
                    myOffice365AzureActiveDirectoryTenantId = new SettingViewModel<string>
                    {
                        Value = Info.Office365AzureActiveDirectoryTenantId.Value,
                        IsShared = Info.Office365AzureActiveDirectoryTenantId.Scope == SettingScope.Server,
                    };

                    myOffice365AzureActiveDirectoryTenantId.ValueChanging += (sender, e) => Info.Office365AzureActiveDirectoryTenantId.Value = e.Value;
                }

                return myOffice365AzureActiveDirectoryTenantId;
            }
        }

        private SettingViewModel<string> myOffice365AzureActiveDirectoryTenantId;

        public SettingViewModel<string> Dynamics365AuthenticationTenant
        {
            get
            {
                if (myDynamics365AuthenticationTenant == null)
                {
                    myDynamics365AuthenticationTenant = new SettingViewModel<string>
                    {
                        Value = Info.Dynamics365AuthenticationTenant.Value,
                        IsShared = Info.Dynamics365AuthenticationTenant.Scope == SettingScope.Server,
                    };

                    myDynamics365AuthenticationTenant.ValueChanging += (sender, e) => Info.Dynamics365AuthenticationTenant.Value = e.Value;
                }

                return myDynamics365AuthenticationTenant;
            }
        }

        private SettingViewModel<string> myDynamics365AuthenticationTenant;

        public SettingViewModel<string> Office365ServerApplicationIdUri
        {
            get
            {
                if (myOffice365ServerApplicationIdUri == null)
                {
                    myOffice365ServerApplicationIdUri = new SettingViewModel<string>
                    {
                        Value = Info.Office365ServerApplicationIdUri.Value,
                        IsShared = Info.Office365ServerApplicationIdUri.Scope == SettingScope.Server,
                    };

                    myOffice365ServerApplicationIdUri.ValueChanging += (sender, e) => Info.Office365ServerApplicationIdUri.Value = e.Value;
                }

                return myOffice365ServerApplicationIdUri;
            }
        }

        private SettingViewModel<string> myOffice365ServerApplicationIdUri;

        public SettingViewModel<string> Microsoft365UserAccountId
        {
            get
            {
                if (myMicrosoft365UserAccountId == null)
                {
                    myMicrosoft365UserAccountId = new SettingViewModel<string>
                    {
                        Value = Info.Microsoft365UserAccountId.Value,
                        IsShared = Info.Microsoft365UserAccountId.Scope == SettingScope.Server,
                    };

                    myMicrosoft365UserAccountId.ValueChanging += (sender, e) => Info.Microsoft365UserAccountId.Value = e.Value;
                }

                return myMicrosoft365UserAccountId;
            }
        }

        private SettingViewModel<string> myMicrosoft365UserAccountId;

        /// <summary>
        /// Bound to Info.UserId rather than to a setting with the same name; LoginDynamics365 and
        /// ClearUser update both sides.
        /// </summary>
        public SettingViewModel<string> UserName
        {
            get
            {
                if (myUserName == null)
                {
                    myUserName = new SettingViewModel<string>
                    {
                        Value = Info.UserId.Value,
                        IsShared = Info.UserId.Scope == SettingScope.Server,
                    };

                    myUserName.ValueChanging += (sender, e) => Info.UserId.Value = e.Value;
                }

                return myUserName;
            }
        }

        private SettingViewModel<string> myUserName;

        public SettingViewModel<string> Password
        {
            get
            {
                if (myPassword == null)
                {
                    myPassword = new SettingViewModel<string>
                    {
                        Value = Info.Password.Value,
                        IsShared = Info.Password.Scope == SettingScope.Server,
                    };

                    myPassword.ValueChanging += (sender, e) => Info.Password.Value = e.Value;
                }

                return myPassword;
            }
        }

        private SettingViewModel<string> myPassword;

        public SettingViewModel<string> Dynamics365FandSCUrl
        {
            get
            {
                if (myDynamics365FandSCUrl == null)
                {
                    myDynamics365FandSCUrl = new SettingViewModel<string>
                    {
                        Value = Info.Dynamics365FandSCUrl.Value,
                        IsShared = Info.Dynamics365FandSCUrl.Scope == SettingScope.Server,
                    };

                    myDynamics365FandSCUrl.ValueChanging += (sender, e) => Info.Dynamics365FandSCUrl.Value = e.Value;
                }

                return myDynamics365FandSCUrl;
            }
        }

        private SettingViewModel<string> myDynamics365FandSCUrl;

        public SettingViewModel<string> Dynamics365FandSCClientID
        {
            get
            {
                if (myDynamics365FandSCClientID == null)
                {
                    myDynamics365FandSCClientID = new SettingViewModel<string>
                    {
                        Value = Info.Dynamics365FandSCClientID.Value,
                        IsShared = Info.Dynamics365FandSCClientID.Scope == SettingScope.Server,
                    };

                    myDynamics365FandSCClientID.ValueChanging += (sender, e) => Info.Dynamics365FandSCClientID.Value = e.Value;
                }

                return myDynamics365FandSCClientID;
            }
        }

        private SettingViewModel<string> myDynamics365FandSCClientID;

        public ObservableCollection<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>> AuthenticationTypes
        {
            get
            {
                // Holds a single entry, so Dynamics365 is the only type the page can offer or
                // select.
                return myAuthenticationTypes 
                    ?? (myAuthenticationTypes = new ObservableCollection<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>>
                    {

                        new NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>(AuthInfo, 
                                    StringResources.NavWebServiceAuthenticationType_Dynamics365,
                                    NavWebServiceAuthenticationType.Dynamics365, false),
                    });
            }
        }

        private ObservableCollection<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>> myAuthenticationTypes;

        public SettingViewModel<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>> CurrentAuthenticationType
        {
            get
            {
                if (myCurrentAuthenticationType == null)
                {
                    myCurrentAuthenticationType = new SettingViewModel<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>>
                    {
                        Value = AuthenticationTypes.First(a => a.AuthenticationType == Info.AuthenticationType.Value),
                        IsShared = Info.AuthenticationType.Scope == SettingScope.Server,

                    };

                    // A new selection stores only its enum value back into Info.
                    myCurrentAuthenticationType.ValueChanging += (sender, e) => Info.AuthenticationType.Value = e.Value.AuthenticationType;
                }

                return myCurrentAuthenticationType;
            }
        }

        private SettingViewModel<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>> myCurrentAuthenticationType;

        public bool IsLoggingIn
        {
            get => myIsLoggingIn;
            set
            {
                // Raises PropertyChanged only on a real change, so the two false assignments made
                // after a successful login notify once at most.
                if (myIsLoggingIn != value)
                {
                    myIsLoggingIn = value;
                    OnPropertyChanged(nameof(IsLoggingIn));
                }
            }
        }

        public bool IsLoggedIn
        {
            get => myIsLoggedIn;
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
        /// The settings object that every property here reads and writes; it is assigned only in
        /// the constructor.
        /// </summary>
        private SynapseWithFandSCDataSourceInfo Info { get; set; }

        protected IAuthenticationTypeInfo<NavWebServiceAuthenticationType> AuthInfo { get; private set; }

        public string UserCaption { get; } = string.Concat(StringResources.UserCaption, ":");

        public SynapseWithFandSCConnectionViewModel(SynapseWithFandSCDataSourceInfo info, string header, string caption)
            : base(header, caption)
        {
            Info = info;

            // Must come before the next line, because the first read of CurrentAuthenticationType
            // builds it with First over AuthenticationTypes, and that lookup finds a match only
            // once Info holds Dynamics365.
            Info.AuthenticationType = NavWebServiceAuthenticationType.Dynamics365;
            CurrentAuthenticationType.Value = AuthenticationTypes.FirstOrDefault(a => a.AuthenticationType == Info.AuthenticationType);

            // A stored account id points to an earlier sign-in, so the provider is asked whether
            // that account still has a session, and the page opens in the matching state without a
            // new login.
            if (!string.IsNullOrEmpty(Microsoft365UserAccountId?.Value))
            {
                if (Info.AuthenticationType == NavWebServiceAuthenticationType.Dynamics365 ||
                    Info.AuthenticationType == NavWebServiceAuthenticationType.Office365)
                {
                    var dataSourceProvider = GetDataSourceProvider();

                    // signOut is false, so a lapsed session only clears IsLoggedIn and keeps the
                    // stored user and account id instead of signing out and erasing them.
                    SetLoggedInStatus(isLoggedIn: dataSourceProvider.IsLoggedIn(Microsoft365UserAccountId?.Value, true), signOut: false);
                }
            }
        }

        public void SetLoggedInStatus(bool isLoggedIn, bool signOut = true)
        {
            // Signing out needs a false status, a stored account id and signOut set. For example,
            // SetLoggedInStatus(false) with id "abc" signs out "abc" and clears the user, while
            // the same call with no id, or with signOut false, only updates the flag.
            if (!isLoggedIn && !string.IsNullOrEmpty(Microsoft365UserAccountId?.Value) && signOut)
            {
                GetDataSourceProvider().SignOut(Microsoft365UserAccountId?.Value, true);
                ClearUser();
            }

            IsLoggedIn = isLoggedIn;
        }

        public void ShowAdoPropertiesForm(IntPtr handle)
        {
            // Makes the given window the owner of the modal data-link dialog.
            DataLinkDialog.hWnd = handle.ToInt32();
            // A non-empty stored string opens the edit dialog prefilled with it, and otherwise
            // PromptNew starts from nothing; the null check below treats a null from either path
            // as no change.
            _Connection connection = !string.IsNullOrEmpty(Info.AdoConnectionString) ? PromptAdoEditDialog() : (_Connection)DataLinkDialog.PromptNew();
            if (connection != null)
            {
                try
                {
                    // SetConnectionString throws when a shared attribute was altered; the finally
                    // still releases the COM connection, the exception goes to the caller, and the
                    // AdoInfo notification is skipped.
                    SetConnectionString(connection.ConnectionString);
                    // Tells bindings on AdoInfo to reread once the merged string has been stored.
                    OnPropertyChanged("AdoInfo");
                }
                finally
                {
                    Marshal.ReleaseComObject(connection);
                }
            }
        }

        public async Task LoginDynamics365()
        {
            using (new WpfWaitCursor())
            {
                IsLoggingIn = true;

                try
                {
                    // Disables the other data-source settings while the worker thread uses Info,
                    // and the finally re-enables them whether the login succeeds or fails.
                    Mediator.Instance.NotifyAction(MediatorNotifications.SetDataSourceSettingsEnabled, false);

                    // Runs on the thread pool so the UI stays responsive, and the lines after it
                    // read the user fields that Info holds once UpdateDataSource returns.
                    await Task.Run(() => GetSynapseWithFandSCDataSourceInitializer().UpdateDataSource(Info));

                    // The cached view models were built earlier and do not follow Info on their
                    // own, so Info's values are copied into them here; each assignment can also
                    // run ValueChanging and write the same value back.
                    Office365ClientApplicationId.Value = Info.Office365ClientApplicationId;
                    UserName.Value = Info.UserId.Value;
                    Microsoft365UserAccountId.Value = Info.Microsoft365UserAccountId.Value;

                    // With a true status no sign-out path runs.
                    SetLoggedInStatus(isLoggedIn: true);

                    IsLoggingIn = false;
                }
                catch (Exception ex)
                {
                    JetLogger.Instance.Log(ex);
                    // With an account id stored, this call signs out and clears the user; the
                    // explicit ClearUser after it covers the case with no id, where
                    // SetLoggedInStatus clears nothing.
                    SetLoggedInStatus(isLoggedIn: false);
                    ClearUser();

                    ErrorHandler.ShowError(ex);
                }
                finally
                {
                    Mediator.Instance.NotifyAction(MediatorNotifications.SetDataSourceSettingsEnabled, true);

                    // Repeats the reset from the try block so that a failed login also ends with
                    // IsLoggingIn false; after a success the setter ignores this second
                    // assignment.
                    IsLoggingIn = false;
                }
            }
        }

        private void ClearUser()
        {
            // Clears both the view models and Info directly, so Info ends up empty whether or not
            // the view-model assignments reach it through ValueChanging.
            UserName.Value = null;
            Microsoft365UserAccountId.Value = null;
            Info.UserId.Value = null;
            Info.Microsoft365UserAccountId.Value = null;
        }

        /// <summary>
        /// Target of ShowAdoPropertiesCommand; a BelroTiaException from a shared attribute leaves
        /// this method only after the COM object has been released.
        /// </summary>
        private void ShowAdoProperties()
        {
            // Like ShowAdoPropertiesForm, this merges the edited string into the stored one,
            // checking each shared attribute.
            _Connection connection = !string.IsNullOrEmpty(Info.AdoConnectionString) ? PromptAdoEditDialog() : (_Connection)DataLinkDialog.PromptNew();
            if (connection != null)
            {
                try
                {
                    SetConnectionString(connection.ConnectionString);
                }
                finally
                {
                    Marshal.ReleaseComObject(connection);
                }
            }
        }

        private _Connection PromptAdoEditDialog()
        {
            _Connection result;
            object connectionObject;

            // A new ADODB connection only carries the stored string into the dialog, and it is
            // never opened here.
            result = new ADODB.Connection();
            result.ConnectionString = Info.AdoConnectionString;

            connectionObject = result;

            // A false result from PromptEdit is taken as a cancel.
            bool canceled = !DataLinkDialog.PromptEdit(ref connectionObject);

            // A canceled prompt yields null, which both callers treat as no change.
            return (canceled) ? null : result;
        }

        private void SetConnectionString(string connectionString)
        {
            // The clone is the rollback copy: any rejection below puts it back into Info,
            // replacing the live object that earlier loop steps may already have edited in place.
            Telrirex.Services.Shared.Models.AdoConnectionStringSetting oldSetting = (Telrirex.Services.Shared.Models.AdoConnectionStringSetting)Info.AdoConnectionString.Clone();

            // Parses the dialog's string into named attributes so they can be compared with the
            // stored ones.
            Telrirex.Services.Shared.Models.AdoConnectionStringSetting newSetting = new Telrirex.Services.Shared.Models.AdoConnectionStringSetting(connectionString, false);
            List<string> remove = new List<string>();

            // Worked example: the stored string is Data Source=A;Catalog=B with Data Source
            // server-scoped. A new string Data Source=A;Catalog=C;Timeout=5 updates Catalog to C
            // and then adds Timeout. A new string with Data Source=X, or with no Data Source at
            // all, restores the clone and throws, naming Data Source.
            foreach (Telrirex.Services.Shared.Models.Setting<string> item in Info.AdoConnectionString.Values)
            {
                if (newSetting.Values.Contains(item.Name))
                {
                    // Server-scoped attributes are shared, and they may stay only with an
                    // unchanged value.
                    if (item.Value.Scope == GartaDex.SettingScope.Server)
                    {
                        if (item.Value.Value != newSetting.Values[item.Name].Value)
                        {
                            Info.AdoConnectionString = oldSetting;
                            throw new GartaDex.BelroTiaException(string.Format(StringResources.SharedConnectionStringAttributeCannotBeChangedMessage, item.Name));
                        }
                    }

                    // Local attributes, and shared ones whose value is equal, take the new value
                    // in place and keep their existing scope.
                    item.Value.Value = newSetting.Values[item.Name].Value;
                }
                else
                {
                    if (item.Value.Scope == GartaDex.SettingScope.Server)
                    {
                        Info.AdoConnectionString = oldSetting;
                        throw new GartaDex.BelroTiaException(string.Format(StringResources.SharedConnectionStringAttributeCannotBeChangedMessage, item.Name));
                    }
                    else
                    {
                        // Removal waits until after the loop, because the collection is still
                        // being enumerated here.
                        remove.Add(item.Name);
                    }
                }
            }

            foreach (string name in remove)
            {
                Info.AdoConnectionString.Values.Remove(name);
            }

            // Attributes found only in the new string are added, and the Contains check skips
            // those already updated above.
            foreach (Telrirex.Services.Shared.Models.Setting<string> item in newSetting.Values)
            {
                if (!Info.AdoConnectionString.Values.Contains(item.Name))
                {
                    Info.AdoConnectionString.Add(item.Name, item.Value, false);
                }
            }

            // The self-assignment runs the AdoConnectionString setter with the merged object, so
            // whatever that setter does on assignment also happens after in-place edits.
            Info.AdoConnectionString = Info.AdoConnectionString;
        }

        private Office365AuthenticationProvider GetDataSourceProvider()
        {
            // Builds a new provider on each call. Its delegates read the view-model values when
            // the provider asks for them, not when it is built, so later edits are seen. The
            // authentication type is fixed to Dynamics365 and the source type to
            // SynapseWithFandSC, whatever is selected on the page.
            return new Office365AuthenticationProvider(
                () => NavWebServiceAuthenticationType.Dynamics365,
                () => UserName.Value,
                () => Password.Value,
                () => Office365AzureActiveDirectoryTenantId.Value,
                () => Office365ServerApplicationIdUri.Value,
                () => Dynamics365FandSCClientID.Value,
                () => Dynamics365AuthenticationTenant.Value,
                () => Dynamics365FandSCUrl.Value,
                () => DataSourceType.SynapseWithFandSC,
                false,
                () => Microsoft365UserAccountId.Value
            );
        }

        private FandSCDatasourceInitializer GetSynapseWithFandSCDataSourceInitializer()
        {
            // LoginDynamics365 calls this inside Task.Run, so both the initializer and its
            // provider are built on the worker thread.
            return new FandSCDatasourceInitializer(GetDataSourceProvider());
        }

    }
}
