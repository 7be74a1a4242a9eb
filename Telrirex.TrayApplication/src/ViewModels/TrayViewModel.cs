/*
 * Tracks report runs for the tray window in four observable collections (running, pending,
 * completed and stopped) and moves each ReportRunViewModel between them as it starts, finishes,
 * fails or is cancelled. RunReports starts up to SimultaneousRunLimit reports at once and queues
 * the rest. A named pipe server receives status messages from other processes, and StatusCallback
 * hands them to SetReportStatus, which, on the dispatcher, moves the report out of RunningReports
 * and pulls the next pending report through RunPendingReports. Commands and per-report action
 * events let the UI clear, rerun, open, restart or cancel reports, with IsBusy set while several
 * of them run. The Excel proxy is created before a report starts and cleaned up once nothing is
 * pending or running.
 */
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Networking;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Threading;

namespace Telrirex.TrayApplication.ViewModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal enum ExitResult
    {
        ExitAndContinueRunningReports,
        ExitAndStopAllReports,
        KeepOpen
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class TrayViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Upper bound on RunningReports: while five are running, a sixth report passed to
        /// RunReports goes to PendingReports and waits until a running report is stopped or
        /// receives a status.
        /// </summary>
        private const int SimultaneousRunLimit = 5;

        #endregion

        #region Fields

        /// <summary>
        /// Backing fields for the four state collections, each created on first access of its
        /// property; the constructor touches all four to attach its change handlers.
        /// </summary>
        private ObservableCollection<ReportRunViewModel> myRunningReports;
        private ObservableCollection<ReportRunViewModel> myCompletedReports;
        private ObservableCollection<ReportRunViewModel> myStoppedReports;
        private ObservableCollection<ReportRunViewModel> myPendingReports;
        private bool myIsBusy;
        private Command myRemoveReportsCommand;
        private Command myRemoveAllReportsCommand;
        private Command myRunReportsCommand;
        private Command myCancelAllCommand;

        #endregion

        #region Public Properties

        /// <summary>
        /// The parameter is the ReportRunStatus whose reports should be cleared;
        /// CanRemoveReportsExecute decides which values enable it.
        /// </summary>
        public Command RemoveReportsCommand
        {
            get { return myRemoveReportsCommand ?? (myRemoveReportsCommand = new Command(OnRemoveReportsRequested, CanRemoveReportsExecute)); }
        }

        public Command RemoveAllReportsCommand
        {
            // The can-execute lambda discards the command parameter, since removing all reports
            // does not depend on a status.
            get { return myRemoveAllReportsCommand ?? (myRemoveAllReportsCommand = new Command(OnRemoveAllReportsRequested, unused => CanRemoveAllReportsExecute())); }
        }

        public Command RunReportsCommand
        {
            // The parameter names the Stopped or Completed collection whose reports are rerun.
            get { return myRunReportsCommand ?? (myRunReportsCommand = new Command(OnRunReportsRequested, CanRunReportsExecute)); }
        }

        public Command CancelAllCommand
        {
            // Enabled only while something is running; reports that are only pending do not enable
            // it.
            get { return myCancelAllCommand ?? (myCancelAllCommand = new Command(OnCancelAllRequested, CanCancelAllExecute)); }
        }

        public string RunningHeader
        {
            get
            {
                // Gives the caption alone when the collection is empty, otherwise the caption
                // followed by the count in parentheses; for example, 3 running reports give
                // "<caption> (3)". The other three headers follow the same pattern.
                return RunningReports.Count > 0
                           ? string.Format("{0} ({1})", StringResources.RunningCaption, RunningReports.Count)
                           : StringResources.RunningCaption;
            }
        }

        public string CompletedHeader
        {
            get
            {
                return CompletedReports.Count > 0
                           ? string.Format("{0} ({1})", StringResources.CompletedCaption, CompletedReports.Count)
                           : StringResources.CompletedCaption;
            }
        }

        public string StoppedHeader
        {
            get
            {
                return StoppedReports.Count > 0
                           ? string.Format("{0} ({1})", StringResources.StoppedCaption, StoppedReports.Count)
                           : StringResources.StoppedCaption;
            }
        }

        public string PendingHeader
        {
            get
            {
                return PendingReports.Count > 0
                           ? string.Format("{0} ({1})", StringResources.PendingCaption, PendingReports.Count)
                           : StringResources.PendingCaption;
            }
        }

        public ObservableCollection<ReportRunViewModel> RunningReports
        {
            get { return myRunningReports ?? (myRunningReports = new ObservableCollection<ReportRunViewModel>()); }
        }

        public ObservableCollection<ReportRunViewModel> CompletedReports
        {
            get { return myCompletedReports ?? (myCompletedReports = new ObservableCollection<ReportRunViewModel>()); }
        }

        public ObservableCollection<ReportRunViewModel> StoppedReports
        {
            get { return myStoppedReports ?? (myStoppedReports = new ObservableCollection<ReportRunViewModel>()); }
        }

        public ObservableCollection<ReportRunViewModel> PendingReports
        {
            get { return myPendingReports ?? (myPendingReports = new ObservableCollection<ReportRunViewModel>()); }
        }

        /// <summary>
        /// Counts only RunningReports; RunPendingReports uses it to decide when the Excel proxy can
        /// be cleaned up.
        /// </summary>
        public bool HasReportsInProgress
        {
            get { return RunningReports.Count > 0; }
        }

        public bool HasCompletedReports
        {
            get { return CompletedReports.Count > 0; }
        }

        public bool HasStoppedReports
        {
            get { return StoppedReports.Count > 0; }
        }

        public bool HasReportsPending
        {
            get { return PendingReports.Count > 0; }
        }

        public bool IsBusy
        {
            get { return myIsBusy; }

            set
            {
                // Notifies only on a real change; the can-execute checks read IsBusy, and the
                // handlers set it to true around their work and reset it in finally.
                if (myIsBusy != value)
                {
                    myIsBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        #endregion

        #region Internal Properties

        // ReSharper disable UnusedAutoPropertyAccessor.Local
        private PipeServer Server { get; }
        /// <summary>
        /// SetReportStatus posts every collection change caused by a pipe message through this
        /// dispatcher with BeginInvoke.
        /// </summary>
        private Dispatcher Dispatcher { get; }
        /// <summary>
        /// Receives the report name and status each time SetReportStatus ends a report's run.
        /// </summary>
        private Action<string, AutoPilotMessageType> NotifyStatus { get; }
        private Func<Views.ReportOptionsWindow> GetReportOptionsWindow { get; }
        // ReSharper restore UnusedAutoPropertyAccessor.Local

        private ExcelApplicationProxy ExcelApplicationProxy { get; set; }

        /// <summary>
        /// Owner handle passed to the message boxes shown when report files are missing.
        /// </summary>
        private nint WindowHandle { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts listening on the status pipe, stores the callbacks, subscribes the collections
        /// and finally creates the ExcelApplicationProxy object, whose Create is only called by
        /// RunReports before a report starts.
        /// </summary>
        public TrayViewModel(Dispatcher dispatcher, Action<string, AutoPilotMessageType> notifyStatusCallback, Func<Views.ReportOptionsWindow> getReportOptionsWindow, nint windowHandle)
        {
            JetLogger.Instance.Log();
            Dispatcher = dispatcher;

            // The pipe name is suffixed with the domain and user name, so different users get
            // different pipe names; the current user's SID string and ExceptionInfo, the one extra
            // type StatusCallback reads, are also passed to the server.
            Server = new PipeServer($"BELROTIA_TRAY_STATUS_PIPE{Environment.UserDomainName}{Environment.UserName}", WindowsIdentity.GetCurrent().User.Value, [typeof(ExceptionInfo)], 9999);

            // Only the first wait is started here; StatusCallback starts the next wait itself
            // after each connection.
            Server.WaitForConnectionAsync(StatusCallback);

            NotifyStatus = notifyStatusCallback;
            GetReportOptionsWindow = getReportOptionsWindow;
            WindowHandle = windowHandle;

            // Each collection's change re-raises its header and flag, so bound captions and flags
            // update when reports move.
            RunningReports.CollectionChanged += (s, e) =>
                {
                    OnPropertyChanged("RunningHeader");
                    OnPropertyChanged("HasReportsInProgress");
                };

            CompletedReports.CollectionChanged += (s, e) =>
                {
                    OnPropertyChanged("CompletedHeader");
                    OnPropertyChanged("HasCompletedReports");
                };

            StoppedReports.CollectionChanged += (s, e) =>
                {
                    OnPropertyChanged("StoppedHeader");
                    OnPropertyChanged("HasStoppedReports");
                };

            PendingReports.CollectionChanged += (s, e) =>
                {
                    OnPropertyChanged("PendingHeader");
                    OnPropertyChanged("HasReportsPending");
                };

            ExcelApplicationProxy = new ExcelApplicationProxy();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Launches a report
        /// </summary>
        public void RunReports(params ReportRunViewModel[] reports)
        {
            JetLogger.Instance.Log();

            foreach (var newReport in reports)
            {
                JetLogger.Instance.Log(() => "New Report: " + newReport.Name);

                #region Check for duplicate report

                // i.e. If this is a new run for a finished report we want to remove the old/original one.
                // We need to do this by command input path, because ReportRunViewModel is not directly comparable.
                newReport.ReportRunActionRequested -= OnReportRunActionRequested;

                // Only the first match is taken, searched in Completed, then Pending, then
                // Stopped; it is removed through the Remove action so the old report is also
                // unsubscribed.
                ReportRunViewModel duplicateReport = null;
                if (CompletedReports.Any(r => r.Command.InputPath == newReport.Command.InputPath))
                {
                    duplicateReport = CompletedReports.FirstOrDefault(r => r.Command.InputPath == newReport.Command.InputPath);
                }
                else if (PendingReports.Any(r => r.Command.InputPath == newReport.Command.InputPath))
                {
                    duplicateReport = PendingReports.FirstOrDefault(r => r.Command.InputPath == newReport.Command.InputPath);
                }
                else if (StoppedReports.Any(r => r.Command.InputPath == newReport.Command.InputPath))
                {
                    duplicateReport = StoppedReports.FirstOrDefault(r => r.Command.InputPath == newReport.Command.InputPath);
                }

                if (duplicateReport != null)
                {
                    JetLogger.Instance.Log(() => $"New report is duplicate of report: '{duplicateReport.Name}', Status: '{duplicateReport.State.Status}'. Removing initial report.");

                    OnReportRunActionRequested(duplicateReport, new ReportRunActionEventArgs(ReportRunAction.Remove));
                    duplicateReport = null;
                }

                #endregion

                #region Check for duplicate report

                // A report with the same input path that is already running takes precedence; the
                // new request is dropped and never gets the action handler.
                if (RunningReports.Any(r => r.Command.InputPath == newReport.Command.InputPath))
                {
                    JetLogger.Instance.Log(() => "New report is duplicate of running report: " + newReport.Name + ". Ignoring new request.");
                }
                else
                {
                    // Paired with the unsubscribe at the top of the loop, so a report passed in
                    // again, as RunPendingReports does, ends up with a single handler.
                    newReport.ReportRunActionRequested += OnReportRunActionRequested;

                    // A report that arrives with ExceptionInfo set is never started:
                    // SetReportStatus records it as Errored in StoppedReports and then tries the
                    // next pending report.
                    if (newReport.ExceptionInfo != null)
                    {
                        SetReportStatus(newReport, AutoPilotMessageType.Error, newReport.ExceptionInfo.Serialize());
                    }
                    else if (RunningReports.Count < SimultaneousRunLimit)
                    {
                        // The Excel proxy is created on demand before a report starts and reused
                        // while it exists.
                        if (!ExcelApplicationProxy.HasExistingProxy)
                        {
                            ExcelApplicationProxy.Create();
                        }

                        RunningReports.Add(newReport);
                        newReport.Start();
                    }
                    else
                    {
                        // At the limit the report is appended to PendingReports; RunPendingReports
                        // later takes reports from index 0.
                        PendingReports.Add(newReport);
                        newReport.UpdateStatus(ReportRunStatus.Pending);
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Also called by RunPendingReports once nothing is pending or running.
        /// </summary>
        public void CleanupExcelProxy()
        {
            // If the ExcelApplicationProxy is hidden, destroy it.
            // If it's visible, let it live on (most likely there's some context somewhere).
            if (!ExcelApplicationProxy.IsProxyVisible)
            {
                ExcelApplicationProxy.Destroy();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Waits for connection from command-line report processes through the pipe line, upon receiving
        /// an update, it updates the report run status in our collections accordingly.
        /// </summary>
        private void StatusCallback()
        {
            JetLogger.Instance.Log();

            // success gates the status update, so a failed or partial read still reconnects but
            // changes no report.
            var success = false;
            string reportId = null;
            AutoPilotMessageType status = AutoPilotMessageType.Information;
            ExceptionInfo error = null;
            try
            {
                // Message layout: the report's command Id as a string, the AutoPilotMessageType as
                // an int, then an ExceptionInfo only when the status is Error; the reads must stay
                // in this order.
                reportId = Server.Read<string>();
                status = (AutoPilotMessageType)Server.Read<int>();
                error = null;
                if (status == AutoPilotMessageType.Error)
                {
                    error = Server.Read<ExceptionInfo>();
                }

                success = true;
            }
            catch (Exception exception)
            {
                JetLogger.Instance.Log(exception);
            }
            finally
            {
                // Runs on success and failure alike: the current client is dropped and the next
                // connection is awaited before the status is applied, so one bad message does not
                // stop later ones.
                Server.Disconnect();
                Server.WaitForConnectionAsync(StatusCallback);

                if (success)
                {
                    SetReportStatus(reportId, status, error);
                }
            }
        }

        /// <summary>
        /// Resolves the id only against RunningReports, on the dispatcher; an id whose report was
        /// cancelled or already finished has left that collection and is only logged.
        /// </summary>
        private void SetReportStatus(string reportId, AutoPilotMessageType status, ExceptionInfo error)
        {
            JetLogger.Instance.Log();
            Dispatcher.BeginInvoke(
                new Action(() =>
                        {
                            var report = RunningReports.FirstOrDefault(r => r.Command.Id == reportId);

                            if (report == null)
                            {
                                JetLogger.Instance.Log(() => "Report with command ID " + reportId + " not found.");
                            }
                            else
                            {
                                SetReportStatus(report, status, error);
                            }
                        }));
        }

        private void SetReportStatus(ReportRunViewModel report, AutoPilotMessageType status, ExceptionInfo error)
        {
            JetLogger.Instance.Log(() => "Updating report " + report.Name);
            // Posted to the dispatcher again, so when it is reached from the id overload the move
            // happens in a later dispatcher pass.
            Dispatcher.BeginInvoke(
                new Action(() =>
                        {
                            NotifyStatus(report.Name, status);
                            RunningReports.Remove(report);
                            // Information moves the report to CompletedReports; Error moves it to
                            // StoppedReports with the deserialized exception. The freed running
                            // slot is then offered to RunPendingReports.
                            if (status == AutoPilotMessageType.Information)
                            {
                                report.Stop(ReportRunStatus.Completed);
                                CompletedReports.Add(report);
                            }
                            else if (status == AutoPilotMessageType.Error)
                            {
                                report.Stop(ReportRunStatus.Errored, error.Deserialize());
                                StoppedReports.Add(report);
                            }

                            RunPendingReports();
                        }));
        }

        /// <summary>
        /// Starts at most one pending report per call, matching the single slot that a finished or
        /// cancelled running report frees.
        /// </summary>
        private void RunPendingReports()
        {
            if (PendingReports.Count > 0)
            {
                var report = PendingReports[0];
                // Removed first, so the duplicate search in RunReports does not find the report
                // itself in PendingReports.
                PendingReports.RemoveAt(0);
                // A queued file that has disappeared becomes an Errored report carrying a
                // FileNotFoundException instead of being started.
                if (File.Exists(report.Command.InputPath))
                {
                    RunReports(report);
                }
                else
                {
                    Exception ex = new FileNotFoundException(string.Format(StringResources.FileNotFoundMessage, report.Command.InputPath), report.Command.InputPath);

                    SetReportStatus(report, AutoPilotMessageType.Error, ex.Serialize());
                }
            }
            else if (!HasReportsInProgress)
            {
                // If the report has no more active reports and the Excel proxy is still alive, destroy it.
                CleanupExcelProxy();
            }
        }

        /// <summary>
        /// Only Pending and Running reports move to StoppedReports; for any other status nothing
        /// moves, but RunPendingReports still runs.
        /// </summary>
        private void CancelReportRun(ReportRunViewModel report)
        {
            if (report.State.Status == ReportRunStatus.Pending)
            {
                PendingReports.Remove(report);
                report.Stop(ReportRunStatus.Stopped);
                StoppedReports.Add(report);
            }
            else if (report.State.Status == ReportRunStatus.Running)
            {
                RunningReports.Remove(report);
                report.Stop(ReportRunStatus.Stopped);
                StoppedReports.Add(report);
            }

            RunPendingReports();
        }

        /// <summary>
        /// Reruns the commands of every report in the given collection whose input file exists; the
        /// view models stay where they are and only their commands go to BackgroundReportRunner.
        /// </summary>
        private void RunExistingReports(ObservableCollection<ReportRunViewModel> reports)
        {
            // Materialized with ToArray so the later removals from reports do not change the
            // sequence being enumerated.
            var filesNotExist = reports.Where(r => !File.Exists(r.Command.InputPath)).ToArray();
            if (filesNotExist.Count() == 0)
            {
                // Files all exist.
                reports.ForEach(r => BackgroundReportRunner.Run(r.Command));
            }
            else
            {
                // Some files don't exist.
                JetMessageBoxNoHeader.Show(
                                StringResources.ReportFileMissingContinueActionMessage,
                                WindowHandle,
                                caption: StringResources.ReportQueueCaption,
                                buttons: JetDialogButtons.OK);

                // Reports with missing files are dropped from the collection after the single
                // message box, and the rest are then run.
                filesNotExist.ForEach(r => reports.Remove(r));
                reports.ForEach(r => BackgroundReportRunner.Run(r.Command));
            }
        }

        /// <summary>
        /// Returns true when the input path is an existing file or a valid URL. Otherwise it shows
        /// a message, removes the report from the collection that matches its status and returns
        /// false, so the caller skips its action.
        /// </summary>
        private bool CheckFileExists(ReportRunViewModel report)
        {
            if (!File.Exists(report.Command.InputPath) && !ExcelUtility.IsValidURL(report.Command.InputPath))
            {
                JetMessageBoxNoHeader.Show(
                                string.Format(StringResources.ReportFileMissingRemoveReportMessage, report.Command.InputPath),
                                WindowHandle,
                                caption: StringResources.ReportQueueCaption,
                                buttons: JetDialogButtons.OK);

                // Errored and Stopped reports both live in StoppedReports, so both statuses map to
                // the same collection.
                switch (report.State.Status)
                {
                    case ReportRunStatus.Pending:
                        PendingReports.Remove(report);
                        break;
                    case ReportRunStatus.Running:
                        RunningReports.Remove(report);
                        break;
                    case ReportRunStatus.Completed:
                        CompletedReports.Remove(report);
                        break;
                    case ReportRunStatus.Stopped:
                    case ReportRunStatus.Errored:
                        StoppedReports.Remove(report);
                        break;
                }

                return false;
            }

            return true;
        }


        #endregion

        #region Event Handlers and Commands

        private void OnRemoveReportsRequested(object commandParam)
        {
            JetLogger.Instance.Log(() => "Removing status " + commandParam);

            // Parameters that are not a ReportRunStatus do nothing and leave IsBusy untouched.
            if (commandParam is ReportRunStatus status)
            {
                TelemetryManager.Instance.Log(new ClickEvent($"Menu_OnRemoveReportsRequested_{status}"));
                try
                {
                    IsBusy = true;
                    switch (status)
                    {
                        // Errored removes only errored entries from StoppedReports, working on a
                        // ToList snapshot so removal can run while iterating; Stopped clears all
                        // of StoppedReports, errored ones included. The returns still pass through
                        // finally, which resets IsBusy.
                        case ReportRunStatus.Errored: StoppedReports.Where(r => r.State.Status == ReportRunStatus.Errored).ToList().TrueForAll(r => StoppedReports.Remove(r)); return;
                        case ReportRunStatus.Stopped: StoppedReports.Clear(); return;
                        case ReportRunStatus.Completed: CompletedReports.Clear(); return;
                        case ReportRunStatus.Pending: PendingReports.Clear(); return;
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Only Completed, Pending or Stopped can enable clearing, and only when that collection
        /// has items and IsBusy is false; any other parameter gives false.
        /// </summary>
        private bool CanRemoveReportsExecute(object commandParam)
        {
            var result = false;
            if (commandParam is ReportRunStatus status)
            {
                switch (status)
                {
                    case ReportRunStatus.Completed: result = HasCompletedReports && !IsBusy; break;
                    case ReportRunStatus.Pending: result = HasReportsPending && !IsBusy; break;
                    case ReportRunStatus.Stopped: result = HasStoppedReports && !IsBusy; break;
                }
            }

            return result;
        }

        /// <summary>
        /// Clears every collection except RunningReports, so active runs are untouched.
        /// </summary>
        private void OnRemoveAllReportsRequested()
        {
            JetLogger.Instance.Log();
            TelemetryManager.Instance.Log(new ClickEvent("Menu_OnRemoveAllReportsRequested"));
            try
            {
                IsBusy = true;
                StoppedReports.Clear();
                CompletedReports.Clear();
                PendingReports.Clear();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Enabled when not busy and when at least one of the three clearable collections has
        /// items; running reports alone do not enable it.
        /// </summary>
        private bool CanRemoveAllReportsExecute()
        {
            return !IsBusy && (HasCompletedReports || HasReportsPending || HasStoppedReports);
        }


        /// <summary>
        /// Only Stopped and Completed are handled; any other status sets and resets IsBusy without
        /// running anything.
        /// </summary>
        private void OnRunReportsRequested(object commandParam)
        {
            JetLogger.Instance.Log(() => "Running status " + commandParam);

            if (commandParam is ReportRunStatus status)
            {
                TelemetryManager.Instance.Log(new ClickEvent($"Menu_OnRemoveReportsRequested_{status}"));
                try
                {
                    IsBusy = true;
                    switch (status)
                    {
                        case ReportRunStatus.Stopped: RunExistingReports(StoppedReports); break;
                        case ReportRunStatus.Completed: RunExistingReports(CompletedReports); break;
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Applies the same rule as CanRemoveReportsExecute to the two collections that can be
        /// rerun.
        /// </summary>
        private bool CanRunReportsExecute(object commandParam)
        {
            var result = false;
            if (commandParam is ReportRunStatus status)
            {
                switch (status)
                {
                    case ReportRunStatus.Completed: result = HasCompletedReports && !IsBusy; break;
                    case ReportRunStatus.Stopped: result = HasStoppedReports && !IsBusy; break;
                }
            }
            return result;
        }

        /// <summary>
        /// Handles actions raised by each subscribed report; the sender must be the report itself,
        /// and a null argument is ignored.
        /// </summary>
        private void OnReportRunActionRequested(object sender, ReportRunActionEventArgs e)
        {
            JetLogger.Instance.Log();
            if (!(sender is ReportRunViewModel report))
                return;

            if (e == null)
                return;

            TelemetryManager.Instance.Log(new ClickEvent($"ContextMenu_OnReportRunActionRequested_{e.ReportRunAction}"));

            switch (e.ReportRunAction)
            {
                case ReportRunAction.Remove:
                    {
                        JetLogger.Instance.Log(() => "Removing report: " + report.Name);
                        try
                        {
                            IsBusy = true;
                            // Unsubscribed before removal so the removed view model no longer
                            // reaches this handler. A report in the Running status matches no case
                            // below and stays in RunningReports.
                            report.ReportRunActionRequested -= OnReportRunActionRequested;

                            switch (report.State.Status)
                            {
                                case ReportRunStatus.Pending: PendingReports.Remove(report); break;
                                case ReportRunStatus.Completed: CompletedReports.Remove(report); break;
                                case ReportRunStatus.Stopped: case ReportRunStatus.Errored: StoppedReports.Remove(report); break;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.ShowError(ex);
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                        break;
                    }
                case ReportRunAction.Open:
                    {
                        // Open, Restart and OpenFileLocation all check the file first with
                        // CheckFileExists, which may remove the report and show a message instead.
                        if (CheckFileExists(report))
                        {
                            JetLogger.Instance.Log(() => "Opening report in Excel: " + report.Command.InputPath);
                            try
                            {
                                IsBusy = true;
                                // The path is wrapped in quotes so a path with spaces reaches
                                // Excel as a single argument.
                                Process.Start("excel.exe", "\"" + report.Command.InputPath + "\"");
                            }
                            catch (Exception ex)
                            {
                                ErrorHandler.ShowError(ex);
                            }
                            finally
                            {
                                IsBusy = false;
                            }
                        }
                        break;
                    }
                case ReportRunAction.Restart:
                    {
                        if (CheckFileExists(report))
                        {
                            // The command goes to BackgroundReportRunner while the view model
                            // stays in its current collection.
                            BackgroundReportRunner.Run(report.Command);
                        }
                        break;
                    }
                case ReportRunAction.OpenFileLocation:
                    {
                        if (CheckFileExists(report))
                        {
                            JetLogger.Instance.Log(() => "Opening file location: " + report.Command.InputPath);
                            try
                            {
                                IsBusy = true;
                                // Explorer's /select option opens the containing folder with the
                                // file selected.
                                Process.Start("explorer.exe", "/select, \"" + report.Command.InputPath + "\"");
                            }
                            catch (Exception ex)
                            {
                                ErrorHandler.ShowError(ex);
                            }
                            finally
                            {
                                IsBusy = false;
                            }
                        }
                        break;
                    }
                case ReportRunAction.Cancel:
                    CancelReportRun(report);
                    break;

                case ReportRunAction.ShowError:
                    ErrorHandler.ShowNextError = true;
                    // A BelroTiaException is handled as it is; any other exception is wrapped in a
                    // new one whose message puts ReportQuitUnexpectedlyMessage and two line breaks
                    // before the original message.
                    if (report.ExceptionInfo is BelroTiaException)
                    {
                        ErrorHandler.Handle(report.ExceptionInfo);
                    }
                    else
                    {
                        ErrorHandler.Handle(new BelroTiaException(StringResources.ReportQuitUnexpectedlyMessage +
                                                                    Environment.NewLine + Environment.NewLine +
                                                                    report.ExceptionInfo.Message, report.ExceptionInfo));
                    }

                    break;
            }
        }

        /// <summary>
        /// Cancels pending reports first and then running ones, always taking index 0 because
        /// CancelReportRun removes the item it stops. Cancelling a pending report also calls
        /// RunPendingReports, which may move the next pending report into RunningReports or
        /// re-queue it; the second loop then stops whatever got there.
        /// </summary>
        private void OnCancelAllRequested()
        {
            TelemetryManager.Instance.Log(new ClickEvent("Menu_OnCancelAllRequested"));
            while (PendingReports.Count > 0)
            {
                CancelReportRun(PendingReports[0]);
            }

            while (RunningReports.Count > 0)
            {
                CancelReportRun(RunningReports[0]);
            }
        }

        private bool CanCancelAllExecute(object parameter)
        {
            return RunningReports.Count > 0;
        }

        #endregion
    }
}
