namespace Telrirex.Configuration.Console
{
    using System;
    using System.ComponentModel;
    using System.DirectoryServices;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using TalbeTia.UI;
    using TalbeTia.UI.Controls;
    using TalbeTia.UI.Windows;
    using Telrirex.Configuration.Console.Resources;
    using Telrirex.Configuration.Console.ViewModels;
    using Telrirex.Configuration.Console.Views;
    using Telrirex.Services.Shared;
    using Telrirex.Services.Shared.AssemblyLoading;
    using GartaDex;
    using GartaDex.Resources;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    partial class MainWindow
    {
        #region Constants.
        /// <summary>
        /// Admin console about page url
        /// </summary>
        private const string AdminConsoleAboutUrl = "https://support.example/admin-console";
        #endregion Constants.

        #region Properties.
        /// <summary>
        /// Data View Control
        /// </summary>
        private ConfigurationConsoleViewModel ViewModel { get { return (ConfigurationConsoleViewModel)this.DataContext; } }        
        #endregion Properties.

        #region Constructors.
        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            // This must run before InitializeComponent, because the XAML looks up
            // application-level resources that are merged in only when an Application object
            // exists.
            this.EnsureApplicationResources();

            this.InitializeComponent();

            this.Dispatcher.UnhandledException += this.Dispatcher_UnhandledException;

            // This has to come after InitializeComponent, because the XAML creates the view model
            // that DataContext returns and ViewModel is null until then.
            this.ViewModel.ServiceConfigurationManager.IsConsoleLoggingEnabled =
                Properties.Settings.Default.IsConsoleLoggingEnabled;
        }
        #endregion Constructors.

        #region Event Handling.
        /// <summary>
        /// Initial Load Event Handling
        /// </summary>
        private void ConsoleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WpfWaitCursor wpfWaitCursor = new WpfWaitCursor();

            // The task only hops back onto the dispatcher, so Reset still runs on the UI thread,
            // but it runs after Loaded has returned and the window has had a chance to show.
            Task task = new Task(() => this.Dispatcher.Invoke(() => this.ViewModel.Reset(false)));

            // The continuation runs whether Reset completes or throws, so the wait cursor is
            // always released once the reset attempt ends.
            task.ContinueWith(t => wpfWaitCursor.Dispose(), TaskScheduler.FromCurrentSynchronizationContext());

