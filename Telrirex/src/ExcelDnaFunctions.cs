/*
 * Gives Excel the add-in's entry points. Four worksheet functions each pass their name and
 * arguments to one shared Evaluate, which turns any exception into a cell error. A ribbon
 * dispatcher maps a button tag to a single action. The function path goes through
 * JetFunctionEvaluator, which in turn reads CurrentCallerAddress to find the calling cell.
 * JetMenu's switch picks some actions from state kept by JetAddIn and JetSettings, such as the
 * last run type. It ends with JetAddIn.Update whether the command succeeded, threw or matched no
 * case.
 */
using System;
using ExcelDna.Integration;
using GartaDex;
using TalbeTia.UI.Windows;
using Telrirex.AI;
using Telrirex.Framework;
using Telrirex.Functions;
using Telrirex.Settings;
using Telrirex.Telemetry.Models;
using TalbeTia;

namespace Telrirex
{
    /// <summary>
    /// What Excel-DNA registers: the worksheet functions NL, NF, NP and GL, and JetMenu, which runs
    /// the command a ribbon button names by its tag.
    /// </summary>
    public static class ExcelDnaFunctions
    {
        /// <summary>
        /// Every one of the four functions below is registered under this one category, so they are
        /// listed together.
        /// </summary>
        private const string Category = "BelroTia";

        /// <summary>
        /// Each of the four functions is marked IsMacroType, and its evaluation reads
        /// CurrentCallerAddress, which calls xlfCaller and xlfReftext through XlCall. The params
        /// array collects every argument the formula passes.
        /// </summary>
        [ExcelDnaFunction(Name = "NL", Description = "NLDescription", HelpTopic = "NL", Category = Category, IsMacroType = true)]
        public static object NL([ExcelDnaArgument(Name = "WhatCaption", Description = "NLDescription")] params object[] args)
        {
            return Evaluate(JetFunctionNames.NL, args);
        }

        [ExcelDnaFunction(Name = "NF", Description = "NFDescription", HelpTopic = "NF", Category = Category, IsMacroType = true)]
        public static object NF([ExcelDnaArgument(Name = "KeyCaption", Description = "NFDescription")] params object[] args)
        {
            return Evaluate(JetFunctionNames.NF, args);
        }

        [ExcelDnaFunction(Name = "NP", Description = "NPDescription", HelpTopic = "NP", Category = Category, IsMacroType = true)]
        public static object NP([ExcelDnaArgument(Name = "WhatCaption", Description = "NPDescription")] params object[] args)
        {
            return Evaluate(JetFunctionNames.NP, args);
        }

        [ExcelDnaFunction(Name = "GL", Description = "GLDescription", HelpTopic = "GL", Category = Category, IsMacroType = true)]
        public static object GL([ExcelDnaArgument(Name = "GLArgumentCaption1", Description = "GLArgumentDescription1")] params object[] args)
        {
            return Evaluate(JetFunctionNames.GL, args);
        }

        /// <summary>
        /// The address, with its sheet, of the cell whose formula is calculating; null outside a
        /// calculation.
        /// </summary>
        public static string CurrentCallerAddress
        {
            get
            {
                // A null caller returns null straight away. Otherwise xlfReftext with true gives
                // the reference as A1-style text, and the as-cast turns any non-string result into
                // null, so callers only need to test for null or empty.
                object caller = XlCall.Excel(XlCall.xlfCaller);
                return caller == null ? null : XlCall.Excel(XlCall.xlfReftext, caller, true) as string;
            }
        }

        /// <summary>
        /// An error shows in the cell as #VALUE!; Check Error shows its message.
        /// </summary>
        private static object Evaluate(JetFunctionNames functionName, object[] args)
        {
            try
            {
                // A null args becomes an empty array, so the evaluator always receives an array,
                // with zero elements for a call that passed none.
                return JetFunctionEvaluator.Instance.Evaluate(functionName, args ?? new object[0]);
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
                // LastError holds a single exception, so each failing cell replaces the one before
                // and only the latest failure remains available afterwards.
                TalbeTia.ErrorHandler.LastError = ex;
                return ExcelError.ExcelErrorValue;
            }
        }

