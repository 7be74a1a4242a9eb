/*
 * Runs a two-page wizard that adds the features picked on AddFeaturesViewModel to one company or
 * to every company reachable through GpConnectionViewModel's data source, then adds system roles
 * to the DynamicsDb database. Run starts a BackgroundWorker whose DoWork calls UpdateGp, which
 * opens the data source and hands the matching companies to UpdateCompanies. Each feature step
 * checks CancellationPending first and appends its results to a per-company log list. Status text
 * is passed to the UI thread through the dispatcher. When the worker finishes, a cancelled run is
 * undone by RemoveUpdates, the running flags are cleared on all three view models, and any log
 * entries are shown in a modal LogWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Data;
using Telrirex.Framework;
using Telrirex.GpUpdater.Resources;
using Telrirex.GpUpdater.Views;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Data.SqlClient;

namespace Telrirex.GpUpdater.ViewModels;
#region GpUpdaterViewModel

[Obfuscation(Exclude = true)]
internal class GpUpdaterViewModel : ViewModelBase, IDisposable
{
    private string myCompanyNameStatus;
    private string myStatus;
    private bool myIsRunning;
    private string myCloseButtonText;
    private ViewModelBase myCurrentView;
    private bool myIsCanceling;

    #region Properties
    /// <summary>
    /// The setters of CompanyNameStatus, Status, IsRunning and IsCanceling raise PropertyChanged
    /// only when the value actually changes.
    /// </summary>
    public string CompanyNameStatus
    {
        get
        {
            return myCompanyNameStatus;
        }
        set
        {
            if (myCompanyNameStatus != value)
            {
                myCompanyNameStatus = value;
                OnPropertyChanged(nameof(CompanyNameStatus));
            }
        }
    }

    public string Status
    {
        get
        {
            return myStatus;
        }
        set
        {
            if (myStatus != value)
            {
                myStatus = value;
                OnPropertyChanged(nameof(Status));
            }
        }
    }

    public bool IsRunning
    {
        get
        {
            return myIsRunning;
        }
        set
        {
            if (myIsRunning != value)
            {
                myIsRunning = value;
                OnPropertyChanged(nameof(IsRunning));
            }
        }
    }

    /// <summary>
    /// Raises PropertyChanged on every set, even when the text is unchanged. It shows the close
    /// caption when idle and the cancel caption while Run is active.
    /// </summary>
    public string CloseButtonText
    {
        get
        {
            return myCloseButtonText;
        }
        private set
        {
            myCloseButtonText = value;
            OnPropertyChanged(nameof(CloseButtonText));
        }
    }

    /// <summary>
    /// Holds either ConnectionViewModel or AddFeaturesViewModel. CanRun requires the features page
    /// to be current, and the setter raises PropertyChanged on every assignment.
    /// </summary>
    public ViewModelBase CurrentView
    {
        get
        {
            return myCurrentView;
        }
        private set
        {
            myCurrentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    public bool IsCanceling
    {
        get
        {
            return myIsCanceling;
        }
        set
        {
            if (myIsCanceling != value)
            {
                myIsCanceling = value;
                OnPropertyChanged(nameof(IsCanceling));
            }
        }
    }

    /// <summary>
    /// A read-only view over LogItems, handed to LogWindow and tested by LogExists.
    /// </summary>
    public IEnumerable<LogItem> LoggedOperations => LogItems.AsEnumerable();

    /// <summary>
    /// Bindings learn of changes through the CollectionChanged handler attached when LogItems is
    /// first created.
    /// </summary>
    public bool LogExists => LoggedOperations.Any();

    private AddFeaturesViewModel AddFeaturesViewModel { get; set; }

    private GpConnectionViewModel ConnectionViewModel { get; set; }

    private bool Disposed { get; set; }

    private BackgroundWorker Worker { get; set; }

    /// <summary>
    /// Created on first access. The handler attached here raises PropertyChanged for LogExists on
    /// every add or clear, because LogExists is computed and has no setter of its own.
    /// </summary>
    private ObservableCollection<LogItem> LogItems
    {
        get
        {
            if (myLogItems is null)
            {
                myLogItems = new ObservableCollection<LogItem>();
                myLogItems.CollectionChanged += (s, e) =>
                {
                    OnPropertyChanged(nameof(LogExists));
                };
            }

            return myLogItems;
        }
    }
    #endregion Properties

    /// <summary>
    /// Starts on the connection page with the idle close caption. Both child view models live as
    /// long as this object, and ConnectionViewModel is disposed with it.
    /// </summary>
    public GpUpdaterViewModel()
    {
        CloseButtonText = GpUpdaterResources.CloseCaption;
        ConnectionViewModel = new GpConnectionViewModel();
        AddFeaturesViewModel = new AddFeaturesViewModel();
        CurrentView = ConnectionViewModel;
    }

    #region Methods

    /// <summary>
    /// Does nothing when no run is active. Otherwise it only requests cancellation. The feature
    /// steps check CancellationPending between operations, so the current database call finishes
    /// first, and rollback happens later in the RunWorkerCompleted handler.
    /// </summary>
    public void Cancel()
    {
        if (IsRunning)
        {
            IsCanceling = true;
            UpdateStatus(string.Empty, StringResources.CancelingMessage);
            Worker.CancelAsync();
        }
    }

    /// <summary>
    /// Marks all three view models as running so their bindings can lock input, and shows a wait
    /// cursor that stays until the worker completes.
    /// </summary>
    public void Run()
    {
        IsRunning = true;
        AddFeaturesViewModel.IsRunning = true;
        ConnectionViewModel.IsRunning = true;
        var cursor = new WpfWaitCursor();
        try
        {
            // Clearing here means the log window after a run shows only that run's entries. The
            // Clear also raises LogExists through the collection handler.
            LogItems.Clear();
            CloseButtonText = StringResources.CancelWpfCaption;
            Worker = new BackgroundWorker();
            // Runs on a thread-pool thread. An exception escaping UpdateGp is logged as an
            // unexpected error instead of reaching RunWorkerCompleted as args.Error. In that case
            // args.Cancel stays false, so no rollback happens.
            Worker.DoWork += (s, args) =>
            {
                try
                {
                    UpdateGp();
                    // Cancellation is reported only after UpdateGp returns normally. Setting
                    // args.Cancel is what makes args.Cancelled true in the completed handler.
                    if (Worker.CancellationPending)
                    {
                        args.Cancel = true;
                    }
                }
                catch (Exception ex)
                {
                    LogItems.Add(new LogItem(GpUpdaterResources.LogUnexpectedErrorCaption, LogItemResult.Failure, ex.Message));
                }
            };
            // BackgroundWorker raises this on the synchronization context captured by
            // RunWorkerAsync. When Run is called from the UI thread, the UI properties and
            // ShowLogWindow here therefore run on that thread.
            Worker.RunWorkerCompleted += (s, args) =>
            {
                // Rollback runs before IsRunning is cleared, so the UI stays locked while the
                // added objects are removed.
                if (args.Cancelled)
                {
                    RemoveUpdates();
                    IsCanceling = false;
                }

                IsRunning = false;
                AddFeaturesViewModel.IsRunning = false;
                ConnectionViewModel.IsRunning = false;
                CloseButtonText = GpUpdaterResources.CloseCaption;
                cursor.Dispose();
                if (LoggedOperations.Any())
                {
                    ShowLogWindow();
                }
            };
            // Must be set before CancelAsync is called, or CancelAsync throws
            // InvalidOperationException.
            Worker.WorkerSupportsCancellation = true;
            Worker.RunWorkerAsync();
        }
        catch (Exception ex)
        {
            // Catches failures while setting up the worker. The error is logged, and Cancel is
            // asked to stop any run already marked as running.
            LogItems.Add(new LogItem(GpUpdaterResources.LogUnexpectedErrorCaption, LogItemResult.Failure, ex.Message));
            Cancel();
        }
    }

    /// <summary>
    /// Returns false unless at least one feature is selected. With a selection, it also needs no
    /// active run, a chosen company, a data source, a DynamicsDb name, usable credentials and the
    /// features page on screen. For example, Windows authentication with no user name passes, while
    /// SQL authentication with an empty password fails.
    /// </summary>
    public bool CanRun()
    {
        if (AddFeaturesViewModel.AddDateTable || AddFeaturesViewModel.AddFriendlyNames
            || AddFeaturesViewModel.AddTableRelationships || AddFeaturesViewModel.AddViews
            || AddFeaturesViewModel.AddAllUsersRole || AddFeaturesViewModel.AddTelrirexEssentialsRole
            || AddFeaturesViewModel.AddGpReportingRoles)
        {
            return !IsRunning && !string.IsNullOrEmpty(ConnectionViewModel.CurrentCompany)
                && ConnectionViewModel.CurrentDataSource is not null && !string.IsNullOrEmpty(ConnectionViewModel.DynamicsDb)
                && AuthenticationReadyToRun() && CurrentView as AddFeaturesViewModel is not null;
        }

        return false;
    }

    /// <summary>
    /// The reference check avoids raising PropertyChanged again, since the CurrentView setter
    /// raises it unconditionally.
    /// </summary>
    public void NextView()
    {
        if (!ReferenceEquals(CurrentView, AddFeaturesViewModel))
        {
            CurrentView = AddFeaturesViewModel;
        }
    }

    /// <summary>
    /// Mirrors NextView. Returning to the connection page makes CanRun false, because the features
    /// page is no longer current.
    /// </summary>
    public void PreviousView()
    {
        if (!ReferenceEquals(CurrentView, ConnectionViewModel))
        {
            CurrentView = ConnectionViewModel;
        }
    }

    /// <summary>
    /// Opens the log modally. An owner is requested through OwnerRequested, and the window is
    /// parented only when a handler fills in Owner.
    /// </summary>
    public void ShowLogWindow()
    {
        LogWindow logWindow = new(new LogViewModel(LoggedOperations)) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
        var ownerArgs = new OwnerRequestedEventArgs();
        OnOwnerRequested(ownerArgs);
        // Replaces the CenterScreen value set in the initializer before ShowDialog runs.
        logWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        if (ownerArgs.Owner is not null)
        {
            logWindow.Owner = ownerArgs.Owner;
        }

        logWindow.ShowDialog();
    }

    /// <summary>
    /// Handlers run synchronously, so Owner can be read as soon as this returns.
    /// </summary>
    protected virtual void OnOwnerRequested(OwnerRequestedEventArgs e)
    {
        OwnerRequested?.Invoke(this, e);
    }
    #endregion Methods

    public event EventHandler<OwnerRequestedEventArgs>? OwnerRequested;

    #region Private Methods

    private ObservableCollection<LogItem>? myLogItems;

    /// <summary>
    /// Opens the data source just long enough to build connection strings. It builds one for every
    /// company when the filter equals the all-companies caption, and otherwise one for the named
    /// company only. The Close in finally runs even when a lookup throws. RemoveUpdates uses the
    /// result to pick the databases to roll back.
    /// </summary>
    private string[] GetCompanyConnectionStrings(string companyFilter)
    {
        var connectionStrings = new List<string>();
        ((TelrirexDataSource)ConnectionViewModel.DataSource!).Open();
        try
        {
            if (companyFilter.IsEquivalentTo(StringResources.AllCompaniesCaption))
            {
                foreach (string company in ((TelrirexDataSource)ConnectionViewModel.DataSource).GetCompanies())
                {
                    connectionStrings.Add(ConnectionViewModel.DataSource.GetCompanyConnectionString(company));
                }
            }
            else
            {
                connectionStrings.Add(ConnectionViewModel.DataSource.GetCompanyConnectionString(companyFilter));
            }
        }
        finally
        {
            ((TelrirexDataSource)ConnectionViewModel.DataSource).Close();
        }
        return connectionStrings.ToArray();
    }

    /// <summary>
    /// Runs on the worker thread. Swaps in the configured UI culture so resource strings use that
    /// culture, and restores the thread's previous culture in finally.
    /// </summary>
    private void UpdateGp()
    {
        var oldCulture = Thread.CurrentThread.CurrentUICulture;
        try
        {
            SetUICulture();
            // This filter is passed to GetCompanies. With all companies chosen it stays "*";
            // otherwise it becomes the current company name run through Quote with a single-quote
            // character.
            string companyFilter = "*";
            if (ConnectionViewModel.CurrentCompany.IsEquivalentTo(StringResources.AllCompaniesCaption))
            {
                // With all companies chosen there is no single current company, so the first real
                // company in the list becomes DefaultCompany. UpdateCompanies later builds the
                // DynamicsDb connection string from it.
                ConnectionViewModel.DataSource!.Info.DefaultCompany = ConnectionViewModel.Companies.FirstOrDefault(c => c != StringResources.AllCompaniesCaption);
            }
            else
            {
                companyFilter = ConnectionViewModel.CurrentCompany.Quote('\'');
            }

            ((TelrirexDataSource)ConnectionViewModel.DataSource!).Open();
            ((TelrirexDataSource)ConnectionViewModel.DataSource).OpenCompany();
            string companyConnectionString = ConnectionViewModel.DataSource.GetCompanyConnectionString(ConnectionViewModel.CurrentCompany!);
            // Opening can take time, so cancellation is checked again before any company is
            // touched.
            if (!Worker.CancellationPending)
            {
                UpdateCompanies(companyFilter, companyConnectionString);
            }
        }
        catch (BelroTiaException ex)
        {
            // Logged as an unexpected error. The run then returns normally, so DoWork still
            // reports a pending cancellation.
            LogItems.Add(new LogItem(GpUpdaterResources.LogUnexpectedErrorCaption, LogItemResult.Failure, ex.Message));
        }
        finally
        {
            // Runs on success, on a logged BelroTiaException and on any other exception,
            // which still reaches the DoWork handler.
            DataSourceManager.Instance.CloseAll();
            Thread.CurrentThread.CurrentUICulture = oldCulture;
        }
    }

    /// <summary>
    /// Walks the companies matched by the filter in order. For each one, a fresh list collects the
    /// results of friendly names, date table, views, table relationships and company roles, in that
    /// order, and becomes one parent entry in LogItems. A company reached after cancellation still
    /// gets an entry, with an empty list. The friendly-names updater is shared across companies and
    /// disposed at the end, and the role updater is reused for the system roles.
    /// </summary>
    private void UpdateCompanies(string companyFilter, string connectionString)
    {
        using (var friendlyNamesUpdater = new GpFriendlyNamesUpdater(connectionString))
        {
            var roleUpdater = new GpRoleUpdater();
            foreach (string company in ((TelrirexDataSource)ConnectionViewModel.DataSource).GetCompanies(companyFilter))
            {
                var logItems = new List<LogItem>();
                if (!Worker.CancellationPending)
                {
                    ((TelrirexDataSource)ConnectionViewModel.DataSource).OpenCompany(company);
                    if (AddFeaturesViewModel.AddFriendlyNames && !Worker.CancellationPending)
                    {
                        InstallFriendlyNames(friendlyNamesUpdater, company, ConnectionViewModel.DataSource.GetCompanyConnectionString(company), logItems);
                    }

                    if (AddFeaturesViewModel.AddDateTable && !Worker.CancellationPending)
                    {
                        InstallTelrirexDateTable(company, ConnectionViewModel.DataSource.GetCompanyConnectionString(company), logItems);
                    }

                    if (AddFeaturesViewModel.AddViews && !Worker.CancellationPending)
                    {
                        InstallViews(company, ConnectionViewModel.DataSource.GetCompanyConnectionString(company), logItems);
                    }

                    if (AddFeaturesViewModel.AddTableRelationships && !Worker.CancellationPending)
                    {
                        InstallTableRelationships(company, ConnectionViewModel.DataSource.GetCompanyConnectionString(company), logItems);
                    }

                    if (!Worker.CancellationPending)
                    {
                        // Called whenever the run is not cancelled, even if no role flag is set;
                        // the three flags are passed through.
                        roleUpdater.InstallCompanyRoles(AddFeaturesViewModel.AddAllUsersRole, AddFeaturesViewModel.AddTelrirexEssentialsRole, AddFeaturesViewModel.AddGpReportingRoles, ConnectionViewModel.DataSource.GetCompanyConnectionString(company), logItems);
                    }
                }

                string logMessage = string.Format(GpUpdaterResources.LogUpdateCompanyCaption, company);
                LogItems.Add(new LogItem(logMessage, logItems));
            }

            // The system roles target DynamicsDb on the same server. The default company's
            // connection string is copied with only InitialCatalog replaced, so a company catalog
            // becomes the DynamicsDb name.
            var connectionStringBuilder = new SqlConnectionStringBuilder(ConnectionViewModel.DataSource!.GetCompanyConnectionString(ConnectionViewModel.DataSource.Info.DefaultCompany!))
            {
                InitialCatalog = ConnectionViewModel.DynamicsDb
            };

            UpdateDynamicsRoles(roleUpdater, connectionStringBuilder.ConnectionString);
        }
    }

    /// <summary>
    /// Only the first entry produced by InstallSystemRoles reaches the visible log. Nothing is
    /// logged when cancellation was pending or when no entry was produced.
    /// </summary>
    private void UpdateDynamicsRoles(GpRoleUpdater roleUpdater, string connectionString)
    {
        var logItems = new List<LogItem>();
        if (!Worker.CancellationPending)
        {
            roleUpdater.InstallSystemRoles(AddFeaturesViewModel.AddAllUsersRole, AddFeaturesViewModel.AddGpReportingRoles, connectionString, logItems);
        }

        if (logItems.Any())
        {
            LogItems.Add(logItems.First());
        }
    }

    /// <summary>
    /// Only BelroTiaException is logged here. Other exceptions stop the remaining companies
    /// and are logged by the DoWork handler.
    /// </summary>
    private void InstallTableRelationships(string company, string connectionString, List<LogItem> logItems)
    {
        // The updater lives only for this company and is disposed at the end of this block.
        if (!Worker.CancellationPending)
        {
            using var updater = new GpTableRelationshipsUpdater(connectionString);
            var tableRelationshipsLogItems = new List<LogItem>();
            UpdateStatus(company, GpUpdaterResources.AddingTableRelationshipsMessage);
            try
            {
                // Uses either the built-in relationship set or a user-supplied file. The file path
                // is expected to be set when the default option is off.
                if (AddFeaturesViewModel.UseDefaultTableRelationships)
                {
                    InstallDefaultTableRelationships(company, connectionString, updater, tableRelationshipsLogItems);
                }
                else
                {
                    updater.AddTableRelationships(AddFeaturesViewModel.TableRelationshipsFilePath!, tableRelationshipsLogItems);
                }

                UpdateStatus(company, GpUpdaterResources.TableRelationshipsSucceededMessage);
                // Relationship results are nested under one caption entry. On failure, the same
                // caption instead carries a single failure entry.
                logItems.Add(new LogItem(GpUpdaterResources.LogInstallTableRelationshipsCaption, tableRelationshipsLogItems));
            }
            catch (BelroTiaException ex)
            {
                UpdateStatus(company, GpUpdaterResources.TableRelationshipsFailedMessage);
                logItems.Add(new LogItem(GpUpdaterResources.LogInstallTableRelationshipsCaption, LogItemResult.Failure, ex.Message));
            }
        }
    }

    /// <summary>
    /// If relationships are already loaded, asks the user on a separate STA thread, which WPF
    /// message boxes require, whether to delete this company's relationships and add them again.
    /// Answering No leaves the existing ones and records nothing extra. Failures inside that thread
    /// are swallowed by the error callback.
    /// </summary>
    private void InstallDefaultTableRelationships(string company, string connectionString, GpTableRelationshipsUpdater updater, List<LogItem> logItems)
    {
        try
        {
            updater.AddTableRelationships(logItems);
        }
        catch (GpTableRelationshipsUpdater.TableRelationshipsLoadedException)
        {
            string message = String.Format(StringResources.RestoreTableRelationshipsMessage, company, Environment.NewLine);
            ThreadUtility.StartSTAThread(() =>
            {
                if (TelrirexMessageBoxNoHeader.Show(message, icon: TelrirexDialogIcon.Warning, title: GpUpdaterResources.GpUpdaterTitle,
                        buttons: TelrirexDialogButtons.Yes | TelrirexDialogButtons.No) == TelrirexDialogResult.Yes)
                {
                    GpTableRelationshipsUpdater.DeleteTableRelationships(logItems, new[] { connectionString });
                    updater.AddTableRelationships(logItems);
                }
            },
            (ex) =>
            {
                // Just ignore the error because this is running in a background thread
                // and the user doesn't deserve to see a stack trace even if we can't
                // fetch the message to display.
            });
        }
    }

    /// <summary>
    /// Passes the company connection string and the DynamicsDb name from the data source info to
    /// GpViewUpdater, and nests its results under one caption entry.
    /// </summary>
    private void InstallViews(string company, string companyConnectionString, List<LogItem> logItems)
    {
        if (!Worker.CancellationPending)
        {
            var viewLogItems = new List<LogItem>();
            var viewUpdater = new GpViewUpdater();
            UpdateStatus(company, GpUpdaterResources.AddingViewsMessage);
            viewUpdater.AddViews(companyConnectionString, ConnectionViewModel.DataSource!.Info.DynamicsDb!, viewLogItems);
            logItems.Add(new LogItem(GpUpdaterResources.LogInstallViewsCaption, viewLogItems));
        }
    }

    /// <summary>
    /// Sets the shared updater's connection string only when it is still empty, then points the
    /// updater at the company using the catalog name and password parsed from the connection
    /// string. The four steps run in a fixed order, and each is skipped once cancellation is
    /// pending. The nested log entry is added only when the field-name step was reached, so a
    /// cancelled company gets no friendly-names entry.
    /// </summary>
    private void InstallFriendlyNames(GpFriendlyNamesUpdater friendlyNamesUpdater, string company, string companyConnectionString, List<LogItem> logItems)
    {
        try
        {
            var friendlyNameLogItems = new List<LogItem>();
            var companyConnection = new SqlConnectionStringBuilder(companyConnectionString);
            if (string.IsNullOrEmpty(friendlyNamesUpdater.ConnectionString))
            {
                friendlyNamesUpdater.ConnectionString = companyConnectionString;
            }

            friendlyNamesUpdater.SetCompany(companyConnection.InitialCatalog, companyConnection.Password);
            if (!Worker.CancellationPending)
            {
                UpdateStatus(company, GpUpdaterResources.AddingTablesMessage);
                friendlyNamesUpdater.AddFriendlyNameTables(friendlyNameLogItems);
            }

            if (!Worker.CancellationPending)
            {
                UpdateStatus(company, GpUpdaterResources.AddingGroupsMessage);
                friendlyNamesUpdater.AddGroupFriendlyNames(friendlyNameLogItems);
            }

            if (!Worker.CancellationPending)
            {
                UpdateStatus(company, GpUpdaterResources.AddingTableNamesMessage);
                friendlyNamesUpdater.AddTableFriendlyNames(friendlyNameLogItems);
            }

            if (!Worker.CancellationPending)
            {
                UpdateStatus(company, GpUpdaterResources.AddingFieldNamesMessage);
                friendlyNamesUpdater.AddFieldFriendlyNames(friendlyNameLogItems);
                logItems.Add(new LogItem(GpUpdaterResources.LogInstallFriendlyNamesCaption, friendlyNameLogItems));
            }
        }
        catch (BelroTiaException)
        {
            // A BelroTiaException is recorded with the fixed not-open message instead of
            // ex.Message.
            logItems.Add(new LogItem(GpUpdaterResources.LogUnexpectedErrorCaption, LogItemResult.Failure, GpUpdaterResources.LogAddFriendlyNamesGpNotOpenMessage));
        }
        catch (InvalidOperationException)
        {
            // User does not have permissions to alter friendly name tables (FriendlyNameTables), but probably already exists, so
            // just go on.
            logItems.Add(new LogItem(GpUpdaterResources.LogUnexpectedErrorCaption, LogItemResult.Failure, GpUpdaterResources.LogAddFriendlyNameTablesFailedMessage));
        }
    }

    /// <summary>
    /// Unlike the other steps, date table results go straight into the company list without a
    /// caption entry.
    /// </summary>
    private void InstallTelrirexDateTable(string company, string companyConnectionString, List<LogItem> logItems)
    {
        if (!Worker.CancellationPending)
        {
            var dateTableUpdater = new GpDateTableUpdater();
            UpdateStatus(company, GpUpdaterResources.AddingDateTableMessage);
            dateTableUpdater.AddDateTable(companyConnectionString, logItems);
        }
    }

    /// <summary>
    /// Called from the worker thread. BeginInvoke queues the change and returns without waiting for
    /// the UI.
    /// </summary>
    private void UpdateStatus(string company, string message)
    {
        // Use BeginInvoke here because this method is accessed from a different thread than the one that created the main window.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<string, string>(UpdateStatusAsync), company, message);
    }

    private void UpdateStatusAsync(string company, string message)
    {
        Status = message;
        CompanyNameStatus = company;
    }

    /// <summary>
    /// A failure is shown to the user but does not stop the update, and the thread keeps its
    /// current culture.
    /// </summary>
    private void SetUICulture()
    {
        try
        {
            ThreadUtility.SetThreadUICulture(TelrirexSettings.Instance.GetUICulture());
        }
        catch (Exception ex)
        {
            ErrorHandler.ShowError(ex);
        }
    }

    private bool AuthenticationReadyToRun()
    {
        return (ConnectionViewModel.UseWindowsAuthentication
            || (!string.IsNullOrEmpty(ConnectionViewModel.UserName) && !string.IsNullOrEmpty(ConnectionViewModel.Password)));
    }

    /// <summary>
    /// Called from RunWorkerCompleted after a cancelled run. Deletes each selected feature from the
    /// databases that GetCompanyConnectionStrings returns for the current company choice, and
    /// deletes roles from DynamicsDb as well. Results go under one cancel caption entry, and the
    /// connection is then closed.
    /// </summary>
    private void RemoveUpdates()
    {
        var logItems = new List<LogItem>();
        string[] connectionStrings = GetCompanyConnectionStrings(ConnectionViewModel.CurrentCompany!);
        if (AddFeaturesViewModel.AddFriendlyNames)
        {
            GpFriendlyNamesUpdater.DeleteFriendlyNameTables(logItems, connectionStrings);
        }

        if (AddFeaturesViewModel.AddDateTable)
        {
            GpDateTableUpdater.DeleteDateTable(logItems, connectionStrings);
        }

        if (AddFeaturesViewModel.AddViews)
        {
            GpViewUpdater.DeleteJetViews(logItems, connectionStrings);
        }

        if (AddFeaturesViewModel.AddTableRelationships)
        {
            GpTableRelationshipsUpdater.DeleteTableRelationships(logItems, connectionStrings);
        }

        if (AddFeaturesViewModel.AddAllUsersRole || AddFeaturesViewModel.AddTelrirexEssentialsRole || AddFeaturesViewModel.AddGpReportingRoles)
        {
            GpRoleUpdater.DeleteAddedRoles(logItems, GetAllConnectionStrings(connectionStrings));
        }

        ConnectionViewModel.CloseConnection();
        LogItems.Add(new LogItem(GpUpdaterResources.LogCancelUpdateCaption, logItems));
    }

    /// <summary>
    /// Appends one extra string that copies the first with InitialCatalog set to DynamicsDb, so [A,
    /// B] becomes [A, B, A with DynamicsDb as its catalog]. The input must not be empty, since
    /// First throws on an empty array.
    /// </summary>
    private string[] GetAllConnectionStrings(string[] connectionStrings)
    {
        var connectionStringBuilder = new SqlConnectionStringBuilder(connectionStrings.First())
        {
            InitialCatalog = ConnectionViewModel.DynamicsDb
        };
        return new List<string>(connectionStrings) { connectionStringBuilder.ConnectionString }.ToArray();
    }
    #endregion Private Methods

    #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// With disposing true, releases the connection view model and the worker. A finalizer call
    /// passes false and only marks the object disposed. Repeat calls release nothing further.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (!Disposed)
        {
            if (disposing)
            {
                ConnectionViewModel?.Dispose();
                Worker?.Dispose();
            }
        }
        Disposed = true;
    }

    // NOTE: This code is added to correctly implement the disposable pattern.
    ~GpUpdaterViewModel()
    {
        // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
        Dispose(false);
    }
    #endregion IDisposable Members
}
#endregion GpUpdaterViewModel