            task.Start();
        }

        /// <summary>
        /// Dispatcher Unhandled Exception Event Handling
        /// </summary>
        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the console running; without it WPF would end
            // the process after this handler.
            e.Handled = true;

            TelrirexLogger.Instance.Log(e.Exception);

            // The message box shows the stack trace next to the message, and the full exception is
            // logged first.
            string errorMessage = e.Exception.GetErrorMessage(false);

            TelrirexMessageBox.Show(
                string.Format(
                    ConsoleResources.UnexpectedErrorMessage,
                    errorMessage,
                    Environment.NewLine,
                    e.Exception.StackTrace),
                this,
                TelrirexDialogIcon.Error,
                null,
                null,
                ConsoleResources.MainWindowTitle);
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ApplicationCommands.Delete"/> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data..</param>
        private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TelrirexLogger.Instance.Log();

            if (TelrirexMessageBox.Show(
                    ConsoleResources.DeleteUsersConfirmationMessage,
                    this,
                    TelrirexDialogIcon.Error,
                    null,
                    null,
                    ConsoleResources.MainWindowTitle,
                    button: TelrirexDialogButtons.Yes | TelrirexDialogButtons.No) == TelrirexDialogResult.Yes)
            {
                using (WpfWaitCursor context = new WpfWaitCursor())
                {
                    // Order matters here: users are deleted first, then data sources are rebuilt
                    // from the updated user list, then the permission map is rebuilt from both.
                    this.ViewModel.UserManager.DeleteSelectedUsers();

                    this.ViewModel.DataSourcesManager.Reset(this.ViewModel.UserManager.AllUsers);

                    this.ViewModel.DataSourceUsersManager.Reset(
                        this.ViewModel.UserManager.AllUsers,
                        this.ViewModel.DataSourcesManager.GetAllDataSources(),
                        this.ViewModel.DataSourcesManager.Display);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.CanExecute" /> event from the <see cref="ApplicationCommands.Delete"/> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void DeleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // This blocks deleting the account that is running the console. All() returns true for
            // an empty selection, so the command is also enabled when nothing is selected.
            e.CanExecute = this.ViewModel.UserManager.SelectedUsers.All(u => !u.IsLoggedInUser);

            e.Handled = true;
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.New" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data..</param>
        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Any parameter other than "DataSources", including null, falls through to adding
            // users.
            if ((string)e.Parameter == "DataSources")
            {
                TelrirexLogger.Instance.Log(() => "New data source");

                NewDataSourceWindow newDataSourceWindow = new NewDataSourceWindow(this.ViewModel.UserManager.AllUsers);

                newDataSourceWindow.Owner = this;

                if (newDataSourceWindow.ShowDialog() == true)
                {
                    if (this.ViewModel.DataSourcesManager != null)
                    {
                        NewDataSourceViewModel newDataSourceWindowViewModel = newDataSourceWindow.NewDataSource;

                        // A shared data source is credited to the listed user whose name and
                        // domain match the Windows account running the console. If no such user is
                        // listed, FirstOrDefault passes null on.
                        UserViewModel currentUserViewModel = newDataSourceWindowViewModel.IsShared
                            ? this.ViewModel.UserManager.AllUsers
                            .FirstOrDefault(
                                u => u.Name.IsEquivalentTo(Environment.UserName) &&
                                     u.Domain.IsEquivalentTo(Environment.UserDomainName))
                            : newDataSourceWindowViewModel.CurrentUser;

                        this.ViewModel.DataSourcesManager.AddDataSource(
                            newDataSourceWindowViewModel.AddNewDataSourceViewModel.DataSourceName,
                            newDataSourceWindowViewModel.AddNewDataSourceViewModel.ConvertedDataSourceType,
                            newDataSourceWindowViewModel.IsShared,
                            currentUserViewModel);

                        // This only flags the permission map for a rebuild instead of rebuilding
                        // it now.
                        this.ViewModel.DataSourceUsersManager.RefreshMap = true;
                    }
                }
            }
            else
            {
                TelrirexLogger.Instance.Log(() => "New user");

                this.AddUsers();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.CanExecute" /> event from the <see cref="ConsoleCommands.New" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void NewCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.CanExecute" /> event from the <see cref="ConsoleCommands.Connect" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void ConnectCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ViewModel.ServiceConfigurationManager.CanRequestConnection;
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.Connect" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ConnectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TelrirexLogger.Instance.Log();

            using (WpfWaitCursor context = new WpfWaitCursor())
            {
                if (this.ViewModel.ServiceConfigurationManager != null)
                {
                    try
                    {
                        this.ViewModel.Reset(true);

                        // Reset can finish without throwing and still leave the connection
                        // invalid; in that case the logging checkbox and status stay as they were.
                        if (ConfigurationConsoleViewModel.DataSourceServiceConnectionIsValid)
                        {
                            this.ViewModel.ServiceConfigurationManager.IsServiceLoggingCheckBoxEnabled = true;

                            this.ViewModel.Status = ConsoleResources.SettingsSuccessfullySavedMessage;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure, verbose service logging is turned off and its checkbox
                        // disabled, so the UI does not offer logging options for a service it
                        // cannot reach.
                        this.ViewModel.ServiceConfigurationManager.IsServiceUsingVerboseLogging = false;
                        this.ViewModel.ServiceConfigurationManager.IsServiceLoggingCheckBoxEnabled = false;

                        TelrirexMessageBox.Show(ex.Message, this, TelrirexDialogIcon.Error, null, null, ConsoleResources.MainWindowTitle);

                        // Returning here leaves the command unhandled, but the using block still
                        // releases the wait cursor.
                        return;
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.CanExecute" /> event from the <see cref="ConsoleCommands.DeleteDataSource" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void DeleteDataSourceCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A data source must be selected before the delete command is enabled; the Executed
            // handler checks this again.
            e.CanExecute = this.ViewModel.DataSourcesManager.CurrentDataSource != null;
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.DeleteDataSource" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void DeleteDataSourceCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TelrirexLogger.Instance.Log();

            if (this.ViewModel.DataSourcesManager.CurrentDataSource != null)
            {
                if (TelrirexMessageBox.Show(
                        string.Format(
                            ConsoleResources.ConfirmDeleteDataSourceMessageV1,
                            this.ViewModel.DataSourcesManager.CurrentDataSource.Name),
                        this,
                        TelrirexDialogIcon.Warning,
                        null,
                        null,
                        ConsoleResources.MainWindowTitle,
                        button: TelrirexDialogButtons.Yes | TelrirexDialogButtons.No) == TelrirexDialogResult.Yes)
                {
                    // The permission map is only flagged for a rebuild, while disabling a data
                    // source rebuilds it at once.
                    this.ViewModel.DataSourcesManager.DeleteDataSource(
                        this.ViewModel.DataSourcesManager.CurrentDataSource);

                    this.ViewModel.DataSourceUsersManager.RefreshMap = true;
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.CanExecute" /> event from the <see cref="ConsoleCommands.DisableDataSource" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void DisableDataSourceCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ViewModel.DataSourcesManager.CurrentDataSource != null;
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.DisableDataSource" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void DisableDataSourceCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TelrirexLogger.Instance.Log();

            if (this.ViewModel.DataSourcesManager.CurrentDataSource != null)
            {
                if (TelrirexMessageBox.Show(
                        string.Format(
                            ConsoleResources.ConfirmDisableDataSourceMessage,
                            this.ViewModel.DataSourcesManager.CurrentDataSource.Name),
                        this,
                        TelrirexDialogIcon.Warning,
                        null,
                        null,
                        ConsoleResources.MainWindowTitle,
                        button: TelrirexDialogButtons.Yes | TelrirexDialogButtons.No) == TelrirexDialogResult.Yes)
                {
                    // The permission map is rebuilt right away so the disabled data source is
                    // reflected in the permissions view immediately.
                    this.ViewModel.DataSourcesManager.DisableDataSource(this.ViewModel.DataSourcesManager.CurrentDataSource);

                    this.ViewModel.DataSourceUsersManager.Reset(
                        this.ViewModel.UserManager.AllUsers,
                        this.ViewModel.DataSourcesManager.GetAllDataSources(),
                        this.ViewModel.DataSourcesManager.Display);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.ResetScopesToDefaults" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ResetScopesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This acts on the selected data source; no CanExecute handler is bound for this
            // command.
            this.ViewModel.DataSourcesManager.CurrentDataSource.ResetScopesToDefaults(true);
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.Import" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ImportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.DataSourcesManager.ImportDataSources(this);
        }

        /// <summary>
        /// Configuration Console Closing Event Handling
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Settings are saved every time the window closes; this handler never cancels the
            // close.
            using (new WpfWaitCursor())
            {
                this.ViewModel.Save();
            }
        }

        /// <summary>
        /// Handles the <see cref="FrameworkElement.SizeChanged"/> event from the <see cref="StatusBar"/>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void Status_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TelrirexLogger.Instance.Log();

            // The overflow button appears only when the status text plus its left and right
            // margins is wider than the status bar. For example, a 400-wide bar with 390 of text
            // and 5 on each side gives 400, which is not less, so the button stays hidden. Both
            // the bar and the text block raise this event, so a resize of either one re-checks it.
            this.ViewModel.IsStatusButtonVisible =
                this.StatusBar.ActualWidth < this.StatusTextBlock.ActualWidth + this.StatusTextBlock.Margin.Left + this.StatusTextBlock.Margin.Right;
        }

        /// <summary>
        /// Handles the <see cref="ButtonBase.Click"/> event from the <see cref="StatusButton"/>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void StatusButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog repeats the full status text and uses the error icon when the last update
            // failed.
            TelrirexDialogIcon icon = this.ViewModel.UpdateFailed ? TelrirexDialogIcon.Error : TelrirexDialogIcon.Information;

            TelrirexMessageBox.Show(this.StatusTextBlock.Text, this, icon, null, null, ConsoleResources.MainWindowTitle);
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ApplicationCommands.Save"/> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new WpfWaitCursor())
            {
                this.ViewModel.Save();
            }
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.About" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void AboutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Starting a URL opens it in the system's default browser.
            System.Diagnostics.Process.Start(AdminConsoleAboutUrl);
        }

        /// <summary>
        /// Handles the <see cref="ButtonBase.Click"/> event from the <see cref="CloseButton"/>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.RefreshUsers" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void RefreshUsersCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.UserManager.Reset();
        }

        /// <summary>
        /// Handles the <see cref="RoutedUICommand.Executed" /> event from the <see cref="ConsoleCommands.RefreshPermissions" /> command
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void RefreshPermissionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This passes the permission manager's own display setting, so a refresh keeps the
            // current view.
            this.ViewModel.DataSourceUsersManager.Reset(
                this.ViewModel.UserManager.AllUsers,
                this.ViewModel.DataSourcesManager.GetAllDataSources(),
                this.ViewModel.DataSourceUsersManager.Display);
        }
        #endregion Event Handling.

        #region Methods.
        private void EnsureApplicationResources()
        {
            if (Application.Current == null)
            {
                // create the Application object
                new Application()
                {
                    // With explicit shutdown, closing this window does not end the Application
                    // object created here.
                    ShutdownMode = ShutdownMode.OnExplicitShutdown,
                };

                // merge in the application DLL resources
                AssemblyLoader.Load();
            }
        }

        /// <summary>
        /// Add users on Identity View page.
        /// </summary>
        private void AddUsers()
        {
            TelrirexLogger.Instance.Log();

            AddUsersWindow addUsersWindow = new AddUsersWindow();

            // ShowDialog returns a nullable bool, so comparing with true treats a null result as
            // cancelled. An empty selection creates nothing.
            if (true == addUsersWindow.ShowDialog() && addUsersWindow.ViewModel.SelectedIdentities.Any())
            {
                this.ViewModel.UserManager.CreateUsers(
                    addUsersWindow.ViewModel.SelectedIdentities.Select(si => si.Identity));

                // The permission map is flagged before the users are re-read, so the next map
                // rebuild sees the new users.
                this.ViewModel.DataSourceUsersManager.RefreshMap = true; 

                // The users are re-read after creation so the list shows them as the service
                // stored them.
                this.ViewModel.UserManager.ReadUsers();
            }
        }

        /// <summary>
        /// Gets the NETBIOS name of a domain.
        /// </summary>
        /// <param name="entry">A <see cref="DirectoryEntry"/> object for which the domain name will be returned.</param>
        /// <param name="isLocalUser">An out parameter which indicates whether the specified <see cref="DirectoryEntry"/> entry is local user.</param>
        /// <returns>The NETBIOS name of the domain.</returns>
        private string GetDomainName(DirectoryEntry entry, out bool isLocalUser)
        {
            TelrirexLogger.Instance.Log();

            // The method walks up parent entries until it reaches a domain or a computer. A domain
            // gives its NETBIOS name and marks the user as not local.
            if (entry.SchemaClassName == "domainDNS")
            {
                isLocalUser = false;
                return entry.GetNetbiosName();
            }
            else if (entry.SchemaClassName == "Computer")
            {
                // A computer entry means a local account, and the machine name serves as the
                // domain.
                isLocalUser = true;
                return entry.Name;
            }
            
            return this.GetDomainName(entry.Parent, out isLocalUser);
        }
        #endregion Methods.
    }
}
