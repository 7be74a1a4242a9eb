/*
 * Connects an Excel add-in to its ribbon and to shared license, settings, data source and
 * telemetry singletons. Init creates the single instance and runs the startup steps in order:
 * Excel context, settings and culture, license reset, data source reload with a background
 * preload, and Excel event subscriptions. Excel re-queries the ribbon's visible, enabled, caption
 * and tip callbacks after the Update methods and the workbook and sheet event handlers invalidate
 * its controls. The callbacks answer from shared state held here, such as CheckErrorEnabled,
 * IsDrilldownButtonEnabled, SelectedJetFunction and DrawDrilldownButton. Ribbon calls depend on
 * LoadRibbon having run, and Close undoes Init by unsubscribing, disposing the singletons and
 * clearing Instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ExcelDna.Integration;
using Telrirex;
using Telrirex.AI;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Views;
using TalbeTia.UI.Windows;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data.Shared.SynapseWithFandSC;
using Telrirex.Drilldown;
using Telrirex.DynamicWebServices;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Functions;
using Telrirex.Licensing.Shared;
using Telrirex.PlatformIntegration;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.Shared.Models;
using Telrirex.Settings;
using Telrirex.Telemetry.Models;
using Telrirex.Telemetry;
using Application = System.Windows.Forms.Application;
using DataSourceType = GartaDex.DataSourceType;
using IAuthenticationResultWrapper = Telrirex.Data.Shared.Wrappers.IAuthenticationResultWrapper;
using Windows = System.Windows;
using NavWebServiceAuthenticationType = Telrirex.Data.Shared.Nav.NavWebServiceAuthenticationType;

namespace Telrirex
{
    /// <summary>
    /// Instances are created only by Init, because the constructor is private. Instance then holds
    /// that object until Close. Event handlers, ribbon callbacks and mediator functions all run
    /// against this one object, so state such as SelectedJetFunction is shared by all of them.
    /// </summary>
    internal class JetAddIn
    {
        /// <summary>
        /// Init assigns this before any other startup step and Close sets it back to null in its
        /// finally block. Code that reads Instance after Close gets null.
        /// </summary>
        public static JetAddIn Instance { get; private set; }

        /// <summary>
        /// Reads through to the PlatformIntegrationService singleton on each access.
        /// GetControlVisible uses it to check for a cached token, and AiConfigurationUrl uses it
        /// for its URL.
        /// </summary>
        public static PlatformIntegrationService PlatformInstance
        {
            get { return PlatformIntegrationService.Instance; }
        }

        /// <summary>
        /// Read from the platform service on every access, so a changed AiUrl shows up at the next
        /// call without any refresh here.
        /// </summary>
        public string AiConfigurationUrl
        {
            get
            {
                return PlatformInstance.AiUrl;
            }
        }

        #region private variables
        
        /// <summary>
        /// Backing fields for CheckErrorEnabled and IsDrilldownButtonEnabled. Those setters compare
        /// against these values so that a ribbon control is invalidated only when the state
        /// actually flips.
        /// </summary>
        private bool myCheckErrorEnabled;
        private bool myIsDrilldownButtonEnabled;
        /// <summary>
        /// Raw stored value behind LastUsedFunction. The getter can return a different function
        /// when this one's ribbon item is hidden, so read this field directly only when the stored
        /// value is needed.
        /// </summary>
        private JetFunctionNames myLastUsedFunction;

        #endregion

        #region public properties

        /// <summary>
        /// Set by UpdateSheetSelection from the function found in the active cell. It is null when
        /// none is found. The tooltip and supertip callbacks fall back to LastUsedFunction when it
        /// is null, and UpdateDrilldownRibbonButton treats null as not enabled.
        /// </summary>
        public JetFunctionNames? SelectedJetFunction { get; set; }

        /// <summary>
        /// Passed to JetRibbon for tooltips, supertips and captions of every tag except JfxLarge,
        /// whose texts always use RunType.Report.
        /// </summary>
        public RunType LastRunType { get; set; } = RunType.Report;

        /// <summary>
        /// Evaluated when the instance is constructed from the EnableNoCalcAsDefault setting.
        /// Update recomputes it only when JetSettings reports NoCalcValueChanged, so a value
        /// assigned in between survives until that setting changes.
        /// </summary>
        public GoToDesignType LastGoToDesignType { get; set; } = JetSettings.Instance.EnableNoCalcAsDefault ? GoToDesignType.GoToDesignNoCalc : GoToDesignType.GoToDesign;

        public ExportToWord LastUsedExportToWord { get; set; }

        /// <summary>
        /// Falls back when the stored function's ribbon item is hidden. Each JetFunctionNames value
        /// is mapped through GetFunctionRibbonItem, and the first one whose item is visible is
        /// returned, in Enum.GetValues order (ascending underlying value). If no item is visible,
        /// the stored value is returned unchanged. For example, a stored NP with JfxNP hidden
        /// returns whichever value comes first with a visible item.
        /// </summary>
        public JetFunctionNames LastUsedFunction
        {
            get
            {
                if (!JetSettings.Instance.IsRibbonItemVisible(GetFunctionRibbonItem(myLastUsedFunction)))
                {
                    foreach (JetFunctionNames jetFunction in Enum.GetValues(typeof(JetFunctionNames)))
                    {
                        if (JetSettings.Instance.IsRibbonItemVisible(GetFunctionRibbonItem(jetFunction)))
                        {
                            return jetFunction;
                        }
                    }
                }

                return myLastUsedFunction;
            }

            set
            {
                // Stores the value without any visibility check. The check happens only when the
                // value is read.
                myLastUsedFunction = value;
            }
        }

        /// <summary>
        /// True only for an Express product whose license allows neither design nor view.
        /// GetControlEnabled, the tip callbacks and the trial tags pass or test it.
        /// </summary>
        public bool IsJetExpressUnregistered
        {
            get
            {
                return ProductManager.Instance.IsExpress && !LicenseManager.Instance.AllowDesign && !LicenseManager.Instance.AllowView;
            }
        }

        /// <summary>
        /// Null until LoadRibbon runs. The UpdateJfxButton family of methods tests this for null
        /// instead of testing RibbonLoaded, and both are set together in LoadRibbon.
        /// </summary>
        public JetRibbon JetRibbon { get; private set; }

        /// <summary>
        /// Gates ShowDrilldownButton. Init sets it to true. Each WorkbookActivate sets it to true
        /// only outside design mode. SheetChanged clears it when a change is not on a pivot table
        /// range.
        /// </summary>
        public bool DrawDrilldownButton { get; set; }

        /// <summary>
        /// Cleared by Update and set again by the caption callback for the BelroTia tag. A false
        /// value means Excel has not yet re-queried the ribbon since the last full invalidation.
        /// </summary>
        public bool RibbonUpdateComplete { get; private set; }

        /// <summary>
        /// Workbook names compared case-insensitively with the current culture. This class only
        /// reads the set, in Application_WorkbookActivate, to decide whether multi-threaded
        /// calculation is switched off or back on.
        /// </summary>
        public HashSet<string> SingleThreadedWorkbooks { get; } = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

        #endregion

        #region private properties

        /// <summary>
        /// Wrapper around the IRibbonUI, created in LoadRibbon. The CheckErrorEnabled and
        /// IsDrilldownButtonEnabled setters call it whenever their value changes, so those changes
        /// rely on LoadRibbon having run.
        /// </summary>
        private RibbonUI RibbonUI { get; set; }

        /// <summary>
        /// False only between DisableExcelRibbon and EnableExcelRibbon. GetControlEnabled ANDs it
        /// in first, so every control reports disabled while it is false.
        /// </summary>
        private bool JetControlsEnabled { get; set; }

        /// <summary>
        /// Answers the "Tab" visibility tag in both visibility tables. DisableExcelRibbon and
        /// EnableExcelRibbon toggle it.
        /// </summary>
        private bool RibbonTabsVisible { get; set; }

        /// <summary>
        /// Drives the check-error button. The setter invalidates BtnCheckError only on a real
        /// change, so repeated selection events with the same result cause no redraw. The mediator
        /// exposes the value through GetCheckErrorEnabled.
        /// </summary>
        private bool CheckErrorEnabled
        {
            get
            {
                return myCheckErrorEnabled;
            }
            set
            {
                if (myCheckErrorEnabled != value)
                {
                    myCheckErrorEnabled = value;
                    RibbonUI.InvalidateControl("BtnCheckError");
                }
            }
        }

        /// <summary>
        /// Drives the drilldown ribbon button. The value is computed in
        /// UpdateDrilldownRibbonButton, BtnDrilldown is invalidated only on change, and the
        /// mediator exposes it through GetDrilldownButtonEnabled.
        /// </summary>
        private bool IsDrilldownButtonEnabled
        {
            get
            {
                return myIsDrilldownButtonEnabled;
            }
            set
            {
                if (myIsDrilldownButtonEnabled != value)
                {
                    myIsDrilldownButtonEnabled = value;
                    RibbonUI.InvalidateControl("BtnDrilldown");
                }
            }
        }

        /// <summary>
        /// Set only by LoadRibbon and never reset in this class. Update, UpdateMode,
        /// UpdateDefaultDataSource and UpdateDefaultCompany do their ribbon work only when it is
        /// true.
        /// </summary>
        private bool RibbonLoaded { get; set; }

        private bool ThrowRibbonLoadException { get; set; }

        #endregion

        /// <summary>
        /// Sets the initial state: ribbon tabs visible, controls enabled, check error off.
        /// Initializers such as LastGoToDesignType have already read JetSettings by the time this
        /// body runs.
        /// </summary>
        private JetAddIn()
        {
            RibbonLoaded = false;
            myCheckErrorEnabled = false;
            RibbonTabsVisible = true;
            JetControlsEnabled = true;

            ThrowRibbonLoadException = true;
        }

        /// <summary>
        /// Order matters throughout. ExcelContext must exist before anything reads it. Settings and
        /// culture come before the license reset. Data sources are reloaded only after the license
        /// step. The update manager and the Excel event subscriptions come last, once the state
        /// they touch is ready. Several steps catch exceptions and report them through
        /// HandleException, so Init can finish with a partially loaded configuration.
        /// </summary>
        public static void Init(Microsoft.Office.Interop.Excel.Application app)
        {
            // Assigned first so that the HandleException calls and the event handler and mediator
            // delegates below bind to this object.
            Instance = new JetAddIn();

            // Every later step, including HandleException, reads ExcelContext.Instance, so the
            // context is initialized before anything else.
            ExcelContext.Init((Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application);

            try
            {
                // Reading JetSettings.Instance inside this try means a failure raised by that
                // access is reported through HandleException, with showError requested, instead of
                // escaping Init.
                var isValue = JetSettings.Instance;
            }
            catch (Exception ex)
            {
                Instance.HandleException(ex, true);
            }

            // The error log is initialized only when logging is enabled in settings. Otherwise the
            // JetLogger calls below go to whatever logging state JetLogger already has.
            if (JetSettings.Instance.LoggingEnabled)
            {
                JetTools.Instance.InitErrorLog();
            }

            // Applies the UI culture from settings to the current thread before any dialog below
            // can show localized text.
            Instance.SetUICulture();

            // The message is built inside a lambda, so the Excel properties are read only if the
            // logger evaluates it.
            JetLogger.Instance.Log(() => string.Format("Interactive: {0}, Visible: {1}, IsEnglish: {2}, Function language code: {3}", ExcelContext.Instance.Application.Interactive, ExcelContext.Instance.Application.Visible, ExcelContext.Instance.Application.IsEnglish, ExcelContext.Instance.Application.FunctionLanguageCode));

            // Assigned as delegates, so ErrorHandler reads Excel's interactive state and the
            // window handle at the moment of each error, not once at startup.
            ErrorHandler.ShowErrors = ExcelContext.Instance.Application.GetInteractive;
            ErrorHandler.GetOwnerHandle = () => ExcelContext.Instance.Handle;

            // The method group is stored, so each prompt decision reads Excel's current Visible
            // state.
            DataSourceManager.Instance.AllowPrompting = Instance.AllowDataSourcePrompting;

            JetFunctionEvaluator.Init();

            // The activation token manager receives a product object built from Excel's user name
            // before the license reset below uses it.
            ActivationTokenManager.Instance.Initialize(new Framework.BelroTiaProfessionalProduct(ExcelContext.Instance.Application.UserName));

            #region ensure license matches product

            try
            {
                // Resets the license for the current Platform setting. A failure is reported but
                // does not stop Init, so later steps may run with no token.
                LicenseManager.Instance.Reset(JetSettings.Instance.Platform, true);
                JetLogger.Instance.Log(() => "License reset complete");
            }
            catch (Exception ex)
            {
                Instance.HandleException(ex, true);
            }

            #endregion

            // Only the Basics edition tests the configuration service connection at startup.
            if (ProductManager.Instance.EditionType == EditionType.Basics)
            {
                JetTools.Instance.TestConfigurationServiceConnection(false, false);
            }

            #region set online flag

            // Settings are reloaded for real or simulated Express products before the token update
            // flag below is turned off.
            if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress)
            {
                JetSettings.Instance.Reload();
            }

            #endregion

            // Turned off after the license steps, which run with whatever value settings loaded.
            JetSettings.Instance.ForceSynchronousTokenUpdate = false;

            try
            {
                // Load data sources after license check
                JetDataSourceSettings.DataSources.Reload();

                // The preload runs on the thread pool and Init does not wait for it. Its
                // exceptions are only logged, never shown. The outer catch covers only Reload and
                // the scheduling of the task.
                Task.Run(() =>
                {
                    try
                    {
                        JetDataSourceSettings.DataSources.PreloadDefaultDataSource();
                        JetLogger.Instance.Log(() => "Default data source preloaded");
                    }
                    catch (Exception ex)
                    {
                        JetLogger.Instance.Log(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                // The error dialog is suppressed only when centralized settings are in use and a
                // configuration service connection error is already flagged. That case is already
                // shown by the CentralizedSettingsError ribbon item. For example,
                // UseCentralizedSettings true with ConfigurationServiceConnectionError true gives
                // showError false.
                bool showError = !JetSettings.Instance.UseCentralizedSettings || !JetSettings.Instance.ConfigurationServiceConnectionError;
                Instance.HandleException(ex, showError);
            }

            // Logged whether or not the reload above succeeded.
            JetLogger.Instance.Log(() => "Data source reload complete");

            // Runs even when the data source reload failed.
            JetTools.Instance.WriteOfficeDataConnections(false);

            // Initialize update manager now that everything else has been initialized
            UpdateAvailableManager.Init(Instance.Update);

            // These seven subscriptions are removed one for one in Dispose. A handler added here
            // without a matching removal there stays attached after Close.
            ExcelContext.Instance.Application.WorkbookActivate += Instance.Application_WorkbookActivate;
            ExcelContext.Instance.Application.WorkbookOpen += Instance.Application_WorkbookOpen;
            ExcelContext.Instance.Application.WorkbookClosing += Instance.Application_WorkbookClosing;
            ExcelContext.Instance.Application.WorksheetActivate += Instance.Application_WorksheetActivate;
            ExcelContext.Instance.Application.SheetSelectionChanged += Instance.Application_SheetSelectionChanged;
            ExcelContext.Instance.Application.SheetChanged += Instance.Application_SheetChanged;
            ExcelContext.Instance.Application.WorkbookBeforeSave += Instance.Application_WorkbookBeforeSave;

            // The key change is made only when the option is on and Excel is visible and
            // interactive, because TurnOffTransitionNavigationKeys first shows a message box.
            if (ExcelContext.Instance.Application.TransitionNavigationKeys && ExcelContext.Instance.Application.Visible && ExcelContext.Instance.Application.Interactive)
            {
                Instance.TurnOffTransitionNavigationKeys();
            }

            Instance.DrawDrilldownButton = true; // To force the drilldown ribbon button status the first time a workbook is loaded.

            // From here other components can query this instance through the Mediator. Close later
            // calls Mediator.Instance.Clear.
            Instance.RegisterMediatorFunctions();

            // showedUserTypeWindow is filled by the registration call. When that window was shown,
            // the CEIP agreement is skipped for this start.
            var showedUserTypeWindow = false;
            var expressRegisteredOrignal = false;
            if (Instance.ShouldShowExpressRegistrationWindow())
            {
                expressRegisteredOrignal = JetTools.Instance.ShowExpressRegistration(out showedUserTypeWindow);
            }

            // Only asked when the registration flow did not already show the user type window.
            if (!showedUserTypeWindow && JetTools.Instance.ShouldShowCEIPWindow())
            {
                JetTools.Instance.ShowCeipAgreement(false);
            }

            #region send first telemetry event

            // The telemetry user ID is set only when a license token exists. The session below is
            // logged either way.
            if (LicenseManager.Instance.GetTokenCopy() != null)
            {
                ExcelAddInTelemetryManager.SetUserID(JetSettings.Instance.CEIPUserId);
                JetLogger.Instance.Log(() => "CEIP user ID logic complete");
            }


            ExcelAddInTelemetryManager.Instance.LogSession();
            JetLogger.Instance.Log(() => "First telemetry event sent");

            #endregion

            // Stamped on every start but persisted here only through the saves below. With no
            // first run, no new Express registration and no platform update, the value is not
            // saved by Init.
            JetSettings.Instance.LastOpenedDate=DateTime.Now;

            // A first run or a new Express registration persists the settings written above.
            if (JetSettings.Instance.IsFirstRun || expressRegisteredOrignal)
            {
                JetSettings.Instance.Save(false);
            }

            // This will update the settings properties to the platform provided ones.
            if (JetSettings.Instance.IsPlatformUpdateRequired)
            {
                // Runs after the optional save above, so both saves can happen in one start.
                JetSettings.Instance.SetPlatformSettings();
                JetSettings.Instance.Save(false);
            }

            // Runs after settings, license and data sources are loaded.
            AIAuthorAssist.Init();

            // EmptyFilterException and NullReferenceException are never sent as telemetry. All
            // other exceptions are recorded against the current run, flagged when they are
            // BelroTiaException.
            ErrorHandler.SendAnalyticsEvent = (Action<Exception>)(exception =>
            {
                if (!(exception is EmptyFilterException) && !(exception is NullReferenceException))
                {
                    ExcelAddInTelemetryManager.Instance.RecordException(exception.GetType().FullName, ExcelAddInTelemetryManager.Instance.RunId, exception is BelroTiaException);
                }
            });

            // Sent after the telemetry user ID and session have been set up above.
            JetTools.Instance.SendUserInfoToTelemetry();

            // Changes raised before the ribbon loads are ignored. LoadRibbon seeds the data source
            // and company selection itself, so nothing is lost.
            JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssistChanged += () =>
            {
                if (Instance.RibbonLoaded)
                {
                    Instance.RibbonUI.InvalidateControl("MnuDataSource");
                    Instance.RibbonUI.InvalidateControl("MnuCompany");
                }
            };
        }

        #region public methods
        
        /// <summary>
        /// Teardown in order: drilldown window, scheduler, mediator registrations, WPF dispatcher
        /// frames, then the final telemetry. The finally block still disposes and clears Instance
        /// when a step throws, and the exception then propagates to the caller.
        /// </summary>
        public void Close()
        {
            JetLogger.Instance.Log();

            try
            {
                // In case the scheduler has left an open window behind.
                DrilldownManager.Instance.CloseGridDrilldownWindow();

                JetTools.Instance.CloseScheduler();

                // Clears what RegisterMediatorFunctions added during Init. Components that query
                // the mediator after this no longer reach this instance.
                Mediator.Instance.Clear();

                // Asks every WPF dispatcher frame on this thread to exit, including nested frames
                // such as those of modal windows.
                Windows.Threading.Dispatcher.ExitAllFrames();

                // Records the whole session length in seconds as a window event before the
                // collected exceptions are aggregated.
                ExcelAddInTelemetryManager.Instance.Log(new WindowEvent("ExcelApplication", ExcelAddInTelemetryManager.Instance.ElapsedTime.TotalSeconds, false), true);
                ExcelAddInTelemetryManager.Instance.AggregateExceptions();
            }
            finally
            {
                Dispose();
                Instance = null;
            }
        }

        /// <summary>
        /// Narrows showError to a visible, interactive Excel and runs recovery first. It ends
        /// progress only when an error will be shown. Identity token failures set
        /// ServiceTierAuthenticationError and open the login window instead of an error dialog.
        /// Everything else goes to ErrorHandler with ShowNextError. For example, a failure during a
        /// hidden Excel start is still handled but not displayed.
        /// </summary>
        public void HandleException(Exception ex, bool showError = true)
        {
            // Both Visible and Interactive must be true. A requested dialog is dropped when Excel
            // is hidden or automation has turned interaction off.
            showError = showError && ExcelContext.Instance.Application != null && ExcelContext.Instance.Application.Visible && ExcelContext.Instance.Application.Interactive;

            HandleExceptionRecovery(ex);

            if (showError)
            {
                // EndProgress runs only when an error will be displayed, so that the dialog does
                // not appear over an open progress indicator.
                ProgressManager.Instance.EndProgress(false);
            }

            // Token failures are not passed to ErrorHandler. The flag makes the
            // CentralizedSettingsError and Notifications ribbon items visible.
            if (ex is MissingIdentityServerRefreshTokenException || ex is InvalidAccessTokenException)
            {
                JetSettings.Instance.ServiceTierAuthenticationError = true;

                if (showError)
                {
                    ShowOffice365Login();
                }
            }
            else
            {
                // ShowNextError is set right before Handle so that the flag applies to this error
                // only.
                ErrorHandler.ShowNextError = showError;
                ErrorHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Nothing happens until the ribbon is loaded. RibbonUpdateComplete goes false here and
        /// back to true when the BelroTia tab caption callback runs during the redraw, so it marks
        /// that the invalidated ribbon has been re-queried.
        /// </summary>
        public void Update()
        {
            JetLogger.Instance.Log();

            if (RibbonLoaded)
            {
                // The design mode flag is copied before the full invalidation so that callbacks
                // answered through JetRibbon use the current mode.
                JetRibbon.InDesignMode = ExcelContext.Instance.InDesignMode;

                // The change flag is consumed once. It is reset, and the design type follows the
                // new default. A choice the user made meanwhile is replaced only at this point.
                if (JetSettings.Instance.NoCalcValueChanged)
                {
                    JetSettings.Instance.NoCalcValueChanged = false;
                    Instance.LastGoToDesignType = JetSettings.Instance.EnableNoCalcAsDefault ? GoToDesignType.GoToDesignNoCalc : GoToDesignType.GoToDesign;
                }

                RibbonUpdateComplete = false;
                RibbonUI.Invalidate();
            }
        }

        /// <summary>
        /// Invalidates only the controls whose state depends on design mode, license or login. It
        /// runs on Excel's thread through InvokeIfRequired. With doEvents set, pending Windows
        /// messages are pumped afterwards so the ribbon can repaint before the caller continues.
        /// LoadRibbon passes false.
        /// </summary>
        public void UpdateMode(bool doEvents = true)
        {
            JetLogger.Instance.Log();

            if (RibbonLoaded)
            {
                ExcelThreadUtility.InvokeIfRequired(() =>
                {
                    JetRibbon.InDesignMode = ExcelContext.Instance.InDesignMode;
                    JetRibbon.RefreshRibbon();

                    // The split run controls are invalidated only in split button mode, since that
                    // is the only mode in which they are visible.
                    if (JetSettings.Instance.RunRibbon == RibbonButtonMode.SplitButton)
                    {
                        RibbonUI.InvalidateControl("SplitRun");
                        RibbonUI.InvalidateControl("SplitBtnRunLarge");
                    }

                    RibbonUI.InvalidateControl("BtnDesign");
                    RibbonUI.InvalidateControl("SplitDesign");
                    RibbonUI.InvalidateControl("BtnDesignFast");
                    RibbonUI.InvalidateControl("MenuDesign");
                    RibbonUI.InvalidateControl("BtnDesignLarge");

                    RibbonUI.InvalidateControl("BtnJfxNl");
                    RibbonUI.InvalidateControl("BtnJfxNf");
                    RibbonUI.InvalidateControl("BtnJfxNp");
                    RibbonUI.InvalidateControl("BtnJfxGl");
                    RibbonUI.InvalidateControl("BtnJfxNlLarge");
                    RibbonUI.InvalidateControl("BtnJfxNfLarge");
                    RibbonUI.InvalidateControl("BtnJfxNpLarge");
                    RibbonUI.InvalidateControl("BtnJfxGlLarge");
                    RibbonUI.InvalidateControl("BtnFinancials");
                    RibbonUI.InvalidateControl("SplitJfxBtn");
                    RibbonUI.InvalidateControl("BtnJfxLarge");
                                        
                    RibbonUI.InvalidateControl("BtnTableBuilder");
                    RibbonUI.InvalidateControl("BtnPublish");
                    RibbonUI.InvalidateControl("BtnReportOptions");
                    RibbonUI.InvalidateControl("BtnBrowser");
                    RibbonUI.InvalidateControl("BtnSnippets");
                    RibbonUI.InvalidateControl("SplitQuote");
                    RibbonUI.InvalidateControl("BtnUnlock");
                    RibbonUI.InvalidateControl("BtnUnhide");
                    RibbonUI.InvalidateControl("SplitExportWordBtn");
                    RibbonUI.InvalidateControl("BtnExportToWordLarge");
                    RibbonUI.InvalidateControl("BtnConfigureWordExport");
                    RibbonUI.InvalidateControl("BtnGenerateWord");
                    RibbonUI.InvalidateControl("SplitLineosBtn");
                    RibbonUI.InvalidateControl("BtnLineosDocAssist");
                    RibbonUI.InvalidateControl("BtnOpenLineos");
                    RibbonUI.InvalidateControl("BtnConfigureReportAssist");
                    RibbonUI.InvalidateControl("TestConnection");

                    // Already inside the Excel-thread delegate, so its own InvokeIfRequired is
                    // expected to run directly here.
                    UpdatePlatformButtons();

                    // These groups are invalidated only for Financials products, whose visibility
                    // table ties them to design mode.
                    if (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials)
                    {
                        RibbonUI.InvalidateControl("GrpTools");
                        RibbonUI.InvalidateControl("GrpSettings");
                        RibbonUI.InvalidateControl("MnuSettings");
                        RibbonUI.InvalidateControl("BtnApplicationSettings");
                        RibbonUI.InvalidateControl("GrpInformation");
                        RibbonUI.InvalidateControl("MnuHelp");
                        RibbonUI.InvalidateControl("BtnAbout");
                        RibbonUI.InvalidateControl("GrpReportModeNotification");
                    }
                });

                if (doEvents)
                {
                    // Each DoEvents call handles the messages queued at that moment. Repeating it
                    // 100 times lets messages posted during the invalidation be processed before
                    // the method returns.
                    for (int i = 0; i < 100; ++i)
                    {
                        Application.DoEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Purges the function cache and the query filter caches first, since cached results belong
        /// to the previous default. With the ribbon loaded, it then saves the ribbon's selected
        /// data source as the default and refreshes the company menu. Update is called either way,
        /// and it does nothing before the ribbon loads.
        /// </summary>
        public void UpdateDefaultDataSource()
        {
            JetLogger.Instance.Log();

            FunctionCache.Purge();
            DataSourceManager.Instance.ClearQueryFilterCaches();

            if (RibbonLoaded)
            {
                JetDataSourceSettings.DataSources.SetDefault(JetRibbon.SelectedDataSource);
                JetDataSourceSettings.DataSources.SaveDefaults();

                // The company menu is refreshed because the company list depends on the data
                // source that just became the default.
                RibbonUI.InvalidateControl("MnuCompany", true);

                ExcelThreadUtility.InvokeIfRequired(() =>
                {
                    // The return value is discarded. The call runs on Excel's thread whenever the
                    // default data source changes.
                    new Telrirex.AI.Bridge().IsReportAssistantConfigured();
                });
            }

            Update();
        }

        /// <summary>
        /// Purges the same caches as UpdateDefaultDataSource but invalidates no ribbon control. The
        /// saved company comes from the ribbon's current selection and is converted to a
        /// SettingValue&lt;string&gt;.
        /// </summary>
        public void UpdateDefaultCompany()
        {
            JetLogger.Instance.Log();

            FunctionCache.Purge();
            DataSourceManager.Instance.ClearQueryFilterCaches();

            if (RibbonLoaded)
            {
                JetDataSourceSettings.DataSources.Default.DefaultCompany = (SettingValue<string>)JetRibbon.SelectedCompany;
                JetDataSourceSettings.DataSources.SaveDefaults();
            }
        }

        /// <summary>
        /// Refreshes only the large and GL function buttons, whose tips depend on
        /// SelectedJetFunction. UpdateSheetSelection calls it right after that property changes.
        /// </summary>
        public void UpdateJfxButton()
        {
            JetLogger.Instance.Log();

            if (JetRibbon != null)
            {
                ExcelThreadUtility.InvokeIfRequired(() =>
                {
                    RibbonUI.InvalidateControl("BtnJfxLarge");
                    RibbonUI.InvalidateControl("BtnJfxGl");
                    RibbonUI.InvalidateControl("BtnJfxGlLarge");
                });
            }
        }

        /// <summary>
        /// Refreshes the four Word export controls on Excel's thread. It does nothing before
        /// LoadRibbon.
        /// </summary>
        public void UpdateExportToWordButton()
        {
            JetLogger.Instance.Log();

            if (JetRibbon != null)
            {
                ExcelThreadUtility.InvokeIfRequired(() =>
                {
                    RibbonUI.InvalidateControl("SplitExportWordBtn");
                    RibbonUI.InvalidateControl("BtnExportToWordLarge");
                    RibbonUI.InvalidateControl("BtnConfigureWordExport");
                    RibbonUI.InvalidateControl("BtnGenerateWord");
                });
            }
        }

        /// <summary>
        /// Refreshes the five design controls, whose visibility flips with design mode.
        /// </summary>
        public void UpdateDesignButton()
        {
            JetLogger.Instance.Log();

            if (JetRibbon != null)
            {
                ExcelThreadUtility.InvokeIfRequired(() =>
                {
                    RibbonUI.InvalidateControl("BtnDesign");
                    RibbonUI.InvalidateControl("SplitDesign");
                    RibbonUI.InvalidateControl("BtnDesignFast");
                    RibbonUI.InvalidateControl("MenuDesign");
                    RibbonUI.InvalidateControl("BtnDesignLarge");
                });
            }
        }

        /// <summary>
        /// Refreshes Login and Logout, whose visibility depends on the cached platform token.
        /// UpdateMode also calls this.
        /// </summary>
        public void UpdatePlatformButtons()
        {
            JetLogger.Instance.Log();

            if (JetRibbon != null)
            {
                ExcelThreadUtility.InvokeIfRequired(() =>
                {
                    RibbonUI.InvalidateControl("BtnLogin");
                    RibbonUI.InvalidateControl("BtnLogout");
                });
            }
        }

        /// <summary>
        /// The wait cursor is restored in finally, and Update re-queries the ribbon so that the Tab
        /// callback now returns false and GetControlEnabled returns false for every control.
        /// </summary>
        public void DisableExcelRibbon()
        {
            JetLogger.Instance.Log();

            ExcelContext.Instance.Application.SetWaitCursor();
            try
            {
                RibbonTabsVisible = false;
                JetControlsEnabled = false;

                ExcelContext.Instance.Application.ToggleExcelFormulaBarVisibility(false);
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreCursor();
                Update();
            }
        }

        /// <summary>
        /// The flags are set before the try, so the ribbon state is restored even when showing the
        /// formula bar fails. Update still runs in finally.
        /// </summary>
        public void EnableExcelRibbon()
        {
            JetLogger.Instance.Log();

            RibbonTabsVisible = true;
            JetControlsEnabled = true;
            try
            {
                ExcelContext.Instance.Application.ToggleExcelFormulaBarVisibility(true);
            }
            finally
            {
                Update();
            }
        }

        /// <summary>
        /// JetControlsEnabled short-circuits the call, so JetRibbon is not consulted while the
        /// ribbon is disabled. JetRibbon must already exist from LoadRibbon.
        /// </summary>
        public bool GetControlEnabled(string tag)
        {
            return JetControlsEnabled && JetRibbon.GetControlEnabled(tag, UserType, IsJetExpressUnregistered);
        }

        /// <summary>
        /// With no open report, design mode is assumed. JfxLarge takes the tooltip of one function
        /// button, chosen from the function in the selected cell, or LastUsedFunction when none is
        /// found, with fixed Report-mode arguments. For example, a selected GL cell gives the
        /// JfxGlLarge text. null is returned only when that function value is outside the four
        /// handled cases.
        /// </summary>
        public string GetControlToolTip(string tag)
        {
            var inDesignMode = ExcelContext.Instance.Report?.InDesignMode ?? true;

            switch (tag)
            {
                case "JfxLarge":
                    switch (SelectedJetFunction ?? LastUsedFunction)
                    {
                        case JetFunctionNames.NL:
                            return JetRibbon.GetControlTooltip("JfxNlLarge", false, RunType.Report, true);
                        case JetFunctionNames.GL:
                            return JetRibbon.GetControlTooltip("JfxGlLarge", false, RunType.Report, true);
                        case JetFunctionNames.NF:
                            return JetRibbon.GetControlTooltip("JfxNfLarge", false, RunType.Report, true);
                        case JetFunctionNames.NP:
                            return JetRibbon.GetControlTooltip("JfxNpLarge", false, RunType.Report, true);
                    }
                    break;
                default:
                    return JetRibbon.GetControlTooltip(tag, IsJetExpressUnregistered, LastRunType, inDesignMode);
            }

            return null;
        }

        /// <summary>
        /// Same selection as GetControlToolTip, but returns supertips. JfxLarge mirrors whichever
        /// function button the current selection or last use points to.
        /// </summary>
        public string GetControlSuperTip(string tag)
        {
            var inDesignMode = ExcelContext.Instance.Report?.InDesignMode ?? true;

            switch (tag)
            {
                case "JfxLarge":
                    switch (SelectedJetFunction ?? LastUsedFunction)
                    {
                        case JetFunctionNames.NL:
                            return JetRibbon.GetControlSupertip("JfxNlLarge", false, RunType.Report, true);
                        case JetFunctionNames.GL:
                            return JetRibbon.GetControlSupertip("JfxGlLarge", false, RunType.Report, true);
                        case JetFunctionNames.NF:
                            return JetRibbon.GetControlSupertip("JfxNfLarge", false, RunType.Report, true);
                        case JetFunctionNames.NP:
                            return JetRibbon.GetControlSupertip("JfxNpLarge", false, RunType.Report, true);
                    }
                    break;
                default:
                    return JetRibbon.GetControlSupertip(tag, IsJetExpressUnregistered, LastRunType, inDesignMode);
            }

            return null;
        }

        /// <summary>
        /// DataSource and Company captions come from the saved default data source. Other tags get
        /// their text from JetRibbon, together with the number of days that the subscription check
        /// writes to its out parameter. That check's boolean result is not used.
        /// </summary>
        public string GetControlCaption(string tag)
        {
            var inDesignMode = ExcelContext.Instance.Report?.InDesignMode ?? true;

            switch (tag)
            {
                case "DataSource":
                    return JetDataSourceSettings.DataSources.Default.Name;
                case "Company":
                    return JetDataSourceSettings.DataSources.Default.DefaultCompany.Value;
                // This caption callback doubles as the signal that Excel has re-queried the ribbon
                // after Update, and it marks RibbonUpdateComplete before returning the tab
                // caption.
                case "BelroTia":
                    {
                        RibbonUpdateComplete = true;

                        // The mediator routes this to GetExcelMajorVersion registered during Init.
                        // Only major version 15 gets the caption in invariant upper case.
                        if (Mediator.Instance.NotifyFunction<int>(MediatorNotifications.GetExcelMajorVersion, 0) == 15)
                        {
                            return "BelroTia".ToUpper(CultureInfo.InvariantCulture);
                        }

                        return "BelroTia";
                    }
            }

            LicenseManager.Instance.IsJetFinancialsSubscriptionExpiring(out int days);

            return JetRibbon.GetControlCaption(tag, days, IsJetExpressUnregistered, LastRunType, inDesignMode);
        }

        /// <summary>
        /// Financials products use their own table, whose unknown tags default to false. Here
        /// unknown tags default to true. The expression "Platform &amp;&amp; !showLoginButton ||
        /// !Platform" used below equals !showLoginButton, because showLoginButton can only be true
        /// when Platform is on.
        /// </summary>
        public bool GetControlVisible(string tag)
        {
            if (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials)
            {
                return GetControlVisibleJetFinancials(tag);
            }

            var inDesignMode = ExcelContext.Instance.Report?.InDesignMode ?? true;

            // True for a view-only license. Most design and editing tags below are hidden when it
            // is set.
            var isJetExpressAsView = LicenseManager.Instance.AllowView && !LicenseManager.Instance.AllowDesign;
            
            var licensedForPlatformAndUserIsntLoggedIn = LicenseManager.Instance.AllowView && !LicenseManager.Instance.AllowLogin;
            // Always false when Platform is off. Every platform-only tag that needs it is
            // therefore hidden off-platform.
            var userHasLoggedIn = JetSettings.Instance.Platform && PlatformInstance.UserHasValidTokenCached();
            // For example, Platform on with a valid cached token but a license allowing neither
            // design nor view gives UserType Invalid. showLoginButton is then true, so Login shows
            // while Logout and SplitLineos stay hidden.
            var showLoginButton = JetSettings.Instance.Platform && (!userHasLoggedIn || UserType == UserTypes.Invalid);

            switch (tag)
            {
                case "UploadReportsCenter":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.UploadReportsCenter);

                case "AccessReportsCenter":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.AccessReportsCenter) && JetSettings.Instance.UseBelroTiaOnlineSettings;

                case "SplitLineos":
                    // userHasLoggedIn implies Platform, and showLoginButton must be false. The
                    // item also needs its ribbon setting.
                    return userHasLoggedIn && !showLoginButton && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.LineosDocAssist);
                case "AnalyzeWithLineos":
                    return userHasLoggedIn && !showLoginButton;

                case "Login":
                    return showLoginButton;
                case "Logout":
                    return userHasLoggedIn && !showLoginButton;
                case "Account":
                    // Shown when the license allows view but not login, or whenever the login
                    // button shows.
                    return licensedForPlatformAndUserIsntLoggedIn || showLoginButton;
                    
                case "JetHub":
                case "ReportsCenter":
                case "Distribution":
                    return !showLoginButton;

                case "Design":
                    // With no open report, inDesignMode is true, so Design shows and the four
                    // split design variants below are hidden.
                    return inDesignMode && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Design);
                case "SplitDesign":
                case "DesignLarge":
                case "MenuDesign":
                case "DesignFast":
                    return !inDesignMode;
                case "ReportGroup":
                    // Hidden while the login button shows, and otherwise only when no item of the
                    // group is visible in settings.
                    return (JetSettings.Instance.Platform && !showLoginButton || !JetSettings.Instance.Platform) && ShowGroup("ReportGroup");
                case "RunFromCache":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunFromCache);
                case "Run":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Run);
                case "RunInBackground":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunInBackground);
                case "SplitRunLarge":
                case "SplitRun":
                    // RunRibbon picks one layout. SplitButton mode shows only the split controls
                    // and LargeButtons mode shows only the large ones, each still subject to its
                    // own ribbon item setting.
                    return JetSettings.Instance.RunRibbon == RibbonButtonMode.SplitButton &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunExpansion);
                case "RunLarge":
                    return JetSettings.Instance.RunRibbon == RibbonButtonMode.LargeButtons &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Run);
                case "RunFromCacheLarge":
                    return JetSettings.Instance.RunRibbon == RibbonButtonMode.LargeButtons &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunFromCache);
                case "RunInBackgroundLarge":
                    return JetSettings.Instance.RunRibbon == RibbonButtonMode.LargeButtons &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunInBackground);
                case "PublishToService":
                    // Hidden whenever the budget buttons are visible, so publishing and budget
                    // submission never show together. It is also hidden for simulated Express and
                    // online settings.
                    return JetDataSourceSettings.DataSources.ContainsPublishSupportedDataSources &&
                           !ProductManager.Instance.IsSimulatedExpress &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.PublishExpansion) &&
                           !AreBudgetButtonsVisible() && !JetSettings.Instance.UseBelroTiaOnlineSettings;
                case "SaveInBudget":
                    return AreBudgetButtonsVisible() && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.SaveInBudget);
                case "SubmitToBudget":
                    return AreBudgetButtonsVisible() && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.SubmitToBudget);
                case "OpenJetHub":
                    // && binds tighter than ||, so a real or simulated Express product shows this
                    // button regardless of the settings and connection checks before it.
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.OpenTelrirexHub) &&
                           JetSettings.Instance.UseCentralizedSettings &&
                           !string.IsNullOrEmpty(JetSettings.Instance.JetHubUri) && !JetSettings.Instance.ConfigurationServiceConnectionError &&
                           !JetSettings.Instance.UseBelroTiaOnlineSettings || ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress;
                case "Unlock":
                    return !isJetExpressAsView && !inDesignMode && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Unlock);
                case "Unhide":
                    return !isJetExpressAsView && !inDesignMode && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Unhide);
                case "PurgeCache":
                    return !isJetExpressAsView && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.PurgeCache);
                case "Mode":
                    return (JetSettings.Instance.Platform && !showLoginButton || !JetSettings.Instance.Platform) && !isJetExpressAsView;
                case "SplitJfx":
                case "JfxLarge":
                    // JfxLarge shares this rule with SplitJfx. It needs design mode, split button
                    // mode and no view-only license.
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.JfxRibbon == RibbonButtonMode.SplitButton &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.FunctionsExpansion);
                case "JfxNl":
                    // Unlike the GL button, the other small function buttons also require
                    // IsTrialActiveOrNotExpress.
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNL) &&
                           ProductManager.Instance.IsTrialActiveOrNotExpress;
                case "JfxNf":
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNF) &&
                           ProductManager.Instance.IsTrialActiveOrNotExpress;
                case "JfxNp":
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNP) &&
                           ProductManager.Instance.IsTrialActiveOrNotExpress;
                case "JfxGl":
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxGL);
                case "JfxNlLarge":
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.JfxRibbon == RibbonButtonMode.LargeButtons &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNL);
                case "JfxNfLarge":
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.JfxRibbon == RibbonButtonMode.LargeButtons &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNF);
                case "JfxNpLarge":
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.JfxRibbon == RibbonButtonMode.LargeButtons &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNP);
                case "JfxGlLarge":
                    return !isJetExpressAsView && inDesignMode && JetSettings.Instance.JfxRibbon == RibbonButtonMode.LargeButtons &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxGL);
                case "Financials":
                    return !isJetExpressAsView && inDesignMode && !ProductManager.Instance.IsSimulatedExpress &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Financials);
                case "ReportOptions":
                    return !isJetExpressAsView && inDesignMode && !ProductManager.Instance.IsSimulatedExpress &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.ReportOptions);
                case "ReportWizard":
                    // Simulated Express alone makes the wizard visible. Otherwise it needs no
                    // view-only license and its ribbon setting.
                    return ProductManager.Instance.IsSimulatedExpress ||
                           !isJetExpressAsView && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.ReportWizard);
                case "TableBuilder":
                    return !isJetExpressAsView && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.TableBuilder);
                case "Browser":
                    // Same precedence as above. Simulated Express shows it outright, and otherwise
                    // design mode is also required.
                    return ProductManager.Instance.IsSimulatedExpress || !isJetExpressAsView && inDesignMode &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Browser);
                case "SplitExportToWord":
                    return !ProductManager.Instance.IsSimulatedExpress &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.ExportToWord);
                case "Snippets":
                    return !isJetExpressAsView && inDesignMode && !ProductManager.Instance.IsSimulatedExpress &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Snippets);
                case "SplitPivotTable":
                    return !ProductManager.Instance.IsSimulatedExpress &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.PivotTable);
                case "SplitQuote":
                    return !isJetExpressAsView && inDesignMode &&
                           JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Quote);
                case "Drilldown":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Drilldown);

                case "CheckError":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.CheckError);
                case "Schedule":
                    return ProductManager.Instance.IsSimulatedExpress || JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Schedule);
                case "BatchReportWizard":
                    return ProductManager.Instance.IsSimulatedExpress || JetSettings.Instance.IsRibbonItemVisible(RibbonItems.BatchReportWizard);
                case "UserData":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.UserData);

                case "PurgeDesign":
                case "PurgeRunFromCache":
                    return !isJetExpressAsView;
                    
                case "Tools":
                    return (JetSettings.Instance.Platform && !showLoginButton || !JetSettings.Instance.Platform) && ShowGroup("Tools");
                case "ApplicationSettings":
                case "SettingsMenu":
                case "Settings":
                case "DataSourceSettings":
                    return true;
                case "NoDataSourceSettings":
                    // Shown only while the default data source is of type NoDataSource.
                    return JetDataSourceSettings.DataSources.Default.Type == DataSourceType.NoDataSource;
                case "DataSource":
                    // Needs the login condition, a real default data source, the toolbar setting
                    // and a non-Express product. The ribbon item setting decides last, and any
                    // failed step returns false.
                    if (JetSettings.Instance.Platform && !showLoginButton || !JetSettings.Instance.Platform)
                    {
                        if (JetDataSourceSettings.DataSources.Default.Type != DataSourceType.NoDataSource && JetSettings.Instance.ShowDataSourcesInToolbar && !ProductManager.Instance.IsExpress)
                        {
                            return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.DefaultDataSource);
                        }
                    }

                    return false;

                case "Company":
                    if (JetSettings.Instance.Platform && !showLoginButton || !JetSettings.Instance.Platform)
                    {
                        // Unlike DataSource, Express products may see this, but the default source
                        // must support companies.
                        if (JetDataSourceSettings.DataSources.Default.Type != DataSourceType.NoDataSource && JetDataSourceSettings.DataSources.Default.SupportsCompanies && JetSettings.Instance.ShowDataSourcesInToolbar)
                        {
                            return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.DefaultCompany);
                        }
                    }

                    return false;
                case "TestConnection":
                    return JetSettings.Instance.IsRibbonItemVisible(RibbonItems.TestConnection);

                case "Information":
                case "HelpMenu":
                    return true;
                case "Logging":
                    return JetSettings.Instance.LoggingEnabled;
                    
                case "CentralizedSettingsError":
                    // Express products never see this item, even when either error flag is set.
                    return !ProductManager.Instance.IsExpress && (JetSettings.Instance.ConfigurationServiceConnectionError || JetSettings.Instance.ServiceTierAuthenticationError);

                case "ActivateJetEssentials":
                    // Off-platform only: for Express when its item is visible, or for a
                    // non-Express product whose license allows neither design nor view.
                    return !JetSettings.Instance.Platform && (ProductManager.Instance.IsExpress && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.ActivateTelrirexProfessional) || !ProductManager.Instance.IsExpress && !LicenseManager.Instance.AllowDesign && !LicenseManager.Instance.AllowView);

                case "RibbonModifiedNotification":
                    return JetSettings.Instance.ShowRibbonModifiedNotification;
                case "SimulatingNotification":
                    return JetSettings.Instance.SimulationMode != SimulationMode.None;
                case "Notifications":
                    // The group shows when at least one notification inside it could be visible
                    // and the login button is not showing.
                    return (JetSettings.Instance.Platform && !showLoginButton || !JetSettings.Instance.Platform) &&
                           (JetSettings.Instance.LoggingEnabled ||
                            JetSettings.Instance.ConfigurationServiceConnectionError ||
                            JetSettings.Instance.ServiceTierAuthenticationError ||
                            JetSettings.Instance.ShowRibbonModifiedNotification ||
                            JetSettings.Instance.SimulationMode != SimulationMode.None);

                case "Tab":
                    return RibbonTabsVisible;
                case "BelroTia":
                    // The tab depends on an open report with an active worksheet, checked by
                    // IsJetRibbonVisible.
                    return IsJetRibbonVisible();
                case "Subscription":
                case "ActivateJetFinancials":
                case "ReportModeNotification":
                case "SubscriptionExpiredNotification":
                case "SubscriptionExpiringNotification":
                    // These items belong to the Financials table and are always hidden in this
                    // one.
                    return false;
                case "UpdateAvailable":
                    return UpdateAvailableManager.Instance.IsRibbonItemVisible;
                case "Upgrade":
                case "UnlockMoreFeatures":
                    // Same precedence pattern: simulated Express shows both items regardless of
                    // login state.
                    return (JetSettings.Instance.Platform && !showLoginButton || !JetSettings.Instance.Platform) && ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress;
                case "TrialGroup":
                    // Unlike the trial buttons, the group also shows on a platform while the login
                    // button is showing.
                    return (!JetSettings.Instance.Platform || showLoginButton) && ProductManager.Instance.IsExpress && !IsJetExpressUnregistered;
                case "TrialButtonEligible":
                    // The three trial buttons are mutually exclusive through TrialType, so at most
                    // one of them shows.
                    return !JetSettings.Instance.Platform && ProductManager.Instance.IsExpress && !IsJetExpressUnregistered && ProductManager.Instance.TrialType == TrialType.PreTrial;
                case "TrialButtonActive":
                    return !JetSettings.Instance.Platform && ProductManager.Instance.IsExpress && !IsJetExpressUnregistered && ProductManager.Instance.TrialType == TrialType.ActiveTrial;
                case "TrialButtonExpired":
                    return !JetSettings.Instance.Platform && ProductManager.Instance.IsExpress && !IsJetExpressUnregistered && ProductManager.Instance.TrialType == TrialType.ExpiredTrial;
                case "LicenseActivation":
                    return !JetSettings.Instance.Platform;
            }

            // Tags not listed above are visible.
            return true;
        }

        /// <summary>
        /// Creates the wrapper and JetRibbon, seeded with the saved default data source and
        /// company, before setting RibbonLoaded. Any ribbon work gated on RibbonLoaded therefore
        /// finds both objects ready. UpdateMode runs without DoEvents.
        /// </summary>
        public void LoadRibbon(IRibbonUI ribbon)
        {
            JetLogger.Instance.Log();

            RibbonUI = new RibbonUI(ribbon);

            JetRibbon = new JetRibbon(RibbonUI)
            {
                SelectedDataSource = JetDataSourceSettings.DataSources.Default.Name,
                SelectedCompany = (string)JetDataSourceSettings.DataSources.Default.DefaultCompany
            };

            RibbonLoaded = true;

            UpdateMode(false);
        }

        /// <summary>
        /// Order matters: SelectedJetFunction must be refreshed before UpdateJfxButton makes Excel
        /// re-query the tips that read it, and before UpdateDrilldownRibbonButton evaluates it.
        /// </summary>
        public void UpdateSheetSelection()
        {
            JetLogger.Instance.Log();

            UpdateCheckError();
            SelectedJetFunction = JetTools.Instance.GetSelectedJfxFunction();
            UpdateJfxButton();
            UpdateDrilldownRibbonButton();
        }

        /// <summary>
        /// Enabled only for a single-cell selection whose value is an int equal to the
        /// ExcelErrorCodes.Value code. Any other value type, an empty cell or a multi-cell
        /// selection gives false. An exception is only logged and leaves the previous state.
        /// </summary>
        public void UpdateCheckError()
        {
            JetLogger.Instance.Log();

            // Both COM wrappers are disposed when the check finishes, including on the exception
            // path.
            using (var ActiveCell = ExcelContext.Instance.Application.ActiveCell)
            {
                using (var selectedRange = ExcelContext.Instance.Application.Selection)
                {
                    try
                    {
                        if (ActiveCell != null && selectedRange?.Count == 1)
                        {
                            var value = ActiveCell.Value;
                            // The pattern match also rejects boxed non-int values, such as
                            // doubles, without throwing.
                            CheckErrorEnabled = value is int errValue && errValue == (int)ExcelErrorCodes.Value;
                            JetLogger.Instance.Log(() => string.Format("The check error enabled: {0}", CheckErrorEnabled));
                        }
                        else
                        {
                            CheckErrorEnabled = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        JetLogger.Instance.Log(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is drawn while Excel is in cut or copy mode, or after DrawDrilldownButton has
        /// been cleared.
        /// </summary>
        public void ShowDrilldownButton()
        {
            JetLogger.Instance.Log();

            if (!ExcelContext.Instance.Application.InCutCopyMode && DrawDrilldownButton)
            {
                UpdateDrilldownButton();
            }
        }

        /// <summary>
        /// Clears the buttons from the whole active workbook. When no workbook is active, nothing
        /// happens.
        /// </summary>
        public void RemoveDrilldownButtons()
        {
            JetLogger.Instance.Log();

            using (var ActiveWorkbook = ExcelContext.Instance.Application.ActiveWorkbook)
            {
                ActiveWorkbook?.RemoveDrilldownButtons();
            }
        }

        /// <summary>
        /// A null test result leaves both error flags unchanged but still refreshes the ribbon.
        /// Token failures wrapped as inner exceptions only set the authentication flag, with no
        /// dialog. Other failures set the connection flag and are reported. An exception thrown by
        /// the test call itself is outside the inner try, so it propagates after the cursor is
        /// restored.
        /// </summary>
        public void TestServiceTierConnection()
        {
            JetLogger.Instance.Log();

            ExcelContext.Instance.Application.SetWaitCursor();
            try
            {
                var result = JetTools.Instance.TestConfigurationServiceConnection(true, true);
                try
                {
                    if (result != null)
                    {
                        // Data sources are reloaded only after a successful test, and both error
                        // flags are cleared so the CentralizedSettingsError item disappears on the
                        // next Update.
                        JetDataSourceSettings.DataSources.Reload();
                        JetSettings.Instance.ConfigurationServiceConnectionError = false;
                        JetSettings.Instance.ServiceTierAuthenticationError = false;
                    }

                    Update();
                }
                catch (Exception ex)
                {
                    if (ex.InnerException is MissingIdentityServerRefreshTokenException || ex.InnerException is InvalidAccessTokenException)
                    {
                        JetSettings.Instance.ServiceTierAuthenticationError = true;
                    }
                    else
                    {
                        JetSettings.Instance.ConfigurationServiceConnectionError = true;
                        HandleException(ex, true);
                    }
                }
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreCursor();
            }
        }

        /// <summary>
        /// Clears the function cache, the record key cache and the query filter caches. The ribbon
        /// is not updated.
        /// </summary>
        public void PurgeCache()
        {
            JetLogger.Instance.Log();

            FunctionCache.Purge();
            RecordKey.PurgeCache();
            DataSourceManager.Instance.ClearQueryFilterCaches();
        }

        public void ShowRibbonModifiedNotification()
        {
            JetLogger.Instance.Log();

            // The dialog reports through showAgain whether the user wants to see it again.
            JetMessageBoxNoHeader.Show(string.Format(StringResources.RibbonModifiedNotificationMessageV2, ProductManager.Instance.Edition), out bool showAgain, ExcelContext.Instance.Handle, JetDialogIcon.Info);

            // The choice is saved immediately, so the notification stays hidden on later starts as
            // well.
            if (!showAgain)
            {
                JetSettings.Instance.ShowRibbonModifiedNotification = false;
                JetSettings.Instance.Save(false);
            }

            // The ribbon is re-queried so that the notification item, and the Notifications group
            // when nothing else keeps it visible, reflect the new setting.
            Update();
        }

        #endregion

        #region private methods
        
        /// <summary>
        /// The functions return object, and callers read the result with the type they expect, as
        /// NotifyFunction&lt;int&gt; does for the Excel version. The actions take typed arguments,
        /// and the two sign-in actions ignore data sources of other types.
        /// </summary>
        private void RegisterMediatorFunctions()
        {
            Mediator.Instance.RegisterFunction(MediatorNotifications.GetDefaultDataSourceType, GetDefaultDataSourceType);
            Mediator.Instance.RegisterFunction(MediatorNotifications.CubeDataSourcesExist, CubeDataSourcesExist);
            Mediator.Instance.RegisterFunction(MediatorNotifications.GetExcelMajorVersion, GetExcelMajorVersion);
            Mediator.Instance.RegisterFunction(MediatorNotifications.GetCheckErrorEnabled, GetCheckErrorEnabled);
            Mediator.Instance.RegisterFunction(MediatorNotifications.GetDrilldownButtonEnabled, GetDrilldownButtonEnabled);
            Mediator.Instance.RegisterFunction(MediatorNotifications.IsJetFinancialsLicenseExpired, IsJetFinancialsLicenseExpired);
            Mediator.Instance.RegisterFunction(MediatorNotifications.IsJetFinancialsActivated, IsJetFinancialsActivated);
            Mediator.Instance.RegisterFunction(MediatorNotifications.IsGLFunctionSelected, IsGLFunctionSelected);
            Mediator.Instance.RegisterFunction(MediatorNotifications.GetLastUsedExportToWord, GetLastUsedExportToWord);

            Mediator.Instance.RegisterAction(MediatorNotifications.WebClientDateFlowFiltersRemoved, new Action(WebClientDateFlowFiltersRemoved));
            Mediator.Instance.RegisterAction(MediatorNotifications.BusinessCentralSignIn, new Action<NavWebServiceDataSourceInfo>(BusinessCentralSignIn));
            Mediator.Instance.RegisterAction(MediatorNotifications.SynapseWithFandSCSignIn, new Action<SynapseWithFandSCDataSourceInfo>(SynapseWithFandScSignIn));
        }

        private object GetCheckErrorEnabled()
        {
            return CheckErrorEnabled;
        }

        private object GetDrilldownButtonEnabled()
        {
            return IsDrilldownButtonEnabled;
        }

        private object GetDefaultDataSourceType()
        {
            return JetDataSourceSettings.DataSources.Default.Type;
        }

        private object GetLastUsedExportToWord()
        {
            return LastUsedExportToWord;
        }

        /// <summary>
        /// True when at least one configured data source is of type Cube.
        /// </summary>
        private object CubeDataSourcesExist()
        {
            return JetDataSourceSettings.DataSources.Count(dataSourceInfo => dataSourceInfo.Type == DataSourceType.Cube) > 0;
        }

        private object GetExcelMajorVersion()
        {
            return ExcelApplication.OfficeMajorVersion;
        }

        /// <summary>
        /// Checks only the Financials feature.
        /// </summary>
        private object IsJetFinancialsLicenseExpired()
        {
            return LicenseManager.Instance.AreJetFinancialsFeaturesExpired(Features.Financials);
        }

        /// <summary>
        /// Simulated Financials is always activated. A real Financials product needs both a license
        /// token and a license not flagged invalid.
        /// </summary>
        private object IsJetFinancialsActivated()
        {
            return ProductManager.Instance.IsSimulatedFinancials || (ProductManager.Instance.IsTelrirexFinancials && LicenseManager.Instance.GetTokenCopy() != null && !LicenseManager.Instance.InvalidJetFinancialsLicense);
        }

        private object IsGLFunctionSelected()
        {
            return SelectedJetFunction == JetFunctionNames.GL;
        }

        private void WebClientDateFlowFiltersRemoved()
        {
            JetMessageBoxNoHeader.Show(StringResources.NavWebClientDateFlowFiltersRemovedMessage, ExcelContext.Instance.Handle, dialogIcon: JetDialogIcon.Info);
        }

        /// <summary>
        /// Returns whether a token could be obtained, together with the provider that was built.
        /// Types other than the two handled return (false, null) before any token request. Any
        /// exception is swallowed, so a failed request still returns the provider. For example, a
        /// cloud source whose token request throws gives (false, provider), and the sign-in methods
        /// reuse that provider.
        /// </summary>
        private (bool, Office365AuthenticationProvider) IsLoggedIn(DataSourceType dataSourceType, NavWebServiceDataSourceInfo navInfo = null, SynapseWithFandSCDataSourceInfo synapseInfo = null)
        {
            (bool, Office365AuthenticationProvider) loginResult = (false, null);
            IAuthenticationResultWrapper result = null;

            try
            {
                switch (dataSourceType)
                {
                    case DataSourceType.BusinessCentralWebServicesCloud:
                        loginResult.Item2 = GetOfficeAuthenticationProvider(navInfo);
                        break;
                    case DataSourceType.SynapseWithFandSC:
                        loginResult.Item2 = GetSynapseWithFandSCOfficeAuthenticationProvider(synapseInfo);
                        break;
                    default:
                        return loginResult;
                }

                // The token request uses an empty string argument. Item1 below is true only when
                // it returned a non-null result.
                result = loginResult.Item2.GetMicrosoft365AccessToken(string.Empty);
            }
            catch
            {
                // Ignore
            }

            loginResult.Item1 = result != null;
            return loginResult;
        }

        /// <summary>
        /// Only Business Central sources are handled, and null is ignored. If a token can already
        /// be obtained, nothing is prompted. Only BelroTiaException is handled here; other
        /// exceptions propagate after the cursor is restored.
        /// </summary>
        private void BusinessCentralSignIn(NavWebServiceDataSourceInfo info)
        {
            if (info?.Type != DataSourceType.BusinessCentral)
            {
                return;
            }

            (bool signedIn, Office365AuthenticationProvider provider) = IsLoggedIn(DataSourceType.BusinessCentralWebServicesCloud, info);

            if (signedIn)
            {
                return;
            }

            try
            {
                ExcelContext.Instance.Application.SetWaitCursor();

                // Reuses the provider from IsLoggedIn, so the data source is updated with the same
                // authentication settings the token check used.
                UpdateBusinessCentralInfo(info, provider);
            }
            catch (BelroTiaException jetEx)
            {
                ErrorHandler.Handle(jetEx);
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreCursor();
            }
        }

        /// <summary>
        /// Mirrors BusinessCentralSignIn for DataSourceType.SynapseWithFandSC. The NAV info
        /// argument of IsLoggedIn stays null.
        /// </summary>
        private void SynapseWithFandScSignIn(SynapseWithFandSCDataSourceInfo info)
        {
            if (info?.Type != DataSourceType.SynapseWithFandSC)
            {
                return;
            }

            (bool signedIn, Office365AuthenticationProvider provider) = IsLoggedIn(DataSourceType.SynapseWithFandSC, null, info);

            if (signedIn)
            {
                return;
            }

            try
            {
                ExcelContext.Instance.Application.SetWaitCursor();

                UpdateSynapseWithFandSCInfo(info, provider);
            }
            catch (BelroTiaException jetEx)
            {
                ErrorHandler.Handle(jetEx);
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreCursor();
            }
        }

        /// <summary>
        /// After a sign-in that returns DialogResult true, the connection is retested, and a
        /// successful test clears the error flags. The ribbon refresh is handed to
        /// ThreadUtility.StartUIThread. The delegate returns false when Update throws and true when
        /// it succeeds.
        /// </summary>
        private void ShowOffice365Login()
        {
            JetLogger.Instance.Log();

            ServiceLoginWindow serviceLoginWindow = new ServiceLoginWindow(new JetSettingsServiceClientProviderConfiguration());

            serviceLoginWindow.SignIn();

            if (serviceLoginWindow.DialogResult == true)
            {
                TestServiceTierConnection();
            }

            ThreadUtility.StartUIThread(() =>
            {
                try
                {
                    Update();
                    return true;
                }
                catch
                {
                    // Not ready yet
                    return false;
                }
            });
        }

        /// <summary>
        /// Designer whenever design is allowed. Otherwise Viewer when view is allowed, and Invalid
        /// when neither is.
        /// </summary>
        private UserTypes UserType
        {
            get
            {
                return !LicenseManager.Instance.AllowDesign ? LicenseManager.Instance.AllowView ? UserTypes.Viewer : UserTypes.Invalid : UserTypes.Designer;
            }
        }

        /// <summary>
        /// Closed list for Financials products. Unknown tags default to false, the reverse of
        /// GetControlVisible. Settings, help and the function tools are tied to design mode, and
        /// ReportModeNotification shows only outside it.
        /// </summary>
        private bool GetControlVisibleJetFinancials(string tag)
        {
            switch (tag)
            {
                case "Settings":
                case "HelpMenu":
                case "Information":
                case "ApplicationSettings":
                case "SettingsMenu":
                case "About":
                    return ExcelContext.Instance.InDesignMode;

                case "Logging":
                    return JetSettings.Instance.LoggingEnabled;

                case "NoDataSourceSettings":
                    return JetDataSourceSettings.DataSources.Default.Type == DataSourceType.NoDataSource;
                case "Company":
                    return JetDataSourceSettings.DataSources.Default.Type != DataSourceType.NoDataSource;

                case "JfxGlLarge":
                case "Financials":
                case "Tools":
                    // Both the Financials feature license and design mode are required.
                    return ProductManager.Instance.IsLicensedForFeature(Features.Financials) && ExcelContext.Instance.InDesignMode;

                case "Login":
                    return JetSettings.Instance.Login;

                case "Notifications":
                    return JetSettings.Instance.LoggingEnabled || JetSettings.Instance.SimulationMode != SimulationMode.None;

                case "Tab":
                    return RibbonTabsVisible;

                case "BelroTia":
                    return IsJetRibbonVisible();

                case "Mode":
                case "Design":
                case "Account":
                case "DesignFast":
                case "DesignLarge":
                case "RunLarge":
                case "Drilldown":
                case "BelroTiaHelp":
                case "CheckError":
                case "ReportGroup":
                    return true;
                case "SimulatingNotification":
                    return JetSettings.Instance.SimulationMode != SimulationMode.None;
                case "Subscription":
                    // Shown for any subscription problem: expired, expiring, missing token or
                    // invalid license.
                    return LicenseManager.Instance.AreJetFinancialsFeaturesExpired(Features.Financials) || LicenseManager.Instance.IsJetFinancialsSubscriptionExpiring(out int _) ||
                        LicenseManager.Instance.GetTokenCopy() == null || LicenseManager.Instance.InvalidJetFinancialsLicense;
                case "SubscriptionExpiredNotification":
                    return LicenseManager.Instance.AreJetFinancialsFeaturesExpired(Features.Financials);
                case "SubscriptionExpiringNotification":
                    {
                        return LicenseManager.Instance.IsJetFinancialsSubscriptionExpiring(out int _);
                    }
                // Uses the same token and license checks as the last two Subscription conditions.
                case "ActivateJetFinancials":
                    return LicenseManager.Instance.GetTokenCopy() == null || LicenseManager.Instance.InvalidJetFinancialsLicense;
                case "ReportModeNotification":
                    return !ExcelContext.Instance.InDesignMode;
                case "UpdateAvailable":
                    return UpdateAvailableManager.Instance.IsRibbonItemVisible;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The BelroTia tab shows only when a report with an active worksheet is open. The wrapper
        /// is disposed after the check.
        /// </summary>
        private bool IsJetRibbonVisible()
        {
            using (var activeWorksheet = ExcelContext.Instance.Report?.ActiveWorksheet)
            {
                return activeWorksheet != null;
            }
        }

        /// <summary>
        /// Unknown group tags and groups whose Items is null give false. Otherwise the group is
        /// shown when at least one item is visible in settings. For example, a Tools group whose
        /// items are all hidden is hidden too.
        /// </summary>
        private bool ShowGroup(string groupTag)
        {
            var tag = RibbonInfo.Groups.FirstOrDefault(g => g.Tag == groupTag);

            return tag != null && (tag.Items?.Any(i => JetSettings.Instance.IsRibbonItemVisible(i.RibbonItem)) ?? false);
        }

        /// <summary>
        /// In design mode the result comes from SelectedJetFunction: NL, NF and GL enable the
        /// button, and NP or null disable it. Outside design mode it checks the single selected
        /// cell for NL, NF or GL formulas. When the report has a design formula sheet, the matching
        /// cell on that sheet is checked instead. A multi-cell selection disables the button.
        /// </summary>
        private void UpdateDrilldownRibbonButton()
        {
            if (ExcelContext.Instance.InDesignMode)
            {
                IsDrilldownButtonEnabled = SelectedJetFunction.HasValue && (SelectedJetFunction.Value == JetFunctionNames.NL || SelectedJetFunction.Value == JetFunctionNames.NF ||
                                                                            SelectedJetFunction.Value == JetFunctionNames.GL);
            }
            else
            {
                using (var activeWorksheet = ExcelContext.Instance.Report.ActiveWorksheet)
                {
                    using (var selectedRange = ExcelContext.Instance.Application.Selection)
                    {
                        if (selectedRange != null && selectedRange.Count == 1)
                        {
                            using (var formulaWorksheet = ExcelContext.Instance.Report.GetFormulaSheet(activeWorksheet, FormulaSheetType.Design))
                            {
                                using (var activeCell = ExcelContext.Instance.Application.ActiveCell)
                                {
                                    if (formulaWorksheet == null)
                                    {
                                        IsDrilldownButtonEnabled = activeCell.CellContainsFormulas("NL", "NF", "GL");
                                    }
                                    else
                                    {
                                        // The absolute address of the active cell is mapped onto
                                        // the design sheet, so report-mode cells are judged by
                                        // their design formulas.
                                        using (var formulaRange = formulaWorksheet.GetReplicationRange(activeCell.GetAddress(AddressMode.Absolute)))
                                        {
                                            IsDrilldownButtonEnabled = formulaRange.CellContainsFormulas("NL", "NF", "GL");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            IsDrilldownButtonEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same single-cell lookup as UpdateDrilldownRibbonButton but hands the design
        /// formula text to the report. That text is null when no design formula sheet exists. A
        /// multi-cell selection removes the button from the active worksheet instead.
        /// </summary>
        private void UpdateDrilldownButton()
        {
            JetLogger.Instance.Log();

            using (var activeWorksheet = ExcelContext.Instance.Report.ActiveWorksheet)
            {
                using (var selectedRange = ExcelContext.Instance.Application.Selection)
                {
                    if (selectedRange != null && selectedRange.Count == 1)
                    {
                        using (var formulaWorksheet = ExcelContext.Instance.Report.GetFormulaSheet(activeWorksheet, FormulaSheetType.Design))
                        {
                            using (var activeCell = ExcelContext.Instance.Application.ActiveCell)
                            {
                                string formulaString = null;

                                if (formulaWorksheet != null)
                                {
                                    using (var formulaRange = formulaWorksheet.GetReplicationRange(activeCell.GetAddress(AddressMode.Absolute)))
                                    {
                                        formulaString = formulaRange.FormulaString;
                                    }
                                }

                                ExcelContext.Instance.Report.ShowDrilldownButton(activeCell, formulaString);
                            }
                        }
                    }
                    else
                    {
                        JetLogger.Instance.Log(() => "Removing drilldown button");

                        activeWorksheet?.RemoveDrilldownButton();
                    }
                }
            }
        }

        /// <summary>
        /// Each delegate reads info when the provider invokes it, not when the provider is built,
        /// so later changes to info are visible to it.
        /// </summary>
        private Office365AuthenticationProvider GetOfficeAuthenticationProvider(NavWebServiceDataSourceInfo info)
        {
            return new Office365AuthenticationProvider(()   =>   (NavWebServiceAuthenticationType)info.AuthenticationType,
                                                        () =>   info.UserId.Value,
                                                        () =>   info.Password.Value,
                                                        () =>   info.Office365AzureActiveDirectoryTenantId.Value,
                                                        () =>   info.Office365ServerApplicationIdUri.Value,
                                                        () =>   info.Office365ClientApplicationId.Value,
                                                        () =>   info.Dynamics365AuthenticationTenant.Value,
                                                        false,
                                                        default(Caller),
                                                        () =>   string.Empty,
                                                        () =>   (string)info.Microsoft365UserAccountId,
                                                        null,
                                                        false);
        }

        /// <summary>
        /// Saves all data source settings after the update.
        /// </summary>
        private void UpdateBusinessCentralInfo(NavWebServiceDataSourceInfo info, Office365AuthenticationProvider provider)
        {
            new BusinessCentralDataSourceInitializer(provider, null).UpdateDataSource(info);

            JetDataSourceSettings.DataSources.Save();
        }

        /// <summary>
        /// Built like the NAV provider, but with the Synapse overload that also takes the
        /// environment URL and the data source type.
        /// </summary>
        private Office365AuthenticationProvider GetSynapseWithFandSCOfficeAuthenticationProvider(SynapseWithFandSCDataSourceInfo info)
        {
            return new Office365AuthenticationProvider(() => (NavWebServiceAuthenticationType)info.AuthenticationType,
                                                        () => info.UserId.Value,
                                                        () => info.Password.Value,
                                                        () => info.Office365AzureActiveDirectoryTenantId.Value,
                                                        () => info.Office365ServerApplicationIdUri.Value,
                                                        () => info.Office365ClientApplicationId.Value,
                                                        () => info.Dynamics365AuthenticationTenant.Value,
                                                        () => (string)info.Dynamics365FandSCUrl,
                                                        () => DataSourceType.SynapseWithFandSC,
                                                        false,
                                                        () => info.Microsoft365UserAccountId.Value);
        }

        /// <summary>
        /// As with the NAV path, all data source settings are saved after the update.
        /// </summary>
        private void UpdateSynapseWithFandSCInfo(SynapseWithFandSCDataSourceInfo info, Office365AuthenticationProvider provider)
        {
            new FandSCDatasourceInitializer(provider).UpdateDataSource(info);

            JetDataSourceSettings.DataSources.Save();
        }

        /// <summary>
        /// A failure to apply the configured culture is shown but does not stop Init. The finally
        /// block logs the cultures actually in effect, whether or not the change succeeded.
        /// </summary>
        private void SetUICulture()
        {
            JetLogger.Instance.Log();

            try
            {
                ThreadUtility.SetThreadUICulture(JetSettings.Instance.GetUICulture());
            }
            catch (Exception ex)
            {
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                // Captured into locals so that the deferred log lambdas report these values, not
                // values read later.
                var currentUlCulture = CultureInfo.CurrentUICulture;
                var currentCulture = CultureInfo.CurrentCulture;

                JetLogger.Instance.Log(() => string.Format("User default LCID: {0}", WinApi.GetUserDefaultLCID()));
                JetLogger.Instance.Log(() => string.Format("Current culture: {0} ({1})", currentCulture, currentCulture.LCID));
                JetLogger.Instance.Log(() => string.Format("Current UI culture: {0} ({1})", currentUlCulture, currentUlCulture.LCID));
            }
        }

        /// <summary>
        /// Checks if worksheets with a BudgetForm and BudgetAssignment tag exist on the current report
        /// </summary>
        private bool AreBudgetButtonsVisible()
        {
            // Without a budgeting license the tags are not read at all.
            if (!ProductManager.Instance.IsBudgetingLicensed)
            {
                return false;
            }

            if (ExcelContext.Instance.Report != null)
            {
                bool hasBudgetFormTag = false, hasBudgetAssignmentTag = false; // default to false

                using (var worksheets = ExcelContext.Instance.Report.Worksheets)
                {
                    // Tags may be found on different worksheets. Both flags stay true once set,
                    // and the loop returns as soon as both have been seen.
                    foreach (IJetWorksheet jetWorksheet in worksheets)
                    {
                        using (jetWorksheet)
                        {
                            hasBudgetFormTag = hasBudgetFormTag || jetWorksheet.ContainsTag("BudgetForm");
                            hasBudgetAssignmentTag = hasBudgetAssignmentTag || jetWorksheet.ContainsTag("BudgetAssignment");
                        }

                        if (hasBudgetFormTag && hasBudgetAssignmentTag)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if a worksheet containing a pivot table has changed
        /// </summary>
        private bool HasPivotTableChanged(JetRange changedRange)
        {
            bool changeMadeToPivotTable = false;
            
            // Only an exact match of absolute addresses counts. For example, a change range
            // "$A$1:$D$10" matches a pivot table range "$A$1:$D$10", but a single-cell change
            // "$B$2" inside it does not.
            string changedAddress = changedRange.GetAddress(AddressMode.Absolute);

            using (var worksheet = changedRange.Parent)
            {
                foreach (var ptRange in worksheet.GetPivotTableRanges())
                {
                    try
                    {
                        // The loop keeps going after a match so that every pivot table range
                        // reaches Dispose in the finally block.
                        if (!changeMadeToPivotTable && changedAddress == ptRange.GetAddress(AddressMode.Absolute))
                        {
                            changeMadeToPivotTable = true;
                        }
                    }
                    finally
                    {
                        ptRange.Dispose();
                    }
                }
            }

            return changeMadeToPivotTable;
        }

        private bool AllowDataSourcePrompting()
        {
            return ExcelContext.Instance.Application.Visible; // Only prompt the user if the Excel application is not hidden
        }

        private bool ShouldShowExpressRegistrationWindow()
        {
            // Requires visible, interactive Excel, an unregistered Express product and no
            // professional installation. && short-circuits, so internet access is checked only
            // when everything else passes.
            var value = ExcelContext.Instance.Application.Visible && ExcelContext.Instance.Application.Interactive && ProductManager.Instance.IsExpress && !JetSettings.Instance.HasRegisteredExpress
                                      && !LicenseManager.Instance.IsJetProfessionalInstalled && EnvironmentUtility.HasInternetAccess;

            return value;
        }

        private void TurnOffTransitionNavigationKeys()
        {
            // The user is told before the option is changed. A COMException from setting it is
            // only logged, and the option then stays on.
            JetMessageBoxNoHeader.Show(StringResources.ExcelTransitionNavKeysDisabledMessage, ExcelContext.Instance.Handle, dialogIcon: JetDialogIcon.Information);

            try
            {
                ExcelContext.Instance.Application.TransitionNavigationKeys = false;
            }
            catch (COMException ex)
            {
                JetLogger.Instance.Log(ex);
            }
        }

        private void HandleExceptionRecovery(Exception ex)
        {
            #region recover from invalid simulated express configurations

            // An invalid simulated Express setup is reverted by turning simulation off, resetting
            // the license for the current platform and reloading data sources. This runs before
            // HandleException decides whether to show the error.
            if (ex is InvalidSimulatedExpressConfigurationException)
            {
                JetSettings.Instance.SimulationMode = SimulationMode.None;
                LicenseManager.Instance.Reset(JetSettings.Instance.Platform, false);
                JetDataSourceSettings.DataSources.Reload();
            }

            #endregion
        }

        /// <summary>
        /// Runs only outside design mode, and only while the evaluator reports that the report's
        /// slicers are not loaded. Cells whose content contains "NP" on dashboard-mode report
        /// sheets are recalculated. Any exception is logged and the remaining cells are skipped.
        /// </summary>
        private void CalculateNPSlicerFunctions()
        {
            try
            {
                if (!Framework.ExcelContext.Instance.InDesignMode && !JetFunctionEvaluator.Instance.SlicersLoaded(Framework.ExcelContext.Instance.Report.Name))
                {
                    using (var reportSheets = Framework.ExcelContext.Instance.Report.ReportSheets)
                    {
                        foreach (var worksheet in reportSheets)
                        {
                            using (worksheet)
                            {
                                if (worksheet.IsInDashboardMode())
                                {
                                    using (var range = worksheet.UsedRange)
                                    {
                                        foreach (var jetRange in range.FastFindContains(SearchDirection.AcrossRows, "NP"))
                                        {
                                            using (jetRange)
                                            {
                                                jetRange.Calculate();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
            }
        }

        /// <summary>
        /// Every value other than NF, NP and NL, including GL, maps to JfxGL.
        /// </summary>
        private RibbonItems GetFunctionRibbonItem(JetFunctionNames functionName)
        {
            switch (functionName)
            {
                case JetFunctionNames.NF:
                    return RibbonItems.JfxNF;
                case JetFunctionNames.NP:
                    return RibbonItems.JfxNP;
                case JetFunctionNames.NL:
                    return RibbonItems.JfxNL;
                default:
                    return RibbonItems.JfxGL;
            }
        }

        #region private event handlers

        /// <summary>
        /// Refreshes drilldown, selection and ribbon state for the newly active workbook.
        /// Multi-threaded calculation is switched off for workbooks listed in
        /// SingleThreadedWorkbooks. It is switched back on for other workbooks only when the list
        /// is non-empty, the setting allows it and more than one processor exists. With an empty
        /// list the calculation mode is left alone.
        /// </summary>
        private void Application_WorkbookActivate(object sender, WorkbookEventArgs e)
        {
            var workbookName = e.Workbook?.Name;
            JetLogger.Instance.Log(() => workbookName);
            // Recomputed on every activation, so the drilldown button is drawn only for workbooks
            // opened outside design mode.
            DrawDrilldownButton = !ExcelContext.Instance.InDesignMode;

            ShowDrilldownButton();

            DrilldownManager.Instance.UpdateGridDrilldownWindowOwner();
            UpdateSheetSelection();
            Update();
            // UpdateSheetSelection above already ran this check, so it runs twice per activation.
            UpdateCheckError();

            if (!string.IsNullOrEmpty(workbookName) && SingleThreadedWorkbooks.Contains(workbookName))
            {
                // Disable multi-threaded calculation
                ExcelContext.Instance.Application.DisableMultiThreadedCalculation();
            }
            else
            {
                if (SingleThreadedWorkbooks.Count > 0 && JetSettings.Instance.EnableMultithreadedCalculation && System.Environment.ProcessorCount > 1)
                {
                    // Enable multi-threaded calculation
                    ExcelContext.Instance.Application.EnableMultiThreadedCalculation();
                }
            }

            CalculateNPSlicerFunctions();
            // Goes through the static Instance, which is this object while the add-in is active.
            Instance.JetRibbon.RefreshRibbon();
        }

        private void Application_WorkbookOpen(object sender, WorkbookEventArgs e)
        {
            JetLogger.Instance.Log(() => e.Workbook.Name);

            UpdateSheetSelection();
        }

        private void Application_WorkbookClosing(object sender, WorkbookClosingEventArgs e)
        {
            JetLogger.Instance.Log(() => e.Workbook?.Name ?? string.Empty);

            // Nothing is done when the user has cancelled the close.
            if (!e.Cancel) // If the user cancels the closing of a workbook making sure the drilldown window was closed is pointless.
            {
                DrilldownManager.Instance.CloseGridDrilldownWindow();

                Update();
                // The AI pane is closed when Excel reports exactly one open workbook at this
                // point.
                if (((Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application).Workbooks.Count == 1)
                {
                    ExcelDnaFunctions.CloseAIPane();
                }
            }
        }

        private void Application_WorksheetActivate(object sender, EventArgs e)
        {
            // Update runs even when no worksheet is active, so the ribbon still refreshes.
            using (var activeWorksheet = ExcelContext.Instance.Application.ActiveWorksheet)
            {
                if (activeWorksheet != null)
                {
                    JetLogger.Instance.Log(() => activeWorksheet.Name);

                    ShowDrilldownButton();
                    UpdateSheetSelection();
                }

                Update();
            }
        }

        private void Application_SheetSelectionChanged(object sender, SheetSelectionChangedEventArgs e)
        {
            // The button is redrawn before the selection state is refreshed, on every selection
            // change.
            ShowDrilldownButton();
            UpdateSheetSelection();
        }

        private void Application_SheetChanged(object sender, SheetChangedEventArgs e)
        {
            // The root-problem is how to handle selecting Empty Row/Column inside PivotTable through Goto-Function.
            // The root-problem exist only when current sheet is a design-sheet since its just in design-mode GotoPivot-function need to work.
            // Workaround that would work for design-sheet would be remove and then restore drilldown-button at the range user has selected.
            // The workaround would work since at that point Excel does recalculate-process after ATs has been created to BOs.
            //
            // Problem: Workaround is implemented inside Application.SheetChanged that is triggered when Excel decides to do calculation for
            // a sheet (not workbook) that has changed.
            //
            // And now, this condition basically limits it to the range that had the drilldown button:
            // if (DrawDrilldownButton) 
            // This condition is fine for Regular Cell Formula like: =JetAddIn.NL("NL","01",,,5FFF,},0) since when user selects empty
            // cell (without Jet-Function) there will be no DrilldownButton.
            // For Jet-PivotTable the problem is that when adding a new Jet-PivotTable with default drilldown there will be a drilldownbutton
            // but when selecting (even just clicking) an empty Row/Column inside the PivotTable End-User would get a message: 
            // "This Cell does not contain a BelroTia Financials Function." > That is a bad thing especially since Excel raises this event
            // as few as once per sec. and the Message-Box halts the Excel untill End-User has clicked OK.
            //
            // The fix would require end-user to manually create drilldown-button for EVERY Jet-PivotTable he wished drilldown.

            if (DrawDrilldownButton)
            {
                if (HasPivotTableChanged(e.Range))
                {
                    ShowDrilldownButton();
                }
                else
                {
                    // Once cleared, the flag stops ShowDrilldownButton until the next
                    // WorkbookActivate recomputes it.
                    RemoveDrilldownButtons();
                    DrawDrilldownButton = false;
                }
            }

            // Runs for every change, whether or not drilldown was handled above.
            UpdateSheetSelection();
        }

        private void Application_WorkbookBeforeSave(object sender, EventArgs e)
        {
            JetLogger.Instance.Log();

            using (var workbook = ExcelContext.Instance.Application.ActiveWorkbook)
            {
                // The workbook stores the function literals with Excel's function language code
                // and the current culture's LCID.
                workbook.SetFunctionLiteralsProperty(ExcelContext.Instance.FunctionLiterals, ExcelContext.Instance.Application.FunctionLanguageCode, CultureInfo.CurrentCulture.LCID);
            }

            // Drilldown buttons are removed from the active workbook before the save goes ahead.
            RemoveDrilldownButtons();
            // Queued with ExcelAsyncUtil.QueueAsMacro, so the report name is cached in Excel's
            // macro context after this handler returns, not during the save event.
            ExcelAsyncUtil.QueueAsMacro(() => ExcelContext.Instance.CacheReportName());
        }

        #endregion
        #region IDisposable implementation

        /// <summary>
        /// Guards against running the cleanup twice, for example when Close is called again.
        /// </summary>
        private bool Disposed { get; set; }

        /// <summary>
        /// Called by Close. Calling it directly leaves Instance set and skips the shutdown steps in
        /// Close.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes the seven Excel handlers added by Init, resets the managers, then disposes
        /// the singletons. An InvalidComObjectException skips the disposals after it, including the
        /// ribbon wrapper, and is not rethrown. GC.Collect then requests a full collection.
        /// Disposed is set even when disposing is false.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    #region dispose managed code

                    ExcelContext.Instance.Application.WorkbookActivate -= Application_WorkbookActivate;
                    ExcelContext.Instance.Application.WorkbookOpen -= Application_WorkbookOpen;
                    ExcelContext.Instance.Application.WorkbookClosing -= Application_WorkbookClosing;
                    ExcelContext.Instance.Application.WorksheetActivate -= Application_WorksheetActivate;
                    ExcelContext.Instance.Application.SheetSelectionChanged -= Application_SheetSelectionChanged;
                    ExcelContext.Instance.Application.SheetChanged -= Application_SheetChanged;
                    ExcelContext.Instance.Application.WorkbookBeforeSave -= Application_WorkbookBeforeSave;

                    DataSourceManager.Instance.Reset();
                    WebServiceManager.Instance.Reset();

                    try
                    {
                        JetTools.Instance.Dispose();
                        JetFunctionEvaluator.Instance.Dispose();

                        ExcelContext.Instance.Dispose();

                        JetLogger.Instance.Close();

                        RibbonUI.Dispose();
                    }
                    catch (InvalidComObjectException)
                    {
                        // COM exception. Don't want to do anything for now.
                    }

                    GC.Collect();

                    #endregion
                }

                Disposed = true;
            }
        }

        #endregion
        #endregion
    }
}