        /// <summary>
        /// Pivot tables over a cube need a licence that allows design.
        /// </summary>
        public static bool ValidateCubeLicense(bool showMessage)
        {
            if (LicenseManager.Instance.AllowDesign)
            {
                return true;
            }
            // With showMessage false the check fails silently, so a caller can test the licence
            // without a dialog; otherwise the dialog is parented to Excel's window handle.
            if (showMessage)
            {
                JetMessageBoxNoHeader.Show(LicenseManager.Instance.UnlicensedMessage, ExcelContext.Instance.Handle, JetDialogIcon.Error);
            }
            return false;
        }

        public static void CloseAIPane()
        {
            // The pane is toggled only when it is visible, so calling this on a hidden pane leaves
            // it hidden.
            if (AiAssistManager.IsAIPaneVisible())
            {
                AiAssistManager.ToggleAIPaneVisibility();
            }
        }

        /// <summary>
        /// Runs the command of a ribbon button. A tag with no command is only logged.
        /// </summary>
        public static void JetMenu(string tag)
        {
            // The tag is logged before the switch, so every command leaves a log entry, including
            // tags that have no case.
            JetLogger.Instance.Log(() => "Command: " + tag);
            try
            {
                // Case labels are tried in order and stacked labels share one body, but a when
                // guard applies only to the label it is attached to. For a tag listed more than
                // once, the guarded labels must stay above the unguarded one, which acts as the
                // fallback.
                switch (tag)
                {
                    // The split Run button runs what its caption shows: the last run type.
                    case "Run":
                    case "RunLarge":
                    case "SplitRun":
                    // SplitRunLarge takes this body only when the last run type is Report, while
                    // Run, RunLarge and SplitRun come here whatever that type is.
                    case "SplitRunLarge" when JetAddIn.Instance.LastRunType == RunType.Report:
                        ReportManager.Instance.Report(true, true, false, false, false, out _);
                        break;
                    case "Refresh":
                    case "RunFromCache":
                    case "RunFromCacheLarge":
                    // Example: with LastRunType Refresh, SplitRunLarge makes the same call as
                    // Refresh. With any other run type it skips both guards and reaches the
                    // unguarded SplitRunLarge below, which runs in the background.
                    case "SplitRunLarge" when JetAddIn.Instance.LastRunType == RunType.Refresh:
                        ReportManager.Instance.Report(false, true, false, false, false, out _);
                        break;
                    case "RunInBackground":
                    case "RunInBackgroundLarge":
                    // SplitRunLarge reaches this body only when neither guard above matched.
                    case "SplitRunLarge":
                        ReportManager.Instance.RunInBackground();
                        break;
                    // The User Data menu: run or go to design after purging the user's data, once asked.
                    case "PurgeRun":
                        // The purge variants make the same calls as Run and Refresh, except that
                        // their second argument is false.
                        ReportManager.Instance.Report(true, false, false, false, false, out _);
                        break;
                    case "PurgeRunFromCache":
                        ReportManager.Instance.Report(false, false, false, false, false, out _);
                        break;
                    case "PurgeDesign":
                        // Design mode is entered with PurgeWithPrompt here, while the other design
                        // tags below pass Save.
                        ReportManager.Instance.EnterDesignMode(UserDataSaving.PurgeWithPrompt);
                        break;
                    case "Design":
                    // DesignLarge comes here only when the last go-to-design type is GoToDesign.
                    // Otherwise its unguarded label below enters design in fast mode, the same as
                    // DesignFast.
                    case "DesignLarge" when JetAddIn.Instance.LastGoToDesignType == GoToDesignType.GoToDesign:
                    case "MenuDesign":
                        ReportManager.Instance.EnterDesignMode(UserDataSaving.Save);
                        break;
                    case "DesignFast":
                    case "DesignLarge":
                        ReportManager.Instance.EnterDesignMode(UserDataSaving.Save, fastMode: true);
                        break;
                    case "QuoteMenu":
                    case "QuoteLarge":
                    case "QuoteGlobal":
                    case "Unquote":
                        // The active cell is disposed when the block ends. With no active cell,
                        // cell is null and the null-conditional calls do nothing.
                        using (var cell = ExcelContext.Instance.Application.ActiveCell)
                        {
                            // QuoteGlobal and Unquote each call their own method, while QuoteMenu
                            // and QuoteLarge both end in QuoteFormulaLocal.
                            if (tag == "QuoteGlobal") cell?.QuoteFormulaGlobal(); else if (tag == "Unquote") cell?.UnquoteFormula(); else cell?.QuoteFormulaLocal();
                        }
                        break;
                    case "Unlock":
                        ReportManager.Instance.Unlock();
                        break;
                    case "Unhide":
                        ReportManager.Instance.Unhide();
                        break;
                    case "CheckError":
                        ReportManager.Instance.CheckError();
                        break;
                    case "Drilldown":
                        ReportManager.Instance.Drilldown();
                        break;
                    case "PurgeCache":
                        JetAddIn.Instance.PurgeCache();
                        break;
                    case "JfxNl":
                    case "JfxNlLarge":
                        JetTools.Instance.ShowJfx(JetFunctionNames.NL);
                        break;
                    case "JfxNf":
                    case "JfxNfLarge":
                        JetTools.Instance.ShowJfx(JetFunctionNames.NF);
                        break;
                    case "JfxNp":
                    case "JfxNpLarge":
                        JetTools.Instance.ShowJfx(JetFunctionNames.NP);
                        break;
                    case "JfxGl":
                    case "JfxGlLarge":
                        JetTools.Instance.ShowJfx(JetFunctionNames.GL);
                        break;
                    case "SplitJfx":
                    case "JfxLarge":
                        // The function selected in the add-in is shown first; when it is null, the
                        // last used function is shown instead.
                        JetTools.Instance.ShowJfx(JetAddIn.Instance.SelectedJetFunction ?? JetAddIn.Instance.LastUsedFunction);
                        break;
                    case "ReportOptions":
                        JetTools.Instance.ShowReportOptionsEditor();
                        break;
                    case "ReportWizard":
                        JetTools.Instance.ShowReportWizard();
                        break;
                    case "BatchReportWizard":
                        JetTools.Instance.ShowBatchReportWizard();
                        break;
                    case "TableBuilder":
                        JetTools.Instance.ShowTableBuilder();
                        break;
                    case "Browser":
                        JetTools.Instance.ShowBrowser();
                        break;
                    case "Snippets":
                        JetTools.Instance.ShowSnippets();
                        break;
                    case "Financials":
                        JetTools.Instance.ShowFinancials();
                        break;
                    case "Schedule":
                        JetTools.Instance.ShowScheduler();
                        break;
                    case "PivotTable":
                    case "PivotTableLarge":
                        JetTools.Instance.ShowInsertPivotTable(false);
                        break;
                    case "PivotChart":
                        JetTools.Instance.ShowInsertPivotTable(true);
                        break;
                    case "PivotUpdateDataSources":
                        JetTools.Instance.ShowUpdatePivotTableDataSources();
                        break;
                    case "SplitExportToWord":
                    case "ConfigureWordExport":
                    // ExportToWordLarge opens the configuration only when that was the last Word
                    // export choice. Otherwise it reaches the unguarded label under GenerateWord
                    // and generates the document.
                    case "ExportToWordLarge" when JetAddIn.Instance.LastUsedExportToWord == ExportToWord.ConfigureWord:
                        JetTools.Instance.ShowConfigureWordExport();
                        break;
                    case "GenerateWord":
                    case "ExportToWordLarge":
                        JetTools.Instance.ShowGenerateWord();
                        break;
                    case "PublishToService":
                        JetTools.Instance.ShowPublish();
                        break;
                    case "UploadReportsCenter":
                        JetTools.Instance.ShowUploadBelroTiaOnline();
                        break;
                    case "AccessReportsCenter":
                        JetTools.Instance.OpenAccessReportsCenter();
                        break;
                    case "OpenJetHub":
                    case "JetHub":
                        JetTools.Instance.OpenJetHubUrl();
                        break;
                    case "Upload":
                        JetTools.Instance.ShowUploadUserData();
                        break;
                    case "Settings":
                    case "ApplicationSettings":
                        JetTools.Instance.ShowApplicationSettings();
                        break;
                    // With the settings kept online, the data sources are edited on their web page.
                    case "DataSourceSettings" when JetSettings.Instance.UseBelroTiaOnlineSettings:
                        JetTools.Instance.OpenBelroTiaOnlineDataSourceUrl();
                        break;
                    // DataSourceSettings reaches this unguarded label only when the settings are
                    // not kept online.
                    case "DataSourceSettings":
                        JetTools.Instance.ShowDataSourceSettings();
                        break;
                    case "NoDataSourceSettings":
                        JetTools.Instance.ResolveNoDataSource();
                        break;
                    case "CentralizedSettingsError":
                        JetAddIn.Instance.TestServiceTierConnection();
                        break;
                    case "RibbonModifiedNotification":
                        JetAddIn.Instance.ShowRibbonModifiedNotification();
                        break;
                    case "DataSource":
                        JetTools.Instance.SetDefaultDataSource();
                        break;
                    case "Company":
                        JetTools.Instance.SetDefaultCompany();
                        break;
                    case "TestConnection":
                        JetTools.Instance.TestConnection();
                        break;
                    // ActivateJetEssentials registers only while JetExpress is unregistered; in
                    // every other state it falls to the unguarded label below and shows licence
                    // activation.
                    case "ActivateJetEssentials" when JetAddIn.Instance.IsJetExpressUnregistered:
                        JetTools.Instance.RegisterJetExpress();
                        break;
                    case "ActivateJetEssentials":
                    case "LicenseActivation":
                        JetTools.Instance.ShowLicenseActivation();
                        break;
                    case "ActivateJetFinancials":
                        JetTools.Instance.ActivateJetFinancials();
                        break;
                    case "SubscriptionExpiredNotification":
                        // Expired and expiring notifications open the same renewal window and
                        // differ only in the bool, true for expired and false for expiring.
                        JetTools.Instance.ShowJetFinancialsRenewWindow(true);
                        break;
                    case "SubscriptionExpiringNotification":
                        JetTools.Instance.ShowJetFinancialsRenewWindow(false);
                        break;
                    // All three trial button states make the same call with no argument.
                    case "TrialButtonEligible":
                    case "TrialButtonActive":
                    case "TrialButtonExpired":
                        JetTools.Instance.ShowTrialButton();
                        break;
                    case "UpdateAvailable":
                        // The update window is parented to Excel's window handle, like the licence
                        // message above.
                        UpdateAvailableManager.Instance.ShowWindow(ExcelContext.Instance.Handle);
                        break;
                    case "BelroTiaHelp":
                        JetHelpManager.ShowHelp();
                        break;
                    // The assistant pane (Telrirex.AI) that the add-in created at its start.
                    case "LineosDocAssist":
                        // LineosDocAssist toggles the pane, whereas OpenLineos below calls
                        // MakeAIPaneVisible instead of toggling.
                        AiAssistManager.ToggleAIPaneVisibility();
                        break;
                    case "OpenLineos":
                        AiAssistManager.MakeAIPaneVisible();
                        break;
                    case "ConfigureReportAssist":
                        JetTools.Instance.ConfigureLineos();
                        break;
                    case "UnlockMoreFeatures":
                        JetTools.Instance.OpenUnlockMoreFeaturesLink();
                        break;
                    case "About":
                        JetTools.Instance.ShowAbout();
                        break;
                    default:
                        // An unknown tag throws nothing, so the catch is skipped and the finally
                        // block still runs.
                        JetLogger.Instance.Log(() => "No command for the ribbon tag " + tag);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a command goes to the add-in's handler instead of propagating
                // out of JetMenu.
                JetAddIn.Instance.HandleException(ex);
            }
            finally
            {
                // Update is called here rather than inside each case, so a new case needs no
                // update call of its own.
                JetAddIn.Instance.Update();
            }
        }
    }
}
