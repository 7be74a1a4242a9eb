using TalbeTia;
using TalbeTia.UI;
using Telrirex.Data;
using Jet.Progress.Views;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Telrirex.Framework
{
    /// <summary>
    /// Singleton that drives one progress window at a time on its own UI thread. State moves
    /// Stopped to Delayed (delayed show requested) to Running (window created), and back to Stopped
    /// in EndProgress.
    /// </summary>
    internal class ProgressManager : IJetProgressManager
    {
        #region Fields

        /// <summary>
        /// Ticks per second (a tick is 100 ns), used to round Runtime down to whole seconds.
        /// </summary>
        private const long SecondTicks = 10000000;

        /// <summary>
        /// Milliseconds a delayed window waits before it shows itself.
        /// </summary>
        private const int ShowDelay = 2000;

        /// <summary>
        /// Milliseconds after a keep-alive EndProgress before the kill timer closes a delayed
        /// window.
        /// </summary>
        private const int KillDelay = 1500;

        /// <summary>
        /// Longest wait, in milliseconds, in EndProgress for the window to signal it has rendered.
        /// </summary>
        private const int EndProgressDelay = 7000;

        private bool myCanceled;

        private static ProgressManager myInstance;

        private enum ProgressManagerState
        {
            Stopped,
            Delayed,
            Running,
        }

        /// <summary>
        /// Manual-reset handle set once the window has rendered. It stays set, releasing every
        /// waiter, until BeginProgress resets it.
        /// </summary>
        private EventWaitHandle myWaitBeginProgress;

        #endregion

        #region Singleton

        /// <summary>
        /// Lazy creation without a lock, so two threads calling first at the same moment could each
        /// build an instance.
        /// </summary>
        public static ProgressManager Instance => myInstance ?? (myInstance = new ProgressManager());

        public bool Canceled
        {
            get { return myCanceled; }

            // Setting true raises ReportCanceled on every assignment. Setting false raises
            // nothing.
            private set
            {
                myCanceled = value;

                if (myCanceled)
                {
                    OnReportCanceled();
                }
            }
        }

        public TimeSpan Runtime { get; private set; }

        public bool Enabled { get; set; }

        public bool DetailsExpanded => ProgressWindowViewModel != null && ProgressWindowViewModel.DetailsExpanded;

        private ProgressManagerState State { get; set; }

        private Telrirex.Progress.ViewModels.ProgressWindowViewModel ProgressWindowViewModel { get; set; }

        private bool DelayShow { get; set; }

        private bool Finished { get; set; }

        /// <summary>
        /// Writes go straight to the view model only while a visible window exists and the run is
        /// not cancelled. Otherwise activity text is cached in PendingMessage.
        /// </summary>
        private bool WriteAllowed
        {
            get
            {
                var window = ProgressWindow;
                return !Canceled && window != null && window.Dispatcher.Invoke(() => window.Visibility) == System.Windows.Visibility.Visible;
            }
        }

        private IntPtr ParentHandle { get; set; }

        private ProgressWindow ProgressWindow { get; set; }

        private object ProgressWindowLock { get; set; }

        private object KillTimerLock { get; set; }

        private long StartTicks { get; set; }

        #endregion

        #region State

        private string PendingMessage { get; set; }

        private System.Timers.Timer KillTimer { get; set; }

        private DateTime? LastRecordsMatchedWriteTime { get; set; }

        private DateTime? LastRecordsScannedWriteTime { get; set; }

        private Stopwatch TelemetryStopwatch { get; set; }

        private bool IsManagingWindow { get; set; }

        /// <summary>
        /// Created on first use with a fresh GUID name, so each process gets its own event and
        /// never shares one across processes.
        /// </summary>
        private EventWaitHandle WaitBeginProgress
        {
            get
            {
                if (myWaitBeginProgress == null)
                {
                    string name = Guid.NewGuid().ToString();
                    myWaitBeginProgress = new EventWaitHandle(false, EventResetMode.ManualReset, name);
                }

                return myWaitBeginProgress;
            }
        }

        #endregion

        #region Progress events

        public event Action ReportCanceled;

        public event Action ProgressCompleted;

        #endregion

        #region Construction

        private ProgressManager()
        {
            State = ProgressManagerState.Stopped;
            Enabled = true;
            ProgressWindowLock = new object();
            KillTimerLock = new object();
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Starts a progress run. A second call while Running, or a delayed call while already
        /// Delayed, does nothing. With delayShow false it blocks up to one second for the window to
        /// render.
        /// </summary>
        public void BeginProgress(IntPtr parentHandle, bool delayShow, bool showCancel = true)
        {
            JetLogger.Instance.Log();

            bool displayNow = false;
            // Stops any kill timer left running from an earlier keep-alive EndProgress, so the new
            // run is not closed by it.
            SetKillTimer();

            lock (ProgressWindowLock)
            {
                // Non-short-circuit & is used here, but both sides are plain bools, so the result
                // is the same as &&.
                if (Enabled && State != ProgressManagerState.Running && !(State == ProgressManagerState.Delayed & delayShow))
                {
                    JetLogger.Instance.Log(() => "Opening progress window.");

                    if (delayShow)
                    {
                        State = ProgressManagerState.Delayed;
                    }

                    // Force any outstanding pending progress to finish.
                    WaitBeginProgress.Set();
                    // Set then Reset releases a window thread still waiting on an earlier delayed
                    // show, then re-arms the handle for this run.
                    WaitBeginProgress.Reset();

                    Finished = false;
                    Canceled = false;
                    ParentHandle = parentHandle;
                    DelayShow = delayShow;

                    // Keep track of how long it takes to do the full request.
                    StartTicks = DateTime.Now.Ticks;

                    // The window gets its own UI thread. For a delayed show that thread waits
                    // ShowDelay before deciding to open.
                    ThreadUtility.StartUIThread(() => OpenProgressWindow(showCancel));
                    displayNow = !delayShow;
                }
            }

            // Don't return until we know the window has started. This way when we return, the
            // calling code can immediately report progress while this thread does not have a chance
            // to throw up the progress window.
            if (displayNow)
            {
                JetLogger.Instance.Log(() => "Waiting for progress window startup.");

                // Not sure what the maximum reasonable wait time should be. 
                WaitBeginProgress.WaitOne(1000);
            }
        }

        /// <summary>
        /// With keepAlive false the window is closed now. With keepAlive true and a delayed show,
        /// closing is deferred to the kill timer so a run that follows quickly can reuse the
        /// window.
        /// </summary>
        public void EndProgress(bool keepAlive)
        {
            JetLogger.Instance.Log(() => $"Keep alive: {keepAlive}");

            if (!keepAlive)
            {
                lock (ProgressWindowLock)
                {
                    Finished = true;

                    if (Enabled && ProgressWindow != null)
                    {
                        JetLogger.Instance.Log(() => "Ending progress");

                        // We need to wait a little bit to make sure that we don't interrupt the
                        // window starting up. 
                        WaitBeginProgress.WaitOne(EndProgressDelay);

                        // Calculate how long it took to do the request, rounding to the second.
                        var endTicks = ((DateTime.Now.Ticks - StartTicks) / SecondTicks) * SecondTicks;
                        Runtime = new TimeSpan(endTicks);

                        // Wait for the progress window to be fully started before we tell it to close.
                        for (int i = 0; !IsManagingWindow && i < 99; i++)
                        {
                            DoEvents();
                        }

                        // Cleanup must run on the window's own dispatcher thread, because it
                        // closes the window and shuts that dispatcher down.
                        ProgressWindow.Dispatcher.Invoke(new Action(CleanupProgressWindow));

                        // Excel 2010 is version 14.
                        if (Mediator.Instance.NotifyFunction<int>(MediatorNotifications.GetExcelMajorVersion, 15) <= 14)
                        {
                            FixExcel2010Freeze();
                        }
                    }
                    else
                    {
                        Runtime = new TimeSpan(0, 0, 0);
                    }

                    // Set on every non-keepAlive call, so the next BeginProgress may open a window
                    // even when none was shown.
                    State = ProgressManagerState.Stopped;
                }
            }
            else if (DelayShow)
            {
                lock (KillTimerLock)
                {
                    JetLogger.Instance.Log(() => "Starting kill timer.");

                    // Timer has AutoReset true from SetKillTimer, so it keeps firing until
                    // KillTimer_Elapsed clears it.
                    KillTimer.Start();
                }
            }
        }

        /// <remarks>
        /// This function needs to return fast, even if called from many separate threads. It's far
        /// more important to not hold up processing than it is to ensure that all progress is
        /// reported because users cannot process more than several updates per second anyway.
        /// </remarks>
        public void WriteProgress(ProgressType type, string message)
        {
            switch (type)
            {
                case ProgressType.Activity:
                    WriteProgressActivity(message);
                    break;

                case ProgressType.CellAddress:
                case ProgressType.Formula:
                case ProgressType.SqlQuery:
                case ProgressType.CurrentKey:
                case ProgressType.RecordsMatched:
                case ProgressType.RecordsScanned:
                    WriteProgressDetails(type, message);
                    break;
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Creates the timer once and reuses it after that. Stopping it here cancels any pending
        /// close from an earlier run.
        /// </summary>
        private void SetKillTimer()
        {
            lock (KillTimerLock)
            {
                if (KillTimer == null)
                {
                    JetLogger.Instance.Log(() => "Start Kill timer.");

                    KillTimer = new System.Timers.Timer(KillDelay);
                    KillTimer.Elapsed += KillTimer_Elapsed;
                }
                else
                {
                    JetLogger.Instance.Log(() => "Stop and Reset Kill timer.");

                    KillTimer.Stop();
                    KillTimer.AutoReset = true;
                }
            }
        }

        /// <summary>
        /// Runs on the new UI thread. It returns false without creating a window when a delayed
        /// show is pre-empted by a signal or the run has already finished.
        /// </summary>
        private bool OpenProgressWindow(bool showCancel)
        {
            JetLogger.Instance.Log();

            bool windowIsDelayed = false;

            if (DelayShow)
            {
                // Wait until either we exceed the delay timeout (meaning we should display) or the
                // caller manually displays the window (meaning we should not cancel ourselves).
                windowIsDelayed = WaitBeginProgress.WaitOne(ShowDelay);
            }

            // Finished is true when a window is asked to close, so this may be our only chance to
            // handle this before we ever have a window to close. If we were called as a delayed
            // window and the progress was finished before we could even get started, 
            // BeginProgressWindow will already have signaled the lock before we could even try to
            // acquire it.
            if (!Finished && !windowIsDelayed)
            {
                JetLogger.Instance.Log(() => "Not finished and no other window started so now opening.");

                lock (ProgressWindowLock)
                {
                    JetLogger.Instance.Log(() => "Acquired progress window lock.");

                    if (Finished)
                    {
                        return false;
                    }

                    State = ProgressManagerState.Running;
                    ProgressWindowViewModel = new Telrirex.Progress.ViewModels.ProgressWindowViewModel(showCancel);
                    if (DelayShow)
                    {
                        ProgressWindowViewModel.CurrentActivity = GartaDex.Resources.StringResources.CalculatingMessage;
                    }

                    // The DelayShow flag is passed to the window so it can change how a delayed
                    // window first appears.
                    ProgressWindow = new ProgressWindow(ProgressWindowViewModel, DelayShow);

                    // Set the parent window so we are properly tied to Excel.
                    WindowInteropHelper windowInteropHelper = new WindowInteropHelper(ProgressWindow);
                    windowInteropHelper.Owner = ParentHandle;

                    // Wire up events.
                    ProgressWindowViewModel.Cancel += ProgressViewModel_Cancel;
                    ProgressWindow.ContentRendered += ProgressWindow_ContentRendered;
                    ProgressWindow.Closing += ProgressWindow_Closing;
                    ProgressWindow.Closed += ProgressWindow_Closed;
                    ProgressWindow.Dispatcher.UnhandledException += ProgressWindow_UnhandledException;

                    // Show rather than ShowDialog. The dispatcher loop for this thread is expected
                    // to come from ThreadUtility.
                    ProgressWindow.Show();

                    return true;
                }
            }

            return false;
        }

        private void WriteProgressActivity(string activity)
        {
            // A zero timeout means callers never block. When the lock is busy, the text is only
            // cached.
            if (Monitor.TryEnter(ProgressWindowLock, 0))
            {
                try
                {
                    if (WriteAllowed)
                    {
                        ProgressWindowViewModel.CurrentActivity = activity;
                        // Clears the cache so ContentRendered does not replay stale text.
                        PendingMessage = string.Empty;
                    }
                    else
                    {
                        // Cache the message in case there is a pending progress window so it can be
                        // written when it appears.
                        PendingMessage = activity;
                    }
                }
                finally
                {
                    try
                    {
                        Monitor.Exit(ProgressWindowLock);
                    }
                    catch (SynchronizationLockException)
                    {
                        // Fail silently.
                    }
                }
            }
            else
            {
                // Cache the message in case there is a pending progress window so it can be
                // written when it appears.
                PendingMessage = activity;
            }
        }

        private void WriteProgressDetails(ProgressType type, string message)
        {
            // Details are dropped, not cached, when the panel is collapsed or the lock is busy.
            if (WriteAllowed && ProgressWindowViewModel != null && ProgressWindowViewModel.DetailsExpanded && Monitor.TryEnter(ProgressWindowLock, 0))
            {
                try
                {
                    WriteProgressDetail(type, message);
                }
                finally
                {
                    try
                    {
                        Monitor.Exit(ProgressWindowLock);
                    }
                    catch (SynchronizationLockException)
                    {
                        // Fail silently.
                    }
                }
            }
        }

        private void WriteProgressDetail(ProgressType type, string message)
        {
            switch (type)
            {
                case ProgressType.CellAddress:
                    ProgressWindowViewModel.CellAddress = message;
                    break;

                case ProgressType.Formula:
                    ProgressWindowViewModel.Formula = message;
                    break;

                case ProgressType.SqlQuery:
                    ProgressWindowViewModel.SqlQuery = message;
                    break;

                case ProgressType.CurrentKey:
                    ProgressWindowViewModel.CurrentKey = message;
                    break;

                case ProgressType.RecordsMatched:
                    WriteProgressRecordsMatched(message);
                    break;

                case ProgressType.RecordsScanned:
                    WriteProgressRecordsScanned(message);
                    break;

                case ProgressType.Activity:
                default:
                    break;
            }
        }

        private void WriteProgressRecordsMatched(string message)
        {
            // For very, very fast requests this message is computed multiple times. Since this is
            // just a UI helper, artificially slow it down.
            if (!LastRecordsMatchedWriteTime.HasValue || (DateTime.Now - LastRecordsMatchedWriteTime.Value).TotalMilliseconds >= 500)
            {
                LastRecordsMatchedWriteTime = DateTime.Now;
                ProgressWindowViewModel.RecordsMatched = message;
            }
        }

        private void WriteProgressRecordsScanned(string message)
        {
            // For very, very fast requests this message is computed multiple times. Since this is
            // just a UI helper, artificially slow it down.
            if (!LastRecordsScannedWriteTime.HasValue || (DateTime.Now - LastRecordsScannedWriteTime.Value).TotalMilliseconds >= 500)
            {
                LastRecordsScannedWriteTime = DateTime.Now;
                ProgressWindowViewModel.RecordsScanned = message;
            }
        }

        /// <summary>
        /// Runs a nested dispatcher frame until every queued item above Background priority has
        /// run, then returns.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private object ExitFrame(object exitFrame)
        {
            ((DispatcherFrame)exitFrame).Continue = false;

            return null;
        }

        private void FixExcel2010Freeze()
        {
            JetLogger.Instance.Log();

            // There is a very irritating Excel 2010 bug whereby a completed progress can leave
            // Excel unresponsive. The only way to recover is to switch to another application
            // and back. Here is what we try:
            //   1. Collect the main window handles of the other processes that have a title.
            //   2. Walk down the Z order from the parent window to the first of those windows.
            //   3. If none is found that way, pick any of them.
            //   4. Activate that window, then activate the parent window again.

            try
            {
                HashSet<IntPtr> processHandles = GetMainWindowHandles();
                // GW_HWNDNEXT walks downward in Z order from the parent window.
                IntPtr nextWindow = WinApi.GetWindow(ParentHandle, WinApi.GetWindowType.GW_HWNDNEXT);

                while (nextWindow != IntPtr.Zero && !processHandles.Contains(nextWindow))
                {
                    nextWindow = WinApi.GetWindow(nextWindow, WinApi.GetWindowType.GW_HWNDNEXT);
                }

                // If no window was found in the Z order, fall back to any window with a title.
                if (nextWindow == IntPtr.Zero && processHandles.Count > 0)
                {
                    nextWindow = processHandles.First();
                }

                // Now that we've found a window, switch to it and send it an activation message.
                if (nextWindow != IntPtr.Zero)
                {
                    // WM_ACTIVATE is sent the same way Excel sends it to itself when it switches
                    // windows. This doesn't hurt if the message is ignored.
                    WinApi.SetForegroundWindow(nextWindow);
                    // Message 6 with wParam 1 is WM_ACTIVATE with WA_ACTIVE.
                    WinApi.SendMessage(nextWindow, 6, new IntPtr(1), IntPtr.Zero);
                }

                // Switch back to the parent window and send it an activation message too.
                WinApi.SetForegroundWindow(ParentHandle);
                WinApi.SendMessage(ParentHandle, 6, new IntPtr(1), IntPtr.Zero);
            }
            catch (Exception ex)
            {
                // Fail gracefully because this workaround should not cause failure if Windows
                // does not behave as it normally does. The worst case is something won't work
                // correctly until the user manually reactivates a window.
                ErrorHandler.Handle(ex);
            }
        }

        private HashSet<IntPtr> GetMainWindowHandles()
        {
            int currentProcessId = Process.GetCurrentProcess().Id;

            HashSet<IntPtr> mainHandles = new HashSet<IntPtr>();
            foreach (Process process in Process.GetProcesses())
            {
                // Skips this process and any processes with no main window or an untitled one. The
                // HashSet also removes duplicate handles.
                if (process.Id != currentProcessId && 
                    !mainHandles.Contains(process.MainWindowHandle) && 
                    process.MainWindowHandle != IntPtr.Zero && 
                    !string.IsNullOrEmpty(process.MainWindowTitle))
                {
                    mainHandles.Add(process.MainWindowHandle);
                }
            }

            return mainHandles;
        }
        #endregion

        #region Events

        protected virtual void OnReportCanceled()
        {
            if (ReportCanceled != null)
            {
                ReportCanceled();
            }
        }

        protected virtual void OnProgressCompleted()
        {
            if (ProgressCompleted != null)
            {
                ProgressCompleted();
            }
        }

        private void ProgressWindow_ContentRendered(object sender, EventArgs e)
        {
            JetLogger.Instance.Log();

            // Keep track of how long the progress windows are rendered to gauge effectiveness.
            TelemetryStopwatch = new Stopwatch();
            TelemetryStopwatch.Start();

            // Release the progress manager thread to continue processing. 
            WaitBeginProgress.Set();

            // The progress window is finally rendered. If any progress data was reported before
            // the window became active, it was cached so it can be shown now.
            if (!string.IsNullOrEmpty(PendingMessage))
            {
                WriteProgress(ProgressType.Activity, PendingMessage);
            }

            IsManagingWindow = true;
        }

        private void ProgressViewModel_Cancel(object sender, EventArgs e)
        {
            Canceled = true;
            ProgressWindowViewModel.CurrentActivity = GartaDex.Resources.StringResources.CancelingMessage;
        }

        /// <summary>
        /// Fires on a thread-pool thread. The Enabled check ignores a tick that arrives after
        /// SetKillTimer has stopped the timer.
        /// </summary>
        private void KillTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            JetLogger.Instance.Log();

            lock (KillTimerLock)
            {
                JetLogger.Instance.Log(() => "Aquired kill timer lock.");

                if (KillTimer.Enabled)
                {
                    EndProgress(false);
                    // Prevents further ticks after this close.
                    KillTimer.AutoReset = false;
                }
            }
        }

        private void ProgressWindow_Closing(object sender, EventArgs e)
        {
            WinApi.SetForegroundWindow(ParentHandle);
        }

        private void ProgressWindow_Closed(object sender, EventArgs e)
        {
            CleanupProgressWindow();
        }

        private void ProgressWindow_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            JetLogger.Instance.Log(e.Exception);

            CleanupProgressWindow();
        }

        /// <summary>
        /// Reachable from EndProgress, Closed and UnhandledException. Closed is unhooked before
        /// Close so this does not run again from the Closed event.
        /// </summary>
        private void CleanupProgressWindow()
        {
            JetLogger.Instance.Log();

            // TelemetryStopwatch is set only in ContentRendered. Cleanup before the first render
            // skips this log.
            if (TelemetryStopwatch != null)
            {
                ExcelAddInTelemetryManager.Instance.Log(new Telemetry.Models.WindowEvent("Progress", TelemetryStopwatch.Elapsed.TotalSeconds, Canceled), false);
            }

            ProgressWindow.Closed -= ProgressWindow_Closed;
            ProgressWindow.ContentRendered -= ProgressWindow_ContentRendered;
            ProgressWindow.Dispatcher.UnhandledException -= ProgressWindow_UnhandledException;

            DelayShow = false;
            // Resetting to false raises no ReportCanceled event.
            Canceled = false;
            IsManagingWindow = false;

            ProgressWindow.Close();

            ProgressWindow.Closing -= ProgressWindow_Closing;

            // Ends the window thread's message loop. After this the window object cannot be
            // reused.
            ProgressWindow.Dispatcher.InvokeShutdown();
            ProgressWindow = null;

            OnProgressCompleted();
        }
        #endregion
    }
}
