/*
 * Runs a four-page configuration console: it builds view models for service configuration, users,
 * data sources and data-source user permissions, and saves whichever page the user leaves.
 * Changing CurrentPage queues a background save of the page being left, chained after any save
 * still running; Save waits for that chain and then saves the current page on the calling thread.
 * Each save is routed by page identity to an update method that sets a per-area failure flag and
 * posts Status text to the UI through the WPF dispatcher. Reset disposes the data source client,
 * re-tests the service connection and reloads the managers in dependency order. Service clients
 * come from a provider built fresh from the service configuration on every access.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BelviDor.Accounts.Shared;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;
using Telrirex.Configuration.Console.Resources;
using Telrirex.Services.Client;
using Telrirex.Services.Client.Clients;
using GartaDex;
using GartaDex.Resources;
using System.Reflection;

namespace Telrirex.Configuration.Console.ViewModels {
    [Obfuscation(Exclude = true)]
    internal class ConfigurationConsoleViewModel : ViewModelBase {
        #region Public Properties

        /// <summary>
        /// Static, so it is shared by every instance; ValidateConnections sets it to true only
        /// after a successful test connection, and to false when the test fails or the port setting
        /// is zero.
        /// </summary>
        public static bool DataSourceServiceConnectionIsValid { get; private set; }

        public ObservableCollection<PageViewModel> Pages { get; } = new ObservableCollection<PageViewModel>();

        /// <summary>
        /// Creates a new client whenever the cached one is null or its channel is not Opened, for
        /// example Faulted or Closed after Reset disposes it. The managers receive lambdas that
        /// read this property, so each call they make gets the current client rather than one
        /// captured earlier.
        /// </summary>
        public DataSourceServiceClient DataSourceServiceClient {
            get {
                if (myDataSourceServiceClient == null || myDataSourceServiceClient.State != System.ServiceModel.CommunicationState.Opened) {
                    JetLogger.Instance.Log(() => "myDataSourceServiceClient is null or the channel is in an invalid state.");
                    myDataSourceServiceClient = ServiceClientProvider.GetDataSourceServiceClient();
                }
                return myDataSourceServiceClient;
            }
        }

        private DataSourceServiceClient myDataSourceServiceClient;

        public UserManagerViewModel UserManager {
            // The getter creates a manager on first use, but the constructor assigns one anyway,
            // so the fallback matters only if the field is ever cleared.
            get { return myUserManager ?? (myUserManager = new UserManagerViewModel(() => ServiceClientProvider.GetAccountServiceClient())); }
            private set {
                myUserManager = value;
            }
        }

        /// <summary>
        /// Before switching, the page being left is queued for a background save. StartSaveTask
        /// ignores null, so the first assignment in the constructor queues nothing. Assigning the
        /// page that is already current does nothing.
        /// </summary>
        public PageViewModel CurrentPage {
            get { return myCurrentPage; }
            set {
                if (myCurrentPage != value) {
                    StartSaveTask(myCurrentPage);
                    myCurrentPage = value;
                    this.OnPropertyChanged(nameof(CurrentPage));
                }
            }
        }
        private UserManagerViewModel myUserManager;

        private PageViewModel myCurrentPage;

        /// <summary>
        /// A change also raises IsStatusButtonVisible, because that getter reads Status.
        /// </summary>
        public string Status {
            get { return myStatus; }
            set {
                if (myStatus != value) {
                    myStatus = value;
                    OnPropertyChanged(nameof(Status));
                    OnPropertyChanged(nameof(IsStatusButtonVisible));
                }
            }
        }
        private string myStatus = string.Empty;

        public bool IsStatusButtonVisible {
            // The button shows when the flag is set or when Status spans several lines. A failure
            // caption formatted with a whole exception usually contains newlines from the stack
            // trace, so it shows the button even while the flag is false.
            get { return myIsStatusButtonVisible || Status.Contains("\n"); }
            set {
                if (myIsStatusButtonVisible != value) {
                    myIsStatusButtonVisible = value;
                    OnPropertyChanged(nameof(IsStatusButtonVisible));
                }
            }
        }
        private bool myIsStatusButtonVisible;

        public ServiceConfigurationManagerViewModel ServiceConfigurationManager { get; private set; }

        public DataSourcesManagerViewModel DataSourcesManager { get; private set; }

        public DataSourceUsersManagerViewModel DataSourceUsersManager { get; private set; }

        /// <summary>
        /// Each update method clears only its own flag, and only after a successful save. A failure
        /// in one area therefore stays reported until that same area saves successfully.
        /// </summary>
        public bool UpdateFailed { get { return UpdateUsersFailed || UpdateDataSourcesFailed || UpdatePermissionsFailed; } }

        #endregion

        #region Private properties

        /// <summary>
        /// The last task in the chain of background saves; each new save task waits on the one it
        /// replaces.
        /// </summary>
        private Task CurrentTask { get; set; }

        private bool UpdateUsersFailed { get; set; }

        private bool UpdateDataSourcesFailed { get; set; }

        private bool UpdatePermissionsFailed { get; set; }

        /// <summary>
        /// A new provider is built on every access from the current Configurator, so clients
        /// created after a configuration change use the new settings.
        /// </summary>
        private Telrirex.Services.Client.ServiceClientProviders.IServiceClientProvider ServiceClientProvider {
            get {
                return new Telrirex.Services.Client.ServiceClientProviders.WindowsAuthServiceClientProvider(ServiceConfigurationManager.Configurator);
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// The order of construction matters. ServiceConfigurationManager comes first because
        /// ServiceClientProvider reads its Configurator. The two data source managers need
        /// UserManager.AllUsers, and DataSourceUsersManager also needs the data sources. The order
        /// of Pages.Add sets the page order.
        /// </summary>
        public ConfigurationConsoleViewModel() {
            ServiceConfigurationManager = new ServiceConfigurationManagerViewModel(() => DataSourceServiceClient, () => ServiceClientProvider.GetActivationServiceClient());
            UserManager = new UserManagerViewModel(() => ServiceClientProvider.GetAccountServiceClient());
            DataSourcesManager = new DataSourcesManagerViewModel(UserManager.AllUsers, () => DataSourceServiceClient);
            DataSourceUsersManager = new DataSourceUsersManagerViewModel(UserManager.AllUsers, DataSourcesManager.GetAllDataSources(), DataSourcesManager.Display);

            Pages.Add(ServiceConfigurationManager);
            Pages.Add(UserManager);
            Pages.Add(DataSourcesManager);
            Pages.Add(DataSourceUsersManager);

            CurrentPage = ServiceConfigurationManager;
        }

        /// <summary>
        /// Errors are shown in a message box only when showMessages is true; otherwise they are
        /// dropped. A failure partway through leaves the later managers unreloaded.
        /// </summary>
        public void Reset(bool showMessages) {

            JetLogger.Instance.Log();

            try {
                // Reading the property here can itself create a client before disposing it.
                // Afterwards the client is no longer Opened, so the next access creates a fresh
                // one from the current settings. Failures while disposing are ignored.
                DataSourceServiceClient?.Dispose();
            }
            catch {
                //This is ok.
            }

            try {

                ValidateConnections(showMessages);

                // Same dependency order as the constructor: users first, then data sources built
                // from those users, then the permission manager built from both.
                UserManager.Reset();
                DataSourcesManager.Reset(UserManager.AllUsers);
                DataSourceUsersManager.Reset(UserManager.AllUsers, DataSourcesManager.GetAllDataSources(), DataSourcesManager.Display);

                // A failure to read the logging level does not stop the reset: it only disables
                // the service logging checkbox, and the managers have already been reloaded.
                try {
                    var loggingLevel = DataSourceServiceClient.GetLoggingLevel();
                    ServiceConfigurationManager.IsServiceUsingVerboseLogging = loggingLevel == Services.Shared.Models.LoggingLevel.Verbose;
                    ServiceConfigurationManager.IsServiceLoggingCheckBoxEnabled = true;
                }
                catch (Exception ex) {
                    JetLogger.Instance.Log(ex);
                    ServiceConfigurationManager.IsServiceLoggingCheckBoxEnabled = false;
                }
            }
            catch (UriFormatException) {
                // A UriFormatException from anywhere in the reset is reported as an invalid host,
                // naming the ConfigurationServiceHost setting.
                if (showMessages) {
                    JetMessageBox.Show(
                        string.Format(ConsoleResources.FailedToConnectInvalidHostMessage, Properties.Settings.Default.ConfigurationServiceHost),
                        null,
                        JetDialogIcon.Warning,
                        null,
                        null,
                        ConsoleResources.MainWindowTitle,
                        JetDialogButtons.OK);
                }
            }
            catch (Exception ex) {
                if (showMessages) {
                    JetMessageBox.Show(
                        ex.Message,
                        null,
                        JetDialogIcon.Warning,
                        null,
                        null,
                        ConsoleResources.MainWindowTitle,
                        JetDialogButtons.OK);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Waits up to 30 seconds for a pending background save, then saves the current page on the
        /// calling thread. The save goes ahead even if the wait times out.
        /// </summary>
        public void Save() {

            JetLogger.Instance.Log();

            if (CurrentTask != null && !CurrentTask.IsCompleted && !CurrentTask.IsFaulted && !CurrentTask.IsCanceled)
                CurrentTask.Wait(TimeSpan.FromSeconds(30));

            SaveCurrentPage(CurrentPage);
        }

        /// <summary>
        /// A port setting of zero skips the test: the connection is marked invalid and no message
        /// is shown. Otherwise the test result sets the static flag, enables or disables the
        /// activation code controls, and builds either a success message with
        /// ServiceTierInfo.Instance.Build or a failure message with the error text and a Warning
        /// icon.
        /// </summary>
        private void ValidateConnections(bool showMessage) {

            var messageBuilder = new StringBuilder();

            if (Properties.Settings.Default.DataSourceServicePort != 0) {

                string errorMessage;

                JetDialogIcon icon = JetDialogIcon.Information;

                if (TryConnectToPrinoRio(out errorMessage)) {
                    DataSourceServiceConnectionIsValid = true;

                    ServiceConfigurationManager.InitializeActivationCodeControls(true);

                    messageBuilder.Append(string.Format(StringResources.ServiceTierTestConnectionSucceededMessage, ServiceTierInfo.Instance.Build));
                }
                else {
                    DataSourceServiceConnectionIsValid = false;

                    ServiceConfigurationManager.InitializeActivationCodeControls(false);

                    messageBuilder.Append(string.Format(ConsoleResources.UnableToConnectToServiceTierMessage, Environment.NewLine, errorMessage));

                    icon = JetDialogIcon.Warning;
                }

                if (showMessage) {

                    JetMessageBox.Show(
                         messageBuilder.ToString(),
                         null,
                         icon,
                         null,
                         null,
                         ConsoleResources.MainWindowTitle,
                         JetDialogButtons.OK);
                }
            }
            else {
                DataSourceServiceConnectionIsValid = false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Opens a system service client only long enough to call TestServiceConnection(true). Any
        /// exception, including one thrown while creating the client, is logged and turned into
        /// false, with the short text from GetErrorMessage(false). The method itself does not
        /// throw.
        /// </summary>
        private bool TryConnectToPrinoRio(out string errorMessage) {

            errorMessage = string.Empty;

            JetLogger.Instance.Log();

            try {
                using (var systemServiceClient = ServiceClientProvider.GetSystemServiceClient()) {
                    systemServiceClient.TestServiceConnection(true);
                }

                return true;
            }
            catch (Exception e) {

                JetLogger.Instance.Log(e);

                errorMessage = e.GetErrorMessage(false);

                return false;
            }
        }

        /// <summary>
        /// Saves run in the order the pages were left. For example, moving quickly from Users to
        /// Data Sources to Permissions gives task A, which saves Users, and task B, which waits up
        /// to 30 seconds for A and then saves Data Sources. The page is passed in as a parameter,
        /// so later changes to CurrentPage do not change which page a task saves.
        /// </summary>
        private void StartSaveTask(PageViewModel page) {

            JetLogger.Instance.Log();

            if (page != null) {
                var previousTask = CurrentTask;
                // The task runs on the thread pool. For that reason the update methods set Status
                // and raise property changes through Application.Current.Dispatcher.Invoke.
                CurrentTask = new Task(() => {

                    if (previousTask != null && !previousTask.IsCompleted && !previousTask.IsFaulted && !previousTask.IsCanceled)
                        previousTask.Wait(TimeSpan.FromSeconds(30));

                    SaveCurrentPage(page);

                });

                CurrentTask.Start();
            }
        }

        /// <summary>
        /// Compares references against the four manager properties; a page that matches none of
        /// them is not saved.
        /// </summary>
        private void SaveCurrentPage(PageViewModel currentPage) {

            JetLogger.Instance.Log(() => "Manager type: " + currentPage.GetType().Name);

            if (currentPage == ServiceConfigurationManager) {

                UpdateServiceConfiguration();
            }

            if (currentPage == UserManager) {

                UpdateUsers();
            }
            else if (currentPage == DataSourcesManager) {

                // Scopes are saved only when a data source is selected and scope editing is on, so
                // SaveScopes is never called on a null CurrentDataSource.
                var saveScopes = DataSourcesManager.CurrentDataSource != null && DataSourcesManager.EditScopes;

                UpdateDataSources(saveScopes);
            }
            else if (currentPage == DataSourceUsersManager) {

                UpdateUserPermissions();
            }
        }

        private void UpdateServiceConfiguration() {

            JetLogger.Instance.Log();

            ServiceConfigurationManager.Save();
        }

        private void UpdateUsers() {

            JetLogger.Instance.Log();

            try {

                // The progress caption is skipped while another area's failure is recorded, so
                // that failure message stays visible.
                if (!UpdateDataSourcesFailed && !UpdatePermissionsFailed) {
                    Application.Current.Dispatcher.Invoke(() =>
                        Status = ConsoleResources.SavingUsersCaption
                    );
                }

                UserManager.UpdateUsers();

                UpdateUsersFailed = false;
            }
            catch (BelviDor.Shared.Client.Exceptions.BelviDorServiceException ex) {

                // Service exceptions are shown with their short message; any other exception is
                // formatted whole.
                JetLogger.Instance.Log(ex);

                UpdateUsersFailed = true;

                Application.Current.Dispatcher.Invoke(() =>
                    Status = string.Format(ConsoleResources.SavingUsersFailedCaption, ex.GetErrorMessage(false))
                );
            }
            catch (Exception ex) {

                JetLogger.Instance.Log(ex);

                UpdateUsersFailed = true;

                Application.Current.Dispatcher.Invoke(() =>
                    Status = string.Format(ConsoleResources.SavingUsersFailedCaption, ex)
                );
            }

            // Checks all three flags. If users save successfully but an earlier permissions
            // failure is still recorded, the permissions failure caption remains.
            if (!UpdateFailed) {
                Application.Current.Dispatcher.Invoke(() =>
                    Status = ConsoleResources.SavingUsersSuccessfulCaption
                );
            }

            // UpdateFailed is computed and has no setter, so its change must be raised by hand
            // after the flags are updated.
            Application.Current.Dispatcher.Invoke(() =>
                OnPropertyChanged(nameof(UpdateFailed))
            );
        }

        /// <summary>
        /// Follows the same flag-and-status pattern as UpdateUsers. It also sets
        /// DataSourceUsersManager.RefreshMap after a success and after a BelroTiaException, but not
        /// after other exceptions.
        /// </summary>
        private void UpdateDataSources(bool saveScopes) {

            JetLogger.Instance.Log(() => $"saveScopes: {saveScopes}");

            try {

                if (!UpdateUsersFailed && !UpdatePermissionsFailed) {
                    Application.Current.Dispatcher.Invoke(() =>
                        Status = ConsoleResources.SavingDataSourcesCaption
                    );
                }

                if (saveScopes)
                    DataSourcesManager.CurrentDataSource.SaveScopes();

                DataSourcesManager.UpdateDataSources();
                DataSourceUsersManager.RefreshMap = true;

                UpdateDataSourcesFailed = false;
            }
            catch (BelroTiaException ex) {

                JetLogger.Instance.Log(ex);

                UpdateDataSourcesFailed = true;
                DataSourceUsersManager.RefreshMap = true;

                Application.Current.Dispatcher.Invoke(() =>
                    Status = string.Format(ConsoleResources.SavingDataSourcesFailedCaption, ex.GetErrorMessage(false))
                );
            }
            catch (Exception ex) {

                JetLogger.Instance.Log(ex);

                UpdateDataSourcesFailed = true;

                Application.Current.Dispatcher.Invoke(() =>
                    Status = string.Format(ConsoleResources.SavingDataSourcesFailedCaption, ex)
                );
            }

            if (!UpdateFailed) {
                Application.Current.Dispatcher.Invoke(() =>
                    Status = ConsoleResources.SavingDataSourcesSuccessfulCaption
                );
            }

            Application.Current.Dispatcher.Invoke(() =>
                OnPropertyChanged(nameof(UpdateFailed))
            );
        }

        /// <summary>
        /// Permissions are sent through DataSourcesManager.UpdateUserPermissions. RefreshMap is set
        /// after a success and after a BelroTiaException; the failure and success captions follow
        /// the same pattern as the other two areas.
        /// </summary>
        private void UpdateUserPermissions() {

            JetLogger.Instance.Log();

            try {

                if (!UpdateUsersFailed && !UpdateDataSourcesFailed) {
                    Application.Current.Dispatcher.Invoke(() =>
                    Status = ConsoleResources.SavingUserPermissionsCaption
                );
                }

                DataSourcesManager.UpdateUserPermissions();
                DataSourceUsersManager.RefreshMap = true;

                UpdatePermissionsFailed = false;
            }
            catch (BelroTiaException ex) {

                JetLogger.Instance.Log(ex);

                UpdatePermissionsFailed = true;
                DataSourceUsersManager.RefreshMap = true;

                Application.Current.Dispatcher.Invoke(() =>
                    Status = string.Format(ConsoleResources.SavingUserPermissionsFailedCaption, ex.GetErrorMessage(false))
                );
            }
            catch (Exception ex) {

                JetLogger.Instance.Log(ex);

                UpdatePermissionsFailed = true;

                Application.Current.Dispatcher.Invoke(() =>
                    Status = string.Format(ConsoleResources.SavingUserPermissionsFailedCaption, ex)
                );
            }

            if (!UpdateFailed) {
                Application.Current.Dispatcher.Invoke(() =>
                    Status = ConsoleResources.UserPermissionsSavedSuccessfullyCaption
                );
            }

            // Raised on the UI thread for the same reason as in UpdateUsers: the computed
            // UpdateFailed property has no setter to raise it.
            Application.Current.Dispatcher.Invoke(() =>
                OnPropertyChanged(nameof(UpdateFailed))
            );
        }

        #endregion
    }
}
