/*
 * Runs a scheduler window as its own process, started with two arguments: a pipe name (args[0])
 * and the name of an event wait handle (args[1]). Main sets the thread culture so date and time
 * patterns follow the operating system, then starts logging. It starts a background task that
 * waits on the named event and then quits Excel and shuts the window down, connects the pipe
 * client, shows the window and runs the WPF dispatcher loop until shutdown. The pipe answers the
 * active workbook name and carries the close notice, while a lazily created hidden Excel instance
 * opens workbooks to read their named ranges. ProcessClosed tells Main whether the shutdown came
 * from the event or from the window closing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using TalbeTia;
using TalbeTia.UI;
using Telrirex.Data;
using Telrirex.Excel;
using Telrirex.Scheduler.Interop.V1;
using Telrirex.Scheduler.ViewModels;
using Telrirex.Services.Shared.Requests;
using GartaDex;
using GartaDex.Networking;
using GartaDex.Resources;
using Application = System.Windows.Forms.Application;

namespace Telrirex.Scheduler
{
    class Program
    {
        #region Properties and Fields

        /// <summary>
        /// Backing field for the lazily created Excel instance; null means none has been started
        /// yet or QuitExcel has discarded it.
        /// </summary>
        private static ExcelApplication myExcelApplication;

        private static ScheduledTaskWindow SchedulerWindow { get; set; }
        /// <summary>
        /// Set by CloseWindow when the event caused the shutdown, so Main does not signal that
        /// event again after the dispatcher loop ends.
        /// </summary>
        private static bool ProcessClosed { get; set; }
        /// <summary>
        /// The named event opened from args[1]; the background task blocks on it, and Main sets it
        /// on exit when the window closed by itself.
        /// </summary>
        private static EventWaitHandle SchedulerProcessWaitHandle { get; set; }

        /// <summary>
        /// Stays null if construction fails; GetActiveWorkbookName and SendCloseEvent catch and log
        /// any failure, so pipe problems never stop the window.
        /// </summary>
        private static PipeClient Client { get; set; }

        /// <summary>
        /// The first read creates Excel with alerts, interactivity, screen updating, link-update
        /// dialogs, commands and events turned off, then adds a blank workbook. Later reads return
        /// the same instance until QuitExcel clears the field.
        /// </summary>
        private static ExcelApplication ExcelApplication
        {
            get
            {
                if (myExcelApplication == null)
                {
                    myExcelApplication = new ExcelApplication();
                    myExcelApplication.DisableAlerts();
                    myExcelApplication.DisableInteractivity();
                    myExcelApplication.DisableScreenUpdating();
                    myExcelApplication.DisableUpdateLinkDialog();
                    myExcelApplication.DisableCommands();
                    myExcelApplication.DisableEvents();
                    myExcelApplication.AddWorkbook();
                }

                return myExcelApplication;
            }
        }

        /// <summary>
        /// The thread's date and time format captured at startup, before the culture is replaced,
        /// so ScheduledTaskWindow_Closed can put its patterns back.
        /// </summary>
        private static DateTimeFormatInfo CurrentDateTimeFormat { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// Needs exactly two arguments; any other count shows an error and returns without opening
        /// the window. STA is required for the WPF window and for COM calls into Excel.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
            // Telemetry hook: every exception passed to ErrorHandler is recorded by type name,
            // except EmptyFilterException and NullReferenceException, with a flag for whether it
            // is a BelroTiaException.
            ErrorHandler.SendAnalyticsEvent = (exception) =>
            {
                if (!(exception is EmptyFilterException) &&
                    !(exception is NullReferenceException))
                {
                    ExcelAddInTelemetryManager.Instance.RecordException(exception.GetType().FullName,
                        ExcelAddInTelemetryManager.Instance.RunId,
                        exception is BelroTiaException);
                }
            };

            if (args.Length == 2) // SchedulerProcessWait handle and pipe server name
            {
                ProductManager.Instance.Initialize(EditionType.Professional);

                // Setup the Thread.CurrentThread.Culture
                try
                {
                    // Captured before the culture changes below, or the restore on close would
                    // copy back the altered patterns.
                    CurrentDateTimeFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat;

                    ThreadUtility.SetThreadUICulture(JetSettings.Instance.GetUICulture());
                    // A clone of the settings-chosen UI culture, so its DateTimeFormat can be
                    // edited. The language follows settings, but short and long date and time
                    // patterns and both separators come from the operating system culture.
                    CultureInfo currentThreadCulture = ThreadUtility.GetThreadUICulture(JetSettings.Instance.GetUICulture()).Clone() as CultureInfo;
                    DateTimeFormatInfo operatingSystemDateTimeFormat = EnvironmentUtility.CurrentOSCulture.DateTimeFormat;

                    currentThreadCulture.DateTimeFormat.ShortDatePattern = operatingSystemDateTimeFormat.ShortDatePattern;
                    currentThreadCulture.DateTimeFormat.ShortTimePattern = operatingSystemDateTimeFormat.ShortTimePattern;

                    currentThreadCulture.DateTimeFormat.LongDatePattern = operatingSystemDateTimeFormat.LongDatePattern;
                    currentThreadCulture.DateTimeFormat.LongTimePattern = operatingSystemDateTimeFormat.LongTimePattern;

                    currentThreadCulture.DateTimeFormat.DateSeparator = operatingSystemDateTimeFormat.DateSeparator;
                    currentThreadCulture.DateTimeFormat.TimeSeparator = operatingSystemDateTimeFormat.TimeSeparator;

                    Thread.CurrentThread.CurrentCulture = currentThreadCulture;
                    Thread.CurrentThread.CurrentUICulture = currentThreadCulture;
                }
                catch (Exception exception)
                {
                    // A culture failure is only shown; startup goes on with whatever culture the
                    // thread has.
                    ErrorHandler.ShowError(exception);
                }

                InitErrorLog();

                // If the named event exists, this task blocks until it is signaled, then quits
                // Excel and shuts the window down from this pool thread. If it does not exist, the
                // task ends at once and SchedulerProcessWaitHandle stays null.
                Task.Factory.StartNew(() =>
                {
                    EventWaitHandle eventWaitHandle;
                    if (EventWaitHandle.TryOpenExisting(args[1], out eventWaitHandle))
                    {
                        SchedulerProcessWaitHandle = eventWaitHandle;
                        SchedulerProcessWaitHandle.WaitOne();
                        QuitExcel();
                        CloseWindow();
                    }
                });

                // A pipe failure is only logged, and the window still opens.
                try
                {
                    Client = new PipeClient(args[0]);
                    Client.Connect();
                }
                catch (Exception ex)
                {
                    JetLogger.Instance.Log(ex);
                }

                // Handlers are attached before Show so dispatcher errors and the close are both
                // caught.
                SchedulerWindow = new ScheduledTaskWindow();
                SchedulerWindow.Dispatcher.UnhandledException += ScheduledTaskWindow_UnhandledException;
                SchedulerWindow.Closed += ScheduledTaskWindow_Closed;
                SchedulerWindow.Show();

                // Blocks this thread until InvokeShutdown is called, either by
                // ScheduledTaskWindow_Closed or by CloseWindow.
                Dispatcher.Run();

                // ProcessClosed is false only when the window closed by itself. In that case the
                // event is signaled; when the event caused the shutdown, it is not signaled back.
                if (!ProcessClosed)
                {
                    SchedulerProcessWaitHandle.Set();
                }
            }
            else
            {
                ErrorHandler.ShowError(new InvalidOperationException(string.Format("Incorrect number of arguments.  Expected 2 arguments; actual was {0} arguments.", args.Length)));
            }
        }

        /// <summary>
        /// Sends a GetActiveWorkbook request and reads one string reply. A null reply, a missing
        /// connection or any pipe error gives an empty string.
        /// </summary>
        public static string GetActiveWorkbookName()
        {
            try
            {
                Client.Write((int)RequestType.GetActiveWorkbook);
                return Client.Read<string>() ?? string.Empty;
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Opens the workbook in the hidden Excel instance and adds its named ranges to
        /// nameFormulas; a missing file leaves the dictionary untouched. The first attempt runs on
        /// the calling thread, and the retry, if any, runs on a pool task.
        /// </summary>
        public static void GetNamedRangeNames(string workbookPath, Dictionary<string, string> nameFormulas, bool runOnSeparateThread = false)
        {
            if (!File.Exists(workbookPath))
            {
                return;
            }

            JetWorkbook workbook = null;
            try
            {
                // Retry path: OpenWorkbook runs on a pool task (with false as its second
                // argument), and this thread waits for it.
                if (runOnSeparateThread)
                {
                    Task<JetWorkbook> task = Task.Factory.StartNew(() =>
                    {
                        return ExcelApplication.OpenWorkbook(workbookPath, false);
                    });

                    task.Wait();
                    workbook = task.Result;

                    // sleep for time for jet ie to be done sending the excel calls to excel and for excel to open the file
                    // if we close before excel is done opening, we end up with an orphaned excel process!
                    Thread.Sleep(5000);   
                }
                else
                {
                    // First attempt, on the calling thread.
                    workbook = ExcelApplication.OpenWorkbook(workbookPath);
                }

                GetWorkbookNames(workbook, nameFormulas);
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);

                // On the first attempt, an error whose message contains this code restarts Excel
                // and retries once. The retry passes true, so a second failure falls to the else
                // branch and cannot recurse again. Any other failure just restarts Excel.
                if (ex.Message.Contains("0x8001010") && !runOnSeparateThread)
                {
                    QuitExcel(true);
                    GetNamedRangeNames(workbookPath, nameFormulas, true); // attempt to see if this fails the second time around.
                }
                else
                {
                    QuitExcel(true);
                }
                
            }
            finally
            {
                // Workbook is still null when opening failed. Close and dispose errors are
                // swallowed so they do not escape from cleanup.
                try
                {

                    workbook?.Close();
                    workbook?.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Adds each named range's value keyed by name. It skips names already in the dictionary,
        /// names whose range is null, names containing PRINT_AREA in any case (such as
        /// Sheet1!Print_Area) and names ending in Print_Titles. Dates go through
        /// DateUtility.DateTimeToString, and other values use the formula string. If reading raises
        /// BelroTiaException, the name is still added with an empty value. Each COM wrapper is
        /// disposed through using.
        /// </summary>
        private static void GetWorkbookNames(JetWorkbook workbook, Dictionary<string, string> nameFormulas)
        {
            using (IJetNamedRangeCollection jetNames = workbook.Names)
            {
                foreach (IJetNamedRange namedRange in jetNames)
                {
                    using (namedRange)
                    {
                        using (IJetRange jetRange = namedRange.Range)
                        {
                            string name = namedRange.Name;
                            if (jetRange != null && !nameFormulas.ContainsKey(name) && !name.ToUpper().Contains("PRINT_AREA") && !name.EndsWith("Print_Titles", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string value = string.Empty;
                                try
                                {
                                    object cellValue = jetRange.Value;
                                    if (cellValue is DateTime)
                                    {
                                        value = DateUtility.DateTimeToString((DateTime)cellValue);
                                    }
                                    else
                                    {
                                        value = jetRange.FormulaString;
                                    }
                                }
                                catch (BelroTiaException ex)
                                {
                                    JetLogger.Instance.Log(ex);
                                }
                                nameFormulas.Add(name, value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Quits the current Excel instance, if any, and clears the field. With restart true, a new
        /// hidden instance is created at once. A COMException is logged rather than thrown.
        /// </summary>
        private static void QuitExcel(bool restart = false)
        {
            try
            {
                if (myExcelApplication != null)
                {
                    myExcelApplication.Quit();
                    // we have to null out the application after quitting otherwise if we attempt
                    // to do another excel operation, it will throw a COM exception as excel.exe
                    // will not be running anymore.
                    myExcelApplication = null;

                    // but regardless, we will restart the Excel Application object so that we can become
                    // the owner of the newly spawned excel process 
                    if (restart)
                    {
                        // The value is discarded; the read exists only to run the getter's
                        // creation and setup.
                        _ = ExcelApplication;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                JetLogger.Instance.Log(ex);
            }
        }

        /// <summary>
        /// Starts the file log only when settings enable it. An init failure is shown with its
        /// reason, and the program continues without the log.
        /// </summary>
        private static void InitErrorLog()
        {
            if (JetSettings.Instance.LoggingEnabled)
            {
                try
                {
                    JetLogger.Instance.Init(JetSettings.Instance.LogFilePath, true, EnvironmentUtility.Build);
                    JetLogger.Instance.Log(() => "Jet Scheduler Logging initialized.");
                }
                catch (Exception ex)
                {
                    ErrorHandler.ShowError(new BelroTiaException(string.Format(StringResources.InitLogFileFailedMessage, Environment.NewLine, ex.GetErrorMessage()), ex));
                }
            }
        }

        /// <summary>
        /// Runs on the background task after the event fires. It marks ProcessClosed and detaches
        /// the window handlers, so the Closed handler's culture restore, Excel quit and close
        /// notice do not run. It then shuts down the window's dispatcher, which ends Dispatcher.Run
        /// in Main. Errors are swallowed, and the WinForms Application.Exit runs regardless.
        /// </summary>
        private static void CloseWindow()
        {
            try
            {
                if (SchedulerWindow != null)
                {
                    ProcessClosed = true;
                    SchedulerWindow.Closed -= ScheduledTaskWindow_Closed;
                    SchedulerWindow.Dispatcher.UnhandledException -= ScheduledTaskWindow_UnhandledException;
                    SchedulerWindow.Dispatcher.InvokeShutdown();
                }
            }
            catch { }

            Application.Exit();
        }

        /// <summary>
        /// Tells the pipe peer that the scheduler is closing; failures are logged only.
        /// </summary>
        private static void SendCloseEvent()
        {
            try
            {
                Client.Write((int)RequestType.CloseScheduler);
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
            }
        }

        /// <summary>
        /// Marking the exception handled keeps the dispatcher loop, and so the window, running
        /// after the error is shown.
        /// </summary>
        private static void ScheduledTaskWindow_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            ErrorHandler.ShowError(e.Exception);
        }

        /// <summary>
        /// Last-chance handler; a thrown object that is not an Exception is ignored.
        /// </summary>
        private static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                ErrorHandler.ShowError(exception);
            }
        }

        /// <summary>
        /// On a user close, puts the captured date and time patterns back on both current cultures,
        /// quits Excel and sends the close notice. It then unhooks the handlers and stops the
        /// dispatcher so Main resumes after Dispatcher.Run. ProcessClosed stays false on this path,
        /// so Main then signals the event.
        /// </summary>
        private static void ScheduledTaskWindow_Closed(object sender, EventArgs e)
        {
            ScheduledTaskWindow window = sender as ScheduledTaskWindow;

            if (window != null)
            {
                Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern = CurrentDateTimeFormat.ShortDatePattern;
                Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern = CurrentDateTimeFormat.ShortTimePattern;

                Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern = CurrentDateTimeFormat.LongDatePattern;
                Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern = CurrentDateTimeFormat.LongTimePattern;

                Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator = CurrentDateTimeFormat.DateSeparator;
                Thread.CurrentThread.CurrentCulture.DateTimeFormat.TimeSeparator = CurrentDateTimeFormat.TimeSeparator;

                Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern = CurrentDateTimeFormat.ShortDatePattern;
                Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortTimePattern = CurrentDateTimeFormat.ShortTimePattern;

                Thread.CurrentThread.CurrentUICulture.DateTimeFormat.LongDatePattern = CurrentDateTimeFormat.LongDatePattern;
                Thread.CurrentThread.CurrentUICulture.DateTimeFormat.LongTimePattern = CurrentDateTimeFormat.LongTimePattern;

                Thread.CurrentThread.CurrentUICulture.DateTimeFormat.DateSeparator = CurrentDateTimeFormat.DateSeparator;
                Thread.CurrentThread.CurrentUICulture.DateTimeFormat.TimeSeparator = CurrentDateTimeFormat.TimeSeparator;

                QuitExcel();
                SendCloseEvent();

                window.Closed -= ScheduledTaskWindow_Closed;
                window.Dispatcher.UnhandledException -= ScheduledTaskWindow_UnhandledException;
                window.Dispatcher.InvokeShutdown();
                AppDomain.CurrentDomain.UnhandledException -= AppDomain_UnhandledException;
            }
        }

        #endregion
    }
}
