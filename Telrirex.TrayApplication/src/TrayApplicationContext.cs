/*
 * Runs a tray-icon application that queues report files sent over a named pipe and hands them on
 * to a tray window for running. The pipe callback adds supported files to a lock-guarded list. A
 * 200 ms dispatcher timer drains that list, sending reports without options, or with an error, to
 * the tray view model, and sending reports with options through a conversion step to the report
 * options window. The tray window and its view model live on a separate UI thread, so most access
 * to them goes through Window.Dispatcher.Invoke. Balloon tips appear only while the window is not
 * visible, and exit asks for confirmation while reports are still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using TalbeTia.UI;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Networking;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;
using Telrirex.TrayApplication.ViewModels;
using Telrirex.TrayApplication.Views;
using Application = System.Windows.Forms.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using MouseButtons = System.Windows.Forms.MouseButtons;
using NotifyIcon = System.Windows.Forms.NotifyIcon;	

namespace Telrirex.TrayApplication
{
    /// <summary>
    /// Owns the tray icon, the pipe server, the tray window and its view model for the lifetime of
    /// the Windows Forms message loop.
    /// </summary>
    internal class TrayApplicationContext : ApplicationContext
    {
        #region Fields (2)

        /// <summary>
        /// Backing field for Reports, created on first use.
        /// </summary>
        private List<ReportRunViewModel> myReports;

        #endregion

        #region Constructors (1)

        /// <summary>
        /// trayWindowWaitHandleId names an existing EventWaitHandle that is signalled once the tray
        /// window is built; a null or empty id skips the signal.
        /// </summary>
        public TrayApplicationContext(string trayWindowWaitHandleId)
        {
            TelrirexLogger.Instance.Log();

            Application.ThreadException += Application_ThreadException;
            // CatchException sends exceptions on Windows Forms threads to
            // Application_ThreadException instead of the default error dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // Covers exceptions on threads that neither the Windows Forms nor the WPF dispatcher
            // handlers see.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Application.ApplicationExit += Application_ApplicationExit;

            // Guards Reports, which the pipe callback fills on its own thread and the timer tick
            // drains.
            Lock = new object();

            TrayIcon = new NotifyIcon { Icon = Resources.jetglobal };
            TrayIcon.MouseClick += TrayIcon_MouseClick;
            TrayIcon.Visible = true;

            // TrayIcon_ContextMenuPopup addresses items by index 0 and 1, so Open and Close must
            // stay first; both call the same toggle, and the popup handler enables only the one
            // that fits the window state.
            TrayIcon.ContextMenu =
                new ContextMenu(new[]
                                    {
                                        new MenuItem(StringResources.OpenCaption,
                                                     (s, e) => ToggleWindowVisibility()),
                                        new MenuItem(StringResources.CloseCaption,
                                                     (s, e) => ToggleWindowVisibility()),
                                        new MenuItem("-"),
                                        new MenuItem(StringResources.ExitCaption, ApplicationCommand_Exit)
                                    });

            TrayIcon.ContextMenu.Popup += TrayIcon_ContextMenuPopup;

            TrayIcon.BalloonTipClicked += TrayIcon_BalloonTipClicked;

            // The pipe name includes domain and user name, so each user gets their own pipe; the
            // second argument is the current user's SID string.
            Server = new PipeServer("BELROTIA_TRAY_CONNECTION_PIPE" + Environment.UserDomainName + Environment.UserName, WindowsIdentity.GetCurrent().User.Value, Array.Empty<Type>(), timeout: 3000);

            // A connection is handled once, so ServerConnectionCallback re-arms the wait itself.
            Server.WaitForConnectionAsync(ServerConnectionCallback);

            // A DispatcherTimer created without a dispatcher ticks on the dispatcher of the
            // constructing thread, not on the tray window's UI thread.
            Timer = new DispatcherTimer();
            Timer.Tick += DispatcherTimer_Tick;
            Timer.Interval = TimeSpan.FromMilliseconds(200);

            // Until this lambda has run, Window and ViewModel are null, which is why
            // NotifyStatusCallback and AddReportsToTrayApplication check Window for null.
            ThreadUtility.StartUIThread(() =>
            {
                try
                {
                    Window = new TrayWindow(AddReportsToTrayApplication);
                    Window.Dispatcher.UnhandledException += WindowDispatcher_UnhandledException;

                    Window.TrayWindowExitRequested += ApplicationCommand_Exit;

                    ViewModel = new TrayViewModel(Window.Dispatcher, NotifyStatusCallback, GetReportOptionsWindow, Window.Handle);
                    Window.DataContext = ViewModel;
                    // The window starts hidden; ShowWindow positions it before it is first shown.
                    Window.Visibility = Visibility.Hidden;

                    ErrorHandler.GetOwnerHandle = () => Window?.Handle ?? IntPtr.Zero;

                    // The timer starts only after the window and view model exist, so the first
                    // tick can hand reports to them.
                    Timer.Start();

                    if (!string.IsNullOrEmpty(trayWindowWaitHandleId))
                    {
                        EventWaitHandle.OpenExisting(trayWindowWaitHandleId).Set();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    TelrirexLogger.Instance.Log(ex);

                    // Rethrows after logging so the failure still reaches the thread's error
                    // handling.
                    throw;
                }
            });
        }

        #endregion

        #region Properties (5)

        /// <summary>
        /// Reads IsVisible on the tray window's dispatcher and returns the options window only when
        /// it is visible, otherwise null.
        /// </summary>
        private Views.ReportOptionsWindow GetReportOptionsWindow()
        {
            bool isVisible = false;

            Window.Dispatcher.Invoke(() => isVisible = Window.ReportOptionsWindow.IsVisible);

            return isVisible ? Window.ReportOptionsWindow : null;
        }

        private object Lock { get; }

        private DispatcherTimer Timer { get; set; }

        private TrayViewModel ViewModel { get; set; }

        private PipeServer Server { get; set; }

        private TrayWindow Window { get; set; }

        private NotifyIcon TrayIcon { get; set; }

        /// <summary>
        /// Callers must hold Lock, because the pipe callback and the timer tick both touch this
        /// list.
        /// </summary>
        private List<ReportRunViewModel> Reports => myReports ?? (myReports = new List<ReportRunViewModel>());

        #endregion

        #region Methods (20)

        // Private Methods (20) 

        private void SetWindowPosition()
        {
            TelrirexLogger.Instance.Log();

            // Uses a fixed 400 by 500 window size for the corner calculation.
            Point point = GetTrayWindowPosition(400, 500);

            Window.Left = point.X;
            Window.Top = point.Y;
        }

        /// <summary>
        /// Places the window in the corner of the working area next to the taskbar on the screen
        /// under the cursor, and sets the window's edge flags to match. Example: on a 1920x1080
        /// screen with a 40-pixel taskbar at the top, the working area is full width with Top 40,
        /// so the point is (1920 - 400, 40) = (1520, 40).
        /// </summary>
        private Point GetTrayWindowPosition(double width, double height)
        {
            TelrirexLogger.Instance.Log();

            var screen = Screen.FromPoint(Cursor.Position);

            if (screen.WorkingArea.Width == screen.Bounds.Width) // <- horizontal taskbar
            {
                if (screen.WorkingArea.Top > 0)
                {
                    Window.IsOnScreenLeft = false;
                    Window.IsOnScreenTop = true;

                    return new Point(screen.WorkingArea.Right - width, screen.WorkingArea.Top);
                }
            }
            else // <- vertical taskbar
            {
                // A working area whose Left is above zero means the taskbar sits on the left edge.
                if (screen.WorkingArea.Left > 0)
                {
                    Window.IsOnScreenLeft = true;
                    Window.IsOnScreenTop = false;

                    return new Point(screen.WorkingArea.Left, screen.WorkingArea.Bottom - height);
                }
            }

            // Bottom-right is the fallback for bottom and right taskbars and for a screen with no
            // taskbar; with a 1920x1040 working area the point is (1520, 540).
            Window.IsOnScreenLeft = false;
            Window.IsOnScreenTop = false;

            return new Point(screen.WorkingArea.Right - width, screen.WorkingArea.Bottom - height);
        }

        /// <summary>
        /// Reads a string file name, then a bool, in that order, so clients must write them in the
        /// same order.
        /// </summary>
        private void ServerConnectionCallback()
        {
            TelrirexLogger.Instance.Log();

            string fileName = Server.Read<string>();

            bool keepInputFile = Server.Read<bool>();

            // Disconnects and re-arms before queuing, so the next client can connect while this
            // file is processed.
            Server.Disconnect();

            Server.WaitForConnectionAsync(ServerConnectionCallback);

            // Only queues the report; DispatcherTimer_Tick does the actual hand-off on the next
            // tick.
            lock (Lock)
            {
                var command = new AutoPilotCommand(fileName);

                // Unsupported file types are dropped without a message.
                if (BackgroundReportRunner.IsSupportedFileType(command))
                {
                    Reports.Add(new ReportRunViewModel(command, keepInputFile));
                }
            }
        }

        /// <summary>
        /// Shows a balloon only when the window does not exist yet or is not visible; statuses
        /// other than Completed and Error are ignored.
        /// </summary>
        private void NotifyStatusCallback(string reportName, AutoPilotMessageType status)
        {
            TelrirexLogger.Instance.Log();

            if (Window == null || Window.Visibility != Visibility.Visible)
            {
                switch (status)
                {
                    case AutoPilotMessageType.Completed:
                        TrayIcon.ShowBalloonTip(0, reportName, StringResources.ReportCompletedMessage, ToolTipIcon.None);
                        break;

                    case AutoPilotMessageType.Error:
                        TrayIcon.ShowBalloonTip(0, reportName, StringResources.ReportErrorMessage, ToolTipIcon.None);
                        break;
                }
            }
        }

        private void ShowWindow()
        {
            TelrirexLogger.Instance.Log();

            Window.Dispatcher.Invoke(() =>
            {
                // Positions only a hidden window, so a visible one keeps its place, and activates
                // it in either case.
                if (Window.Visibility == Visibility.Hidden)
                {
                    SetWindowPosition();
                    Window.Show();
                }

                Window.Activate();
            });
        }

        private void ToggleWindowVisibility()
        {
            // The nested Invoke in ShowWindow runs inline, because it is already on the window's
            // own dispatcher thread.
            Window.Dispatcher.Invoke(() =>
            {
                if (Window.Visibility == Visibility.Visible)
                {
                    Window.Hide();
                }
                else
                {
                    ShowWindow();
                }
            });
        }

        private void AddReportsToTrayApplication(IEnumerable<ReportRunViewModel> reportsToAdd)
        {
            // The log uses ?. so a null argument is logged before the exception below.
            TelrirexLogger.Instance.Log(() => $"Adding {reportsToAdd?.Count()} report(s)");

            if (reportsToAdd == null)
            {
                throw new ArgumentNullException(nameof(reportsToAdd));
            }

            bool isWindowVisible = false;

            // If the UI thread has not created the window yet, the window counts as hidden and a
            // balloon is shown.
            Window?.Dispatcher.Invoke(() => isWindowVisible = Window.Visibility == Visibility.Visible);

            if (!isWindowVisible)
            {
                // An empty sequence shows no balloon but still reaches RunReports with an empty
                // array.
                switch (reportsToAdd.Count())
                {
                    case 1:
                        TrayIcon.ShowBalloonTip(0, StringResources.ReportRunningCaption, StringResources.ViewReportProgressMessage, ToolTipIcon.None);
                        break;

                    case > 1:
                        // The caption is formatted with the report count, for example 3 for three
                        // reports.
                        TrayIcon.ShowBalloonTip(0, string.Format(StringResources.ReportsRunningCaption, reportsToAdd.Count()), StringResources.ViewReportProgressMessage, ToolTipIcon.None);
                        break;
                }
            }
            else if (isWindowVisible)
            {
                ShowWindow();
            }

            // Runs on the window's dispatcher when it exists, otherwise directly on the calling
            // thread.
            if (Window != null)
            {
                Window.Dispatcher.Invoke(() => ViewModel.RunReports(reportsToAdd.ToArray()));
            }
            else
            {
                ViewModel.RunReports(reportsToAdd.ToArray());
            }
        }

        /// <summary>
        /// For each report, runs a blocking conversion on a pool thread, then either routes a
        /// failure back through AddReportsToTrayApplication or shows the report in the options
        /// window.
        /// </summary>
        private void AddReportsToReportOptionsWindow(List<ReportRunViewModel> reportsToAdd)
        {
            TelrirexLogger.Instance.Log();

            foreach (var report in reportsToAdd)
            {
                bool reportExists = false;

                // Reports whose InputPath is already listed in the options window are skipped and,
                // since the queue was already cleared, not kept anywhere.
                Window.ReportOptionsWindow.Dispatcher.Invoke(() => reportExists = Window.ReportOptionsWindow.ViewModel.Reports.Any(r => r.Command.InputPath == report.Command.InputPath));

                if (!reportExists)
                {
                    Task.Run(() =>
                    {
                        var workResult = report.NimbusApplication.ConvertReport(CancellationToken.None, operationTypes: Services.Shared.Models.NimbusConversionOperationTypes.ConversionOnly);

                        if (workResult.Error != null)
                        {
                            // A non-null ExceptionInfo makes the tray path report this run as an
                            // error rather than run it with options.
                            report.ExceptionInfo = workResult.Error.Deserialize();

                            report.NimbusApplication?.Dispose();

                            Window.Dispatcher.Invoke(() => AddReportsToTrayApplication(new ReportRunViewModel[] { report }));
                        }
                        else
                        {
                            bool isOptionsWindowVisible = false;

                            Window.ReportOptionsWindow.Dispatcher.Invoke(() => isOptionsWindowVisible = Window.ReportOptionsWindow.IsVisible);

                            if (!isOptionsWindowVisible)
                            {
                                // When the options window is hidden, ShowWindow is invoked from a
                                // new STA thread, and any exception from that thread goes to
                                // ErrorHandler.ShowError.
                                ThreadUtility.StartSTAThread(() => Window.ReportOptionsWindow.Dispatcher.Invoke(() => Window.ReportOptionsWindow.ShowWindow(new ReportRunViewModel[] { report })), ex =>
                                {
                                    ErrorHandler.ShowError(ex);
                                });
                            }
                            else
                            {
                                Window.ReportOptionsWindow.Dispatcher.Invoke(() => Window.ReportOptionsWindow.AddReports(new ReportRunViewModel[] { report }));
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Tears down in order: error handlers are unhooked, the options dispatcher is shut down,
        /// the window is closed on its dispatcher before that dispatcher is shut down, and the icon
        /// is hidden and disposed. Any exception silently skips the remaining steps.
        /// </summary>
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            TelrirexLogger.Instance.Log();

            TelemetryManager.Instance.Log(new WindowEvent("TrayWindow_ApplicationExit"));

            try
            {
                ViewModel.CleanupExcelProxy();
                Window.Dispatcher.UnhandledException -= WindowDispatcher_UnhandledException;
                Application.ThreadException -= Application_ThreadException;
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

                Window.ReportOptionsWindow?.Dispatcher.InvokeShutdown();
                Window.Dispatcher.Invoke(Window.Close);

                TrayIcon.Visible = false;
                TrayIcon.Dispose();

                Window.Dispatcher.InvokeShutdown();

                TelrirexLogger.Instance.Close();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The exit prompt runs on the window's dispatcher because the ExitWindow is owned by
        /// Window.
        /// </summary>
        private void ApplicationCommand_Exit(object sender, EventArgs e)
        {
            TelrirexLogger.Instance.Log();

            Window.Dispatcher.Invoke(() =>
            {
                if (ViewModel.HasReportsInProgress)
                {
                    var window = new ExitWindow();
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.Owner = Window;

                    var viewModel = new ExitWindowViewModel();
                    window.DataContext = viewModel;

                    window.ShowDialog();

                    // Closing the dialog without confirming leaves DialogResult unset or false,
                    // and the application keeps running.
                    if (window.DialogResult.HasValue && window.DialogResult.Value)
                    {
                        switch (viewModel.ExitResult)
                        {
                            case ExitResult.ExitAndContinueRunningReports:

                                Application.Exit();
                                break;

                            case ExitResult.ExitAndStopAllReports:

                                // Cancels all running reports before exiting.
                                ViewModel.CancelAllCommand.Execute(null);
                                Application.Exit();

                                break;
                        }
                    }
                }
                else
                {
                    Application.Exit();
                }
            });
        }

        private void TrayIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a left click toggles the window; the right button opens the context menu.
            if (e.Button == MouseButtons.Left)
            {
                ToggleWindowVisibility();
            }
        }

        private void TrayIcon_ContextMenuPopup(object sender, EventArgs e)
        {
            bool isWindowVisible = false;

            Window.Dispatcher.Invoke(() => isWindowVisible = Window.IsVisible);

            // Open is enabled only while the window is hidden and Close only while it is visible.
            TrayIcon.ContextMenu.MenuItems[0].Enabled = !isWindowVisible;
            TrayIcon.ContextMenu.MenuItems[1].Enabled = isWindowVisible;
        }

        private void TrayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            ShowWindow();
        }

        private void WindowDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the tray window's dispatcher running after the
            // error is shown.
            e.Handled = true;

            ErrorHandler.ShowError(e.Exception);
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ErrorHandler.ShowError(e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            TelrirexLogger.Instance.Log(ex);

            // ShowNextError is set before Handle so that this error is shown.
            ErrorHandler.ShowNextError = true;
            ErrorHandler.Handle(ex);
        }

        /// <summary>
        /// Copies and clears the queue under the lock, then hands reports on outside it, so the
        /// pipe callback is never blocked during conversion or balloon display.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            var reportsWithOptions = new List<ReportRunViewModel>();
            var reportsWithoutOptions = new List<ReportRunViewModel>();

            lock (Lock)
            {
                foreach (var report in Reports)
                {
                    // A report with an ExceptionInfo goes to the tray path even when it has
                    // options.
                    if (report.Options.Any() && report.ExceptionInfo == null)
                    {
                        reportsWithOptions.Add(report);
                    }
                    else
                    {
                        reportsWithoutOptions.Add(report);
                    }
                }

                Reports.Clear();
            }

            if (reportsWithoutOptions.Any())
            {
                AddReportsToTrayApplication(reportsWithoutOptions);
            }

            if (reportsWithOptions.Any())
            {
                AddReportsToReportOptionsWindow(reportsWithOptions);
            }
        }

        #endregion
    }
}
