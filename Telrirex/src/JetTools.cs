/*
 * Coordinates the add-in's tool windows and dialogs inside Excel through one lazily created
 * instance. The Browser, Snippets, Financials, report options editor and function editor windows
 * are modeless. Each is built inside ThreadUtility.StartUIThread, kept in a property, and torn
 * down by a matching Close method. That method clears the property, unhooks handlers, closes the
 * window through its own Dispatcher and shuts that dispatcher down; each window's Closed handler
 * routes back into the same Close method. Modal dialogs run inline with ShowDialog and attach the
 * shared WPF unhandled-exception handler only while they are open. Excel workbook events close or
 * re-own the windows, and SheetChanged completes a function or snippet drop that was prepared
 * earlier. A flag raised by data source property changes decides whether default data sources are
 * saved before a reset or on disposal.
 */
namespace Telrirex
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Interop;
    using ExcelDna.Integration;
    using Telrirex.Browser.TopHat.Views;
    using TalbeTia;
    using TalbeTia.UI;
    using TalbeTia.UI.Windows;
    using Telrirex.Data;
    using Telrirex.Data.Shared;
    using Telrirex.Data.Shared.Cubes;
    using Telrirex.Data.Shared.Nav;
    using Telrirex.DataSourceSettings.ViewModels;
    using Telrirex.DataSourceSettings.Views;
    using Telrirex.Drilldown;
    using Telrirex.Drilldown.Forms;
    using Telrirex.DynamicWebServices;
    using Telrirex.Excel;
    using Telrirex.Excel.Shared.Models;
    using Telrirex.Framework;
    using Telrirex.Framework.ViewModels;
    using Telrirex.Framework.Views;
    using Telrirex.FastFinancials.ViewModels;
    using Telrirex.FastFinancials.Views;
    using Telrirex.Functions;
    using Telrirex.Jfx.ViewModels;
    using Telrirex.Jfx.Views;
    using Telrirex.Licensing;
    using Telrirex.Licensing.Shared;
    using Telrirex.Licensing.ViewModels;
    using Telrirex.Licensing.Views;
    using Telrirex.PlatformIntegration;
    using Telrirex.Scheduler;
    using Telrirex.Services.Client;
    using Telrirex.Services.Shared;
    using Telrirex.Services.Shared.Models;
    using Telrirex.Services.Shared.Models.Activation;
    using Telrirex.Settings;
    using Telrirex.Settings.ViewModels;
    using Telrirex.Settings.Views;
    using GartaDex;
    using GartaDex.Networking;
    using GartaDex.Resources;
    using Telrirex.Snippets;
    using Telrirex.Snippets.Views;
    using Telrirex.TableUI.ViewModels;
    using Telrirex.TableUI.Views;
    using Telrirex.Telemetry.Models;
    using Telrirex.WordExport;
    using Telrirex.WordExport.ViewModels;
    using Telrirex.WordExport.Views;
    using LicenseManager = Telrirex.Framework.LicenseManager;

    /// <summary>
    /// Class <c>JetTools</c> is an implementation of Jet Tools.
    /// </summary>
    /// <remarks>
    /// This class is an implementation of Jet Tools. It is responsible for
    /// managing all Jet tools. Operating under the Singleton pattern, 
    /// this class can only be instantiated once, and can be accessed via
    /// the static property <c>Instance</c>.
    /// </remarks>
    /// <example>
    /// Calling methods in this class is straightforward as this class, like 
    /// <c>JetAddIn</c> is instantiated when Jet is loaded. For example,
    /// to open the Browser:
    /// <code>
    /// JetTools.Instance.ShowBrowser();
    /// </code>
    /// and to close it, similarly,
    /// <code>
    /// JetTools.Instance.CloseBrowser();
    /// </code>
    /// </example>
    internal class JetTools
    {
        #region Singleton Management
        /// <summary>
        /// Lazily created singleton. Dispose sets it back to null, so the next read of Instance
        /// builds a new object and its constructor subscribes to the Excel, progress and data
        /// source events again.
        /// </summary>
        private static JetTools myInstance = null;

        /// <summary>
        /// Returns the <c>JetTools</c> singleton instance.
        /// </summary>
        public static JetTools Instance
        {
            get
            {
                // Builds the instance on first read. The constructor hooks Excel workbook and
                // sheet events, so whichever caller reads Instance first also starts those
                // subscriptions.
                return myInstance ?? (myInstance = new JetTools());
            }
        }
        #endregion

        #region Instance Properties
        /// <summary>
        /// A flag to state whether the Jfx window is open or not.
        /// </summary>
        public bool IsJfxOpen => (this.JfxWindow != null);

        /// <summary>
        /// A flag to state whether the report options window is being used to
        /// override report options before running a report.
        /// </summary>
        public bool IsReportRunOptionsOpen { get; private set; } = false;

        /// <summary>
        /// A property to track the snippet that is being dragged.
        /// </summary>
        public Snippet DraggedSnippet { get; set; } = null;

        /// <summary>
        /// A property to hold the <c>BrowserWindow</c> object before it is
        /// opened.
        /// </summary>
        private BrowserWindow BrowserWindow { get; set; } = null;

        /// <summary>
        /// A property that holds the SnippetsWindow (if one is open).
        /// </summary>
        private SnippetsWindow SnippetsWindow { get; set; } = null;

        /// <summary>
        /// A property that holds the <c>FinancialsWindow</c> object.
        /// </summary>
        private FinancialsWindow FinancialsWindow { get; set; } = null;

        /// <summary>
        /// A property to hold the <c>ReportOptionsWindow</c> object.
        /// </summary>
        private ReportOptionsWindow ReportOptionsWindow { get; set; } = null;

        /// <summary>
        /// A property that holds the <c>ReportOptionsViewModel</c>.
        /// </summary>
        private ReportOptionsWindowViewModel ReportOptionsViewModel { get; set; } = null;

        /// <summary>
        /// A flag to indicate whether the <see cref="JfxWindow"/> is being
        /// opened.
        /// </summary>
        private bool JfxIsOpening { get; set; } = false;

        /// <summary>
        /// A property to hold the <c>JfxWindow</c> object before it is opened.
        /// </summary>
        private JfxWindow JfxWindow { get; set; } = null;

        /// <summary>
        /// A flag to let the Browser know when the data source configurations
        /// have been modified.
        /// </summary>
        private bool SaveDataSourcesRequired { get; set; } = false;

        /// <summary>
        /// When the next cell changes occur, the formula will be dropped.
        /// </summary>
        private FunctionDropper FunctionDropper { get; set; } = null;

        /// <summary>
        /// A handle for the Scheduler process.
        /// </summary>
        private EventWaitHandle SchedulerProcessWaitHandle { get; set; } = null;
        #endregion

        #region Instance Constructor
        /// <summary>
        /// Initializes an instance of <c>JetTools</c>.
        /// </summary>
        private JetTools()
        {
            // Turns on visual styles for the Windows Forms dialogs this class shows, such as the
            // user data upload form. The setting only affects controls created after the call, so
            // it runs before any form is built.
            System.Windows.Forms.Application.EnableVisualStyles();

            // Unhandled exceptions on Windows Forms UI threads go to the add-in's exception
            // handler with display enabled. Without this handler they would reach the default
            // Windows Forms exception dialog.
            System.Windows.Forms.Application.ThreadException += this.Application_ThreadException;

            // Runs before any WPF window is created, so every window built later formats
            // data-bound values with the operating system culture.
            this.SetWpfLanguage();

            // Activating another workbook re-owns the Financials and Snippets windows and closes
            // the function and report options editors. Closing a workbook closes every tool
            // window.
            ExcelContext.Instance.Application.WorkbookActivate += this.Application_WorkbookActivate;
            ExcelContext.Instance.Application.WorkbookClosing += this.Application_WorkbookClosing;

            // Saving closes the open editors. Printing either closes them or, on older Office
            // major versions, cancels the print while the function editor is open.
            ExcelContext.Instance.Application.WorkbookBeforeSave += this.Application_WorkbookBeforeSave;
            ExcelContext.Instance.Application.WorkbookBeforePrint += this.Application_WorkbookBeforePrint;

            // Every sheet change is checked against the pending FunctionDropper and
            // DraggedSnippet, which is how a drag-and-drop started in a tool window gets written
            // into cells.
            ExcelContext.Instance.Application.SheetChanged += this.Application_SheetChanged;

            // When a progress run ends, data source connections may be closed (see
            // ProgressManager_ProgressCompleted).
            ProgressManager.Instance.ProgressCompleted += this.ProgressManager_ProgressCompleted;

            // Any property change on a configured data source sets SaveDataSourcesRequired. Only
            // the sources that exist now are hooked here; ShowDataSourceSettings hooks the current
            // list again after its dialog.
            JetDataSourceSettings.DataSources.ForEach(ds =>
            {
                ds.PropertyChanged += this.DataSource_PropertyChanged;
            });
        }
        #endregion

        #region Instance Public Methods
        /// <summary>
        /// Open the BelroTia Financials or Express Unlock More Features link.
        /// </summary>
        public void OpenUnlockMoreFeaturesLink()
        {
            // The cast picks the Func<object> overload of Log, because another overload takes an
            // Exception and a bare null would be ambiguous. Many user-started actions in this
            // class begin with this call.
            JetLogger.Instance.Log((Func<object>)null);
            // Hands the web address to Process.Start, so the system's default handler opens it.
            System.Diagnostics.Process.Start("https://go.belrotia.com/basicsunlockfeatures");
        }

        /// <summary>
        /// Open the Jet Hub Uri specified in TalbeTia.JetSettings
        /// </summary>
        public void OpenJetHubUrl() { System.Diagnostics.Process.Start(TalbeTia.JetSettings.Instance.JetHubUri); }

        /// <summary>
        /// Open the Access ReportCenter URL
        /// </summary>
        public void OpenAccessReportsCenter()
        {
            // The address comes from PlatformIntegrationService at call time, so a change in that
            // service's setting is picked up on the next click.
            System.Diagnostics.Process.Start(PlatformIntegrationService.Instance.AccessReportCenterURL);
        }

        /// <summary>
        /// Open the BelroTia Online Data Source URL
        /// </summary>
        public void OpenBelroTiaOnlineDataSourceUrl() { System.Diagnostics.Process.Start(PlatformIntegrationService.Instance.BelroTiaOnlineDataSourceUrl); }

        /// <summary>
        /// Show the Browser window.
        /// </summary>
        /// <remarks>
        /// This method opens a window that will act as a user's private 
        /// browser. The browser will open with a single tab showing the Local tree, 
        /// which when expanded will display a list of all tables available in the
        /// user's local BelroTia database. Also in the Browser are two additional 
        /// tabs that are accessible by a dropdown at the top left of the
        /// window. These other tabs are the Server and Favorites tabs. The
        /// Server tab will show all the tables and fields available on the
        /// server that is set up as the user's default connection, while the 
        /// Favorites tab will allow a user to see which tables they have tagged
        /// as a "Favorite".
        /// </remarks>
        /// <example>
        /// This methods is called via a user clicking of the "Browser" button in
        /// the BelroTia Tools ribbon. There are no direct code path 
        /// invocations of this method.
        /// </example>
        public void ShowBrowser()
        {
            // Logs the action before the edition check, so the call is recorded even if it is
            // rejected.
            JetLogger.Instance.Log((Func<object>)null);

            // Both the real Financials edition and the simulated one reject the Browser. The
            // exception goes back to the ribbon caller.
            if (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials) { throw new InvalidOperationException("The Browser is not allowed in BelroTia Express or BelroTia Financials."); }

            // Only one Browser window is kept. A second call makes the existing window visible and
            // activates it instead of building another.
            if (this.BrowserWindow == null)
            {
                // The window is built inside ThreadUtility.StartUIThread. Its Dispatcher belongs
                // to that thread, so every later call to the window goes through
                // BrowserWindow.Dispatcher and closing must shut that dispatcher down.
                ThreadUtility.StartUIThread(() =>
                {
                    try
                    {
                        this.BrowserWindow = new BrowserWindow();
                        // The handler is attached to this window's dispatcher, so an exception on
                        // the Browser thread is logged and shown instead of ending that thread.
                        this.BrowserWindow.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                        // Closed routes to CloseBrowser. IsVisibleChanged saves data sources and
                        // brings Excel forward whenever the Browser is hidden rather than closed.
                        this.BrowserWindow.Closed += this.BrowserWindow_Closed;
                        this.BrowserWindow.IsVisibleChanged += this.BrowserWindow_IsVisibleChanged;

                        this.BrowserWindow.Show();
                        return true;
                    }
                    catch (Exception e)
                    {
                        // On a failed open, the error is logged and the ribbon is re-enabled
                        // before the exception is rethrown, so the user is not left with a
                        // disabled ribbon.
                        JetLogger.Instance.Log(e);
                        JetAddIn.Instance.EnableExcelRibbon();

                        throw;
                    }
                    finally
                    {
                        // Excel enters a busy state when the BrowserWindow
                        // opens.
                        ExcelContext.Instance.Application.RestoreInteractivity();
                    }
                });
            }
            else
            {
                // The window may only be hidden (see BrowserWindow_IsVisibleChanged). Visibility
                // is therefore restored first and Activate is called in a second dispatcher call,
                // each on the Browser's own thread.
                this.BrowserWindow.Dispatcher.Invoke(() => { this.BrowserWindow.Visibility = Visibility.Visible; });
                this.BrowserWindow.Dispatcher.Invoke(this.BrowserWindow.Activate);
            }
        }

        /// <summary>
        /// Closes and disposes of the Browser window.
        /// </summary>
        public void CloseBrowser(bool shutdownBrowser = false)
        {
            // Only the shutdown path clears the field, detaches handlers, ends the window's
            // dispatcher thread and saves favorites. The default path only posts Close to the
            // window's dispatcher and waits for it.
            if (shutdownBrowser == true && this.BrowserWindow != null)
            {
                // The window is copied to a local and the field is cleared before closing, so
                // anything that checks BrowserWindow while the close runs sees no window.
                var browserWindow = this.BrowserWindow;
                this.BrowserWindow = null;
                // Closed is unhooked before Close runs, so BrowserWindow_Closed does not call back
                // into CloseBrowser during this shutdown.
                browserWindow.Closed -= this.BrowserWindow_Closed;
                browserWindow.IsVisibleChanged -= this.BrowserWindow_IsVisibleChanged;

                var dispatcher = browserWindow.Dispatcher;

                dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                // WPF windows can only be touched from their own thread. The Close is queued on
                // the window's dispatcher and Wait blocks the caller until it has run.
                dispatcher.BeginInvoke((Action)browserWindow.Close).Wait();
                // InvokeShutdown ends the window thread's message loop. After this the dispatcher
                // accepts no more work, which is why the field was cleared first.
                dispatcher.InvokeShutdown();

                // Favorites are written after the window is gone, so edits made in the Browser up
                // to the close are included.
                JetDataSourceSettings.DataSources.SaveFavorites();
            }
            else
            {
                // When BrowserWindow is null, the ?. skips the whole call, including building the
                // Close delegate from the null window.
                this.BrowserWindow?.Dispatcher.BeginInvoke((Action)this.BrowserWindow.Close).Wait();
            }
        }

        /// <summary>
        /// Setup the dropping of a JetFunction into a cell.
        /// </summary>
        /// <param name="function">The function to drop.</param>
        public void SetupDropFunction(JetFunction function)
        {
            // Prepares a drop that finishes later: the next sheet change on the captured active
            // cell runs it through Application_SheetChanged and DropFunction.
            JetLogger.Instance.Log((Func<object>)null);

            // Opens the function's data source and company to look up the table. A table that is
            // absent from the schema counts as having no primary key.
            bool tableHasPrimaryKey = this.DropTableHasPrimaryKey(function);

            // The negated key test is passed on, so a table without a primary key gives true. A
            // new dropper replaces any pending one, and DropFunction clears it after a single
            // Drop, whether or not the drop succeeded.
            this.FunctionDropper = new FunctionDropper(ExcelContext.Instance.Evaluator,
                ExcelContext.Instance.Application.ActiveCell,
                function.QueryInfo,
                function.ReplicatorInfo,
                function.DataSourceName,
                function.CompanyName,
                !tableHasPrimaryKey,
                function.LookupHeaders);
        }

        /// <summary>
        /// Show the Snippets window.
        /// </summary>
        public void ShowSnippets()
        {
            // Snippets are rejected for the Express and Financials editions, whether real or
            // simulated.
            if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials) { throw new InvalidOperationException("Snippets are not allowed in BelroTia Express or BelroTia Financials."); }

            // As with the Browser, one window is kept. Later calls make it visible and activate it
            // on its own dispatcher.
            if (this.SnippetsWindow == null)
            {
                ThreadUtility.StartUIThread(() =>
                {
                    try
                    {
                        // SetDraggedSnippet is handed to the window so a drag can record its
                        // snippet. When a sheet change hits that snippet's DropRange,
                        // Application_SheetChanged calls DropSnippet.
                        this.SnippetsWindow = new SnippetsWindow(this.SetDraggedSnippet);
                        // Exceptions on the Snippets thread are logged and shown instead of ending
                        // that thread.
                        this.SnippetsWindow.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                        this.SnippetsWindow.Closed += this.SnippetsWindow_Closed;
                        this.SnippetsWindow.Show();
                        return true;
                    }
                    catch (Exception e)
                    {
                        // On a failed open, the error is logged and the ribbon is re-enabled
                        // before rethrowing, the same as for the Browser.
                        JetLogger.Instance.Log(e);
                        JetAddIn.Instance.EnableExcelRibbon();

                        throw;
                    }
                    finally
                    {
                        // Excel enters a busy state when the SnippetsWindow
                        // opens.
                        ExcelContext.Instance.Application.RestoreInteractivity();
                    }
                });
            }
            else
            {
                // Visibility is restored before activation, in case the window was only hidden.
                this.SnippetsWindow.Dispatcher.Invoke(() => { this.SnippetsWindow.Visibility = Visibility.Visible; });
                this.SnippetsWindow.Dispatcher.Invoke(this.SnippetsWindow.Activate);
            }
        }

        /// <summary>
        /// Close the Snippets window.
        /// </summary>
        public void CloseSnippets()
        {
            // Returns at once when no window is open, so workbook events and ResetDataSources can
            // call this without checking first.
            if (this.SnippetsWindow == null) { return; }

            var snippetsWindow = this.SnippetsWindow;
            this.SnippetsWindow = null;
            // The field is cleared and Closed is unhooked before closing, so SnippetsWindow_Closed
            // does not call back into this method while the window closes.
            snippetsWindow.Closed -= this.SnippetsWindow_Closed;

            var dispatcher = snippetsWindow.Dispatcher;
            dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
            // Close runs on the window's own thread and the caller waits for it. The dispatcher is
            // then shut down so the window thread can end.
            dispatcher.BeginInvoke((Action)snippetsWindow.Close).Wait();
            dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Show the Financials worksheet.
        /// </summary>
        public void ShowFinancials()
        {
            // Unlike the Browser, an existing Financials window is only activated, with no change
            // to its visibility.
            if (this.FinancialsWindow == null)
            {
                // The ribbon stays disabled and the wait cursor stays on until the view model
                // calls FinancialsWindowLoaded, which restores both.
                JetAddIn.Instance.DisableExcelRibbon();
                ExcelContext.Instance.Application.SetWaitCursor();
                ThreadUtility.StartUIThread(() =>
                {
                    // FinancialsWindowLoaded is the callback that ends the busy state set just
                    // above.
                    var viewModel = new FinancialsViewModel(this.FinancialsWindowLoaded);
                    // SetDraggedSnippet lets the Financials window start snippet drags that
                    // DropSnippet completes.
                    this.FinancialsWindow = new FinancialsWindow(viewModel, this.SetDraggedSnippet);
                    this.FinancialsWindow.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                    this.FinancialsWindow.Closed += this.Financials_Closed;
                    this.FinancialsWindow.Show();
                    return true;
                });
            }
            else
            {
                // Activate runs on the Financials window's own thread.
                this.FinancialsWindow.Dispatcher.Invoke(this.FinancialsWindow.Activate);
            }
        }

        /// <summary>
        /// Close the Financials worksheet.
        /// </summary>
        public void CloseFinancials()
        {
            // Safe to call with no window open. The field is cleared and Closed is unhooked first,
            // so Financials_Closed does not call back into this method.
            if (this.FinancialsWindow != null)
            {
                var financialsWindow = this.FinancialsWindow;
                this.FinancialsWindow = null;
                financialsWindow.Closed -= this.Financials_Closed;

                var dispatcher = financialsWindow.Dispatcher;
                dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                // The caller blocks until Close has run on the window thread, then that dispatcher
                // is shut down.
                dispatcher.BeginInvoke((Action)financialsWindow.Close).Wait();
                dispatcher.InvokeShutdown();
                // Data sources are saved after the window is gone, so account or company changes
                // made while it was open are stored.
                JetDataSourceSettings.DataSources.Save();
            }
        }

        /// <summary>
        /// Clears the selected accounts in the Financials window.
        /// </summary>
        public void ClearSelectedFinancialsAccounts()
        {
            // Starts with a do-nothing delegate because binding DeselectAllAccounts needs a
            // non-null window. When a window exists, the real method runs on that window's own
            // thread.
            var action = new Action(() => { });
            if (this.FinancialsWindow != null) { action = new Action(this.FinancialsWindow.DeselectAllAccounts); }

            this.FinancialsWindow?.Dispatcher?.Invoke(action);
        }
        /// <summary>
        /// Show the JFX report options editor
        /// </summary>
        public void ShowReportOptionsEditor()
        {
            // Opens the report options window in editor mode, as a modeless window on its own UI
            // thread. The ribbon stays disabled until CloseReportOptions or
            // ReportOptionsWindow_Closed re-enables it.
            JetLogger.Instance.Log((Func<object>)null);
            JetAddIn.Instance.DisableExcelRibbon();

            ThreadUtility.StartUIThread(() =>
            {
                // A new window is created on every call and replaces the stored one. The view
                // model is kept too, so CloseReportOptions can call HandleClosing on it.
                this.ReportOptionsWindow = new ReportOptionsWindow();
                this.ReportOptionsWindow.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                this.ReportOptionsViewModel = new ReportOptionsWindowViewModel(ReportOptionMode.Editor);
                this.ReportOptionsWindow.DataContext = this.ReportOptionsViewModel;
                // ReportOptionsWindow_Closed disposes the view model, shuts down this window's
                // dispatcher, clears the field and re-enables the ribbon.
                this.ReportOptionsWindow.Closed += this.ReportOptionsWindow_Closed;
                this.ReportOptionsWindow.Show();
                return true;
            });
        }

        /// <summary>
        /// Shows the report options dialog window.
        /// </summary>
        /// <param name="canceled">
        /// True if the dialog is canceled, otherwise false.
        /// </param>
        public void ShowReportOptions(out bool canceled)
        {
            // Unlike the editor, this modal dialog is built on the calling thread and blocks it
            // until the user finishes.
            JetLogger.Instance.Log((Func<object>)null);
            // Public flag that other code can read while the dialog is up. The finally block
            // resets it even if the dialog throws.
            this.IsReportRunOptionsOpen = true;
            // Screen updating is turned on so Excel repaints behind the dialog.
            // RestoreScreenUpdating in the finally block returns it to its previous state.
            ExcelContext.Instance.Application.EnableScreenUpdating();
            var window = new ReportOptionsWindow();

            // While the dialog is open progress notification is not allowed.
            try
            {
                // Progress notifications are off while the dialog is open and come back on in the
                // finally block.
                ProgressManager.Instance.Enabled = false;
                window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                // The user-mode view model is disposed as soon as the dialog closes, before the
                // finally block runs.
                using (var model = new ReportOptionsWindowViewModel(ReportOptionMode.User))
                {
                    window.DataContext = model;
                    var dialogResult = window.ShowDialog();
                    // Only an explicit true result counts as accepted. A false result, or a null
                    // one from closing without a result, sets canceled to true.
                    canceled = !(dialogResult == true);
                }
            }
            finally
            {
                // The handler is detached in the finally block, so an exception thrown by the
                // dialog still leaves no handler behind.
                window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                this.IsReportRunOptionsOpen = false;
                ProgressManager.Instance.Enabled = true;
                ExcelContext.Instance.Application.RestoreScreenUpdating();
            }
        }

        /// <summary>
        /// Close the report options dialog window.
        /// </summary>
        public void CloseReportOptions()
        {
            // Lets the view model finish first, then closes the window on its own thread. Close
            // raises Closed, and ReportOptionsWindow_Closed then disposes the view model, shuts
            // down the dispatcher and clears the field.
            if (this.ReportOptionsWindow != null)
            {
                this.ReportOptionsViewModel.HandleClosing();
                this.ReportOptionsWindow.Dispatcher.BeginInvoke((Action)this.ReportOptionsWindow.Close).Wait();
                // Re-enables the ribbon that ShowReportOptionsEditor disabled.
                JetAddIn.Instance.EnableExcelRibbon();
            }
        }

        /// <summary>
        /// Show the Jfx window.
        /// </summary>
        /// <param name="startType">The function to start with.</param>
        public void ShowJfx(JetFunctionNames startType)
        {
            // Opens the function editor. When the editor is already open, or still opening, only
            // the last-used function and the protection check below take effect.
            JetLogger.Instance.Log((Func<object>)null);
            // The start type becomes the last-used function even when no window is opened.
            JetAddIn.Instance.LastUsedFunction = startType;

            // Runs before any state changes, so if it throws, nothing has been disabled and
            // JfxIsOpening stays false.
            ExcelContext.Instance.CheckReportProtection();

            // JfxIsOpening covers the gap between starting the open and assigning JfxWindow on the
            // UI thread, so a second call in that gap does nothing.
            if (this.JfxWindow == null && this.JfxIsOpening == false)
            {
                this.JfxIsOpening = true;
                // The ribbon and Excel interactivity are turned off here. They are turned back on
                // on failure, when the window opens (interactivity), and in Jfx_Closed.
                JetAddIn.Instance.DisableExcelRibbon();
                ExcelContext.Instance.Application.DisableInteractivity();
                // The active cell is read on the calling thread before the switch to the UI
                // thread. The lambda then uses it for the view model and to read an existing
                // formula.
                var activeCell = ExcelContext.Instance.Application.ActiveCell;

                try
                {
                    ThreadUtility.StartUIThread(() =>
                    {
                        try
                        {
                            // Closes any window that is still stored. CloseJfx returns at once
                            // when JfxWindow is null.
                            this.CloseJfx();

                            var viewModel = new JfxViewModel(activeCell);

                            int functionStartIndex, functionEndIndex;
                            // If the cell's formula holds a recognized function, the editor opens
                            // on it along with its start and end positions in the formula.
                            // Otherwise a default view model for startType is used, and both
                            // positions stay 0.
                            var function = this.GetExistingFunction(activeCell, out functionStartIndex, out functionEndIndex) ?? this.GetInitialFunction(startType);
                            viewModel.SetMainFunction(function);

                            // the NFreplicator may default to NF due to required dimension specification in other queries when the query type was not specified
                            // Hence close all data sources now so that we are setup to read the start query from a fresh instance
                            DataSourceManager.Instance.CloseAll();

                            // The start and end positions found in the formula go to the window;
                            // both are 0 when the cell had no recognized function.
                            this.JfxWindow = new JfxWindow(functionStartIndex, functionEndIndex);
                            // From here JfxWindow itself blocks a second open, so the opening flag
                            // can be cleared.
                            this.JfxIsOpening = false;
                            this.JfxWindow.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                            // Jfx_Closed runs when the user closes the editor. CloseJfx clears the
                            // field before closing, so that handler finds nothing left to close.
                            this.JfxWindow.Closed += this.Jfx_Closed;

                            this.JfxWindow.DataContext = viewModel;
                            this.JfxWindow.Show();
                            return true;
                        }
                        catch (Exception e)
                        {
                            // A failure on the UI thread is logged, the opening flag is cleared
                            // and the ribbon is re-enabled before rethrowing, so a later ShowJfx
                            // call can try again.
                            JetLogger.Instance.Log(e);
                            this.JfxIsOpening = false;
                            JetAddIn.Instance.EnableExcelRibbon();

                            throw;
                        }
                        finally
                        {
                            // Excel enters a busy state when the JfxWindow opens.
                            ExcelContext.Instance.Application.RestoreInteractivity();
                        }
                    });
                }
                catch (Exception e)
                {
                    // Does the same cleanup for an exception that reaches the caller from
                    // StartUIThread itself.
                    JetLogger.Instance.Log(e);
                    this.JfxIsOpening = false;
                    JetAddIn.Instance.EnableExcelRibbon();

                    throw;
                }
            }
        }

        /// <summary>
        /// Close the Jfx window.
        /// </summary>
        public void CloseJfx()
        {
            // Returns at once when no editor is open, so workbook events and Dispose can call it
            // freely.
            if (this.JfxWindow != null)
            {
                JetLogger.Instance.Log((Func<object>)null);
                var jfxWindow = this.JfxWindow;
                // The function shown in the window becomes the last-used function before the
                // window is released.
                JetAddIn.Instance.LastUsedFunction = jfxWindow.FunctionName;
                // Clearing the field before Close makes the Jfx_Closed handler, raised by that
                // Close, see no window. Its own CloseJfx call then returns immediately.
                this.JfxWindow = null;

                // A window the user already closed is no longer visible, so Close is not called on
                // it a second time.
                if (jfxWindow.IsVisible)
                {
                    jfxWindow.Dispatcher.Invoke(jfxWindow.Close);
                }

                // The dispatcher is shut down whether or not the window was visible, so the
                // editor's thread ends in both cases.
                jfxWindow.Dispatcher.InvokeShutdown();
                JetAddIn.Instance.EnableExcelRibbon();
                // Data sources are saved once the editor is gone.
                JetDataSourceSettings.DataSources.Save();
            }
        }

        /// <summary>
        /// Gets the selected JfxFunction in Excel.
        /// </summary>
        /// <returns>The function that is currently selected.</returns>
        public JetFunctionNames? GetSelectedJfxFunction()
        {
            // Stays null unless the active cell holds a formula that calls NL, GL, NF or NP while
            // the report is in design mode.
            JetFunctionNames? jetFunction = null;

            // The active cell wrapper is disposed when the method ends. If ActiveCell is null, the
            // ?. below leaves formula null and the checks skip.
            using (var activeCell = ExcelContext.Instance.Application.ActiveCell)
            {
                try
                {
                    string formula = activeCell?.FormulaString;
                    // Only design mode and a text starting with "=" are looked at, so values and
                    // results in run mode give null.
                    if (ExcelContext.Instance.InDesignMode && !string.IsNullOrEmpty(formula) && formula.StartsWith("="))
                    {
                        // Walks the tokens in order and stops at the first function-start token
                        // that names one of the four functions. For "=ROUND(NF(...),2)" the ROUND
                        // token matches nothing and the NF token gives NF.
                        var tokenizer = FunctionTokenizer.GetTokenizer(formula);
                        foreach (var token in tokenizer)
                        {
                            if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start)
                            {
                                if (token.Value.IsEquivalentTo("NL")) { jetFunction = JetFunctionNames.NL; }
                                else if (token.Value.IsEquivalentTo("GL")) { jetFunction = JetFunctionNames.GL; }
                                else if (token.Value.IsEquivalentTo("NF")) { jetFunction = JetFunctionNames.NF; }
                                else if (token.Value.IsEquivalentTo("NP")) { jetFunction = JetFunctionNames.NP; }

                                if (jetFunction != null)
                                {
                                    // This break leaves the token loop as soon as a match is set,
                                    // so an outer function wins over any inner ones.
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Tokenizer or cell errors are passed on with display off, and the method
                    // still returns whatever was found before the error.
                    JetAddIn.Instance.HandleException(ex, false);
                }
            }

            return jetFunction;
        }

        /// <summary>
        /// Shows the designer for the BelroTia Scheduler.
        /// </summary>
        public void ShowScheduler()
        {
            // Starts the Scheduler process, or brings an already running one to the front. A new
            // process gets two generated names: one for a pipe the add-in serves, and one for an
            // event that ends the wait for the process.
            JetLogger.Instance.Log((Func<object>)null);

            // The Scheduler is rejected for the Financials edition, whether real or simulated.
            if (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials) { throw new InvalidOperationException("The Jet Scheduler is not allowed in BelroTia Express or BelroTia Financials."); }

            // Only Scheduler processes in the current logon session count, so another user's
            // instance on the same machine is not reused.
            int currentSessionId = Process.GetCurrentProcess().SessionId;
            var processes = Process.GetProcessesByName("Telrirex.Scheduler").Where(p => p.SessionId == currentSessionId).ToArray();
            if (processes.Length > 0)
            {
                // With several matches, the first process returned gets the foreground.
                WinApi.SetForegroundWindow(processes[0].MainWindowHandle);
            }
            else
            {
                // Clean up any handles laying around.
                if (this.SchedulerProcessWaitHandle != null)
                {
                    // A leftover event from an earlier launch is closed and cleared before new
                    // names are made.
                    this.SchedulerProcessWaitHandle.Close();
                    this.SchedulerProcessWaitHandle = null;
                }
                // Fresh GUID strings give names that do not clash with earlier launches or other
                // sessions.
                var pipeServerId = Guid.NewGuid().ToString();
                var waitHandleId = Guid.NewGuid().ToString();

                // Setup the Pipe Server.
                var pipeServerThread = new Thread(() => this.RunSchedulerPipeServer(pipeServerId));
                // The pipe server runs on its own thread because WaitForConnection blocks until
                // the Scheduler connects.
                pipeServerThread.Start();

                // Setup the Wait Handle.
                this.SchedulerProcessWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, waitHandleId);
                Task.Factory.StartNew(() =>
                {
                    // This task blocks until the event is set, for example by CloseScheduler, then
                    // closes the handle and clears the property.
                    this.SchedulerProcessWaitHandle.WaitOne();
                    this.SchedulerProcessWaitHandle.Close();
                    this.SchedulerProcessWaitHandle = null;
                });

                // The Scheduler executable is expected next to the add-in's base directory.
                var location = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Telrirex.Scheduler.exe");
                JetLogger.Instance.Log(() => { return "Scheduler Location: " + location; });
                // Both generated names are passed to the Scheduler on its command line, separated
                // by a space.
                var arguments = pipeServerId + " " + waitHandleId;
                var processInfo = new ProcessStartInfo(location, arguments);
                // The "runas" verb asks Windows to start the process elevated when the setting is
                // on.
                if (TalbeTia.JetSettings.Instance.ElevateScheduler == true) { processInfo.Verb = "runas"; }

                // Process.Start raises Win32Exception when the process cannot be started, and this
                // includes a declined elevation prompt. The failure is logged, and an explanation
                // is shown only when elevation was requested.
                try { Process.Start(processInfo); }
                catch (System.ComponentModel.Win32Exception e)
                {
                    JetLogger.Instance.Log(e);
                    if (TalbeTia.JetSettings.Instance.ElevateScheduler == true)
                    {
                        JetMessageBoxNoHeader.Show(StringResources.SchedulerElevationInformationMessage, ExcelContext.Instance.Handle);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the designer for the BelroTia Scheduler.
        /// </summary>
        public void CloseScheduler() { this.SchedulerProcessWaitHandle?.Set(); }

        /// <summary>
        /// Shows the Batch Report Wizard.
        /// </summary>
        public void ShowBatchReportWizard()
        {
            // The wizard runs on its own UI thread as a modal dialog. A new empty workbook is
            // added first and closed again if the wizard creates no report.
            JetLogger.Instance.Log((Func<object>)null);

            // The Batch Report Wizard is rejected for the Financials edition, whether real or
            // simulated.
            if (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials) { throw new InvalidOperationException("The Batch Report Wizard is not allowed in BelroTia Express or BelroTia Financials."); }

            // Create a new report to prevent any data loss.
            var report = ExcelContext.Instance.Application.AddWorkbook(null);
            // Calculation is turned off while the wizard writes into the new workbook. The finally
            // block puts it back.
            ExcelContext.Instance.Application.DisableCalculation();

            try
            {
                ThreadUtility.StartUIThread(() =>
                {
                    var batchReportWizard = new BatchReportWizardWindow();
                    batchReportWizard.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                    // BatchReportWizard_Unloaded saves favorites and then detaches both handlers
                    // from the wizard.
                    batchReportWizard.Unloaded += this.BatchReportWizard_Unloaded;
                    batchReportWizard.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    batchReportWizard.ShowDialog();

                    // The new workbook is only kept when the wizard reports that it created a
                    // report.
                    if (batchReportWizard.ReportCreated == false) { report.Close(); }

                    return true;
                });
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreCalculation();
            }
        }

        /// <summary>
        /// Shows the Report Wizard.
        /// </summary>
        public void ShowReportWizard()
        {
            // Same flow as the batch wizard, but this wizard runs modally on the calling thread.
            JetLogger.Instance.Log((Func<object>)null);

            // The Report Wizard is rejected for the Financials edition, whether real or simulated.
            if (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials) { throw new InvalidOperationException("The Report Wizard is not allowed in BelroTia Express or BelroTia Financials."); }

            // The wizard writes into this new workbook, so existing workbooks are not touched.
            var report = ExcelContext.Instance.Application.AddWorkbook(null); // Create a new report to prevent any data loss.
            ExcelContext.Instance.Application.DisableCalculation();

            try
            {
                var reportWizard = new Telrirex.ReportWizard.Views.ReportWizardWindow();
                reportWizard.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                // ReportWizard_Unloaded saves favorites and detaches both handlers.
                reportWizard.Unloaded += this.ReportWizard_Unloaded;
                reportWizard.ShowDialog();

                // When no report was created, data sources are saved before the unused workbook is
                // closed.
                if (reportWizard.ReportCreated == false)
                {
                    JetDataSourceSettings.DataSources.Save();
                    report.Close();
                }
            }
            finally
            {
                // Calculation is restored even if the wizard throws.
                ExcelContext.Instance.Application.RestoreCalculation();
            }
        }

        /// <summary>
        /// Shows the Table Builder.
        /// </summary>
        public void ShowTableBuilder()
        {
            // The Table Builder works against the default data source and is rejected when that
            // source is a cube.
            JetLogger.Instance.Log((Func<object>)null);

            // The Table Builder is rejected for the Financials edition, whether real or simulated.
            if (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials) { throw new InvalidOperationException("The Table Builder is not allowed in BelroTia Financials."); }

            if (JetDataSourceSettings.DataSources.Default.Type != DataSourceType.Cube)
            {
                // A new workbook receives the built table. It is closed again when the builder is
                // canceled.
                var report = ExcelContext.Instance.Application.AddWorkbook(null); // Create a new report to prevent any data loss.
                var builder = new MainWindow();
                builder.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                ExcelContext.Instance.Application.DisableCalculation();

                try
                {
                    // The default data source is opened through DataSourceManager. CloseAll in the
                    // finally block releases it whether the builder succeeds or fails.
                    var viewModel = new ReportViewModel(DataSourceManager.Instance.OpenDataSource(JetDataSourceSettings.DataSources.Default.Name));
                    builder.DataContext = viewModel;
                    var result = builder.ShowDialog();

                    if (result == true)
                    {
                        // The view model is read back from DataContext, so a view model the window
                        // swapped in during the dialog is the one written out.
                        viewModel = (ReportViewModel)builder.DataContext;
                        // ReportWriter turns the builder's layout into cells through an
                        // ExcelWriter bound to the new workbook.
                        new ReportWriter(new ExcelWriter(report)).Write(viewModel.Layout);
                    }
                    else
                    {
                        // On cancel, data sources are saved and the empty workbook is closed.
                        JetDataSourceSettings.DataSources.Save();
                        report.Close();
                    }
                }
                finally
                {
                    // The handler is detached, calculation restored and connections closed on
                    // every path, including a failed write.
                    builder.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                    ExcelContext.Instance.Application.RestoreCalculation();
                    DataSourceManager.Instance.CloseAll();
                }
            }
            else
            {
                throw new BelroTiaException(StringResources.TableBuilderIcompatibleWithCubesMessage);
            }
        }

        /// <summary>
        /// Shows the About window.
        /// </summary>
        public void ShowAbout()
        {
            JetLogger.Instance.Log((Func<object>)null);

            // The About dialog is modal, and the shared exception handler is attached only while
            // it is open.
            var about = new AboutWindow();
            about.DataContext = new AboutWindowViewModel();

            about.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;

            try
            {
                about.ShowDialog();
            }
            finally
            {
                about.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
            }
        }

        /// <summary>
        /// Shows Trial button.
        /// </summary>
        public void ShowTrialButton()
        {
            JetLogger.Instance.Log((Func<object>)null);
            // The trial dialog is modal. Its exception handler is attached only while it is open.
            var trial = new TrialModalWindow();
            trial.DataContext = new TrialModalViewModel();

            trial.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;

            try
            {
                trial.ShowDialog();
            }
            finally
            {
                trial.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                // Settings are reloaded after the trial dialog, because the dialog may have
                // changed stored settings. The ribbon is re-enabled on every path.
                JetSettings.Instance.Reload();
                JetAddIn.Instance.EnableExcelRibbon();
            }
        }

        /// <summary>
        /// Shows the Application Settings editor.
        /// </summary>
        /// <param name="viewModel">An optional override view model</param>
        public void ShowApplicationSettings(SettingsViewModel viewModel = null)
        {
            // Opens the settings dialog. It is modal on the calling thread, and viewModel lets
            // ShowDataSourceConfiguration open it with centralized settings preselected.
            JetLogger.Instance.Log((Func<object>)null);

            // While an author-assist configuration is in progress, the user is warned that opening
            // settings cancels the sync. Choosing Cancel leaves without changing anything.
            if (JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist == true && JetMessageBoxNoHeader.Show(string.Format(StringResources.OpeningWindowWillCancelSyncWarning, "Lineos"), ExcelContext.Instance.Handle, JetDialogIcon.Warning, null, null, null, JetDialogButtons.OKCancel) == JetDialogResult.Cancel) { return; }
            // Closes the data source windows, saves pending defaults and reloads sources before
            // the dialog. Its result is not checked here, so the dialog opens even if the reload
            // failed.
            this.ResetDataSources();
            var settings = new SettingsWindow();
            settings.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;

            try
            {
                // Without an override, a new view model is built from a flag based on the Office
                // major version and the settings window's handle.
                settings.DataContext = viewModel ?? new SettingsViewModel(ExcelApplication.OfficeMajorVersion >= 14, settings.Handle);
                var result = settings.ShowDialog();

                // On OK, the license, data sources, cube connections, update check and ribbon are
                // all refreshed from the new settings. A failed reload is shown but does not stop
                // the rest.
                if (result == true)
                {
                    LicenseManager.Instance.Reset(TalbeTia.JetSettings.Instance.Platform);
                    try { JetDataSourceSettings.DataSources.Reload(); }
                    catch (Exception exception) { JetAddIn.Instance.HandleException(exception, true); }

                    this.WriteOfficeDataConnections(true);
                    UpdateAvailableManager.Instance.PerformCheck(false);
                    JetAddIn.Instance.Update();
                    // The logger is started or stopped only when the new LoggingEnabled value
                    // differs from the logger's current state. For example, turning logging on
                    // while nothing is logging calls InitErrorLog.
                    if (JetSettings.Instance.LoggingEnabled == true && JetLogger.Instance.IsLogging == false)
                    {
                        // Logging has been enabled.
                        this.InitErrorLog();
                    }
                    else if (JetSettings.Instance.LoggingEnabled == false && JetLogger.Instance.IsLogging == true)
                    {
                        // Logging has been disabled.
                        JetLogger.Instance.Close();
                    }
                }
                else
                {
                    // On cancel, settings are reloaded to drop unsaved edits and the ribbon is
                    // refreshed.
                    JetSettings.Instance.Reload();
                    JetAddIn.Instance.Update();
                }
            }
            finally
            {
                settings.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
            }
        }

        /// <summary>
        /// Display prompt with options to set knowledge base or direct connection
        /// </summary>
        public void ResolveNoDataSource()
        {
            // Decides where to send a user who has no usable data source. It reloads sources first
            // and stops if that fails.
            try
            {
                JetDataSourceSettings.DataSources.Reload();
            }
            catch (Exception ex)
            {
                // The error is hidden only when centralized settings are in use and a
                // configuration-service connection error is already flagged. Any other combination
                // shows it.
                bool showDataSourceError = !JetSettings.Instance.UseCentralizedSettings || !JetSettings.Instance.ConfigurationServiceConnectionError;
                JetAddIn.Instance.HandleException(ex, showDataSourceError);

                return;
            }

            // Centralized settings go to the data source settings dialog, the Financials edition
            // runs product setup, and everything else gets the configuration chooser.
            if (JetSettings.Instance.UseCentralizedSettings) { this.ShowDataSourceSettings(); }
            else if (ProductManager.Instance.IsTelrirexFinancials)
            {
                ActivationTokenManager.Instance.Product.Setup();
                JetAddIn.Instance.Update();
            }
            else { this.ShowDataSourceConfiguration(); }
        }

        /// <summary>
        /// Shows the DataSource Settings editor.
        /// </summary>
        /// <param name="viewModel">An optional override view model.</param>
        public void ShowDataSourceSettings(DataSourcesViewModel viewModel = null)
        {
            // Opens the data source editor as a modal dialog. viewModel lets
            // ShowDataSourceConfiguration preselect adding or importing a source.
            JetLogger.Instance.Log((Func<object>)null);
            // Outside author-assist configuration, the reset must succeed or nothing opens. During
            // that configuration the reset is skipped.
            if (JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist == false && this.ResetDataSources() == false) { return; }
            var window = new DataSourceSettingsWindow();
            window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;

            try
            {
                // Unhook data source property change events.
                JetDataSourceSettings.DataSources.ForEach(ds =>
                {
                    ds.PropertyChanged -= this.DataSource_PropertyChanged;
                });

                // A supplied view model gets this window as its owner. A new one is created with
                // the owner passed in.
                if (viewModel != null) { viewModel.Owner = window; }
                window.DataContext = viewModel ?? new DataSourcesViewModel(owner: window);
                window.ShowDialog();

                // DialogResult is nullable, so only an explicit true counts as accepted.
                if (window.DialogResult.HasValue && window.DialogResult.Value)
                {
                    // On OK, license, data source and web service state are reset. Cube
                    // connections are rewritten, the drillthrough limit is applied again, and the
                    // pending-save flag is cleared.
                    LicenseManager.Instance.Reset(TalbeTia.JetSettings.Instance.Platform);
                    // DataSourceManager is not reset during author-assist configuration, the same
                    // condition that skipped ResetDataSources above.
                    if (JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist == false) { DataSourceManager.Instance.Reset(); }
                    WebServiceManager.Instance.Reset();
                    this.WriteOfficeDataConnections(true);
                    ExcelContext.Instance.SetPivotTableMaxDrillthroughLimit();
                    this.SaveDataSourcesRequired = false;
                }
                else
                {
                    // On cancel, a reload drops unsaved edits. A failure is shown.
                    try { JetDataSourceSettings.DataSources.Reload(); }
                    catch (Exception exception) { JetAddIn.Instance.HandleException(exception, true); }
                }

                JetAddIn.Instance.Update();
            }
            finally
            {
                window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;

                // Hook data source property change events
                JetDataSourceSettings.DataSources.ForEach(ds =>
                {
                    ds.PropertyChanged += this.DataSource_PropertyChanged;
                });
            }
        }

        /// <summary>
        /// Writes the data source connections.
        /// </summary>
        /// <param name="showError">
        /// If true the errors are shown, else they added to the collection.
        /// </param>
        public void WriteOfficeDataConnections(bool showError)
        {
            // Only the last failure is kept, so one error message is shown at most, after every
            // cube has been tried.
            BelroTiaException connectionError = null;

            var writer = new OfficeDataConnectionWriter(ExcelApplication.OfficeMajorVersion);
            // Writes one Office data connection per cube data source. Other source types are
            // skipped.
            foreach (CubeDataSourceInfo info in JetDataSourceSettings.DataSources.Where(info => info.Type == DataSourceType.Cube))
            {
                try
                {
                    string connectionString = DatabaseUtility.GetCubeConnectionString(info.Server, info.Database, false);
                    writer.WriteCubeConnection(info.Name, StringResources.BelroTiaDataCubeCaption, connectionString);
                }
                catch (BelroTiaException exception)
                {
                    // A failing cube does not stop the loop. With three cubes where the first and
                    // third fail, the second is still written and the third's exception is
                    // reported.
                    connectionError = exception;
                }
            }

            // showError decides whether HandleException displays the error.
            if (connectionError != null) { JetAddIn.Instance.HandleException(connectionError, showError); }
        }

        /// <summary>
        /// Prepares the error log.
        /// </summary>
        public void InitErrorLog()
        {
            // Starts the log file at the configured path, then writes the key settings into it.
            try
            {
                JetLogger.Instance.Init(TalbeTia.JetSettings.Instance.LogFilePath, true, EnvironmentUtility.Build, ExcelApplication.OfficeMajorVersion);
                LogJetSettings();
            }
            catch (Exception e)
            {
                // An init failure is wrapped in a message built from the localized text, a newline
                // and the original message, and is always displayed.
                var exception = new BelroTiaException(string.Format(StringResources.InitLogFileFailedMessage, Environment.NewLine, e.Message), e);
                JetAddIn.Instance.HandleException(exception, showError: true);
            }
        }

        /// <summary>
        /// Prompts user to setup BelroTia Financials.
        /// </summary>
        public void ActivateJetFinancials()
        {
            // Fetches an activation token and refreshes the license and ribbon. If the token says
            // the Financials feature is unlicensed, that reason is shown.
            JetLogger.Instance.Log((Func<object>)null);

            try
            {
                var token = ActivationTokenManager.Instance.GetActivationToken();
                // The license is reset only when a token was found. The ribbon is updated either
                // way.
                if (token != null) { LicenseManager.Instance.Reset(TalbeTia.JetSettings.Instance.Platform); }

                JetAddIn.Instance.Update();

                // An unlicensed reason other than NotApplicable means the Financials feature is
                // present in the token but not usable, so the token's own message is shown as an
                // error.
                if (token != null && token.JetCspLicensedFeatures.TryGetValue((int)Features.Financials, out var feature) && feature.UnlicensedReason != (int)UnlicensedReason.NotApplicable)
                {
                    JetMessageBoxNoHeader.Show(token.GetUnlicensedMessage(), ExcelContext.Instance.Handle, JetDialogIcon.Error, "https://go.belrotia.com/j365f-buy", null, StringResources.CspInvalidLicenseCaption);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including fetching the token, is shown through ErrorHandler.
                ErrorHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// Prompts the user to set the default company (BelroTia Financials only).
        /// </summary>
        public void SetDefaultCompany()
        {
            // Runs on an STA thread with Excel's ribbon, input and cursor held until it finishes.
            // The Financials window is closed afterwards.
            this.PerformActionWithExcelDisabled(() =>
            {
                // The defaults change, so they are marked for saving at the next reset or
                // disposal.
                this.SaveDataSourcesRequired = true;
                JetAddIn.Instance.UpdateDefaultCompany();
                this.CloseFinancials();
            });
        }

        /// <summary>
        /// Opens the default data source and its company once and reports the elapsed time in
        /// milliseconds. Failures are shown to the user.
        /// </summary>
        public void TestConnection()
        {
            // NOTE: this logic should follow closely with the logic in the
            // DataSourceManager.CreateDataSource method.
            try
            {
                // With no default data source, a warning is shown and the method returns. The
                // finally block still restores the cursor, although no wait cursor was set on this
                // path.
                var info = JetDataSourceSettings.DataSources.Default;

                if (info == null)
                {
                    this.ShowMessageBoxOnMainThread(StringResources.TestConnectionNoDataSourceMessage, StringResources.TestConnectionFailedCaption, JetDialogIcon.Warning);
                    return;
                }

                // Timing starts before the security protocol is set and stops after OpenCompany,
                // so it covers creating, authenticating and opening the source.
                var timer = Stopwatch.StartNew();
                ExcelContext.Instance.Application.SetWaitCursor();

                // For some reason Jet was throwing a SecurityProtocolViolation exception when attempting to connect to Business Central. 
                // Add TLS 1.2 and TLS 1.3 to the security protocol to prevent this from happening.
                // https://docs.microsoft.com/en-us/mem/configmgr/core/plan-design/security/enable-tls-1-2-client
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                // The test data source is disposed when the using block ends.
                using (var dataSource = JetDataSourceFactory.CreateDataSource(info))
                {
                    // Open a connection to the Web Service to ensure the client authentication token has been set
                    Office365AuthenticationHelper.ValidateAuthentication(dataSource.Info);

                    // Opening goes through DataSourceManager, and then the company is opened. The
                    // success message appears only after both succeed.
                    DataSourceManager.Instance.OpenDataSource(dataSource);
                    dataSource.OpenCompany();
                    timer.Stop();
                    // The message is the success text, a blank line, and the response time, e.g.
                    // 250 ms, formatted into the localized caption.
                    var message = string.Concat(StringResources.TestConnectionSucceededMessage, "\n\n", string.Format(StringResources.ResponseTimeCaption, timer.ElapsedMilliseconds));
                    this.ShowMessageBoxOnMainThread(message, StringResources.TestConnectionSucceededCaption, JetDialogIcon.Information);
                }
            }
            catch (RemoteDataServiceCertificateValidationException ce)
            {
                // Certificate validation failures have their own handling path, separate from
                // ShowError.
                ErrorHandler.Handle(ce);
            }
            catch (Exception e)
            {
                AggregateException aggregateException = e as AggregateException;
                // When an AggregateException wraps the add-in's own exception, only the inner
                // exception is shown. All other exceptions are shown whole.
                if (aggregateException != null && aggregateException.InnerException is BelroTiaException)
                {
                    // Recommended by the AggregateException Class.
                    ErrorHandler.ShowError(aggregateException.InnerException);
                }
                else
                {
                    ErrorHandler.ShowError(e);
                }
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreCursor();
            }
        }

        private void ShowMessageBoxOnMainThread(string message, string title, JetDialogIcon icon)
        {
            // Shows the message with no owner handle.
            JetMessageBoxNoHeader.Show(message, null, icon, null, null, title);
        }
        /// <summary>
        /// Prompts the user to set the default data source.
        /// </summary>
        public void SetDefaultDataSource()
        {
            // Like SetDefaultCompany, but the defaults are marked for saving only when online
            // settings are not in use.
            this.PerformActionWithExcelDisabled(() =>
            {
                if (TalbeTia.JetSettings.Instance.UseBelroTiaOnlineSettings == false) { this.SaveDataSourcesRequired = true; }

                JetAddIn.Instance.UpdateDefaultDataSource();
                this.CloseFinancials();
            });
        }

        /// <summary>
        /// Shows the BelroTia Financials activation window.
        /// </summary>
        public void ShowLicenseActivation()
        {
            // The edition is recorded before the dialog so an upgrade can be detected afterwards.
            var product = ProductManager.Instance.EditionType;
            var window = new LicensingWindow(LicenseManager.Instance.GetTokenCopy);
            var windowInteropHelper = new WindowInteropHelper(window);
            // Making Excel the owner keeps the dialog above Excel and lets CenterOwner center it
            // there.
            windowInteropHelper.Owner = ExcelContext.Instance.Handle;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.DataContext = new Telrirex.Licensing.ViewModels.LicensingViewModel(LicenseManager.Instance.GetTokenCopy, new JetSettingsServiceClientProviderConfiguration());
            window.ShowDialog();
            // The license is reset after the dialog whatever the result, so an activation done in
            // the dialog takes effect at once.
            LicenseManager.Instance.Reset(TalbeTia.JetSettings.Instance.Platform);
            // Only an Express-to-Professional change tests the configuration service, with errors
            // hidden and no forced test, and restores the default ribbon items before saving
            // settings.
            if (product == EditionType.Express && ProductManager.Instance.EditionType == EditionType.Professional)
            {
                this.TestConfigurationServiceConnection(true, false);
                TalbeTia.JetSettings.Instance.RibbonItemVisibility = RibbonInfo.ItemsShownByDefault;
                TalbeTia.JetSettings.Instance.Save(false);
            }

            // Guards against JetAddIn.Instance being null.
            JetAddIn.Instance?.Update();
        }

        /// <summary>
        /// Tests the configuration service connection.
        /// </summary>
        /// <param name="showError">If true show errors, otherwise ignore.</param>
        /// <param name="forceTest">Test even if the settings are not configured.</param>
        /// <returns>The result of the test or null if a connection wasn't tested.</returns>
        public TestConnectionResult TestConfigurationServiceConnection(bool showError = true, bool forceTest = false)
        {
            try
            {
                // Tests only when centralized settings are on or the caller forces it. Otherwise
                // null is returned without a test.
                if (TalbeTia.JetSettings.Instance.UseCentralizedSettings || forceTest)
                {
                    // The client provider is reset so the test uses the current settings.
                    JetSettingsServiceClientProvider.Reset();
                    return DataSourceSettingsServiceSerializer.TestConnection(JetSettingsServiceClientProvider.Instance);
                }
            }
            catch (Exception e)
            {
                // A failure sets the connection error flag that other code reads, and is shown
                // only if showError is true. The method then returns null.
                TalbeTia.JetSettings.Instance.ConfigurationServiceConnectionError = true;
                JetAddIn.Instance.HandleException(e, showError);
            }

            return null;
        }

        /// <summary>
        /// Shows the Insert Pivot Table window.
        /// </summary>
        /// <param name="includeChart">If true include a chart with the pivot table.</param>
        public void ShowInsertPivotTable(bool includeChart)
        {
            // Opens the pivot table dialog modeless on its own UI thread. The ribbon is disabled
            // before the cube license check and re-enabled when the window closes.
            JetLogger.Instance.Log((Func<object>)null);

            JetAddIn.Instance.DisableExcelRibbon();

            if (ExcelDnaFunctions.ValidateCubeLicense(showMessage: true))
            {
                ThreadUtility.StartUIThread(() =>
                {
                    try
                    {
                        var window = new CreatePivotTableWindow(includeChart);
                        window.DataContext = new CreatePivotTableViewModel();
                        window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                        // The closing handler re-enables the ribbon and detaches the exception
                        // handler on the window's own thread.
                        window.Closed += (not, used) =>
                        {
                            JetAddIn.Instance.EnableExcelRibbon();
                            window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                        };
                        window.Show();
                        return true;
                    }
                    catch
                    {
                        // A failure while building the window makes the lambda return false.
                        return false;
                    }
                });
            }
        }

        /// <summary>
        /// Shows the Pivot Table Database Update window.
        /// </summary>
        public void ShowUpdatePivotTableDataSources()
        {
            // The cube license check runs without showing a message, so an unlicensed user sees
            // nothing.
            JetLogger.Instance.Log((Func<object>)null);

            if (ExcelDnaFunctions.ValidateCubeLicense(showMessage: false))
            {
                var window = new UpdatePivotTableDataSourcesWindow();
                window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;

                try
                {
                    string message = string.Empty;

                    // Only OLAP pivot tables in the active report count. With none, an
                    // informational message is shown instead of the dialog.
                    var pivotTableNames = new List<string>(ExcelContext.Instance.Report.GetOlapPivotTableNames());
                    if (pivotTableNames.Count > 0)
                    {
                        var viewModel = new UpdatePivotTableDataSourcesViewModel();
                        window.DataContext = viewModel;
                        var result = window.ShowDialog();

                        // On OK, the selected cube source's server, database and credential
                        // settings are turned into a connection string that replaces the chosen
                        // workbook connection. The pivots are then refreshed.
                        if (result == true)
                        {
                            var workbookConnectionName = viewModel.CurrentWorkbookDataSource.Name;
                            var info = viewModel.CurrentCubeDataSource.Info;
                            string connectionString = DatabaseUtility.GetCubeConnectionString(info.Server, info.Database, info.IncludeCredentialsInConnectionString, info.Domain, info.UserId, info.Password);
                            // The description is set to the data source name, the same as the
                            // connection name.
                            var olapInfo = new OlapConnectionInfo(info.Name, connectionString) { Description = info.Name };
                            ExcelContext.Instance.Report.ChangeWorkbookConnection(workbookConnectionName, olapInfo);
                            message = string.Format(StringResources.UpdatePivotTableDataSourcesUpdateSuccessfulMessage, viewModel.CurrentWorkbookDataSource.Name, olapInfo.Name);
                            ExcelContext.Instance.Report.UpdatePivotTables();
                            ExcelContext.Instance.SetPivotTableMaxDrillthroughLimit();
                        }
                    }
                    else
                    {
                        message = StringResources.UpdatePivotTableDataSourcesNoPivotTablesMessage;
                    }

                    // A canceled dialog leaves the message empty, so nothing is shown.
                    if (string.IsNullOrEmpty(message) == false)
                    {
                        JetMessageBoxNoHeader.Show(message, ExcelContext.Instance.Handle, JetDialogIcon.None, null, null, StringResources.UpdatePivotTableDataSourcesWindowTitleCaption);
                    }
                }
                finally
                {
                    // The handler is detached on every path, including a failed connection change.
                    window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                }
            }
        }

        public void ShowJetFinancialsRenewWindow(bool expired)
        {
            // expired is passed to the view model, and the renew dialog is modal.
            var window = new JetFinancialsRenewWindow(new JetFinancialsRenewWindowViewModel(expired));
            window.ShowDialog();
        }
        /// <summary>
        /// Shows the Jet Hub Publish window.
        /// </summary>
        public void ShowPublish() => this.PerformActionIfWorkbookSaved(this.Publish);
        /// <summary>
        /// Uploading goes through the same file-format and save checks as publishing before
        /// UploadBelroTiaOnline runs.
        /// </summary>
        public void ShowUploadBelroTiaOnline() => this.PerformActionIfWorkbookSaved(this.UploadBelroTiaOnline);

        /// <summary>
        /// Register a user for Jet Basics
        /// </summary>
        public void RegisterJetExpress()
        {
            // Unless registration was canceled, the usage-statistics agreement may be shown
            // modally, then settings are saved and the ribbon refreshed. A window that failed to
            // load also counts as not canceled.
            this.ShowExpressRegistration(out var registrationCanceled);
            if (!registrationCanceled)
            {
                bool showCef = this.ShouldShowCEIPWindow();
                if (showCef)
                {
                    this.ShowCeipAgreement(modal: true);
                }

                JetSettings.Instance.Save(false);
                JetAddIn.Instance.Update();
            }
        }

        /// <summary>
        /// Shows the Jet BASICS registration window.
        /// </summary>
        /// <param name="registrationCanceled">
        /// If true this method was unable to register the product.
        /// </param>
        /// <returns>Returns true if the product is registered, otherwise false.</returns>
        public bool ShowExpressRegistration(out bool registrationCanceled)
        {
            // Results by case: the window failed to load gives false and not canceled; dismissed
            // before the agreement was ever shown gives true and canceled with usage statistics
            // off; dismissed afterwards gives false and canceled; OK gives true.
            registrationCanceled = false;
            var window = new ExpressRegistrationWindow();
            var windowInteropHelper = new WindowInteropHelper(window);
            windowInteropHelper.Owner = ExcelContext.Instance.Handle;
            var dialogResult = window.ShowDialog();

            // When the registration page cannot load, the add-in is switched to behave as if
            // offline and the license is reset. Reset errors are shown.
            if (window.LoadFailed)
            {
                EnvironmentUtility.SimulateNoInternetAccess();

                try
                {
                    LicenseManager.Instance.Reset(JetSettings.Instance.Platform);
                }
                catch (Exception e)
                {
                    JetAddIn.Instance.HandleException(e, true);
                }


                return false;
            }

            if (dialogResult != true)
            {
                registrationCanceled = true;
                // When the agreement has never been shown, dismissing registration turns usage
                // statistics off and still returns true.
                if (!JetSettings.Instance.CEIPAgreementHasBeenShown)
                {
                    JetSettings.Instance.SendUsageStatistics = false;
                    return true;
                }

                return false;
            }

            JetMessageBoxNoHeader.Show(string.Format(StringResources.ExpressRegistrationSuccessMessageV2, "Jet Basics"), ExcelContext.Instance.Handle);

            // Marked as registered before the license reset, so the reset sees the new state.
            JetSettings.Instance.HasRegisteredExpress = true;

            try
            {
                LicenseManager.Instance.Reset(JetSettings.Instance.Platform);
            }
            catch (Exception e)
            {
                JetAddIn.Instance.HandleException(e, true);
            }

            return true;
        }

        /// <summary>
        /// Show allows the user to configure information about the settings of
        /// Customer Experience Improvement Program.
        /// </summary>
        public void ShowCeipAgreement(bool modal)
        {
            // Each time the agreement window closes, modal or not, user and data source
            // information is sent to telemetry.
            var window = new CustomerExperienceImprovementProgramWindow(true, JetSettingsServiceClientProvider.Instance);
            var windowInteropHelper = new WindowInteropHelper(window);
            windowInteropHelper.Owner = ExcelContext.Instance.Handle;
            window.Closed += (not, used) =>
            {
                this.SendUserInfoToTelemetry();
            };

            // Modal blocks the caller until the window closes. Non-modal shows and activates the
            // window and returns at once.
            if (modal) { window.ShowDialog(); }
            else
            {
                window.Show();
                window.Activate();
            }
        }

        /// <summary>
        /// Determines if the CEIP window should be shown.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Check the following:
        /// </para>
        /// <list type="bullet">
        /// <item>Excel is visible and interactive.</item>
        /// </list>
        /// </remarks>
        public bool ShouldShowCEIPWindow()
        {
            // The agreement is never prompted when Excel is hidden or not interactive.
            if (ExcelContext.Instance.Application.Visible == false || ExcelContext.Instance.Application.Interactive == false) { return false; }

            // With the configuration service set up, its stored choice wins. If a choice exists,
            // it is copied into local settings, marked as shown, saved, and no prompt follows.
            if (JetSettings.Instance.ConfigurationServiceIsConfigured())
            {
                using (var client = JetSettingsServiceClientProvider.Instance.GetSystemServiceClient())
                {
                    var ceipInfo = client.GetCeipInfo();
                    if (ceipInfo.OptIn.HasValue)
                    {
                        TalbeTia.JetSettings.Instance.SendUsageStatistics = ceipInfo.OptIn.Value;
                        TalbeTia.JetSettings.Instance.CEIPAgreementHasBeenShown = true;

                        // Save to local settings.
                        TalbeTia.JetSettings.Instance.Save(false);

                        return false;
                    }

                    // With no choice on the server yet, a choice already made locally is pushed to
                    // the server. The prompt is then needed only when the agreement has never been
                    // shown.
                    if (TalbeTia.JetSettings.Instance.CEIPAgreementHasBeenShown)
                    {
                        // Initialize user in user settings
                        client.SetCeipInfo(new Services.Shared.Models.CeipInfo(TalbeTia.JetSettings.Instance.CEIPUserId, TalbeTia.JetSettings.Instance.SendUsageStatistics));
                    }

                    return !JetSettings.Instance.CEIPAgreementHasBeenShown;
                }
            }

            // Without the configuration service, only the local "already shown" flag decides.
            return !TalbeTia.JetSettings.Instance.CEIPAgreementHasBeenShown;
        }

        /// <summary>
        /// Attempts to send the current activation code to telemetry.
        /// </summary>
        public void SendUserInfoToTelemetry()
        {
            // Sends a user event only when a license token exists, tagged either with the platform
            // organization id or with the upper-cased activation code. System information and data
            // source counts are sent in every case.
            var token = LicenseManager.Instance.GetTokenCopy();
            byte licenseTypeValue = Convert.ToByte(token?.LicenseType ?? (Telrirex.Services.Shared.Models.Activation.LicenseType)255);
            byte licenseStatusValue = Convert.ToByte(token?.UserStatus ?? (UserLicenseStatus)255);
            if (token != null)
            {
                // Platform tokens give a text such as "OrgID:" followed by the organization id.
                // Other tokens give "Code:" followed by the upper-cased code.
                string licenseColumn = (token.IsPlatform ? $"OrgID:{token?.PlatformOrgId}" : "Code:" + token?.Code.ToString().ToUpper());
                UserEvent userEvent = new UserEvent(TalbeTia.JetSettings.Instance.CEIPUserId, licenseTypeValue, licenseStatusValue, licenseColumn);
                ExcelAddInTelemetryManager.Instance.Log(userEvent);
            }

            ExcelAddInTelemetryManager.Instance.LogSystemInformation(ExcelContext.Instance.Application.Version);
            this.SendDataSourceEventInfoToTelemetry();
        }

        /// <summary>
        /// Uploads user data to the server.
        /// </summary>
        public void ShowUploadUserData()
        {
            // User data upload is rejected for the Express and Financials editions, whether real
            // or simulated.
            if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials) { throw new InvalidOperationException("User Data is not allowed in BelroTia Express or BelroTia Financials."); }

            var defaultDataSource = JetDataSourceSettings.DataSources.Default;

            // Each failed precondition is thrown as the add-in's own exception, in order: wrong
            // default source type, design mode, then no user data in the report.
            if (defaultDataSource.Type != DataSourceType.Navision)
            {
                throw new BelroTiaException(StringResources.UserDataUploadNotSupportedMessage);
            }

            if (ExcelContext.Instance.InDesignMode)
            {
                throw new BelroTiaException(StringResources.UserDataUploadDesignModeMessage);
            }

            if (ExcelContext.Instance.Report.HasUserData() == false)
            {
                throw new BelroTiaException(StringResources.UserDataUploadMissingMessage);
            }

            UserData data;
            try
            {
                data = UserData.LoadFrom(ExcelContext.Instance.Report);
            }
            catch (UserDataException userDataException)
            {
                // A load failure is rethrown with the loader's message, two newlines, and a note
                // that nothing was uploaded. The original is kept as the inner exception.
                throw new BelroTiaException(string.Format("{0}{1}{1}{2}", userDataException.Message, Environment.NewLine, StringResources.UserDataNotUploadedMessage), userDataException);
            }

            // The cast relies on the Navision type check above.
            var form = new NavUserDataUploadForm((NavCFrontDataSourceInfo)defaultDataSource, data);
            form.ShowDialog();
        }

        public void ShowConfigureWordExport()
        {
            // Opens the word export configuration window modeless on its own UI thread, after
            // checking that Word is installed.
            if (WordInstallationVerifier.IsInstalled() == false)
            {
                JetMessageBoxNoHeader.Show(StringResources.InstallMicrosoftWordCaption, ExcelContext.Instance.Handle);
                return;
            }

            JetAddIn.Instance.LastUsedExportToWord = ExportToWord.ConfigureWord;
            JetAddIn.Instance.DisableExcelRibbon();
            // The view model is created on the calling thread before the switch, and the window on
            // the UI thread receives it.
            var viewModel = new ConfigureWordExportViewModel();
            ThreadUtility.StartUIThread(() =>
            {
                try
                {
                    var window = new ConfigureWordExportWindow(viewModel);
                    window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                    // Closing the window detaches its handler and shuts down its dispatcher so the
                    // thread can end.
                    window.Closed += (not, used) =>
                    {
                        window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                        window.Dispatcher.InvokeShutdown();
                    };
                    window.Show();
                    JetAddIn.Instance.UpdateExportToWordButton();
                    return true;
                }
                catch (Exception e)
                {
                    // A failure to open is logged and the lambda returns false. EnableExcelRibbon
                    // is passed to StartUIThread as its second argument.
                    JetLogger.Instance.Log(e);
                    return false;
                }
            }, JetAddIn.Instance.EnableExcelRibbon);
        }

        public void ShowGenerateWord()
        {
            // Creating a document needs Word installed and a template in the report.
            if (WordInstallationVerifier.IsInstalled() == false)
            {
                JetMessageBoxNoHeader.Show(StringResources.GenerateWordInstallMicrosoftWordCaption, ExcelContext.Instance.Handle);
                return;
            }

            if (ExcelContext.Instance.Report.HasWordTemplate == false)
            {
                JetMessageBoxNoHeader.Show(StringResources.ExportToWordCannotGenerateNoTemplateExistsMessage, ExcelContext.Instance.Handle, JetDialogIcon.None, "https://go.belrotia.com/exporttowordhelp");
                return;
            }

            // In design mode the report has to run first. The user may cancel the prompt or the
            // run, and either ends the method.
            if (ExcelContext.Instance.InDesignMode)
            {
                if (JetMessageBoxNoHeader.Show(StringResources.ReportMustRunToGenerateDocumentMessage, ExcelContext.Instance.Handle, JetDialogIcon.Question, null, null, null, JetDialogButtons.OKCancel) == JetDialogResult.Cancel)
                {
                    return;
                }

                ReportManager.Instance.Report(true, true, false, false, false, out bool reportCanceled);
                if (reportCanceled)
                {
                    return;
                }
            }

            JetAddIn.Instance.LastUsedExportToWord = ExportToWord.GenerateWord;
            JetAddIn.Instance.DisableExcelRibbon();

            // The document window runs modally on its own UI thread. The finally block updates the
            // export button whether it opened or failed.
            ThreadUtility.StartUIThread(() =>
            {
                try
                {
                    var window = new GenerateWordDocumentWindow();
                    window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
                    window.Closed += (not, used) =>
                    {
                        // Closing re-enables the ribbon disabled above and detaches the exception
                        // handler.
                        JetAddIn.Instance.EnableExcelRibbon();
                        window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                    };
                    window.ShowDialog();
                    return true;
                }
                catch (Exception e)
                {
                    JetLogger.Instance.Log(e);
                    return false;
                }
                finally
                {
                    JetAddIn.Instance.UpdateExportToWordButton();
                }
            });
        }
        public void ConfigureLineos()
        {
            // Needs a web service default data source with authentication None or UserName. Any
            // other source or authentication type shows an error and returns.
            var currentDataSourceInfo = JetDataSourceSettings.DataSources.Default;
            var currentWebServiceDataSourceInfo = currentDataSourceInfo as NavWebServiceDataSourceInfo;
            if (currentWebServiceDataSourceInfo == null || (currentWebServiceDataSourceInfo.AuthenticationType.Value != NavWebServiceAuthenticationType.None && currentWebServiceDataSourceInfo.AuthenticationType.Value != NavWebServiceAuthenticationType.UserName))
            {
                JetMessageBoxNoHeader.Show(StringResources.CannotConfigureForLineosMessage, ExcelContext.Instance.Handle, JetDialogIcon.Error);
                return;
            }

            var window = new LineosConfigurationWindow(currentWebServiceDataSourceInfo);
            window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;

            window.ShowDialog();
        }

        /// <summary>
        /// Used when another workbook is activated. It does nothing for a null window, and its work
        /// is queued on the window's own thread without waiting.
        /// </summary>
        private void ChangeWindowOwner(Window window)
        {
            window?.Dispatcher?.InvokeAsync(() =>
            {
                // Bring the window to the foreground.
                WinApi.SetForegroundWindow(new WindowInteropHelper(window)
                {
                    Owner = ExcelContext.Instance.Handle
                }.Handle);
                WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
            });
        }

        /// <summary>
        /// Parses the cell's localized formula for a known add-in function. It returns null when
        /// the cell is empty or holds no such function.
        /// </summary>
        private FunctionViewModel GetExistingFunction(JetRange activeCell, out int startIndex, out int endIndex)
        {
            FunctionViewModel viewModel = null;

            // Both positions are zeroed first so they have a value when the cell has no formula.
            // The parser may still set them when it finds no function.
            startIndex = endIndex = 0;
            string formula = activeCell?.FormulaLocalString;

            if (formula != null)
            {
                Function function = FunctionParser.Parse(formula, out startIndex, out endIndex, ExcelContext.Instance.FunctionLiterals, JetFunction.FunctionNames);
                if (function != null)
                {
                    // The parsed function name is mapped to the enum, and its arguments fill the
                    // matching view model.
                    viewModel = FunctionViewModel.Create(EnumUtility.GetValueFromName<JetFunctionNames>(function.Name), function.Args);
                }
            }

            return viewModel;
        }

        /// <summary>
        /// NF, NL and NP get their own empty view models. Any other start type picks a GL view
        /// model that depends on the data sources.
        /// </summary>
        private FunctionViewModel GetInitialFunction(JetFunctionNames startType)
        {
            switch (startType)
            {
                case JetFunctionNames.NF: return new NFViewModel(null);
                case JetFunctionNames.NL: return new NLViewModel(null);
                case JetFunctionNames.NP: return new NPViewModel(null);
                default:
                    // A Nav or IsBusinessCentralDataSource default gives the Nav GL model.
                    // Otherwise, if any configured source is GP, the GP model is used; for
                    // example, a SQL default plus one GP source gives GpGLViewModel. Everything
                    // else falls back to Nav.
                    if (JetDataSourceSettings.DataSources.Default.IsNavDataSource || JetDataSourceSettings.DataSources.Default.IsBusinessCentralDataSource)
                        return new NavGLViewModel(null);

                    if (JetDataSourceSettings.DataSources.Any(d => d.IsGpDataSource))
                        return new GpGLViewModel(null);

                    return new NavGLViewModel(null);
            }
        }

        /// <summary>
        /// Resets the data sources.
        /// </summary>
        /// <returns>
        /// If true the data sources were reset, otherwise false.
        /// </returns>
        /// <remarks>
        /// This method attempts to reset the data sources; if an exception
        /// is thrown it is handled and then returns false.
        /// </remarks>
        private bool ResetDataSources()
        {
            // Starts true and becomes false only when the reload below fails.
            bool dataSourceReset = true;

            // Closes every window that holds open data sources and clears the data source, web
            // service, drilldown and function caches before anything is reloaded.
            if (this.BrowserWindow != null) { this.CloseBrowser(true); }
            this.CloseSnippets();
            this.CloseFinancials();
            DrilldownManager.Instance.CloseGridDrilldownWindow();
            DrilldownViewManager.Instance.Reset();
            DataSourceManager.Instance.Reset();
            WebServiceManager.Instance.Reset();
            FunctionCache.Purge();

            try
            {
                // Pending default changes are written before the reload so they are not lost. A
                // save failure flags a configuration service error and is shown.
                if (this.SaveDataSourcesRequired == true)
                {
                    JetDataSourceSettings.DataSources.SaveDefaults();
                    this.SaveDataSourcesRequired = false;
                }
            }
            catch (Exception e)
            {
                TalbeTia.JetSettings.Instance.ConfigurationServiceConnectionError = true;
                JetAddIn.Instance.HandleException(e, true);
            }

            // Any exceptions thrown in this will potentially cause the
            // ConfigurationSettingsServiceClient to become faulted.
            // The ConfigurationSettingsSerializer.Reload will attempt to set
            // the Token on the client.  If this exception is thrown and de-allocation
            // of Jet is attempted, an exception will be thrown because the client
            // is faulted. JetAddIn.Instance.Update() calls
            // LicenseManager.Instance.Reset() which will call
            // AuthenticationManager.Instance.Update() which in turn will attempt
            // to get a token from the server. When the LicenseException is thrown
            // do not reset.
            try { JetDataSourceSettings.DataSources.Reload(); }
            catch (Exception ex)
            {
                // A failed reload sets the connection error flag when centralized settings are on,
                // unless the failure is the nested no-data-sources fault. The error is shown only
                // when that flag ends up false, and the ribbon is then refreshed.
                dataSourceReset = false;

                // If this is a license exception, do not capture or clear
                // the CentralizedSettingsServiceConnection.  Otherwise,
                // it will be set here and not the LicenseManager.
                TalbeTia.JetSettings.Instance.ConfigurationServiceConnectionError = TalbeTia.JetSettings.Instance.UseCentralizedSettings && !(ex?.InnerException?.InnerException is FaultException<Services.Shared.UserHasNoDataSourcesFault>);
                JetAddIn.Instance.HandleException(ex, !TalbeTia.JetSettings.Instance.ConfigurationServiceConnectionError);

                JetAddIn.Instance.Update();
            }

            // The license is reset on every path, including a failed reload.
            LicenseManager.Instance.Reset(TalbeTia.JetSettings.Instance.Platform);

            return dataSourceReset;
        }

        /// <summary>
        /// Log key settings after logging is enabled.
        /// </summary>
        private void LogJetSettings()
        {
            // Each message is a delegate, so the text is built inside the logger.
            JetLogger.Instance.Log(() => { return $"Run Scheduler as administrator: {TalbeTia.JetSettings.Instance.ElevateScheduler}"; });
            JetLogger.Instance.Log(() => { return $"Preserve page breaks: {TalbeTia.JetSettings.Instance.PreservePageBreaks}"; });
            JetLogger.Instance.Log(() => { return $"Preserve conditional formatting: {TalbeTia.JetSettings.Instance.PreserveConditionalFormatting}"; });
            JetLogger.Instance.Log(() => { return $"Enable batch function execution: {TalbeTia.JetSettings.Instance.NFValueReplicationEnabled}"; });
            JetLogger.Instance.Log(() => { return $"Enable precache joins: {TalbeTia.JetSettings.Instance.EnablePreCacheJoins}"; });
            JetLogger.Instance.Log(() => { return $"Cache function results: {TalbeTia.JetSettings.Instance.CacheFunctionResults}"; });
            JetLogger.Instance.Log(() => { return $"Enable Excel automatic calculation when restoring formulas: {TalbeTia.JetSettings.Instance.EnableCalculationWhenRestoringFormulas}"; });
        }

        /// <summary>
        /// Disables the ribbon, Excel input and cursor on the calling thread, then runs the action
        /// on an STA thread.
        /// </summary>
        private void PerformActionWithExcelDisabled(Action action)
        {
            JetAddIn.Instance.DisableExcelRibbon();
            ExcelContext.Instance.Application.DisableInteractivity();
            ExcelContext.Instance.Application.SetWaitCursor();

            ThreadUtility.StartSTAThread(() =>
            {
                try
                {
                    action.Invoke();
                }
                finally
                {
                    // The cursor, interactivity and ribbon are restored in the finally block, so a
                    // failing action still gives control back.
                    ExcelContext.Instance.Application.RestoreCursor();
                    ExcelContext.Instance.Application.RestoreInteractivity();
                    JetAddIn.Instance.EnableExcelRibbon();
                }
            }, (ex) =>
            {
                // Exceptions from the action go to the handler callback and are displayed only
                // when Excel is visible.
                JetAddIn.Instance.HandleException(ex, ExcelContext.Instance.Application.Visible);
            });
        }

        private void Publish()
        {
            // Drilldown buttons are removed from the report before publishing.
            ExcelContext.Instance.Report.RemoveDrilldownButtons();

            // Publishing needs a default data source and throws the add-in's own exception without
            // one.
            if (JetDataSourceSettings.DataSources.Default == null)
            {
                throw new BelroTiaException(StringResources.NoDataSourcesAreDefinedMessage);
            }

            var window = new PublishWindow(new PublishViewModel(ExcelContext.Instance.Report.Name, ExcelContext.Instance.Report.ReportId, JetSettingsServiceClientProvider.Instance));
            window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;

            try
            {
                var result = window.ShowDialog();

                // After a successful publish, an informational message is shown unless the user
                // turned it off. Unchecking "show again" saves the setting.
                if (result == true && TalbeTia.JetSettings.Instance.ShowPublishProgressMessage)
                {
                    JetMessageBoxNoHeader.Show(string.Format(StringResources.PublishProgressMessageV1, "Jet Hub"), out bool showPublishProgress, ExcelContext.Instance.Handle);
                    if (showPublishProgress == false)
                    {
                        TalbeTia.JetSettings.Instance.ShowPublishProgressMessage = false;
                        TalbeTia.JetSettings.Instance.Save(false);
                    }
                }
            }
            finally
            {
                window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
            }
        }

        private void UploadBelroTiaOnline()
        {
            var window = new UploadBelroTiaOnlineWindow(new UploadBelroTiaOnlineViewModel(ExcelContext.Instance.Report.Name));
            window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;

            try
            {
                var result = window.ShowDialog();

                // A successful upload is followed by a modal success window.
                if (result == true)
                {
                    var successWindow = new ReportsCenterUploadSuccessfulWindow();
                    successWindow.ShowDialog();
                }
            }
            finally
            {
                window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
            }
        }

        /// <summary>
        /// Prompts the user if they want to save before upload or publish.
        /// </summary>
        private bool PromptUserForSave()
        {
            // Asks only when Excel is interactive. Otherwise it returns false and nothing is
            // saved.
            if (ExcelContext.Instance.Application.GetInteractive())
            {
                var productName = TalbeTia.JetSettings.Instance.UseBelroTiaOnlineSettings ? StringResources.ReportsCenterCaption : "Jet Hub";
                // Yes returns true. If the user also turned off future confirmations, that is
                // saved.
                if (JetMessageBoxNoHeader.Show(string.Format(StringResources.PublishAskToSaveMessageV1, productName), out bool showPublishUnsavedConfirmation, ExcelContext.Instance.Handle, JetDialogIcon.Warning, null, null, null, JetDialogButtons.YesNo) == JetDialogResult.Yes)
                {
                    if (showPublishUnsavedConfirmation == false)
                    {
                        TalbeTia.JetSettings.Instance.ShowUnsavedPublishConfirmationButton = false;
                        TalbeTia.JetSettings.Instance.Save(false);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Send information about data sources added to BelroTia to telemetry.
        /// </summary>
        private void SendDataSourceEventInfoToTelemetry()
        {
            // Sends one event per distinct data source type, with the number of sources of that
            // type. For example, types Cube, Navision, Cube give two events: Cube with 2 and
            // Navision with 1.
            var dataSourceTypes = JetDataSourceSettings.DataSources.Select(ds => ds.Type).Distinct();

            foreach (var dataSourceType in dataSourceTypes)
            {
                var eventModel = new DataSourceEvent(dataSourceType, JetDataSourceSettings.DataSources.Count(ds => ds.Type == dataSourceType));
                ExcelAddInTelemetryManager.Instance.Log(eventModel);
            }
        }


        /// <summary>
        /// Sets the language of data-bound WPF text properties according
        /// to the current operating system culture.
        /// </summary>
        private void SetWpfLanguage()
        {
            // WPF's default Language metadata value is used for comparison. The override happens
            // only when the operating system culture name differs from it, so matching cultures
            // keep the default.
            var currentOSLanguage = EnvironmentUtility.CurrentOSCulture.Name;
            var defaultLanguageMetaData = FrameworkElement.LanguageProperty.GetMetadata(typeof(FrameworkElement));

            if (EnvironmentUtility.CurrentOSCulture.Name.IsEquivalentTo(defaultLanguageMetaData.DefaultValue.ToString()) == false)
            {
                // Overriding the metadata on FrameworkElement changes the default language of
                // every element created afterwards, and with it the culture that data bindings use
                // for formatting.
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(currentOSLanguage)));
            }
        }

        /// <summary>
        /// Sets the snippet that is being dragged.
        /// </summary>
        /// <param name="snippet">The dragged snippet.</param>
        private void SetDraggedSnippet(Snippet snippet)
        {
            // Called by the Snippets and Financials windows when a drag starts.
            // Application_SheetChanged then compares the snippet's DropRange with each sheet
            // change.
            this.DraggedSnippet = snippet;
        }
        /// <summary>
        /// Undoes the drop's own write to reveal the cells underneath. Returns true to drop when
        /// Undo fails or the cells were empty; otherwise asks the user or applies the stored
        /// choice.
        /// </summary>
        private bool ShouldDropSnippet(JetRange range)
        {
            try
            {
                // The sheet change came from the drag itself. Undo brings back the cells' earlier
                // contents so they can be checked before being overwritten.
                ExcelContext.Instance.Application.Undo();
            }
            catch (Exception e)
            {
                JetLogger.Instance.Log(e);
                return true;
            }

            bool containsData = false;
            // Any non-empty formula or value in the range counts as data. For a 2x3 range where
            // one cell holds "=A1", containsData becomes true.
            object[,] underlyingRangeValues = range.FormulaList;
            int maxRow = underlyingRangeValues.GetUpperBound(0);
            int maxColumn = underlyingRangeValues.GetUpperBound(1);
            for (int row = underlyingRangeValues.GetLowerBound(0); row <= maxRow; row++)
            {
                for (int col = underlyingRangeValues.GetLowerBound(1); col <= maxColumn; col++)
                {
                    var value = underlyingRangeValues[row, col];

                    if ((value != null) && (!string.IsNullOrEmpty(Convert.ToString(value))))
                    {
                        containsData = true;
                        // This break leaves only the inner column loop. The outer loop keeps
                        // going, but containsData cannot go back to false.
                        break;
                    }
                }
            }

            if (!containsData)
            {
                return true;
            }

            // With the warning on, the user's choice is returned. Unchecking "show again" also
            // saves the choice as AlwaysOverwriteDataWithSnippet and turns the warning off.
            if (TalbeTia.JetSettings.Instance.ShowOverwriteSnippetMessage)
            {
                var dialogResult = JetMessageBoxNoHeader.Show(string.Format(StringResources.SnippetReplaceDataMessage, Environment.NewLine), out bool showMessageNextTime, ExcelContext.Instance.Handle, JetDialogIcon.Warning, null, null, null, JetDialogButtons.OKCancel);
                // The telemetry value is "Yes" or "No", with " Always" added when the choice was
                // saved.
                string overwriteResponse = dialogResult == JetDialogResult.OK ? "Yes" : "No";
                if (!showMessageNextTime)
                {
                    TalbeTia.JetSettings.Instance.ShowOverwriteSnippetMessage = false;
                    TalbeTia.JetSettings.Instance.AlwaysOverwriteDataWithSnippet = dialogResult == JetDialogResult.OK;
                    TalbeTia.JetSettings.Instance.Save(false);
                    overwriteResponse = $"{overwriteResponse} Always";
                }

                List<EventModelBase> telemetryInfoList = new List<EventModelBase>();
                ClickEvent snippetInfo = new ClickEvent("ShowOverwriteSnippetWindow");
                telemetryInfoList.Add(snippetInfo);
                telemetryInfoList.Add(new DetailEvent(snippetInfo, "DialogResult", overwriteResponse));

                ExcelAddInTelemetryManager.Instance.Log(telemetryInfoList);

                return dialogResult == JetDialogResult.OK;
            }

            // With the warning off, the saved choice alone decides.
            return TalbeTia.JetSettings.Instance.AlwaysOverwriteDataWithSnippet;
        }

        private void DropSnippet(SheetChangedEventArgs e)
        {
            // Excel events are turned off so the cells written below do not raise SheetChanged
            // again. Screen updating is off while the snippet is written.
            ExcelContext.Instance.IsBusy = true;

            ExcelContext.Instance.Application.DisableEvents();
            ExcelContext.Instance.Application.DisableScreenUpdating();

            try
            {
                if (this.ShouldDropSnippet(e.Range))
                {
                    List<EventModelBase> telemetryInfoList = new List<EventModelBase>();
                    ClickEvent snippetInfo = new ClickEvent("ReportManager_DropSnippet");
                    telemetryInfoList.Add(snippetInfo);
                    // The telemetry value is true when the snippet locks the worksheet or fits
                    // columns.
                    telemetryInfoList.Add(new DetailEvent(snippetInfo, name: "IsFastFinancialsSnippet", value: $"{this.DraggedSnippet.LockWorksheet || this.DraggedSnippet.FitColumns}"));

                    ExcelAddInTelemetryManager.Instance.Log(telemetryInfoList);

                    using (var worksheet = ExcelContext.Instance.Report.ActiveWorksheet)
                    {
                        // The drop's cell content is cleared before the snippet's own layout is
                        // written.
                        e.Range.Formula = null;
                        // Locations are updated before writing, so named locations and layout
                        // elements use the current drop position.
                        this.DraggedSnippet.UpdateLocations();
                        var writer = new ExcelWriter(ExcelContext.Instance.Report);

                        // Named locations are added before any element is written. This lets the
                        // reference locations resolved for each element point at them.
                        foreach (var namedLocation in this.DraggedSnippet.NamedLocations)
                        {
                            writer.AddNamedLocation(namedLocation);
                        }

                        foreach (var layoutElement in this.DraggedSnippet.LayoutElements)
                        {
                            writer.Write(layoutElement.Value, layoutElement.Location, this.DraggedSnippet.ReferenceCache.GetLocationsAt(layoutElement.ReferenceIds.ToArray()));
                            writer.Format(layoutElement.Format, layoutElement.Location);
                        }

                        // A locking snippet clears the Financials account selection, marks the
                        // sheet, and tags it "Lock".
                        if (this.DraggedSnippet.LockWorksheet)
                        {
                            this.ClearSelectedFinancialsAccounts();
                            worksheet.MarkAsJetWorksheet();
                            worksheet.AddTag("Lock");
                        }
                        if (this.DraggedSnippet.FitColumns)
                        {
                            // Every column from the drop range's first to its last is auto-fit,
                            // and its row-1 cell is tagged "Fit". For columns 3 to 5, cells C1, D1
                            // and E1 are tagged.
                            for (int column = this.DraggedSnippet.DropRange.Column; column <= this.DraggedSnippet.DropRange.LastColumn; column++)
                            {
                                using (var firstRowCell = worksheet.Cell(1, column))
                                {
                                    firstRowCell.AddTag("Fit");
                                    firstRowCell.AutoFitColumn();
                                }
                            }
                        }
                        // A snippet with options activates the worksheet it was written to.
                        if (this.DraggedSnippet.Options.Count > 0)
                        {
                            worksheet.Activate();
                        }
                    }
                }
            }
            catch (BelroTiaException jex)
            {
                // Only the add-in's own exceptions are caught and shown here. Others propagate
                // after the finally block.
                JetAddIn.Instance.HandleException(jex, true);
            }
            finally
            {
                // The dragged snippet is cleared on every path, so each drag can drop at most
                // once. Events, screen updating, selection state and the busy flag are then
                // restored.
                this.DraggedSnippet = null;
                ExcelContext.Instance.Application.RestoreEvents();
                ExcelContext.Instance.Application.RestoreScreenUpdating();
                JetAddIn.Instance.UpdateSheetSelection();

                ExcelContext.Instance.IsBusy = false;
            }
        }

        /// <summary>
        /// Events are turned off while the dropper writes, so its writes do not raise SheetChanged
        /// again.
        /// </summary>
        private void DropFunction(SheetChangedEventArgs e)
        {
            ExcelContext.Instance.IsBusy = true;
            ExcelContext.Instance.Application.DisableEvents();

            try
            {
                this.FunctionDropper.Drop();
            }
            catch (BelroTiaException jex)
            {
                JetAddIn.Instance.HandleException(jex, true);
                // On the add-in's own exception, the error is shown and the drop cell is cleared.
                e.Range.Formula = null;
            }
            finally
            {
                // The dropper is cleared on every path, so it runs once. The progress it may have
                // started is ended.
                this.FunctionDropper = null;

                ExcelContext.Instance.Application.RestoreEvents();
                JetAddIn.Instance.UpdateSheetSelection();
                ProgressManager.Instance.EndProgress(false);

                ExcelContext.Instance.IsBusy = false;
            }
        }

        private bool DropTableHasPrimaryKey(JetFunction function)
        {
            // The data source and company are opened here only to read the table's schema.
            var dataSource = DataSourceManager.Instance.OpenDataSource(function.DataSourceName);
            dataSource.OpenCompany(function.CompanyName);

            bool IsPrimaryKey = false;
            if (dataSource.Schema.Tables.TryGetSchemaObject(function.QueryInfo.Table, out TableInfo tableInfo))
            {
                // A table with at least one key column counts as having a primary key.
                IsPrimaryKey = tableInfo.PrimaryKey.Count > 0;
            }

            return IsPrimaryKey;
        }
        /// <summary>
        /// Lets the user pick how to set up data sources, then opens the matching editor with that
        /// choice preselected.
        /// </summary>
        private void ShowDataSourceConfiguration()
        {
            JetLogger.Instance.Log((Func<object>)null);

            var window = new DataSourceConfigurationWindow();
            window.Dispatcher.UnhandledException += this.WpfWindow_UnhandledException;
            window.DataContext = new DataSourceConfigurationViewModel();

            try
            {
                window.ShowDialog();

                // Local and Import open the data source editor with add or import preselected.
                // Centralized opens application settings with centralized settings preselected.
                // Any other choice does nothing.
                if (window.DialogResult.HasValue && window.DialogResult.Value)
                {
                    switch ((window.DataContext as DataSourceConfigurationViewModel).ConfigurationType)
                    {
                        case DataSourceConfigurationType.Local:
                            this.ShowDataSourceSettings(new DataSourcesViewModel(owner: null) { IsAddDataSourceDefault = true });
                            break;
                        case DataSourceConfigurationType.Centralized:
                            this.ShowApplicationSettings(new SettingsViewModel(ExcelApplication.OfficeMajorVersion >= 14, window.Handle) { IsCentralizedSettingsDefault = true });
                            break;
                        case DataSourceConfigurationType.Import:
                            this.ShowDataSourceSettings(new DataSourcesViewModel(owner: null) { IsImportDefault = true });
                            break;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                // The handler stays attached while the follow-up editor runs, because that editor
                // opens inside the try block.
                window.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
            }
        }

        /// <summary>
        /// Performs an action if the workbook is saved. If not, an exception is thrown to the user.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        /// <exception cref="BelroTiaException">The exception to be caught and reported to the user.</exception>
        private void PerformActionIfWorkbookSaved(Action action)
        {
            // Only .xlsx workbooks are currently supported for publishing, so the file format is checked.
            // Platform file formats can be found here: https://go.microsoft.com/fwlink/?linkid=2119046
            //   Refer to XlFileFormat enumeration
            if (ExcelContext.Instance.Report.FileFormat != Excel2007FileFormat.ExcelWorkbook)
            {
                // Unsupported formats get a warning, with a help link only for macro-enabled
                // workbooks, and the action does not run.
                JetMessageBoxNoHeader
                    .Show(
                        TalbeTia.JetSettings.Instance.UseBelroTiaOnlineSettings ? StringResources.FileFormatUnsupportedForPublishingToReportsCenterMessage : StringResources.FileFormatUnsupportedForPublishingToPrinoRioMessage,
                        ExcelContext.Instance.Handle,
                        JetDialogIcon.Warning,
                        ExcelContext.Instance.Report.FileFormat == Excel2007FileFormat.ExcelWorkbookMacroEnabled ? "https://go.belrotia.com/macro-support" : null);
                return;
            }

            // A workbook that has never been saved to disk throws, so the user sees that saving is
            // required.
            if (ExcelContext.Instance.Report.SavedToDisk == false)
            {
                throw new BelroTiaException(TalbeTia.JetSettings.Instance.UseBelroTiaOnlineSettings ? StringResources.UploadReportsCenterRequiresSaveMessage : StringResources.PublishRequiresSaveMessage);
            }
            // Unsaved changes are saved without asking when the confirmation is turned off.
            // Otherwise the user is asked, and only Yes saves.
            if (ExcelContext.Instance.Report.Saved == false)
            {
                if (TalbeTia.JetSettings.Instance.ShowUnsavedPublishConfirmationButton == false || this.PromptUserForSave())
                {
                    ExcelContext.Instance.Report.Save();
                }
            }

            // The action runs only when the workbook ends up saved. For example, answering No
            // leaves Saved false and nothing happens, with no further message.
            if (ExcelContext.Instance.Report.Saved)
            {
                action();
            }
        }

        private byte[] GetWorkbookBytes()
        {
            // The report's file is opened with FileShare.ReadWrite, so Excel's own handle on the
            // open workbook does not block the read.
            using (var fileStream = File.Open(ExcelContext.Instance.Report.Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] workbookBytes = new byte[fileStream.Length];
                fileStream.Read(workbookBytes, 0, (int)fileStream.Length);

                return workbookBytes;
            }
        }
        #endregion

        #region Instance Event Handlers
        /// <summary>
        /// Event when the Financials window is loaded.
        /// </summary>
        private void FinancialsWindowLoaded()
        {
            // Ends the busy state ShowFinancials set: the cursor is restored and the ribbon
            // re-enabled once the window has loaded.
            ExcelContext.Instance.Application.RestoreCursor();
            JetAddIn.Instance.EnableExcelRibbon();
        }
        /// <summary>
        /// Runs a pipe server to send/receive messages to/from the Scheduler.
        /// </summary>
        /// <param name="pipeId">The pipe server id.</param>
        private void RunSchedulerPipeServer(string pipeId)
        {
            try
            {
                // The pipe is named with the generated id that was passed to the Scheduler, and it
                // is created with the current user's SID string.
                using (var pipeServer = new PipeServer(pipeId, WindowsIdentity.GetCurrent().User.Value, new Type[0], 3000, false))
                {
                    // Blocks this dedicated thread until the Scheduler connects.
                    pipeServer.WaitForConnection();

                    while (pipeServer.IsConnected)
                    {
                        // Each request is an int read as a request type. The active report's name
                        // answers GetActiveWorkbook, and unknown codes are ignored.
                        var message = (Telrirex.Services.Shared.Requests.RequestType)pipeServer.Read<int>();
                        switch (message)
                        {
                            case Telrirex.Services.Shared.Requests.RequestType.GetActiveWorkbook:
                                pipeServer.Write<string>(ExcelContext.Instance.ReportName);
                                break;
                            case Telrirex.Services.Shared.Requests.RequestType.CloseScheduler:
                                WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
                                // CloseScheduler brings Excel forward and disconnects, which ends
                                // the read loop and disposes the server.
                                pipeServer.Disconnect();
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Pipe failures, such as the Scheduler going away, are logged, and the thread
                // ends.
                JetLogger.Instance.Log(e);
            }
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Windows Forms UI thread exceptions are shown through the add-in's handler.
            JetAddIn.Instance.HandleException(e.Exception, true);
        }

        /// <summary>
        /// When the workbook is activated, the Jfx and Financials windows
        /// must have their owner changed to the new workbook.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void Application_WorkbookActivate(object sender, WorkbookEventArgs e)
        {
            // Financials and Snippets stay open and are re-owned to the new workbook's Excel
            // window. The editors tied to cells in the previous workbook are closed.
            ChangeWindowOwner(this.FinancialsWindow);
            this.CloseReportOptions();
            this.CloseJfx();
            ChangeWindowOwner(this.SnippetsWindow);
        }

        private void Application_WorkbookClosing(object sender, WorkbookClosingEventArgs e)
        {
            // Every tool window is closed when a workbook closes. The Browser uses the default
            // path, which only closes the window.
            this.CloseSnippets();
            this.CloseFinancials();
            this.CloseReportOptions();
            this.CloseJfx();
            this.CloseBrowser();
        }

        private void Application_WorkbookBeforeSave(object sender, EventArgs e)
        {
            // Both editors are closed before a save.
            this.CloseReportOptions();
            this.CloseJfx();
        }

        private void Application_WorkbookBeforePrint(object sender, CancelableEventArgs e)
        {
            // Printing is affected only while the function editor is open.
            if (this.JfxWindow != null)
            {
                // On Office major versions below 14 the print is canceled. On later versions the
                // editors are closed and printing goes ahead.
                if (ExcelApplication.OfficeMajorVersion < 14)
                {
                    // Even though we can't close the window we can cancel
                    // printing until it is closed.
                    e.Cancel = true;
                }
                else
                {
                    this.CloseJfx();
                    this.CloseReportOptions();
                }
            }
        }

        /// <summary>
        /// When the worksheet changes a dropped function or snippet may
        /// need to be written.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void Application_SheetChanged(object sender, SheetChangedEventArgs e)
        {
            // The two checks are independent, so one change can complete both a function drop and
            // a snippet drop if both target the same range.
            var droppedFunction = this.FunctionDropper?.Range?.Equals(e.Range) == true;

            if (droppedFunction)
            {
                this.DropFunction(e);
            }

            if (this.DraggedSnippet?.DropRange?.Equals(e.Range) == true)
            {
                this.DropSnippet(e);
            }
        }

        /// <summary>
        /// The progress has completed; perform post actions.
        /// </summary>
        private void ProgressManager_ProgressCompleted()
        {
            // ExcelAsyncUtil.QueueAsMacro runs the check later on Excel's main thread, where Excel
            // objects can be used.
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                // Connections are closed only when they are not meant to stay open and automatic
                // calculation is off.
                if (!DataSourceManager.Instance.KeepConnectionsOpen && !ExcelContext.Instance.Application.CalculationEnabled)
                {
                    DataSourceManager.Instance.CloseAll();
                }
            });
        }

        /// <summary>
        /// When the Browser is closed, the Excel window will be set
        /// as the foreground window.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void BrowserWindow_Closed(object sender, EventArgs e)
        {
            // Releases the closed Browser through CloseBrowser and brings Excel to the front.
            this.CloseBrowser();
            WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
        }

        private void SnippetsWindow_Closed(object sender, EventArgs e)
        {
            // CloseSnippets has already cleared the field when it closes the window itself. In
            // that case this handler is unhooked beforehand and does not run.
            this.CloseSnippets();
            WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
        }

        /// <summary>
        /// When the Financials window is closed, the Excel window will
        /// be brought to the foreground.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void Financials_Closed(object sender, EventArgs e)
        {
            // CloseFinancials unhooks this handler before closing the window itself, so this
            // handler only runs when the user closes the window.
            this.CloseFinancials();
            WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
        }

        private void WpfWindow_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the window's dispatcher running. The error is
            // then logged and shown.
            e.Handled = true;
            JetLogger.Instance.Log(e.Exception);
            JetAddIn.Instance.HandleException(e.Exception, true);
        }

        /// <summary>
        /// When the Report Options window is closed, clean up resources.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ReportOptionsWindow_Closed(object sender, EventArgs e)
        {
            // Runs on the report options window's thread. It detaches handlers, disposes the view
            // model if disposable, shuts down the dispatcher, clears the field and re-enables the
            // ribbon.
            this.ReportOptionsWindow.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
            this.ReportOptionsWindow.Closed -= this.ReportOptionsWindow_Closed;

            (this.ReportOptionsWindow.DataContext as IDisposable)?.Dispose();

            this.ReportOptionsWindow.Dispatcher.InvokeShutdown();

            this.ReportOptionsWindow = null;
            JetAddIn.Instance.EnableExcelRibbon();
        }

        /// <summary>
        /// When the Jfx window is closed, the Excel window will
        /// be brought to the foreground.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void Jfx_Closed(object sender, EventArgs e)
        {
            // Handles both the user closing the editor and the Close issued by CloseJfx. In the
            // second case JfxWindow is already null.
            JetLogger.Instance.Log((Func<object>)null);

            // When the editor closed without saving, the ribbon's selected function is taken again
            // from the active cell. A null JfxWindow makes this comparison false.
            if (this.JfxWindow?.SavedOk == false)
            {
                JetAddIn.Instance.SelectedJetFunction = this.GetSelectedJfxFunction();
            }

            this.CloseJfx();
            JetAddIn.Instance.EnableExcelRibbon();
            WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
            // Pending Windows Forms messages are processed before interactivity is restored, which
            // undoes DisableInteractivity from ShowJfx.
            System.Windows.Forms.Application.DoEvents();
            ExcelContext.Instance.Application.RestoreInteractivity();
        }

        private void DataSource_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Any property change on a data source means the defaults need saving at the next
            // reset or disposal.
            this.SaveDataSourcesRequired = true;
        }

        /// <summary>
        /// When the Browser is hidden, the Excel window will be brought
        /// to the foreground.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void BrowserWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the Browser saves data sources and brings Excel forward. Showing it does
            // nothing here.
            if ((bool)e.NewValue == false)
            {
                JetDataSourceSettings.DataSources.Save();
                WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
            }
        }

        private void ReportWizard_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Favorites are saved when the wizard unloads, and errors are handled without
                // stopping cleanup.
                JetDataSourceSettings.DataSources.SaveFavorites();
            }
            catch (Exception exception)
            {
                ErrorHandler.Handle(exception);
            }
            finally
            {
                var wizard = sender as Telrirex.ReportWizard.Views.ReportWizardWindow;
                // Handlers are detached in the finally block, so a failed save still releases the
                // wizard.
                wizard.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                wizard.Unloaded -= this.ReportWizard_Unloaded;
            }
        }

        private void BatchReportWizard_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Favorites are saved when the batch wizard unloads, and errors are handled
                // without stopping cleanup.
                JetDataSourceSettings.DataSources.SaveFavorites();
            }
            catch (Exception exception)
            {
                ErrorHandler.Handle(exception);
            }
            finally
            {
                var wizard = sender as BatchReportWizardWindow;
                // Handlers are detached in the finally block, so a failed save still releases the
                // wizard.
                wizard.Dispatcher.UnhandledException -= this.WpfWindow_UnhandledException;
                wizard.Unloaded -= this.BatchReportWizard_Unloaded;
            }
        }
        #endregion

        #region Disposing
        /// <summary>
        /// A flag to indicate whether <c>JetTools</c> has been disposed.
        /// </summary>
        private bool Disposed { get; set; }

        /// <summary>
        /// The cleanup method.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup and suppresses finalization.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this <c>JetTools</c> instance.
        /// </summary>
        /// <param name="disposing">
        /// If true being called by user (managed code), otherwise this method is
        /// called by .NET due to a finalizer.
        /// </param>
        protected void Dispose(bool disposing)
        {
            // Closes Financials, report options, function editor and Browser, saves pending data
            // source defaults, and unsubscribes the Excel and progress events. It then clears the
            // singleton so the next Instance read builds a new object.
            if (!this.Disposed)
            {
                if (disposing)
                {
                    this.CloseFinancials();
                    this.CloseReportOptions();
                    this.CloseJfx();
                    this.CloseBrowser();

                    if (this.SaveDataSourcesRequired)
                    {
                        JetDataSourceSettings.DataSources.Save();
                        this.SaveDataSourcesRequired = false;
                    }

                    ProgressManager.Instance.ProgressCompleted -= this.ProgressManager_ProgressCompleted;
                    ExcelContext.Instance.Application.WorkbookActivate -= this.Application_WorkbookActivate;
                    ExcelContext.Instance.Application.WorkbookClosing -= this.Application_WorkbookClosing;
                    ExcelContext.Instance.Application.WorkbookBeforeSave -= this.Application_WorkbookBeforeSave;
                    ExcelContext.Instance.Application.WorkbookBeforePrint -= this.Application_WorkbookBeforePrint;
                    ExcelContext.Instance.Application.SheetChanged -= this.Application_SheetChanged;

                    myInstance = null;
                }

                // The flag is set whether disposing is true or false, so cleanup runs at most
                // once.
                this.Disposed = true;
            }
        }
        #endregion
    }
}
