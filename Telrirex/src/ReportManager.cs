/*
 * Runs the add-in's report lifecycle inside Excel: entering report mode (a full run or a refresh),
 * returning to design mode, unlocking, unhiding, drilldown, error checking and handing a saved
 * workbook to a background runner. A run suspends Excel events, calculation and screen updates,
 * and copies formulas onto extra sheets tagged "Formulas"/"FormulasOnly". It then calculates,
 * expands sheet, column, row, picture and table replicators, may convert function cells to values,
 * and restores Excel in nested finally blocks. The singleton carries state between these steps:
 * the saved active sheet and cell, a SavedException that expansion steps record instead of
 * throwing, the prefetch converter and cache-tag flags, and IsRunning. Cancellation is polled from
 * ProgressManager between steps rather than interrupting them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Cubes;
using Telrirex.DataSourceSettings;
using Telrirex.Excel;
using Telrirex.Excel.Shared;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Framework;
using Telrirex.Functions;
using Telrirex.Services.Client;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Drilldown;
using Telrirex.BatchExecution;
using Telrirex.Telemetry;
using Telrirex.Telemetry.Models;

using Point = System.Drawing.Point;


namespace Telrirex
{
    /// <summary>
    /// Single shared instance; every workbook access goes through ExcelContext.Instance, so the
    /// methods act on whichever report is current when they are called.
    /// </summary>
    internal class ReportManager
    {
        #region singleton

        /// <summary>
        /// Backing field for Instance; stays null until the first access.
        /// </summary>
        private static ReportManager myInstance;

        public static ReportManager Instance
        {
            get
            {
                // The first read constructs the manager, which is when the batch execution
                // managers and token types get initialized; later reads return the same object.
                return myInstance ?? (myInstance = new ReportManager());
            }
        }

        #endregion

        /// <summary>
        /// One flag per row replicator expanded on the current sheet, filled from
        /// InsertBatchValues. ExpandRowReplicators replaces the list on each call, and any true
        /// entry makes it throw DataChangedDuringBatchExecutionException once the sheet's
        /// replicators are done.
        /// </summary>
        private List<bool> myReplicationErrorsExpectedList;

        /// <summary>
        /// While a file at this path exists, ReplicatorDelay holds the run after each row
        /// replicator's cell is calculated; deleting the file lets the run continue.
        /// </summary>
        private readonly string myReplicationDelayDebugFile = Path.Combine(EnvironmentUtility.ApplicationDataPath,"Jet_Feature_ReplicationDelay.txt");

        private ReportManager()
        {
            JetLogger.Instance.Log();

            // The replication batch manager receives BatchCalculateCell and
            // BatchEvaluateTableQuery as callbacks, so its cell calculations go through this
            // class's CalculateCell and FunctionCache handling.
            ReplicationBatchExecutionManager.Initialize(BatchCalculateCell, BatchEvaluateTableQuery, DataSourceManager.Instance, JetDataSourceSettings.DataSources, ProgressManager.Instance, JetFunctionFactory.Instance);
            StaticBatchExecutionManager.Initialize(DataSourceManager.Instance, JetDataSourceSettings.DataSources, FunctionCacheWrapper.Instance);
            ReplicationJetFunctionToken.Initialize(JetDataSourceSettings.DataSources);
            StaticFunctionToken.Initialize(JetFunctionFactory.Instance, JetDataSourceSettings.DataSources, DataSourceManager.Instance);
        }

        /// <summary>
        /// Set true when report mode or a background run starts, and set false in
        /// EnterReportModeCleanup or in the background run's finally.
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// True only inside PrefetchReplicatedData's try block; PrefetchFunctionQuery ignores every
        /// call made outside that window.
        /// </summary>
        public bool ShouldPreFetchQueryData { get; private set; }

        /// <summary>
        /// Sheet name captured by SaveActiveLocation when DisableExcel runs uncanceled; null means
        /// no active worksheet was found, and RestoreActiveLocation then does nothing.
        /// </summary>
        private string SavedActiveSheetName { get; set; }
        /// <summary>
        /// Active cell address in R1C1 style, or null when there was no active cell; in that case
        /// only the sheet is reactivated.
        /// </summary>
        private string SavedActiveCellAddress { get; set; }
        /// <summary>
        /// Expansion, link-breaking and sheet-replicator steps store failures here instead of
        /// throwing, so the run still reaches its cleanup. Each new failure overwrites the previous
        /// one; HandleSavedException reports the last one and clears it.
        /// </summary>
        private Exception SavedException { get; set; }
        /// <summary>
        /// Built in PrefetchReplicatedData from the top-level row replicators and the workbook
        /// names, and reset to null in its finally.
        /// </summary>
        private PrefetchQueryConverter PrefetchQueryConverter { get; set; }

        /// <summary>
        /// Public entry for a full run (purgeCache true) or a refresh (false). When restoreUserData
        /// is false the user must confirm purging user data; answering No returns at once with
        /// canceled still false and nothing changed. The out flag comes from EnterReportMode and
        /// also decides whether auto error checking runs and what telemetry records.
        /// </summary>
        public void Report(bool purgeCache, bool restoreUserData, bool publish, bool deleteAutoHidden, bool scheduled, out bool canceled)
        {
            JetLogger.Instance.Log(() => $"Purge Cache: {purgeCache}");
            canceled = false;

            // The run type chosen here is both stored on the add-in and logged in the RunEvent at
            // the end, so the stored and logged types always agree.
            var runType = purgeCache ? RunType.Report : RunType.Refresh;
            JetAddIn.Instance.LastRunType = runType;

            // The || short-circuits: the purge prompt appears only when user data is not being
            // restored.
            if (restoreUserData || ConfirmPurgeUserData())
            {
                if (purgeCache)
                {
                    // Only a full run drops cached function results; a refresh reuses them.
                    FunctionCache.Purge();
                }

                // Browser, snippet, financials and grid drilldown windows are closed before the
                // workbook is rewritten.
                JetTools.Instance.CloseBrowser(false);
                JetTools.Instance.CloseSnippets();
                JetTools.Instance.CloseFinancials();
                DrilldownManager.Instance.CloseGridDrilldownWindow();
                ExcelContext.Instance.CheckWorkbookProtection();
                // Connections stay open across the many cell calculations of a run and are closed
                // together in the finally below.
                DataSourceManager.Instance.KeepConnectionsOpen = true;
                JetAddIn.Instance.DrawDrilldownButton = false;

                try
                {
                    ExcelAddInTelemetryManager.Instance.StartReportRun();
                    JetAddIn.Instance.RemoveDrilldownButtons();
                    JetFunctionEvaluator.Instance.ClearSlicers(ExcelContext.Instance.Report.Name);
                    // EnterReportMode has its own cleanup that restores Excel's calculation,
                    // events and active location; this method's finally handles add-in level state
                    // on top of it.
                    EnterReportMode(restoreUserData, publish, deleteAutoHidden, out canceled);
                }
                finally
                {
                    // Runs on every exit, including exceptions from EnterReportMode: data source
                    // settings are saved, connections closed, and drilldown buttons and
                    // interactivity restored.
                    JetDataSourceSettings.DataSources.Save();
                    JetAddIn.Instance.UpdateMode(true);
                    DataSourceManager.Instance.CloseAll();
                    DataSourceManager.Instance.KeepConnectionsOpen = false;
                    JetAddIn.Instance.DrawDrilldownButton = true;
                    JetAddIn.Instance.ShowDrilldownButton();
                    ExcelContext.Instance.Application.RestoreInteractivity();

                    // Errors recorded during the run are shown only when the user did not cancel
                    // the progress dialog.
                    if (!ProgressManager.Instance.Canceled)
                    {
                        HandleSavedException();
                    }

                    // Automatic error checking activates the first error cell and may show a
                    // dialog, so it needs a run that was not canceled, the AutoDebug setting, and
                    // an Excel that is both visible and interactive.
                    if (!canceled && JetSettings.Instance.AutoDebug && ExcelContext.Instance.Application.Interactive && ExcelContext.Instance.Application.Visible)
                    {
                        AutoCheckError();
                    }

                    JetLogger.Instance.Log(() => "Ending progress");
                    // Progress ends before the status bar text is written and before Runtime is
                    // read for telemetry.
                    ProgressManager.Instance.EndProgress(false);

                    if (!ProgressManager.Instance.Canceled)
                    {
                        // The status bar shows the run time only for runs whose progress was not
                        // canceled.
                        ExcelContext.Instance.Application.Status = string.Format(StringResources.RuntimeMessage, ProgressManager.Instance.Runtime.ToString());
                    }

                    // Run time is logged in whole seconds; the int cast truncates, so 12.9 seconds
                    // is logged as 12.
                    ExcelAddInTelemetryManager.Instance.Log(new RunEvent(runType, (int)ProgressManager.Instance.Runtime.TotalSeconds, canceled, scheduled, ExcelAddInTelemetryManager.Instance.RunId));
                }
            }
        }

        /// <summary>
        /// Public entry for queuing the report in the background. Preparation mirrors Report, but
        /// the work happens in the private overload, which may save and close the workbook; the
        /// add-in's post-run updates are applied only when that overload was not canceled.
        /// </summary>
        public void RunInBackground()
        {
            JetLogger.Instance.Log();

            JetTools.Instance.CloseBrowser(false);
            JetTools.Instance.CloseSnippets();
            JetTools.Instance.CloseFinancials();
            DrilldownManager.Instance.CloseGridDrilldownWindow();
            ExcelContext.Instance.CheckWorkbookProtection();
            DataSourceManager.Instance.KeepConnectionsOpen = true;
            JetAddIn.Instance.DrawDrilldownButton = false;

            var canceled = false;
            try
            {
                RunInBackground(out canceled);
            }
            finally
            {
                DataSourceManager.Instance.CloseAll();
                DataSourceManager.Instance.KeepConnectionsOpen = false;
                // Buttons stay undrawn here; they are turned back on below only after a successful
                // hand-off and only outside design mode.
                JetAddIn.Instance.DrawDrilldownButton = false;
                JetAddIn.Instance.ShowDrilldownButton();
                ExcelContext.Instance.Application.RestoreInteractivity();

                if (!canceled)
                {
                    // After a hand-off the last run type is recorded and the add-in's state and
                    // error-check state are refreshed.
                    JetAddIn.Instance.LastRunType = RunType.RunInBackground;
                    JetAddIn.Instance.Update();
                    JetAddIn.Instance.DrawDrilldownButton = !ExcelContext.Instance.InDesignMode;
                    JetAddIn.Instance.ShowDrilldownButton();
                    JetAddIn.Instance.UpdateCheckError();
                }

                // The scheduled flag is always false for background runs in this event.
                ExcelAddInTelemetryManager.Instance.Log(new RunEvent(RunType.RunInBackground, (int)ProgressManager.Instance.Runtime.TotalSeconds, canceled, false, ExcelAddInTelemetryManager.Instance.RunId));
            }
        }

        /// <summary>
        /// Searches visible report sheets for the first error produced by a function, activates
        /// that sheet and cell, and then runs CheckError on it. When no error is found nothing is
        /// activated.
        /// </summary>
        private void AutoCheckError()
        {
            JetLogger.Instance.Log();
            // A using block accepts null, so when FindFirstError finds nothing both variables are
            // null and only the null check below guards the work.
            using (var firstErrorCell = FindFirstError(JetFunction.FunctionNames))
            using (var sheet = firstErrorCell != null ? firstErrorCell.Parent : null)
            {
                if (firstErrorCell != null)
                {
                    sheet.Activate();
                    firstErrorCell.Activate();
                    CheckError();
                }
            }
        }

        /// <summary>
        /// Turns every function cell into a static value. Dashboard sheets first get formula
        /// copies, then function cells are converted sheet by sheet. Afterwards dashboard formulas
        /// are copied back from those copies, the copies are deleted and Excel recalculates. A
        /// failure on one sheet is stored in SavedException and leaves later sheets unconverted,
        /// but the dashboard restore and calculation still run.
        /// </summary>
        private void BreakLinks()
        {
            JetLogger.Instance.Log();

            // Only dashboard sheets are copied here; SaveDesignFormulas(true) skips all other
            // sheets.
            SaveDesignFormulas(true);

            try
            {
                // Sheet names come from the function scan of the current ReportRunContext, so this
                // must run inside that context.
                foreach (var sheetName in ReportRunContext.Current.JetFunctions.SheetNames)
                {
                    using (var sheet = ExcelContext.Instance.Report.Worksheets[sheetName])
                    {
                        if (sheet.HasTable)
                        {
                            // Sheets holding Excel tables are handled in row segments, so rows
                            // tagged AutoTable, which belong to expanded tables, are left
                            // untouched.
                            BreakLinksWithTables((JetWorksheet)sheet, sheetName);
                        }
                        else
                        {
                            BreakLinks(sheetName, (JetWorksheet)sheet);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SavedException = ex;
            }

            // Runs after the catch, so dashboard sheets get their formulas back even when
            // conversion failed part way.
            RestoreDashboardFormulas();
            DeleteDashboardDesignFormulaSheets();
            ExcelContext.Instance.Application.Calculate();
        }

        /// <summary>
        /// Converts function cells within rows startRow to endRow, using the scan in
        /// ReportRunContext to find both the used range and the function locations. The defaults of
        /// -1 and -1 pass the row check and leave the bounds to TryGetJetUsedRangeAddress; any pair
        /// where endRow is below startRow converts nothing.
        /// </summary>
        private void BreakLinks(string sheetName, JetWorksheet worksheet, int startRow = -1, int endRow = -1)
        {
            Point topLeft;
            string range;
            // For example, a segment passed as int.MaxValue to 40 fails the first test, and the
            // sheet is left as it is.
            if (endRow >= startRow && ReportRunContext.Current.JetFunctions.TryGetJetUsedRangeAddress(sheetName, startRow, endRow, out topLeft, out range))
            {
                using (var usedRange = worksheet.GetRange(range))
                {
                    // The three arrays are read once for the whole range, so the loop below works
                    // in memory and the sheet is written once at the end.
                    var values = usedRange.ValueList;
                    var values2 = usedRange.Value2List;
                    var formulas = usedRange.FormulaList;

                    // By default, ValueList returns formatted numbers as strings; Value2List returns numeric values but isn't compatible with table value insertion
                    ReplaceNumericValues(values, values2);

                    // Replace function token cells with their results
                    foreach (var location in ReportRunContext.Current.JetFunctions.GetJetFunctionLocations(sheetName, startRow, endRow))
                    {
                        // Function locations are absolute sheet coordinates; topLeft is one less
                        // than the used range's first row and column, so subtracting it gives the
                        // arrays' one-based indexes. For example, a function at column 5, row 10
                        // in a range whose top-left is column 2, row 8 maps to [3, 4].
                        var row = location.Y - topLeft.Y;
                        var column = location.X - topLeft.X;

                        try
                        {
                            // Only function cells are replaced; every other cell keeps the formula
                            // text just read, so writing the whole array back leaves it as it was.
                            formulas[row, column] = ConvertValueToFormula(values[row, column]);
                        }
                        catch (Exception ex)
                        {
                            // The row and column logged here are array indexes into the used
                            // range, not sheet coordinates.
                            JetLogger.Instance.Log(() => string.Format("Attempted to convert Jet formula on sheet {0} in cell R{1}C{2} to a value but the range was probably too small.", sheetName, row, column));
                            // A failing cell is logged and skipped; the rest of the range is still
                            // converted.
                            JetLogger.Instance.Log(ex);
                        }
                    }

                    // Replace usedRange value by updated formulas. Mute formatting detection if there's an exception because values have been changed. Really shouldn't be any.
                    usedRange.TrySetFormulaList(formulas, false, true);
                }
            }
        }

        /// <summary>
        /// Replaces entries of values in place with the matching Value2 entry when both are numeric
        /// and unequal. For example, a decimal 12.5 against a double 12.5 counts as unequal,
        /// because Equals on boxed values also compares types, so the entry becomes the double.
        /// Strings, dates and nulls are never replaced.
        /// </summary>
        private void ReplaceNumericValues(object[,] values, object[,] values2)
        {
            // Arrays that are null or that differ in size or lower bounds are left untouched.
            if (!HasSameDimensions(values, values2))
            {
                return;
            }

            try
            {
                // The loop uses the array's own bounds, so it works both for the one-based arrays
                // Excel ranges return and for zero-based ones.
                for (int row = values.GetLowerBound(0); row <= values.GetUpperBound(0); row++)
                {
                    for (int col = values.GetLowerBound(1); col <= values.GetUpperBound(1); col++)
                    {
                        if (ShouldReplaceValue(values[row, col], values2[row, col]))
                        {
                            values[row, col] = values2[row, col];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Values replaced before the failure stay replaced; the rest keep the entries they
                // had.
                JetLogger.Instance.Log(ex);
                JetLogger.Instance.Log(() => "Failed to replace currency values with Value2, using original values");
            }
        }

        private bool ShouldReplaceValue(object value, object value2)
        {
            return value != null && value2 != null && !value.Equals(value2) && IsNumericTypeCompatible(value, value2);
        }

        /// <summary>
        /// Both sides must be one of these six types, so a numeric value paired with a date, bool
        /// or string is never swapped.
        /// </summary>
        private bool IsNumericTypeCompatible(object value, object value2)
        {
            return (value is double || value is decimal || value is float || value is int || value is long || value is short) &&
                   (value2 is double || value2 is decimal || value2 is float || value2 is int || value2 is long || value2 is short);
        }

        /// <summary>
        /// Both lengths and both lower bounds must match, so a 3×4 array starting at 1 does not
        /// match a 3×4 array starting at 0.
        /// </summary>
        private bool HasSameDimensions(object[,] values, object[,] values2)
        {
            if (values == null || values2 == null)
            {
                JetLogger.Instance.Log(() => "Values replacement skipped: one of the arrays is null.");
                return false;
            }

            return values.GetLength(0) == values2.GetLength(0) &&
                   values.GetLength(1) == values2.GetLength(1) &&
                   values.GetLowerBound(0) == values2.GetLowerBound(0) &&
                   values.GetLowerBound(1) == values2.GetLowerBound(1);
        }

        /// <summary>
        /// Converts individual cells to values when their formula references a function, as used
        /// after a drilldown or error check. Every passed cell is disposed, converted or not; a
        /// failing cell shows its error and the loop moves on.
        /// </summary>
        private void BreakLinks(params IJetRange[] cells)
        {
            JetLogger.Instance.Log();

            foreach (var cell in cells)
            {
                using (cell)
                {
                    try
                    {
                        var tokens = FunctionTokenizer.GetTokenizer(cell.FormulaString);
                        if (HasJetFunction(tokens))
                        {
                            cell.Formula = ConvertValueToFormula(cell.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.ShowError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as one token is a range-type operand whose text JetFunction.IsJetFunction
        /// accepts; plain Excel functions and literals do not count.
        /// </summary>
        private bool HasJetFunction(FunctionTokenizer tokens)
        {
            foreach (var token in tokens)
            {
                if (token.Type == FunctionTokenType.Operand &&
                    token.Subtype == FunctionTokenSubtype.Range &&
                    JetFunction.IsJetFunction(token.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An Excel error value becomes the description text of its ExcelErrorCodes member; any
        /// other value goes through ExcelUtility.ConvertToFormula. The cast assumes that values
        /// passing IsError are boxed ExcelErrorCodes.
        /// </summary>
        private object ConvertValueToFormula(object value)
        {
            value = ExcelEvaluator.IsError(value) ? EnumUtility.GetDescriptionFromValue((ExcelErrorCodes)value) : ExcelUtility.ConvertToFormula(value);
            return value;
        }

        /// <summary>
        /// Converts function cells on a sheet with tables while leaving expanded tables alone.
        /// Column A of rows 2 to the last function row is scanned; runs of rows tagged AutoTable
        /// are skipped, and every run between them goes through the row-bounded BreakLinks. For
        /// example, with the last function in row 10 and AutoTable in rows 4 to 6, rows 2 to 3 are
        /// converted when row 4 is reached, and rows 7 to 10 are converted at the end.
        /// </summary>
        private void BreakLinksWithTables(JetWorksheet worksheet, string sheetName)
        {
            var lastRow = ReportRunContext.Current.JetFunctions.GetLastJetFunctionRow(sheetName);
            var range = $"A1:A{lastRow}";

            using (var formulasRange = worksheet.GetRange(range))
            {
                var formulas = formulasRange.FormulaList;
                // Row 1 is never scanned or converted here. If row 2 is already a table row, the
                // first call gets rows 2 to 1 and does nothing.
                int segmentStart = 2;
                bool currentSegmentIsTable = false;

                // The range starts at A1, so the first dimension's length equals lastRow and the
                // loop index is used directly as the sheet row.
                for (int row = 2; row <= formulas.GetLength(0); row++)
                {
                    var formula = Convert.ToString(formulas[row, 1]);
                    var tag = JetTags.ValueContainsTag(formula, "AutoTable");
                    if (tag)
                    {
                        if (!currentSegmentIsTable)
                        {
                            // Convert formulas for the previous segment (if any)
                            var segmentEnd = row - 1;
                            BreakLinks(sheetName, worksheet, segmentStart, segmentEnd);
                            // int.MaxValue marks being inside a table; if the sheet ends inside a
                            // table, the final call gets MaxValue to lastRow and converts nothing.
                            segmentStart = int.MaxValue;
                        }

                        currentSegmentIsTable = true;
                    }
                    else if (currentSegmentIsTable)
                    {
                        currentSegmentIsTable = false;
                        // The first untagged row after a table starts the next segment.
                        segmentStart = row;
                    }
                }

                // Converts the last open segment.
                BreakLinks(sheetName, worksheet, segmentStart, lastRow);
            }
        }

        /// <summary>
        /// Calculates one cell with iterative calculation off. Calculation exceptions go to
        /// HandleException, which shows them only when showError is true; other exceptions
        /// propagate, and iteration is restored either way.
        /// </summary>
        private void CalculateCell(IJetRange cell, bool showError)
        {
            JetLogger.Instance.Log();
            ExcelContext.Instance.Application.DisableIteration();

            try
            {
                cell.Calculate();
            }
            catch (ExcelCalculationException ex)
            {
                JetAddIn.Instance.HandleException(ex, showError);
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreIteration();
            }
        }

        /// <summary>
        /// With a design formula sheet, the active cell's formula is replaced by the formula at the
        /// same R1C1 address on that sheet; without one, the active cell is calculated as it
        /// stands. Calculation exceptions from the copy go to HandleException.
        /// </summary>
        private void CalculateDrilldownCell(JetWorksheet reportFormulas, bool showError)
        {
            JetLogger.Instance.Log();
            if (reportFormulas != null)
            {
                try
                {
                    ExcelContext.Instance.Application.ActiveCell.Formula = reportFormulas.GetRange(ExcelContext.Instance.Application.ActiveCell.GetAddress(AddressMode.R1C1Style)).FormulaString;
                }
                catch (ExcelCalculationException ex)
                {
                    JetAddIn.Instance.HandleException(ex, showError);
                }
            }
            else
            {
                CalculateCell(ExcelContext.Instance.Application.ActiveCell, showError);
            }
        }

        /// <summary>
        /// Restores state when a check or the report options dialog cancels before anything was
        /// expanded. A refresh that breaks links relocks the report, and a run started from design
        /// mode sets the design-mode flag back. The &amp; on two bools evaluates both sides but
        /// gives the same result as &amp;&amp;.
        /// </summary>
        private void CancelEnterReportMode(bool convertToValues, bool refresh)
        {
            JetLogger.Instance.Log();

            if (ExcelContext.Instance.Application.Visible)
            {
                ProgressManager.Instance.BeginProgress(ExcelContext.Instance.Handle, false, true);
            }

            if (convertToValues & refresh)
            {
                ExcelContext.Instance.Report.Lock(false);
            }

            if (!refresh)
            {
                ExcelContext.Instance.InDesignMode = true;
            }
        }

        /// <summary>
        /// Only non-Express editions with autofilters present are handled; otherwise the filters
        /// stay and canceled is unchanged.
        /// </summary>
        private void CheckAutoFilters(ref bool canceled)
        {
            JetLogger.Instance.Log();

            if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress && ExcelContext.Instance.Report.AutoFiltersExist)
            {
                if (JetSettings.Instance.ShowAutoFiltersMessage)
                {
                    CheckAutoFiltersUI(ref canceled);
                }
                else
                {
                    CheckAutoFiltersNoUI();
                }
            }
        }

        /// <summary>
        /// No dialog is shown: filters are removed only when the saved preference says so.
        /// </summary>
        private void CheckAutoFiltersNoUI()
        {
            if (JetSettings.Instance.AlwaysRemoveAutoFilters)
            {
                ExcelContext.Instance.Report.RemoveAutoFilters();
            }
        }

        /// <summary>
        /// Yes removes the filters, No keeps them, and Cancel stops the run before any preference
        /// is saved. When the dialog's out flag is false, the answer is stored as
        /// AlwaysRemoveAutoFilters (true only for Yes) and the message is switched off, so later
        /// runs use CheckAutoFiltersNoUI.
        /// </summary>
        private void CheckAutoFiltersUI(ref bool canceled)
        {
            JetDialogResult result = JetMessageBoxNoHeader.Show(string.Format(StringResources.AutoFiltersNotSupportedMessage, Environment.NewLine), out bool hideMessageAutomatically, ExcelContext.Instance.Handle, JetDialogIcon.Warning, null, null, null, JetDialogButtons.YesNoCancel);
            if (result == JetDialogResult.Yes)
            {
                ExcelContext.Instance.Report.RemoveAutoFilters();
            }
            else if (result == JetDialogResult.Cancel)
            {
                canceled = true;
                return;
            }

            if (!hideMessageAutomatically)
            {
                JetSettings.Instance.AlwaysRemoveAutoFilters = result == JetDialogResult.Yes;
                JetSettings.Instance.ShowAutoFiltersMessage = false;
                JetSettings.Instance.Save();
            }
        }

        /// <summary>
        /// Warns when Excel reports compatibility mode and the message is enabled. Cancel stops the
        /// run; OK stores the dialog's out flag as the new ShowCompatibilityModeMessage value,
        /// saving settings only when it changed.
        /// </summary>
        private void CheckCompatibilityMode(ref bool canceled)
        {
            JetLogger.Instance.Log();

            if (!canceled && ExcelContext.Instance.Application.CheckCompatibilityMode() && JetSettings.Instance.ShowCompatibilityModeMessage)
            {
                if (JetMessageBoxNoHeader.Show(string.Format(StringResources.CompatibilityModeMessage, Environment.NewLine), out bool hideMessageAutomatically, ExcelContext.Instance.Handle, JetDialogIcon.Warning, null, null, null, JetDialogButtons.OKCancel) == JetDialogResult.Cancel)
                {
                    canceled = true;
                }
                else if (JetSettings.Instance.ShowCompatibilityModeMessage != hideMessageAutomatically)
                {
                    JetSettings.Instance.ShowCompatibilityModeMessage = hideMessageAutomatically;
                    JetSettings.Instance.Save();
                }
            }
        }

        /// <summary>
        /// Tables found invalid against the function names must be removed to continue: OK removes
        /// them, and any other answer cancels.
        /// </summary>
        private void CheckTables(ref bool canceled)
        {
            JetLogger.Instance.Log();

            if (!canceled && ExcelContext.Instance.Report.HasInvalidTables(JetFunction.FunctionNames))
            {
                if (JetMessageBoxNoHeader.Show(StringResources.InvalidExcelTableMessage, ExcelContext.Instance.Handle, JetDialogIcon.Warning, null, null, null, JetDialogButtons.OKCancel) == JetDialogResult.OK)
                {
                    ExcelContext.Instance.Report.RemoveInvalidTables(JetFunction.FunctionNames);
                }
                else
                {
                    canceled = true;
                }
            }
        }

        /// <summary>
        /// Public error check for the active cell. It suspends Excel without touching
        /// interactivity, unprotects the sheet and restores the cell's design formula. It then
        /// follows error precedents to the deepest error and calculates that cell so its error can
        /// be shown. When a design sheet was found, the visited cells are converted back to values.
        /// </summary>
        public void CheckError()
        {
            JetLogger.Instance.Log();

            DisableExcel(false);
            var sheetProtected = UnprotectSheet();
            var activeSheet = ExcelContext.Instance.Report.ActiveWorksheet;

            try
            {
                JetLogger.Instance.Log(() => "Restoring formula");

                // Null when the sheet has no design formula copy; the cell is then checked as it
                // stands and nothing is converted back.
                var formulas = ExcelContext.Instance.Report.GetFormulaSheet(activeSheet, FormulaSheetType.Design);
                using (var activeCell = ExcelContext.Instance.Application.ActiveCell)
                {
                    if (formulas != null)
                    {
                        // An empty formula on the copy leaves the active cell's current formula in
                        // place.
                        using (var restoreCell = formulas.GetReplicationRange(activeCell.GetAddress(AddressMode.R1C1Style)))
                        {
                            var newFormula = restoreCell.FormulaString;
                            if (!string.IsNullOrEmpty(newFormula))
                            {
                                activeCell.Formula = newFormula;
                            }
                        }
                    }

                    var cellsChecked = new List<IJetRange>();
                    // FindErrorCell appends every cell it visits, starting with the active cell,
                    // so the same cells can be turned back into values afterwards.
                    var errorCell = FindErrorCell(formulas, activeCell, cellsChecked);
                    // The error dialog is allowed only for this one calculation, and only when
                    // Excel is visible and interactive.
                    ErrorHandler.ShowNextError = ExcelContext.Instance.Application.Interactive && ExcelContext.Instance.Application.Visible;
                    CalculateCell(errorCell, true);
                    ErrorHandler.ShowNextError = false;

                    if (formulas != null)
                    {
                        BreakLinks(cellsChecked.ToArray());
                    }
                }
            }
            finally
            {
                if (sheetProtected)
                {
                    ProtectSheet();
                }

                // Interactivity is not restored because DisableExcel(false) never turned it off;
                // the active location saved by DisableExcel is restored.
                RestoreExcel(false, true);
                activeSheet.Dispose();
                ProgressManager.Instance.EndProgress(false);
            }
        }

        /// <summary>
        /// Used when Excel is hidden and no report options dialog is shown. Each report option's
        /// value formula is written as text into the matching row of the options sheet's report and
        /// local formula copies, matched by position. The local copy receives FormulaLocalString
        /// rather than FormulaString.
        /// </summary>
        private void CopyReportOptionsToFormulaSheets()
        {
            var reportOptions = ExcelContext.Instance.Report.GetReportOptionsSheet();

            if (reportOptions != null)
            {
                var reportOptionRowFormulas = ExcelContext.Instance.Report.GetFormulaSheet(reportOptions, FormulaSheetType.Report);
                var reportOptionLocalFormulas = ExcelContext.Instance.Report.GetFormulaSheet(reportOptions, FormulaSheetType.ReportLocal);
                var reportOptionRows = reportOptions.GetReportOptions();
                var reportOptionRowRows = reportOptionRowFormulas?.GetReportOptions();
                var reportOptionLocalRows = reportOptionLocalFormulas?.GetReportOptions();

                if (reportOptionRowRows != null)
                {
                    for (int i = 0; i < reportOptionRowRows.Count; i++)
                    {
                        // The leading apostrophe makes Excel store the formula as text, so "=A1"
                        // is kept as a literal string instead of being evaluated on the copy.
                        reportOptionRowRows[i].ValueRange.Formula = "'" + reportOptionRows[i].ValueRange.FormulaString;
                    }
                }

                if (reportOptionLocalRows != null)
                {
                    for (int i = 0; i < reportOptionLocalRows.Count; i++)
                    {
                        reportOptionLocalRows[i].ValueRange.Formula = "'" + reportOptionRows[i].ValueRange.FormulaLocalString;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the design formula copy of every report sheet and drops the first value of each
        /// such sheet's Formulas tag. Sheets are collected first and deleted after the loop, so the
        /// sheet collection is not changed while it is enumerated.
        /// </summary>
        private void DeleteReportFormulaSheets()
        {
            JetLogger.Instance.Log();

            var sheetsToDelete = new List<IJetWorksheet>();
            using (var reportSheets = ExcelContext.Instance.Report.ReportSheets)
            {
                foreach (var sheet in reportSheets)
                {
                    var backupSheet = ExcelContext.Instance.Report.GetFormulaSheet(sheet, FormulaSheetType.Design);
                    if (backupSheet != null)
                    {
                        sheetsToDelete.Add(backupSheet);
                        sheet.RemoveTagValue(0, "Formulas");
                    }
                }
            }

            sheetsToDelete.ForEach(sheet => sheet.Delete());
        }

        /// <summary>
        /// For dashboard sheets, both the report and the local copies are deleted and the whole
        /// Formulas tag is removed, unlike DeleteReportFormulaSheets, which drops only the first
        /// tag value.
        /// </summary>
        private void DeleteDashboardDesignFormulaSheets()
        {
            JetLogger.Instance.Log();

            var sheetsToDelete = new List<IJetWorksheet>();
            using (var reportSheets = ExcelContext.Instance.Report.ReportSheets)
            {
                foreach (var sheet in reportSheets.Where(sheet => sheet.IsInDashboardMode()))
                {
                    var backupReport = ExcelContext.Instance.Report.GetFormulaSheet(sheet, FormulaSheetType.Report);
                    if (backupReport != null)
                    {
                        sheetsToDelete.Add(backupReport);
                    }

                    var backupLocal = ExcelContext.Instance.Report.GetFormulaSheet(sheet, FormulaSheetType.ReportLocal);
                    if (backupLocal != null)
                    {
                        sheetsToDelete.Add(backupLocal);
                    }

                    sheet.RemoveTag("Formulas");
                }
            }

            sheetsToDelete.ForEach(sheet => sheet.Delete());
        }

        /// <summary>
        /// Deletion failures are logged and swallowed, so leftover formula sheets do not stop a
        /// run.
        /// </summary>
        private void DeleteSheets(string[] sheets)
        {
            JetLogger.Instance.Log();

            try
            {
                ExcelContext.Instance.Report.DeleteSheets(sheets);
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
            }
        }

        /// <summary>
        /// Public drilldown on the active cell. The cell is recalculated from its design formula
        /// with workbook calculation suspended, and the function it ran is read from FunctionCache.
        /// Then the error check runs, or a specific exception explains why drilldown is not
        /// allowed, or a fresh copy of the function is passed to DrilldownManager. The finally
        /// converts the cell back to a value, reprotects the sheet and restores buttons and
        /// connections whatever happened.
        /// </summary>
        public void Drilldown()
        {
            JetLogger.Instance.Log();

            var sheetProtected = UnprotectSheet();
            IJetWorksheet backup = null;
            var activeSheet = ExcelContext.Instance.Report.ActiveWorksheet;
            // Reset in the finally, so the evaluator is in drilldown mode only while this method
            // runs.
            JetFunctionEvaluator.Instance.IsDrilldownEvaluation = true;

            try
            {
                JetLogger.Instance.Log();

                // Create temp worksheet for evaluation
                backup = ExcelContext.Instance.Report.GetFormulaSheet(activeSheet, FormulaSheetType.Design);

                // Calculate active cell
                FunctionCache.ClearLast();
                // Suspended only for the single-cell evaluation and restored in the inner finally
                // before validation.
                ExcelContext.Instance.Application.DisableCalculation();

                JetFunction function;
                try
                {
                    CalculateDrilldownCell((JetWorksheet)backup, true);
                    // ClearLast ran first, so this is null when the cell evaluated no function.
                    function = FunctionCache.LastFunction;
                }
                finally
                {
                    ExcelContext.Instance.Application.RestoreCalculation();
                }

                // Validate cell for drilldown
                if (ExcelEvaluator.IsError(ExcelContext.Instance.Application.ActiveCell.Value))
                {
                    // A cell showing an error goes to the full error check instead of drilldown.
                    CheckError();
                }
                else if (!DrilldownManager.Instance.FunctionValidForDrilldown(function))
                {
                    // Edition and license reasons are checked first so the user sees a specific
                    // message; any other invalid function gets the generic one.
                    if (function is GpGLFunction && (ProductManager.Instance.EditionType == EditionType.Express || ProductManager.Instance.EditionType == EditionType.Basics))
                    {
                        throw new BelroTiaException(string.Format(StringResources.GpGlDrilldownNotAllowedInExpressV2, ProductManager.Instance.Edition));
                    }

                    if (function is BudgetGLFunction && !ProductManager.Instance.IsBudgetingLicensed)
                    {
                        throw new BelroTiaException(string.Format(StringResources.BudgetingLicenseRequiredMessage, Environment.NewLine));
                    }

                    throw new BelroTiaException(StringResources.InvalidDrilldownFunctionMessage);
                }
                else if (function.CanQueryMultipleCompanies && DrilldownManager.Instance.IsMultiCompanyFunction(function))
                {
                    // Functions able to query several companies are refused when DrilldownManager
                    // finds them doing so.
                    throw new BelroTiaException(StringResources.DrilldownNotAllowedOnMultiCompanyQueryMessage);
                }
                else
                {
                    // A new function built from the same name and arguments supplies the query for
                    // the drilldown window.
                    var drilldownFunction = JetFunctionFactory.CreateFunction(function.Name, function.GetArgs());
                    DrilldownManager.Instance.Drilldown(drilldownFunction.QueryInfo, function.DataSourceName, function.CompanyName);
                }
            }
            finally
            {
                JetFunctionEvaluator.Instance.IsDrilldownEvaluation = false;
                
                if (backup != null)
                {
                    // With a design copy the active cell was given its formula back, so it is
                    // returned to a value to match the report-mode sheet.
                    BreakLinks(ExcelContext.Instance.Application.ActiveCell);
                }

                if (sheetProtected)
                {
                    ProtectSheet();
                }

                activeSheet.Dispose();

                JetAddIn.Instance.DrawDrilldownButton = true;
                JetAddIn.Instance.ShowDrilldownButton();
                DataSourceManager.Instance.CloseAll();
                ProgressManager.Instance.EndProgress(false);
            }
        }

        /// <summary>
        /// Shared cleanup for EnterDesignMode. On cancel it clears the status bar and unhides
        /// auto-hidden content. It then clears find parameters, ignoring errors, and restores Excel
        /// with interactivity. The outer finally resets progress, connections, buttons, mode and
        /// sheet selection. Saved errors are reported last, and only when not canceled.
        /// </summary>
        private void EnterDesignModeCleanup()
        {
            try
            {
                if (ProgressManager.Instance.Canceled)
                {
                    ExcelContext.Instance.Application.Status = string.Empty;
                    ExcelContext.Instance.Report.AutoUnhide();
                }

                // Errors while clearing find parameters are ignored so RestoreExcel still runs.
                try
                {
                    using (var worksheet = ExcelContext.Instance.Report.ActiveWorksheet)
                    using (var usedRange = worksheet.UsedRange)
                    {
                        usedRange.ClearFindWhatParameter();
                    }
                }
                catch
                {
                }
                finally
                {
                    RestoreExcel(true);
                }
            }
            finally
            {
                ProgressManager.Instance.EndProgress(false);
                DataSourceManager.Instance.CloseAll();
                DataSourceManager.Instance.KeepConnectionsOpen = false;
                JetAddIn.Instance.DrawDrilldownButton = false;
                JetAddIn.Instance.ShowDrilldownButton();
                JetAddIn.Instance.UpdateMode(true);
                JetAddIn.Instance.UpdateSheetSelection();
                if (!ProgressManager.Instance.Canceled)
                {
                    HandleSavedException();
                }
            }
        }

        /// <summary>
        /// Returns the report to design mode; a call while already in design mode does nothing, and
        /// a No to the PurgeWithPrompt question returns without changes. canceled is true when
        /// recovering from a canceled run: the active location is then not saved, and the cancel
        /// checks below are skipped so the full restore completes. fastMode records the
        /// no-calculation variant on ExcelContext until the finally resets it.
        /// </summary>
        public void EnterDesignMode(UserDataSaving userDataSaving, bool canceled = false, bool fastMode = false)
        {
            JetLogger.Instance.Log();

            if (!ExcelContext.Instance.InDesignMode)
            {
                if (userDataSaving != UserDataSaving.PurgeWithPrompt || ConfirmPurgeUserData())
                {
                    ExcelContext.Instance.CheckWorkbookProtection();
                    DataSourceManager.Instance.KeepConnectionsOpen = true;
                    JetAddIn.Instance.DrawDrilldownButton = false;

                    try
                    {
                        JetAddIn.Instance.LastGoToDesignType = GoToDesignType.GoToDesign;
                        if (fastMode)
                        {
                            JetAddIn.Instance.LastGoToDesignType = GoToDesignType.GoToDesignNoCalc;
                            ExcelContext.Instance.RequestNoCalcDesignMode = true;
                        }

                        // canceled is passed through so SaveActiveLocation is skipped during
                        // recovery.
                        DisableExcel(true, canceled);
                        JetAddIn.Instance.RemoveDrilldownButtons();
                        JetFunctionEvaluator.Instance.ClearSlicers(ExcelContext.Instance.Report.Name);
                        ExcelContext.Instance.InDesignMode = true;

                        if (ExcelContext.Instance.Application.Visible)
                        {
                            ProgressManager.Instance.BeginProgress(ExcelContext.Instance.Handle, false, true);
                        }

                        // Unlock sheets & report
                        ExcelContext.Instance.Report.Unlock();

                        // Mirrors CheckAutoFiltersNoUI: removal happens only for non-Express
                        // editions with the preference set.
                        if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress && JetSettings.Instance.AlwaysRemoveAutoFilters)
                        {
                            ExcelContext.Instance.Report.RemoveAutoFilters();
                        }

                        // Save user data - not needed for restoring. This may also cause protection issues if it is password protected.
                        if (userDataSaving == UserDataSaving.Save)
                        {
                            // Passing true also deletes existing user-data copies before the
                            // current sheets are duplicated.
                            SaveUserData(true);
                        }

                        // Delete auto
                        ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.DeletingAutoMessage);
                        ExcelContext.Instance.Report.UnhideSheets();
                        ExcelContext.Instance.Report.DeleteAuto();

                        // Each of these checks returns early only for a normal call the user
                        // canceled, and the finally still runs EnterDesignModeCleanup. In recovery
                        // mode (canceled true) they are skipped, so every step runs.
                        if (!canceled && ProgressManager.Instance.Canceled)
                        {
                            return;
                        }

                        // Restore Excel formulas
                        if (ExcelContext.Instance.Report.HasFormulaSheets)
                        {
                            // With FormulaSheetType.Report, RestoreFormulaSheet uses
                            // RestoreDesignFormulas, which copies the report formula copies back
                            // and returns the sheet names listed in each Formulas tag; those
                            // sheets are then deleted.
                            var designSheets = RestoreFormulaSheets(FormulaSheetType.Report, false);
                            DeleteSheets(designSheets);
                        }

                        if (!canceled && ProgressManager.Instance.Canceled)
                        {
                            return;
                        }

                        // Unhide
                        ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.UnhidingMessage);
                        ExcelContext.Instance.Report.AutoUnhide();

                        if (!canceled && ProgressManager.Instance.Canceled)
                        {
                            return;
                        }

                        // Reset Picture formats
                        RefreshPictureCells();

                        if (!canceled && ProgressManager.Instance.Canceled)
                        {
                            return;
                        }

                        // Workbook calculation comes first, then the calc-formula cells, then
                        // locking.
                        ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.CalculatingMessage);
                        ExcelContext.Instance.Application.Calculate();
                        JetFunctionEvaluator.Instance.CalculateCalcFormulaCells();
                        // Lock sheets & report
                        ExcelContext.Instance.Report.Lock(true);
                    }
                    finally
                    {
                        EnterDesignModeCleanup();
                        // Reset even on failure, so a later switch to design mode starts in the
                        // normal variant.
                        ExcelContext.Instance.RequestNoCalcDesignMode = false;
                    }
                }
            }
        }

        /// <summary>
        /// Cleanup after any report-mode attempt. On cancel it either returns the workbook to
        /// design mode, when the license allows design, or re-hides and relocks the report in
        /// place. It then clears find parameters, restores Excel without interactivity, closes
        /// connections and clears IsRunning.
        /// </summary>
        private void EnterReportModeCleanup()
        {
            // Cleared first, so locations recorded by a partial run are not carried into the next
            // one.
            JetFunctionEvaluator.Instance.EvalLocations.Clear();

            try
            {
                if (ProgressManager.Instance.Canceled)
                {
                    if (LicenseManager.Instance.AllowDesign)
                    {
                        // canceled: true skips the cancel checks in EnterDesignMode and leaves the
                        // active cell where it is.
                        EnterDesignMode(UserDataSaving.PurgeWithoutPrompt, true);
                    }
                    else
                    {
                        // Unlock
                        ExcelContext.Instance.Report.Unlock();

                        // Delete Auto Unhide
                        ExcelContext.Instance.Report.DeleteAuto();

                        // Hide
                        ExcelContext.Instance.Report.AutoHide();

                        // Reset Picture formats
                        RefreshPictureCells();

                        // Lock
                        ExcelContext.Instance.Report.Lock(false);
                    }

                    ExcelContext.Instance.Application.Status = string.Empty;
                }

                try
                {
                    using (var worksheet = ExcelContext.Instance.Report.ActiveWorksheet)
                    using (var usedRange = worksheet.UsedRange)
                    {
                        usedRange.ClearFindWhatParameter();
                    }
                }
                catch
                {
                }
                finally
                {
                    // Interactivity is restored afterwards by Report's finally, not here.
                    RestoreExcel(false);
                }
            }
            finally
            {
                DataSourceManager.Instance.CloseAll();
            }

            IsRunning = false;
        }

        /// <summary>
        /// Outer report-mode step. It decides whether links are broken (the report's BreakLinks tag
        /// or publish) and whether this is a refresh (already in report mode), then suspends Excel.
        /// It runs the pre-run checks or their silent defaults, and either undoes the start or
        /// calls the inner overload. EnterReportModeCleanup always follows once the try is reached.
        /// </summary>
        private void EnterReportMode(bool restoreUserData, bool publish, bool deleteAutoHidden, out bool canceled)
        {
            JetLogger.Instance.Log();

            IsRunning = true;
            canceled = false;

            // The non-short-circuit | always reads the tag, even when publish is true; the result
            // is the same as with ||.
            var breakLinks = ExcelContext.Instance.Report.ContainsBreakLinksTag() | publish;
            JetLogger.Instance.Log(() => $"ContainsBreakLinksTag: {breakLinks}");

            // This throws before the try, so EnterReportModeCleanup does not run for it, while
            // Report's finally still does.
            if (LicenseManager.Instance.InvalidJetFinancialsLicense)
            {
                throw new BelroTiaException(string.Format(StringResources.MustInstallJetFinancialsWithWebInstallV2, "BelroTia Financials"));
            }

            // Captured before the flag is cleared: true means the workbook was already in report
            // mode.
            var refresh = !ExcelContext.Instance.InDesignMode;
            JetLogger.Instance.Log(() => $"Refresh: {refresh}");

            // The design-mode flag is cleared before any work, so CancelEnterReportMode sets it
            // back for a canceled start from design mode.
            ExcelContext.Instance.InDesignMode = false;
            DisableExcel(true);

            // Multithreaded calculation needs the setting, more than one processor, and a workbook
            // name that is not on the add-in's single-threaded list.
            if (JetSettings.Instance.EnableMultithreadedCalculation && Environment.ProcessorCount > 1 && !JetAddIn.Instance.SingleThreadedWorkbooks.Contains(ExcelContext.Instance.Report.Name))
            {
                ExcelContext.Instance.Application.EnableMultiThreadedCalculation();
            }

            try
            {
                StaticBatchExecutionManager.Instance.Reset();

                ExcelContext.Instance.Report.Unlock();

                // only show report options if visible, if not, we will use what is currently set
                if (ExcelContext.Instance.Application.Visible)
                {
                    // When Excel is visible, the checks run in order and the later ones see
                    // earlier cancellations; the report options dialog opens only if nothing
                    // canceled.
                    CheckAutoFilters(ref canceled);
                    CheckTables(ref canceled);
                    CheckCompatibilityMode(ref canceled);

                    if (!canceled)
                    {
                        ShowReportOptions(out canceled);
                    }
                }
                else
                {
                    // With Excel hidden there are no dialogs: filters are removed only by saved
                    // preference, and option values are copied to the formula sheets as they are.
                    if (JetSettings.Instance.AlwaysRemoveAutoFilters)
                    {
                        ExcelContext.Instance.Report.RemoveAutoFilters();
                    }

                    CopyReportOptionsToFormulaSheets();
                }

                if (canceled)
                {
                    CancelEnterReportMode(breakLinks, refresh);
                    return;
                }

                // User data is saved only when refreshing and restoring; a run from design mode or
                // a purge does not save it.
                EnterReportMode(breakLinks, refresh && restoreUserData, restoreUserData, publish, deleteAutoHidden, out canceled);
            }
            finally
            {
                EnterReportModeCleanup();
            }
        }

        /// <summary>
        /// Inner report-mode step, run with progress shown. It clears old generated content,
        /// snapshots formulas, calculates, inserts batched values, expands replicators, and fits
        /// and hides rows and columns. It then saves report formulas, breaks links when asked,
        /// restores user data, syncs cube connections and updates pivot tables. Each early return
        /// on cancel leaves canceled true.
        /// </summary>
        private void EnterReportMode(bool breakLinks, bool saveUserData, bool restoreUserData, bool publish, bool deleteAutoHidden, out bool canceled)
        {
            JetLogger.Instance.Log();
            // Starts true and is set false only by the last line, so every early return reports
            // the run as canceled.
            canceled = true;

            if (ExcelContext.Instance.Application.Visible)
            {
                ProgressManager.Instance.BeginProgress(ExcelContext.Instance.Handle, false, true);
            }

            // Save user data - not needed for restoring. This may also cause protection issues if it is password protected.
            if (saveUserData)
            {
                SaveUserData();
            }

            // Delete Auto
            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.DeletingAutoMessage);
            ExcelContext.Instance.Report.UnhideSheets();
            ExcelContext.Instance.Report.DeleteAuto();

            // Unhide
            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.UnhidingMessage);
            ExcelContext.Instance.Report.AutoUnhide();

            if (ProgressManager.Instance.Canceled)
            {
                return;
            }

            // Read before formula sheets and the run context change the workbook; these values
            // decide the later recalculation and user-data restore.
            var oldSheetsHadPivotTables = ExcelContext.Instance.Report.HasLocalPivotTables;
            var userDataExists = ExcelContext.Instance.Report.HasUserData();

            // ReportRunContext.Current, with its scan of function, table, picture and
            // sheet-replicator locations, is available only inside this using; BreakLinks and the
            // expansion steps below depend on it.
            using (ReportRunContext.Begin(ExcelContext.Instance))
            {
                // The static batch context ends before BreakLinks runs.
                using (StaticBatchExecutionContext.Begin(ExcelContext.Instance.Report, JetDataSourceSettings.DataSources, ExcelContext.Instance.FunctionLiterals))
                {
                    // Formula copies are needed when links will be broken, when tables exist, when
                    // value replication has batchable functions, or when copies from an earlier
                    // run exist.
                    if (breakLinks || ReportRunContext.Current.TableFunctions.HasFunctions || (JetSettings.Instance.NFValueReplicationEnabled && ReplicationBatchExecutionManager.Instance.HasBatchableFunctions(ExcelContext.Instance.Report)) || ReportRunContext.Current.HasFormulaSheets)
                    {
                        if (ReportRunContext.Current.HasFormulaSheets)
                        {
                            // Copies left from an earlier run are deleted before new ones are
                            // made.
                            DeleteReportFormulaSheets();
                        }

                        if (JetSettings.Instance.NFValueReplicationEnabled)
                        {
                            // Batchable function cells are taken out before formulas are saved,
                            // and their formulas are written to the shadow sheet below.
                            StaticBatchExecutionManager.Instance.RemoveBatchFunctions();
                        }

                        // Restore data to formula sheet before removing worksheet
                        var savedSheets = ReportRunContext.Current.HasFormulaSheets ? RestoreFormulaSheets(FormulaSheetType.Report, true) : new string[]{};

                        // When not publishing, design copies are made for sheets that now need
                        // them; when publishing, the copies just restored are deleted and no new
                        // design copies are made.
                        if (!publish)
                        {
                            SaveDesignFormulas();
                            StaticBatchExecutionManager.Instance.WriteRemovedBatchFormulasToShadowSheet(FormulaSheetType.Report);
                        }
                        else
                        {
                            DeleteSheets(savedSheets);
                        }
                    }

                    if (ProgressManager.Instance.Canceled)
                    {
                        return;
                    }

                    ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.CalculatingMessage);
                    // Locations from any earlier evaluation are discarded, so only this
                    // calculation's eval cells are recorded.
                    JetFunctionEvaluator.Instance.EvalLocations.Clear();
                    JetFunctionEvaluator.Instance.RecordEvalFunctionLocations = true;
                    try
                    {
                        ExcelContext.Instance.Report.Calculate();
                    }
                    catch (ExcelCalculationException e)
                    {
                        // Calculation errors are logged and the run continues with whatever values
                        // were produced.
                        JetLogger.Instance.Log(e);
                    }
                    finally
                    {
                        JetFunctionEvaluator.Instance.RecordEvalFunctionLocations = false;
                    }

                    // Runs after recording is switched off, so calc-formula evaluation adds no
                    // eval locations.
                    JetFunctionEvaluator.Instance.CalculateCalcFormulaCells();

                    if (ProgressManager.Instance.Canceled)
                    {
                        return;
                    }

                    // Batched values are written back first, then eval cells are recalculated,
                    // then the whole workbook.
                    if (JetSettings.Instance.NFValueReplicationEnabled && StaticBatchExecutionManager.Instance.HasRemovedFunctions)
                    {
                        StaticBatchExecutionManager.Instance.InsertBatchValues();
                        CalculateEvalFunctions();
                        ExcelContext.Instance.Application.Calculate();
                    }

                    // Expand report
                    ExpandReport(breakLinks);

                    ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.AutoHidingMessage);
                    ExcelContext.Instance.Report.AutoFit();

                    // When deleteAutoHidden is set, nothing is hidden here; for a publish those
                    // rows and columns are deleted at the end instead.
                    if (!deleteAutoHidden)
                    {
                        ExcelContext.Instance.Report.AutoHide();
                    }

                    if (ProgressManager.Instance.Canceled)
                    {
                        return;
                    }

                    // Restore data to formula sheet after all Jet Functions have been replaced
                    if (breakLinks || ReplicationBatchExecutionManager.Instance.RemovedTokens.Count > 0 || StaticBatchExecutionManager.Instance.HasRemovedFunctions)
                    {
                        // Report formula copies are kept when links will be broken or batch
                        // replication removed functions, but never for a publish.
                        if (!publish)
                        {
                            SaveReportFormulas();
                        }
                    }

                    // For runs that are not published, the design shadow sheet also receives the
                    // removed batch formulas.
                    if (JetSettings.Instance.NFValueReplicationEnabled && !publish)
                    {
                        StaticBatchExecutionManager.Instance.WriteRemovedBatchFormulasToShadowSheet(FormulaSheetType.Design);
                    }
                }

                if (breakLinks)
                {
                    if (ProgressManager.Instance.Canceled)
                    {
                        return;
                    }

                    // Runs after expansion so that expanded rows and tables are converted too;
                    // CollapseOutline follows in both branches.
                    BreakLinks();
                    ExcelContext.Instance.Report.CollapseOutline();

                    if (ProgressManager.Instance.Canceled)
                    {
                        return;
                    }

                    // The workbook is locked only after conversion, and only when links were
                    // broken.
                    ExcelContext.Instance.Report.Lock(false);
                }
                else
                {
                    ExcelContext.Instance.Report.CollapseOutline();
                }
            }

            // CalculateFullRebuild must be done before caching is enabled
            if (oldSheetsHadPivotTables || (restoreUserData && userDataExists))
            {
                // A full calculation is needed when the previous sheets had pivot tables or when
                // user data will be restored.
                ExcelContext.Instance.Application.Calculate();
            }

            // Restore user data used to restore design mode
            if (userDataExists)
            {
                // With restoreUserData false, the matching user-data copies are still deleted,
                // just not restored.
                RestoreUserData(restoreUserData);
            }

            //Sync external cube workbook connections
            SyncExternalWorkbookConnections();


            //When connecting to Cubes, we're in report mode so enable caching, if it is a native cube, make sure caching is off so the local user can see data in the odc
            var isNativeDataSource = JetDataSourceSettings.DataSources.Default.SupportsCubeValues;
            ExcelContext.Instance.Report.UpdatePivotTables(true, isNativeDataSource);


            // Set max drillthrough number
            ExcelContext.Instance.SetPivotTableMaxDrillthroughLimit();

            // Auto-hidden content and the reserved range are deleted only for a publish that asked
            // for it.
            if (publish)
            {
                if (deleteAutoHidden)
                {
                    ExcelContext.Instance.Report.DeleteAutoHidden();
                    ExcelContext.Instance.Report.DeleteReservedRange();
                }
            }

            canceled = false; //done publishing - set canceled so cleanup excel etc..
        }

        /// <summary>
        /// Updates the workbook connection for each cube data source from its server, database and
        /// credential settings, pointing each at its ODC file. A failing source does not stop the
        /// others; only the last failure is reported, after the loop.
        /// </summary>
        private void SyncExternalWorkbookConnections()
        {
            BelroTiaException lastEx = null;

            var cubeConnections = JetDataSourceSettings.DataSources.Where(info => info.Type == DataSourceType.Cube);
            var odcWriter = new OfficeDataConnectionWriter(ExcelApplication.OfficeMajorVersion);

            // The foreach casts each item to CubeDataSourceInfo, relying on Cube-type entries
            // being that class.
            foreach (CubeDataSourceInfo connection in cubeConnections)
            {
                string connectionString = DatabaseUtility.GetCubeConnectionString(connection.Server, connection.Database, connection.IncludeCredentialsInConnectionString, connection.Domain, connection.UserId, connection.Password);
                var oleDbConnectionInfo = new OlapConnectionInfo(connection.Name, connectionString){ Description = connection.Name};

                var odcFile = odcWriter.GetOdcFilePath(oleDbConnectionInfo.Name);

                try
                {
                    ExcelContext.Instance.Report.UpdateWorkbookConnections(oleDbConnectionInfo, odcFile);
                }
                catch (BelroTiaException ex)
                {
                    lastEx = ex;
                }
            }

            if (lastEx != null)
            {
                JetAddIn.Instance.HandleException(lastEx);
            }
        }

        /// <summary>
        /// After a full calculation, recalculates each eval cell recorded during the first report
        /// calculation, found by sheet name and each location's start cell.
        /// </summary>
        private void CalculateEvalFunctions()
        {
            if (JetFunctionEvaluator.Instance.EvalLocations.Count > 0)
            {
                ExcelContext.Instance.Application.Calculate();
                
                using (var sheets = ExcelContext.Instance.Report.ReportSheets)
                {
                    foreach (var sheetName in JetFunctionEvaluator.Instance.EvalLocations.Keys)
                    {
                        using (var sheet = sheets[sheetName])
                        {
                            foreach (var location in JetFunctionEvaluator.Instance.EvalLocations[sheetName])
                            {
                                // Start.Y is the row and Start.X is the column.
                                var evalCell = sheet.ReplicationCell(location.Start.Y, location.Start.X);
                                try
                                {
                                    evalCell.Calculate();
                                }
                                finally
                                {
                                    evalCell?.Dispose();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands the column replicators of one sheet in order. Each replicator cell is calculated
        /// on its own; an array result is flattened and passed to ExpandCurrent, while a null or
        /// scalar result leaves the replicator unexpanded. Replicators on dashboard sheets raise an
        /// error. COM and add-in errors are stored in SavedException and stop this sheet's
        /// expansion.
        /// </summary>
        private void ExpandColumnReplicators(IJetWorksheet sheet, bool isDashboard)
        {
            JetLogger.Instance.Log();

            try
            {
                var replicationManager = new ColumnReplicationManager((JetWorksheet)sheet);
                while (replicationManager.MoveNext())
                {
                    if (isDashboard)
                    {
                        throw new BelroTiaException(string.Format(StringResources.DashboardSheetReplicatorMessage, sheet.Name, replicationManager.Current.Cell.GetAddress(AddressMode.R1C1Style)));
                    }

                    if (ProgressManager.Instance.Canceled)
                    {
                        return;
                    }

                    var logMessage = string.Format(StringResources.ExpandingColumnsMessage, sheet.Name, replicationManager.Current.Cell.GetAddress(AddressMode.R1C1Style));
                    ProgressManager.Instance.WriteProgress(ProgressType.Calculating, logMessage);
                    JetLogger.Instance.Log(() => logMessage);

                    if (replicationManager.Current.RequiresCalculation)
                    {
                        ExcelContext.Instance.Application.Calculate();
                    }

                    // Cleared so that a cell that runs no function leaves LastFunction null and is
                    // not expanded.
                    FunctionCache.ClearLast();
                    CalculateCell(replicationManager.Current.Cell, false);

                    if (FunctionCache.LastFunction != null && FunctionCache.LastResult is Array resultArray)
                    {
                        var results = resultArray.Flatten();
                        replicationManager.ExpandCurrent(results);
                    }

                    // Worksheet is not visible, allow data to calculate
                    if (!ExcelContext.Instance.Application.Visible)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (COMException ex)
            {
                SavedException = ex;
            }
            catch (BelroTiaException ex)
            {
                SavedException = ex;
            }
        }

        /// <summary>
        /// Converts object to appropriate types that IPicture requires
        /// </summary>
        /// <param name="pictureCell">The NLPicture function</param>
        /// <param name="picInfo">The structured picture information created by the NLPicture function</param>
        private void ExpandPictureCell(IJetRange pictureCell, PictureInfo picInfo)
        {
            JetLogger.Instance.Log();

            // Check if there are bytes available; if not use the file path
            if (picInfo.Bytes != null && picInfo.Bytes.Length > 3)
            {
                // Set temporary picture path for image creation
                var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // Bytes longer than three are written to a random temp file whose extension is the
                // picture type, so a "png" type gives a random name ending in .png. Shorter or
                // null bytes fall back to FilePath, and with neither nothing is inserted.
                picInfo.FilePath = Path.ChangeExtension(tempFile, picInfo.PictureType);

                // Create image from bytes
                using (var fs = new FileStream(picInfo.FilePath, FileMode.Create))
                {
                    // Disposing the BinaryWriter also closes the file stream, so the file is
                    // complete and closed before InsertAutoPicture reads it and File.Delete
                    // removes it.
                    using (var bw = new BinaryWriter(fs))
                    {
                        bw.Write(picInfo.Bytes);
                    }

                    // Expand picture cell and add picture
                    pictureCell.InsertAutoPicture(picInfo);

                    // Delete the temporary file
                    File.Delete(picInfo.FilePath);
                }
            }
            else if (!string.IsNullOrEmpty(picInfo.FilePath))
            {
                // Expand picture cell and add picture
                pictureCell.InsertAutoPicture(picInfo);
            }
        }

        /// <summary>
        /// Calculates each picture function cell of the sheet and inserts its picture. The cell
        /// list comes from the run context's picture scan; a cell that runs no function is skipped,
        /// and a cancel stops at the next cell.
        /// </summary>
        private void ExpandPictureCells(IJetWorksheet sheet)
        {
            JetLogger.Instance.Log();

            // Calculate report to get data up to date
            ExcelContext.Instance.Application.Calculate();

            foreach (var location in ReportRunContext.Current.PictureFunctions.GetJetFunctionLocations(sheet.Name))
            {
                using (var pictureCell = sheet.ReplicationCell(location.Y, location.X))
                {
                    if (ProgressManager.Instance.Canceled)
                    {
                        return;
                    }

                    FunctionCache.ClearLast();
                    CalculateCell(pictureCell, false);
                    var picFunction = FunctionCache.LastFunction;

                    if (picFunction != null)
                    {
                        ExpandPictureCell(pictureCell, picFunction.PictureInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Expands the whole report in two passes over the report sheets. Sheet replicators go
        /// first, and the first pass expands column replicators. After a full calculation, row
        /// replicators are loaded for every sheet and their data prefetched. The second pass
        /// expands row replicators, pictures and tables inside a batch execution context and
        /// restores manual page breaks; a final calculation follows. A cancel returns between steps
        /// and leaves the rest undone.
        /// </summary>
        private void ExpandReport(bool breakLinks)
        {
            JetLogger.Instance.Log();

            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.ExpandingSheetsMessage);
            // Read once and applied to every sheet by MarkAsJetWorksheet.
            var removeValuesTag = ExcelContext.Instance.Report.WasValuesTagRemoved();

            ExpandSheetReplicators();

            if (ProgressManager.Instance.Canceled)
            {
                return;
            }

            // Batch state from any earlier expansion is cleared before the row pass.
            ReplicationBatchExecutionManager.Instance.Reset();
            // Keyed by sheet name: whether manual page breaks were marked in the first pass and
            // must be restored after the second.
            var pivotIsolators = new Dictionary<string, bool>();

            // Expand columns & load replicator managers
            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.FindingColumnReplicatorsMessage);
            using (var reportSheets = ExcelContext.Instance.Report.ReportSheets)
            {
                foreach (var sheet in reportSheets)
                {
                    var isDashboard = sheet.IsInDashboardMode();
                    sheet.Activate();
                    sheet.MarkAsJetWorksheet(removeValuesTag);

                    // Page-break display is switched off during expansion and set back to this
                    // value in the finally.
                    var displayPageBreaks = sheet.DisplayPageBreaks;

                    try
                    {
                        pivotIsolators.Add(sheet.Name, false);

                        if (JetSettings.Instance.PreservePageBreaks)
                        {
                            // Screen updating is on only while ManualPageBreaksMarked runs.
                            ExcelContext.Instance.Application.EnableScreenUpdating();
                            pivotIsolators[sheet.Name] = sheet.ManualPageBreaksMarked();
                            ExcelContext.Instance.Application.RestoreScreenUpdating();
                        }
                        
                        if (displayPageBreaks)
                        {
                            sheet.DisplayPageBreaks = false;
                        }

                        if (ProgressManager.Instance.Canceled)
                        {
                            return;
                        }

                        ExpandColumnReplicators(sheet, isDashboard);

                        if (ProgressManager.Instance.Canceled)
                        {
                            return;
                        }

                        UpdateScreen();
                    }
                    finally
                    {
                        sheet.DisplayPageBreaks = displayPageBreaks;
                    }
                }

                ExcelContext.Instance.Application.Calculate();
                // Built after column expansion and a full calculation, so row replicators are
                // located in the widened sheets; the same managers serve both prefetch and row
                // expansion.
                var sheetRowReplicationManagers = LoadRowReplicationManagers(reportSheets);
                PrefetchReplicatedData(reportSheets, sheetRowReplicationManagers);

                // The workbook-level batch context wraps all sheets, and each sheet also gets its
                // own nested context.
                using (ReplicationBatchExecutionContext.Begin(ExcelContext.Instance.Report, JetSettings.Instance.NFValueReplicationEnabled))
                {
                    foreach (var sheet in reportSheets)
                    {
                        using (sheet)
                        using (ReplicationBatchExecutionContext.Begin(sheet, JetSettings.Instance.NFValueReplicationEnabled))
                        {
                            var isDashboard = sheet.IsInDashboardMode();
                            sheet.Activate();
                            var displayPageBreaks = sheet.DisplayPageBreaks;

                            try
                            {
                                if (displayPageBreaks)
                                {
                                    sheet.DisplayPageBreaks = false;
                                }

                                //  Expand row replicators
                                ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.FindingRowReplicatorsMessage);
                                var sheetCodeName = sheet.Name;
                                // The manager dictionary compares names without regard to case.
                                ExpandRowReplicators(sheetRowReplicationManagers[sheetCodeName], sheetCodeName, isDashboard);

                                if (ProgressManager.Instance.Canceled)
                                {
                                    return;
                                }

                                // Expand picture cells
                                if (ReportRunContext.Current.PictureFunctions.SheetHasJetFunctions(sheetCodeName))
                                {
                                    ExpandPictureCells(sheet);
                                }

                                if (ProgressManager.Instance.Canceled)
                                {
                                    return;
                                }

                                // Expand table cells
                                if (ReportRunContext.Current.TableFunctions.SheetHasJetFunctions(sheetCodeName))
                                {
                                    ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.FindingTableFunctionsMessage);
                                    ExpandTableCells((JetWorksheet)sheet, isDashboard, breakLinks);
                                }

                                if (ProgressManager.Instance.Canceled)
                                {
                                    return;
                                }

                                if (pivotIsolators[sheetCodeName])
                                {
                                    // Only sheets marked in the first pass get their manual page
                                    // breaks restored.
                                    sheet.RestoreManualPageBreaks();
                                }

                                UpdateScreen();
                            }
                            finally
                            {
                                sheet.DisplayPageBreaks = displayPageBreaks;
                            }
                        }
                    }
                }
            }

            // One final calculation after all sheets are expanded.
            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.CalculatingMessage);
            ExcelContext.Instance.Application.Calculate();
        }

        /// <summary>
        /// Sheet names are compared ignoring case in the current culture, so two names differing
        /// only in case would make Add throw.
        /// </summary>
        private Dictionary<string, RowReplicationManager> LoadRowReplicationManagers(IJetWorksheetCollection reportSheets)
        {
            var dictionary = new Dictionary<string, RowReplicationManager>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var reportSheet in reportSheets)
            {
                dictionary.Add(reportSheet.Name, new RowReplicationManager((JetWorksheet)reportSheet));
            }

            return dictionary;
        }

        /// <summary>
        /// Maps each sheet name to its replicators with every nested replicator removed.
        /// </summary>
        private Dictionary<string, List<Excel.Shared.Replication.RowReplicator>> LoadTopLevelRowReplicators(Dictionary<string, RowReplicationManager> sheetRowReplicatorManagers)
        {
            var ret = new Dictionary<string, List<Excel.Shared.Replication.RowReplicator>>();

            foreach (var kvp in sheetRowReplicatorManagers)
            {
                var list = LoadTopLevelReplicators(kvp.Value.Replicators);
                ret.Add(kvp.Key, list);
            }

            return ret;
        }

        /// <summary>
        /// Copies the replicators and removes every descendant of each one still in the list. For
        /// example, [A, B, C], where B is a child of A and C a child of B, becomes [A].
        /// </summary>
        private List<Excel.Shared.Replication.RowReplicator> LoadTopLevelReplicators(IEnumerable<Excel.Shared.Replication.RowReplicator> rowReplicators)
        {
            var list = new List<Excel.Shared.Replication.RowReplicator>(rowReplicators);

            for (int i = 0; i < list.Count; i++)
            {
                RemoveChildReplicators(list, list[i]);
            }

            return list;
        }

        /// <summary>
        /// Recurses through all nesting levels; List.Remove does nothing for a child that was
        /// already removed.
        /// </summary>
        private void RemoveChildReplicators(List<Excel.Shared.Replication.RowReplicator> replicators, Excel.Shared.Replication.RowReplicator replicator)
        {
            foreach (var childReplicator in replicator.Children)
            {
                replicators.Remove(childReplicator);
                RemoveChildReplicators(replicators, childReplicator);
            }
        }

        /// <summary>
        /// Calculates the range of each top-level row replicator so that the associated data can be prefetched
        /// </summary>
        private void PrefetchReplicatedData(IJetWorksheetCollection reportSheets, Dictionary<string, RowReplicationManager> sheetRowReplicationManagers)
        {
            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.PrefetchingMessage);

            var sheetRowReplicators = LoadTopLevelRowReplicators(sheetRowReplicationManagers);

            using (var reportNamedRanges = ExcelContext.Instance.Report.Names)
            {
                // The converter and tag flags are valid only until the finally below;
                // PrefetchFunctionQuery reads them during the Calculate calls.
                PrefetchQueryConverter = new PrefetchQueryConverter(sheetRowReplicators, reportNamedRanges);
                // Opens the prefetch window: calculations inside this block may issue prefetch
                // queries.
                ShouldPreFetchQueryData = true;
                // The CacheTables and DisableCacheTables tags are read once for the whole pass,
                // and ShouldPrefetchFunction uses them.
                ReportContainsCacheTablesTag = ExcelContext.Instance.Report.ContainsTag("CacheTables");
                ReportContainsDisableCacheTablesTag = ExcelContext.Instance.Report.ContainsTag("DisableCacheTables");

                try
                {
                    foreach (var reportSheet in reportSheets)
                    {
                        using (reportSheet)
                        using (var usedRange = reportSheet.UsedRange)
                        {
                            // Get the location of all (ex.NLTable) replicators to only pull prefetch data that will be used
                            foreach (var replicator in sheetRowReplicators[reportSheet.Name])
                            {
                                // The range covers the replicator's rows from column 1 to the used
                                // range's last column. For example, a replicator in row 5 with
                                // Region 3 and last column 12 spans rows 5 to 7 and columns 1 to
                                // 12.
                                var startRow = replicator.Cell.Row;
                                var start = ExcelReference.GetString(string.Empty, startRow, 1, true, true);
                                var end = ExcelReference.GetString(string.Empty, startRow + replicator.Info.Region - 1, usedRange.LastColumn, true, true);
                                var rowReplicationRange = start + ":" + end;

                                // Calculate the replicated range to kick off the prefetch
                                using (var prefetchRange = reportSheet.GetReplicationRange(rowReplicationRange))
                                {
                                    // Calculating the range makes its functions evaluate while the
                                    // prefetch flag is on, which is what lets
                                    // PrefetchFunctionQuery issue queries.
                                    prefetchRange.Calculate();
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Cleared even on failure, so later calculations do not prefetch.
                    ShouldPreFetchQueryData = false;
                    ReportContainsCacheTablesTag = false;
                    ReportContainsDisableCacheTablesTag = false;
                    PrefetchQueryConverter = null;
                }
            }

            // Store the open data sources in memory before batch queries run
            DataSourceManager.Instance.OpenLocalDataSources();
        }

        /// <summary>
        /// Expands every table function cell of one sheet. The cell list is built from the run
        /// context's scan before any expansion. Each cell is checked for dashboard use and for
        /// sitting where an Auto row meets an Auto column, then calculated on its own and expanded
        /// from the function's results. COM and add-in errors are stored in SavedException and stop
        /// the sheet.
        /// </summary>
        private void ExpandTableCells(JetWorksheet sheet, bool isDashboard, bool breakLinks)
        {
            JetLogger.Instance.Log();

            try
            {
                ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.CalculatingMessage);
                ExcelContext.Instance.Application.Calculate();

                var tableCells = ReportRunContext.Current.TableFunctions.GetJetFunctionLocations(sheet.Name).Select(location => sheet.Cell(location.Y, location.X)).ToList();
                foreach (var tableCell in tableCells)
                {
                    using (tableCell)
                    {
                        if (isDashboard)
                        {
                            throw new BelroTiaException(string.Format(StringResources.DashboardSheetReplicatorMessage, sheet.Name, tableCell.GetAddress(AddressMode.R1C1Style)));
                        }

                        if (ProgressManager.Instance.Canceled)
                        {
                            return;
                        }

                        // Tables can't be expanded where an auto row and an auto column intersect
                        var autoRow = JetTags.ValueContainsTag(Convert.ToString(sheet.Cell(tableCell.Row, 1).Value), "Auto");
                        // The row tag is read from column A of the cell's row, and the column tag
                        // from row 1 of its column.
                        var autoColumn = JetTags.ValueContainsTag(Convert.ToString(sheet.Cell(1, tableCell.Column).Value), "Auto");
                        if (autoRow && autoColumn)
                        {
                            throw new BelroTiaException(StringResources.NLTableNotAllowedAtIntersectionMessage);
                        }

                        if (ProgressManager.Instance.Canceled)
                        {
                            return;
                        }

                        // Cleared so that a cell that runs no function is skipped below.
                        FunctionCache.ClearLast();
                        ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.CalculatingMessage);
                        CalculateCell(tableCell, false);
                        var tableFunction = FunctionCache.LastFunction;

                        if (tableFunction != null)
                        {
                            ExpandTableCell(sheet, tableCell, tableFunction, breakLinks);
                        }
                    }
                }
            }
            catch (COMException ex)
            {
                SavedException = ex;
            }
            catch (BelroTiaException ex)
            {
                SavedException = ex;
            }
        }

        /// <summary>
        /// Writes one table function's results as an Excel table. Row and column counts come from
        /// LookupValues, and the sheet is widened and deepened at the cell. Headers and
        /// AutoTable/Fit tags are added and the table object is created. Then columns are
        /// formatted, values written, function columns optionally turned into values, and totals
        /// formatted.
        /// </summary>
        private void ExpandTableCell(JetWorksheet sheet, JetRange tableCell, JetFunction tableFunction, bool breakLinks)
        {
            // The column names and length of the returned values is used to output the table
            CheckForRelativeNamedRanges(sheet);
            JetLogger.Instance.Log();

            // The relative-name check above can throw before anything changes; null or zero-row
            // results leave the cell untouched too.
            if (tableFunction.LookupValues == null || tableFunction.LookupValues.GetLength(0) == 0)
            {
                return;
            }

            var logMessage = string.Format(StringResources.ExpandingTablesMessage, sheet.Name, tableCell.GetAddress(AddressMode.R1C1Style));
            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, logMessage);

            var rowCount = tableFunction.LookupValues.GetLength(0);
            var columnCount = tableFunction.LookupValues.GetLength(1);
            var tableFormula = tableCell.FormulaString; // Save formula before expanding the cell range

            TableReplicationUtility.ExpandColumns(sheet, tableCell, columnCount);
            TableReplicationUtility.ExpandRows(sheet, tableCell, rowCount);

            // Headers need at least one column.
            if (columnCount > 0)
            {
                TableReplicationUtility.AddHeaders(sheet, tableCell, tableFunction.LookupHeaders, columnCount);
            }

            // These tags are what BreakLinksWithTables later uses to skip table rows.
            AddTableTags(sheet, tableCell, rowCount, columnCount);

            var dataRange = TableReplicationUtility.GetDataRange(sheet, tableCell, tableFunction.LookupValues.GetUpperBound(0), columnCount);

            // Insert number values in the table
            var tableAddress = TableReplicationUtility.GetTableAddress(tableCell, tableFunction.LookupValues.GetUpperBound(0), columnCount);
            // If creating the table fails, AddTable puts the saved formula back into the cell and
            // rethrows.
            var listObject = AddTable(sheet, tableCell, tableFunction, tableFormula, tableAddress, tableFunction.LookupValues.GetUpperBound(0), columnCount);
            FormatTableColumns(sheet, tableFunction.TableColumnTypes, dataRange);

            try
            {
                try
                {
                    // Local-formula tables go straight to the write with its last argument true;
                    // other tables try false first and fall back to true only when that attempt
                    // returns false.
                    if (tableFunction.UseLocalFormulas || !dataRange.TrySetFormulaList(tableFunction.LookupValues, false, false))
                    {
                        dataRange.TrySetFormulaList(tableFunction.LookupValues, false, true);
                    }
                }
                catch (COMException e)
                {
                    if (tableFunction.QueryInfo.FormulaFields.Count > 0)
                    {
                        // Can't set a table cell to a jet function, this happens for old reports, give a more specific error
                        throw new BelroTiaException(StringResources.TableDataCopyErrorMessage, e);
                    }
                    else
                    {
                        // Without formula fields, the COM error is rethrown unchanged and ends up
                        // in SavedException through ExpandTableCells.
                        throw;
                    }
                }

                if (breakLinks)
                {
                    // Function columns are converted only when links are broken.
                    ConvertTableJetFormulasToValues(sheet, tableFunction.QueryInfo, dataRange, tableFunction.UseLocalFormulas);
                }

                // Totals are formatted after the values are in place.
                FormatTotalRow(tableFunction.TableColumnTypes, listObject.TotalRowRange, listObject.HeaderRowRange);
            }
            finally
            {
                // The table object is disposed on every path, including exceptions.
                listObject?.Dispose();
            }
        }

        /// <summary>
        /// For each formula field whose text contains a function, reads the column's current values
        /// and writes them back as constants. The column is found from the field's index in the
        /// query fields: with the data range starting in column 3 and index 2, column 5 is
        /// converted from the first to the last data row.
        /// </summary>
        private void ConvertTableJetFormulasToValues(JetWorksheet sheet, QueryInfo tableQuery, JetRange dataRange, bool localFormulas)
        {
            foreach (var formulaField in tableQuery.FormulaFields)
            {
                // Local formulas are tokenized with the workbook's function literals instead of
                // through the default tokenizer.
                var tokenizer = localFormulas ? new FunctionTokenizer(formulaField.Name, ExcelContext.Instance.FunctionLiterals, false) : FunctionTokenizer.GetTokenizer(formulaField.Name);
                if (HasJetFunction(tokenizer))
                {
                    int columnIndex = tableQuery.Fields.IndexOf(formulaField.Id);
                    int column = dataRange.Column + columnIndex;
                    int startRow = dataRange.Row;
                    int endRow = dataRange.LastRow;
                    string rangeAddress = ExcelReference.GetString(string.Empty, startRow, column, true, true) + ":" + ExcelReference.GetString(string.Empty, endRow, column, true, true);

                    using (var range = sheet.GetRange(rangeAddress))
                    {
                        object[,] valueList = range.ValueList;
                        bool hasArray = valueList.GetLength(0) > 0 && valueList.GetLength(1) > 0;

                        // Only the first cell's type decides: a string there sets the whole column
                        // to Text format first, so text results stay text after conversion.
                        if (hasArray && valueList[1, 1]?.GetType() == typeof(string))
                        {
                            range.SetNumberFormat(NumberFormats.Text);
                        }
                        // Writing the values back replaces the column's formulas with their
                        // current results.
                        range.Value = valueList;
                    }
                }
            }
        }
        
        /// <summary>
        /// Any name whose reference is not absolute ($A$1) stops table expansion with an error.
        /// </summary>
        private void CheckForRelativeNamedRanges(IJetWorksheet sheet)
        {
            using (var names = sheet.Names)
            {
                foreach (var name in names)
                {
                    using (var namedRange = name)
                    {
                        // The first non-absolute name throws; each name is disposed by the using
                        // either way.
                        if (namedRange.AddressMode != AddressMode.Absolute)
                        {
                            throw new BelroTiaException(StringResources.RelativeCellReferencesWithNLTableNotAllowedMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tags the rows and columns the table occupies with AutoTable, which BreakLinksWithTables
        /// looks for in column A, and tags the fit range with Fit; a null range means that tag is
        /// not added.
        /// </summary>
        private void AddTableTags(JetWorksheet sheet, JetRange tableCell, int rowCount, int columnCount)
        {
            var rowTagRange = TableReplicationUtility.GetAutoRowsTagRange(sheet, tableCell, rowCount);
            if (rowTagRange != null)
            {
                rowTagRange.AddTag("AutoTable");
            }

            var columnTagRange = TableReplicationUtility.GetAutoColumnsTagRange(sheet, tableCell, columnCount);
            if (columnTagRange != null)
            {
                columnTagRange.AddTag("AutoTable");
            }

            var fitTagRange = TableReplicationUtility.GetFitTagRange(sheet, tableCell, columnCount);
            if (fitTagRange != null)
            {
                fitTagRange.AddTag("Fit");
            }
        }

        /// <summary>
        /// Sets each column's number format from the query's column types, for Office major version
        /// 14 and later only. Date and Text columns keep their type, except that Date becomes
        /// General when Excel is not interactive; every other type becomes General. A null type
        /// array changes nothing.
        /// </summary>
        private void FormatTableColumns(IJetWorksheet sheet, NumberFormats[] columnTypes, IJetRange dataRange)
        {
            if (ExcelApplication.OfficeMajorVersion >= 14 && columnTypes != null)
            {
                for (int i = 0; i < columnTypes.Length; i++)
                {
                    // Indexes are relative to the data range: for data in rows 5 to 14, the last
                    // index is 14 − 5 + 1 = 10.
                    var columnRange = sheet.GetReplicationRange(dataRange[1, i + 1], dataRange[dataRange.LastRow - dataRange.Row + 1, i + 1]);
                    var columnType = columnTypes[i];

                    if (columnType == NumberFormats.Date || columnType == NumberFormats.Text)
                    {
                        if (columnType == NumberFormats.Date && !ExcelContext.Instance.Application.Interactive)
                        {
                            columnType = NumberFormats.General;
                        }

                        columnRange.SetNumberFormat(columnType);
                    }
                    else
                    {
                        columnRange.SetNumberFormat(NumberFormats.General);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a total formula under each Accounting or Number column, only when the type count
        /// equals the total row's width. For example, four types need a total row spanning four
        /// columns (LastColumn − Column = 3).
        /// </summary>
        private void FormatTotalRow(NumberFormats[] columnTypes, IJetRange totalRowRange, IJetRange headerRowRange)
        {
            if (columnTypes != null && totalRowRange != null && (columnTypes.Length - 1) == (totalRowRange.LastColumn - totalRowRange.Column))
            {
                for (int i = 0; i < columnTypes.Length; i++)
                {
                    var totalCell = totalRowRange[1, i + 1];
                    if (columnTypes[i] == NumberFormats.Accounting || columnTypes[i] == NumberFormats.Number)
                    {
                        // SUBTOTAL 109 sums only visible rows, and the structured reference names
                        // the column by its escaped header, so a header "Net" gives
                        // =SUBTOTAL(109,[Net]).
                        totalCell.Formula = "=SUBTOTAL(109,[" + ExcelApplication.EscapeTableColumnHeader(headerRowRange[1, i + 1].ValueString) + "])";
                    }
                }
            }
        }

        /// <summary>
        /// Creates the Excel table over the given address and, unless totals are hidden, turns on
        /// its total row and expands the sheet for it. On any failure the table cell gets the saved
        /// formula back, the partial table object is disposed, and the exception is rethrown.
        /// </summary>
        private IJetListObject AddTable(JetWorksheet sheet, JetRange tableCell, JetFunction tableFunction, string tableFormula, string tableAddress, int rowCount, int columnCount)
        {
            IJetListObject listObject = null;

            try
            {
                listObject = sheet.AddTable(tableAddress, tableFunction.TableObjectName);

                if (!tableFunction.HideTableTotals)
                {
                    listObject.HasTotalRow = true;
                    TableReplicationUtility.ExpandTotal(sheet, tableCell, rowCount, columnCount);
                }

                return listObject;
            }
            catch
            {
                tableCell.Formula = tableFormula;

                if (listObject != null)
                {
                    listObject.Dispose();
                }

                // Rethrow
                throw;
            }
        }

        /// <summary>
        /// Expands the row replicators of one sheet in order, using batch execution. Each cell is
        /// calculated on its own, and an array result is flattened. Inside a context sized to the
        /// result count, it is checked against Excel limits, stripped of batchable functions,
        /// expanded and refilled with batched values. COM and add-in errors, including the
        /// exception thrown after the loop, are stored in SavedException when they are of those
        /// types.
        /// </summary>
        private void ExpandRowReplicators(RowReplicationManager replicationManager, string sheetName, bool isDashboard)
        {
            JetLogger.Instance.Log();

            myReplicationErrorsExpectedList = new List<bool>();

            try
            {
                while (replicationManager.MoveNext())
                {
                    if (isDashboard)
                    {
                        throw new BelroTiaException(string.Format(StringResources.DashboardSheetReplicatorMessage, sheetName, replicationManager.Current.Cell.GetAddress(AddressMode.R1C1Style)));
                    }

                    if (ProgressManager.Instance.Canceled)
                    {
                        return;
                    }

                    var logMessage = string.Format(StringResources.ExpandingRowsMessage, sheetName, replicationManager.Current.Cell.GetAddress(AddressMode.R1C1Style));
                    ProgressManager.Instance.WriteProgress(ProgressType.Calculating, logMessage);
                    JetLogger.Instance.Log(() => logMessage);

                    if (replicationManager.Current.RequiresCalculation)
                    {
                        ExcelContext.Instance.Application.Calculate();
                    }

                    FunctionCache.ClearLast();
                    CalculateCell(replicationManager.Current.Cell, false);
                    // Returns immediately unless the debug pause file exists.
                    ReplicatorDelay();

                    if (FunctionCache.LastFunction != null && FunctionCache.LastResult is Array resultArray)
                    {
                        var results = resultArray.Flatten();
                        using (ReplicationBatchExecutionContext.Begin(replicationManager.Current, results.Length, FunctionCache.LastFunction.QueryInfo.Table, JetSettings.Instance.NFValueReplicationEnabled))
                        {
                            // Limits are checked before anything is removed or expanded.
                            replicationManager.Current.VerifyExcelLimits(results);
                            ReplicationBatchExecutionManager.Instance.RemoveBatchFunctions();
                            replicationManager.ExpandCurrent(results);
                            // The out flag for this replicator is kept for the check after the
                            // loop.
                            ReplicationBatchExecutionManager.Instance.InsertBatchValues(results, out bool replicationErrorsExpected);
                            myReplicationErrorsExpectedList.Add(replicationErrorsExpected);
                        }
                    }

                    // Worksheet is not visible, allow data to calculate
                    if (!ExcelContext.Instance.Application.Visible)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }

                // Checked only after every replicator is done; an early return on cancel skips it.
                if (myReplicationErrorsExpectedList.Any(error => error))
                {
                    throw new DataChangedDuringBatchExecutionException();
                }
            }
            catch (COMException ex)
            {
                SavedException = ex;
            }
            catch (BelroTiaException ex)
            {
                SavedException = ex;
            }
        }

        /// <summary>
        /// Blocks the run for as long as the debug pause file exists, writing a pause message to
        /// progress and the log once a second.
        /// </summary>
        private void ReplicatorDelay()
        {
            while (File.Exists(myReplicationDelayDebugFile))
            {
                ProgressManager.Instance.WriteProgress(ProgressType.Calculating, "BelroTia Replication Pause...");
                JetLogger.Instance.Log(() => "BelroTia Replication Pause...");
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Calculates each sheet replicator cell and passes its flattened array result to Expand.
        /// Replicators on dashboard sheets record an error and are skipped while the rest continue.
        /// Afterwards Excel is brought to the foreground, the first worksheet is activated and the
        /// workbook recalculated. Nothing runs when there are no sheet replicators.
        /// </summary>
        private void ExpandSheetReplicators()
        {
            JetLogger.Instance.Log();

            // Expand sheet replicators
            if (ReportRunContext.Current.SheetReplicators.Count > 0)
            {
                ExcelContext.Instance.Application.Calculate();
                foreach (var sheetReplicator in ReportRunContext.Current.SheetReplicators.Values)
                {
                    using (var sheet = sheetReplicator.Cell.Parent)
                    {
                        if (!sheet.IsInDashboardMode())
                        {
                            if (ProgressManager.Instance.Canceled)
                            {
                                return;
                            }
                            sheet.Activate();

                            FunctionCache.ClearLast();
                            CalculateCell(sheetReplicator.Cell, false);

                            if (FunctionCache.LastFunction != null && FunctionCache.LastResult is Array resultArray)
                            {
                                var results = resultArray.Flatten();
                                sheetReplicator.Expand(results);
                            }
                        }
                        else
                        {
                            var logMessage = string.Format(StringResources.DashboardSheetReplicatorMessage, sheet.Name, sheetReplicator.Cell.GetAddress(AddressMode.R1C1Style));
                            // Recorded, and the loop continues with the next replicator; a later
                            // error overwrites this one.
                            SavedException = new BelroTiaException(logMessage);
                        }
                    }
                }

                WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
                // Worksheets are indexed from 1, so this is the first sheet in the workbook.
                ExcelContext.Instance.Report.Worksheets[1].Activate();
                ExcelContext.Instance.Application.Calculate();
            }
        }

        /// <summary>
        /// Walks precedents depth-first to find the cell where an error starts. Each visited cell
        /// is appended to cellsChecked. At each step, the first direct precedent that holds an
        /// error and was not yet visited gets its design formula back when a design sheet exists,
        /// and is followed. For example, if A1 = B1 + C1 and B1 errors because D1 does, A1, B1 and
        /// D1 are visited and D1 is returned.
        /// </summary>
        private IJetRange FindErrorCell(IJetWorksheet reportFormulas, IJetRange cell, List<IJetRange> cellsChecked)
        {
            JetLogger.Instance.Log();

            var dependentCells = cell.DirectPrecedents;
            cellsChecked.Add(cell);

            if (dependentCells != null)
            {
                foreach (var checkCell in cell.DirectPrecedents.ReplicationCells)
                {
                    // The visited check keeps a cycle between cells from recursing forever.
                    if (ExcelEvaluator.IsError(checkCell.Value) && !cellsChecked.Contains(checkCell))
                    {
                        if (reportFormulas != null)
                        {
                            checkCell.Formula = reportFormulas.GetReplicationRange(checkCell.GetAddress(AddressMode.R1C1Style)).FormulaString;
                        }

                        return FindErrorCell(reportFormulas, checkCell, cellsChecked);
                    }
                    // Precedents that are not followed are disposed; the followed one lives on in
                    // cellsChecked.
                    checkCell.Dispose();
                }
            }

            return cell;
        }

        /// <summary>
        /// Returns the first error cell found on a visible report sheet, searching with the sheet's
        /// design formula copy. Protected sheets are unprotected for the search and reprotected
        /// afterwards. Returns null when no visible sheet has an error.
        /// </summary>
        private IJetRange FindFirstError(params string[] functionNames)
        {
            JetLogger.Instance.Log();
            IJetRange errorCell = null;

            foreach (var reportSheet in ExcelContext.Instance.Report.ReportSheets)
            {
                if (reportSheet.Visible)
                {
                    var sheetProtected = UnprotectSheet(reportSheet);

                    try
                    {
                        var sheetFormulas = ExcelContext.Instance.Report.GetFormulaSheet(reportSheet, FormulaSheetType.Design);
                        errorCell = reportSheet.FindFirstError(sheetFormulas, functionNames);
                    }
                    finally
                    {
                        if (sheetProtected)
                        {
                            ProtectSheet(reportSheet);
                        }
                    }

                    if (errorCell != null)
                    {
                        break;
                    }
                }
            }

            return errorCell;
        }

        /// <summary>
        /// Shows the stored exception, with a dialog only when Excel is visible, and clears it so
        /// it is reported once.
        /// </summary>
        private void HandleSavedException()
        {
            if (SavedException != null)
            {
                JetLogger.Instance.Log();
                JetAddIn.Instance.HandleException(SavedException, ExcelContext.Instance.Application.Visible);
                SavedException = null;
            }
        }

        /// <summary>
        /// Suspends Excel for a batch of changes, and RestoreExcel undoes it. Interactivity is
        /// turned off only when asked, so callers pass the matching flag to RestoreExcel.
        /// </summary>
        private void DisableExcel(bool disableInteractivity, bool canceled = false)
        {
            JetLogger.Instance.Log();

            if (!canceled)   // if !canceled then we should save the ActiveSheet information for restoring after the run. If canceled, we want the jet designer to select the cell.
            {
                SaveActiveLocation();
            }

            ExcelContext.Instance.Application.DisableEvents();
            ExcelContext.Instance.Application.DisableCalculation();
            ExcelContext.Instance.Application.DisableIteration();
            ExcelContext.Instance.Application.DisableScreenUpdating();
            ExcelContext.Instance.Application.DisableAlerts();

            if (disableInteractivity)
            {
                ExcelContext.Instance.Application.DisableInteractivity();
            }
        }

        /// <summary>
        /// Undoes DisableExcel. Iteration and calculation come back first, and the active location
        /// is restored before screen updating, alerts and events return. The background run passes
        /// restoreActiveLocation false.
        /// </summary>
        private void RestoreExcel(bool restoreInteractivity, bool restoreActiveLocation = true)
        {
            JetLogger.Instance.Log();
            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.CalculatingMessage);
            
            ExcelContext.Instance.Application.RestoreIteration();
            ExcelContext.Instance.Application.RestoreCalculation();

            if (restoreActiveLocation)
            {
                RestoreActiveLocation();
            }

            ExcelContext.Instance.Application.RestoreScreenUpdating();
            ExcelContext.Instance.Application.RestoreAlerts();
            ExcelContext.Instance.Application.RestoreEvents();

            if (restoreInteractivity)
            {
                ExcelContext.Instance.Application.RestoreInteractivity();
            }
        }

        /// <summary>
        /// Recalculates every picture cell on every report sheet, one cell at a time and without
        /// error dialogs.
        /// </summary>
        private void RefreshPictureCells()
        {
            JetLogger.Instance.Log();

            using (var sheets = ExcelContext.Instance.Report.ReportSheets)
            {
                foreach (var sheet in sheets)
                {
                    foreach (var pictureCell in sheet.PictureCells)
                    {
                        CalculateCell(pictureCell, false);
                    }
                }
            }
        }

        /// <summary>
        /// Reactivates the sheet and cell saved by SaveActiveLocation. A hidden saved sheet, or a
        /// lookup that throws ArgumentOutOfRangeException, falls back to the first visible sheet;
        /// COM errors are logged and ignored.
        /// </summary>
        private void RestoreActiveLocation()
        {
            try
            {
                if (SavedActiveSheetName != null)
                {
                    using (var sheet = ExcelContext.Instance.Report.Worksheets[SavedActiveSheetName])
                    {
                        if (!sheet.Visible)
                        {
                            ActivateFirstVisibleSheet();
                        }
                        else
                        {
                            sheet.Activate();
                            // With no saved cell, only the sheet is activated.
                            if (SavedActiveCellAddress != null)
                            {
                                sheet.GetReplicationRange(SavedActiveCellAddress).Activate();
                            }
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                ActivateFirstVisibleSheet();
            }
            catch (COMException ex)
            {
                JetLogger.Instance.Log(ex);
            }
        }

        /// <summary>
        /// Activates the first visible sheet in workbook order; if none is visible, nothing
        /// changes.
        /// </summary>
        private void ActivateFirstVisibleSheet()
        {
            using (var sheets = ExcelContext.Instance.Report.Worksheets)
            {
                foreach (var sheet in sheets)
                {
                    if (sheet.Visible)
                    {
                        sheet.Activate();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Copies formulas from the sheet's report formula copy back onto the sheet and trims its
        /// Formulas tag. The FormulasOnly tag is lifted during the copy so it does not land on the
        /// sheet, then put back. On refresh, only the first tag value is removed, and only when
        /// exactly three exist; otherwise the whole tag goes. The tag values read at the start are
        /// returned when the copy succeeded, and an empty array when it failed, so no copies are
        /// deleted.
        /// </summary>
        private string[] RestoreDesignFormulas(IJetWorksheet sheet, bool refresh)
        {
            JetLogger.Instance.Log();

            var restoredSheet = true;
            // Read before the tag is trimmed below, so the returned names are the full list.
            var designSheet = sheet.GetTagValues("Formulas");

            // Restore user's formulas
            var backup = ExcelContext.Instance.Report.GetFormulaSheet(sheet, FormulaSheetType.Report);

            if (backup != null)
            {
                // Remove the FormulasOnly tag so it is not copied onto the report sheet
                backup.RemoveTag("FormulasOnly");
                if (!backup.TryCopyFormulasTo(sheet, false, true))
                {
                    restoredSheet = false;
                }

                backup.AddTag("FormulasOnly");
                if (refresh)
                {
                    // The three values are the two names from SaveDesignFormulas plus the one
                    // SaveReportFormulas inserts at index 0.
                    if (sheet.GetTagValues("Formulas").Length == 3)
                    {
                        // Only remove the first Formulas tag value if it contains just the three values added when it was saved.
                        sheet.RemoveTagValue(0, "Formulas");
                    }
                }
                else
                {
                    sheet.RemoveTag("Formulas");
                }
            }

            // For example, a tag listing "Sheet5" and "Sheet6" returns both names after a good
            // copy, and nothing after a failed one.
            return restoredSheet ? designSheet : new string[0];
        }

        /// <summary>
        /// Restores formulas from the formula sheets onto the report sheets
        /// </summary>
        /// <param name="sheetType">Type of the formula sheets to restore from</param>
        /// <param name="refresh">Indicates that the report is being refreshed</param>
        /// <returns>Collection of sheets that were restored</returns>
        private string[] RestoreFormulaSheets(FormulaSheetType sheetType, bool refresh)
        {
            JetLogger.Instance.Log();
            var restoredSheets = new List<string>();

            // With this setting on, calculation is enabled while formulas are copied, and restored
            // in the finally.
            if (JetSettings.Instance.EnableCalculationWhenRestoringFormulas)
            {
                ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.CalculatingMessage);
                ExcelContext.Instance.Application.EnableCalculation();
            }

            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.RestoringFormulasMessage);

            try
            {
                foreach (var sheet in ExcelContext.Instance.Report.ReportSheets)
                {
                    // During a refresh all sheets are restored; otherwise dashboard sheets are not
                    // copied back, but their Formulas tag values are returned for deletion and the
                    // tag is removed.
                    if (refresh || !sheet.IsInDashboardMode())
                    {
                        RestoreFormulaSheet(sheet, sheetType, refresh, restoredSheets);
                    }
                    else
                    {
                        restoredSheets.AddRange(sheet.GetTagValues("Formulas"));
                        sheet.RemoveTag("Formulas");
                    }
                }
            }
            finally
            {
                if (JetSettings.Instance.EnableCalculationWhenRestoringFormulas)
                {
                    ExcelContext.Instance.Application.RestoreCalculation();
                }
            }

            return restoredSheets.ToArray();
        }

        /// <summary>
        /// Design picks RestoreReportFormulas, and every other type picks RestoreDesignFormulas.
        /// Each returned name is added once, so two sheets sharing a copy name do not delete it
        /// twice.
        /// </summary>
        private void RestoreFormulaSheet(IJetWorksheet sheet, FormulaSheetType sheetType, bool refresh, List<string> restoredSheets)
        {
            JetLogger.Instance.Log();

            foreach (var restoredSheet in sheetType == FormulaSheetType.Design ? RestoreReportFormulas(sheet) : RestoreDesignFormulas(sheet, refresh))
            {
                if (!restoredSheets.Contains(restoredSheet))
                {
                    restoredSheets.Add(restoredSheet);
                }
            }
        }

        /// <summary>
        /// Copies formulas from the sheet's design copy back onto the sheet, then removes both its
        /// FormulasOnly and Formulas tags regardless of the copy's outcome. Returns the Formulas
        /// tag values when there was no copy or the copy succeeded, and an empty array when it
        /// failed.
        /// </summary>
        private string[] RestoreReportFormulas(IJetWorksheet sheet)
        {
            JetLogger.Instance.Log();

            var restoredSheet = true;
            var reportSheet = sheet.GetTagValues("Formulas");

            var backup = ExcelContext.Instance.Report.GetFormulaSheet(sheet, FormulaSheetType.Design);

            if (backup != null && !backup.TryCopyFormulasTo(sheet, false, true))
            {
                restoredSheet = false;
            }

            sheet.RemoveTag("FormulasOnly");
            sheet.RemoveTag("Formulas");

            return restoredSheet ? reportSheet : new string[]{};
        }

        /// <summary>
        /// Copies each dashboard sheet's formulas back from its report copy while keeping cell A1
        /// as it was. A1's formula is saved before the copy and written back afterwards, even when
        /// the copy throws. The copy's result is not checked.
        /// </summary>
        private void RestoreDashboardFormulas()
        {
            JetLogger.Instance.Log();

            using (var reportSheets = ExcelContext.Instance.Report.ReportSheets)
            {
                foreach (var sheet in reportSheets.Where(sheet => sheet.IsInDashboardMode()))
                {
                    var backupReport = ExcelContext.Instance.Report.GetFormulaSheet(sheet, FormulaSheetType.Report);

                    if (backupReport != null)
                    {
                        var R1C1 = sheet.ReplicationCell(1, 1);
                        var initValR1C1 = R1C1.FormulaString;

                        try
                        {
                            backupReport.TryCopyFormulasTo(sheet, false, true);
                        }
                        finally
                        {
                            R1C1.Formula = initValR1C1;
                            R1C1.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each report sheet with user data, restores it from its matching copy; when no copy
        /// matches, the sheet's own user data is loaded instead. A UserDataException stops the loop
        /// and is rethrown as the add-in's exception type, with an extra message appended.
        /// </summary>
        private void RestoreUserData(bool restore)
        {
            JetLogger.Instance.Log();

            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.RestoringUserDataMessage);
            using (var userDataSheets = ExcelContext.Instance.Report.ReportSheets)
            {
                foreach (var userDataSheet in userDataSheets)
                {
                    try
                    {
                        if (userDataSheet.HasUserData())
                        {
                            // A false return means no copy carried this sheet's name.
                            if (!RestoreUserDataSheet(ExcelContext.Instance.Report, userDataSheet, restore))
                            {
                                UserData.LoadFrom((JetWorksheet)userDataSheet);
                            }
                        }
                    }
                    catch (UserDataException ex)
                    {
                        throw new BelroTiaException($"{ex.Message}{Environment.NewLine}{Environment.NewLine}{StringResources.UserDataNotSavedMessage}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Scans user-data copies for those whose first UserData tag value equals the report
        /// sheet's name. Each match is restored onto the sheet when restore is set and the sheet
        /// has user data, and is always marked for deletion. All marked copies are deleted in the
        /// finally, even if a restore throws. Copies without the tag are ignored, and the return
        /// value says whether any copy matched.
        /// </summary>
        private bool RestoreUserDataSheet(JetWorkbook report, IJetWorksheet reportSheet, bool restore)
        {
            var sheetFound = false;
            var sheetsToDelete = new List<JetWorksheet>();
            try
            {
                foreach (var userDataSheet in report.UserDataSheets)
                {
                    var userDataTagValues = userDataSheet.GetTagValues("UserData");
                    if (userDataTagValues.Length == 0)
                    {
                        // Ignore sheets
                        continue;
                    }

                    // The name comparison is ordinal and case-sensitive.
                    if (userDataTagValues[0].Equals(reportSheet.Name))
                    {
                        try
                        {
                            if (restore && reportSheet.HasUserData())
                            {
                                UserData.LoadFrom((JetWorksheet)userDataSheet).RestoreTo((JetWorksheet)reportSheet);
                            }
                        }
                        finally
                        {
                            // Mark for deletion
                            sheetsToDelete.Add((JetWorksheet)userDataSheet);
                        }

                        sheetFound = true;
                    }
                }
            }
            finally
            {
                // Delete
                sheetsToDelete.ForEach(s => s.Delete());
            }

            return sheetFound;
        }

        /// <summary>
        /// Records the active sheet name and cell address for RestoreActiveLocation. Without an
        /// active worksheet only the name is cleared, which is enough for RestoreActiveLocation to
        /// skip the restore.
        /// </summary>
        private void SaveActiveLocation()
        {
            using (var activeSheet = ExcelContext.Instance.Application.ActiveWorksheet)
            {
                if (activeSheet != null)
                {
                    SavedActiveSheetName = activeSheet.Name;
                    SavedActiveCellAddress = ExcelContext.Instance.Application.ActiveCell?.GetAddress(AddressMode.R1C1Style);
                }
                else
                {
                    SavedActiveSheetName = null;
                }
            }
        }

        /// <summary>
        /// Makes formula copies for the sheets that need them, choosing dashboard sheets when
        /// dashboardSheets is true and all others when it is false. Each such sheet gets two new
        /// sheets, a report copy and a local copy, both tagged FormulasOnly. Their names go into
        /// the sheet's Formulas tag.
        /// </summary>
        private void SaveDesignFormulas(bool dashboardSheets = false)
        {
            JetLogger.Instance.Log();

            using (var sheets = ExcelContext.Instance.Report.Worksheets)
            {
                // sheets.Count is re-read on each pass, so sheets added here can be reached;
                // SheetNeedsDesignFormulasSaved rejects them because they are tagged FormulasOnly.
                for (int i = 1; i <= sheets.Count; i++)
                {
                    var sheet = sheets[i];
                    var isDashboard = sheet.IsInDashboardMode();
                    if ((!isDashboard && !dashboardSheets) || (isDashboard && dashboardSheets))
                    {
                        if (SheetNeedsDesignFormulasSaved(sheet))
                        {
                            var backupReport = sheets.Add(true);
                            var backupLocal = sheets.Add(true);

                            sheet.AddTag("Formulas", false, backupReport.Name, backupLocal.Name);
                            sheet.SaveFormulasTo(backupReport);
                            backupReport.AddTag("FormulasOnly");

                            sheet.SaveFormulasTo(backupLocal, true);
                            backupLocal.AddTag("FormulasOnly");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes one report formula copy for each sheet that still has functions or removed batch
        /// functions after expansion. The copy's name is inserted at index 0 of the sheet's
        /// Formulas tag, ahead of the two design copy names; that is the value
        /// DeleteReportFormulaSheets and RestoreDesignFormulas remove first. With value replication
        /// on, batched function formulas are added to the copy for drilldown, and the batch manager
        /// is reset at the end.
        /// </summary>
        private void SaveReportFormulas()
        {
            JetLogger.Instance.Log();
            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.ConvertingToValuesMessage);

            using (var sheets = ExcelContext.Instance.Report.Worksheets)
            {
                for (int i = 1; i <= sheets.Count; i++)
                {
                    using (var sheet = sheets[i])
                    {
                        if (SheetNeedsReportFormulasSaved(sheet))
                        {
                            using (var backup = sheets.Add(true))
                            {
                                sheet.InsertTagValue(0, "Formulas", backup.Name);
                                sheet.SaveFormulasTo(backup);
                                if (JetSettings.Instance.NFValueReplicationEnabled)
                                {
                                    ReplicationBatchExecutionManager.Instance.InsertBatchedFunctionDrilldownFormulas(sheet, backup);
                                }

                                backup.AddTag("FormulasOnly");
                            }
                        }
                    }
                }
            }

            ReplicationBatchExecutionManager.Instance.Reset();
        }

        /// <summary>
        /// Saves user data as hidden copies. It optionally deletes existing copies and unhides
        /// sheets. For each report sheet whose user data loads, it duplicates the sheet, hides the
        /// duplicate and tags it UserData with the source sheet's name. Sheets whose data fails to
        /// load are skipped, each report sheet is disposed after its turn, and AutoHide re-hides at
        /// the end.
        /// </summary>
        private void SaveUserData(bool deleteUserDataSheets = false)
        {
            JetLogger.Instance.Log();

            ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.SavingUserDataMessage);

            // Update User Data sheets
            if (deleteUserDataSheets)
            {
                using (var userDataSheets = ExcelContext.Instance.Report.UserDataSheets)
                {
                    userDataSheets.ToList().ForEach(s => s.Delete());
                }
            }

            using (var sheets = ExcelContext.Instance.Report.Worksheets)
            using (var reportSheets = ExcelContext.Instance.Report.ReportSheets)
            {
                ExcelContext.Instance.Report.UnhideSheets();

                foreach (var sheet in reportSheets)
                {
                    if (sheet.HasUserData())
                    {
                        try
                        {
                            UserData.LoadFrom((JetWorksheet)sheet);
                        }
                        catch (UserDataException)
                        {
                            // Error saving user data, continue with the next sheet
                            sheet.Dispose();
                            continue;
                        }

                        using (var backup = sheet.Duplicate("Sheet"))
                        {
                            backup.Hide(true);
                            // RestoreUserDataSheet matches copies to sheets by this tag value.
                            backup.AddTag("UserData", sheet.Name);
                        }
                    }

                    sheet.Dispose();
                }

                ExcelContext.Instance.Report.AutoHide();
            }
        }

        /// <summary>
        /// True for non-dashboard sheets that are neither formula nor user-data copies and that
        /// still have removed batch functions or function cells in the run context's scan.
        /// </summary>
        private bool SheetNeedsReportFormulasSaved(IJetWorksheet sheet)
        {
            var sheetName = sheet.Name;
            JetLogger.Instance.Log(() => sheetName);
            return !sheet.IsInDashboardMode() &&
                   !sheet.ContainsTag("FormulasOnly") &&
                   !sheet.ContainsTag("UserData") &&
                   (StaticBatchExecutionManager.Instance.SheetHasRemovedFunctions(sheetName) || ReportRunContext.Current.JetFunctions.SheetHasJetFunctions(sheetName));
        }

        /// <summary>
        /// True for sheets that have no report formula copy yet, are neither formula nor user-data
        /// copies, and have removed batch functions or formulas naming any function. The first test
        /// keeps a sheet from getting a second set of copies.
        /// </summary>
        private bool SheetNeedsDesignFormulasSaved(IJetWorksheet sheet)
        {
            var sheetName = sheet.Name;
            JetLogger.Instance.Log(() => sheetName);
            return ExcelContext.Instance.Report.GetFormulaSheet(sheet, FormulaSheetType.Report) == null &&
                   !sheet.ContainsTag("FormulasOnly") &&
                   !sheet.ContainsTag("UserData") &&
                   (StaticBatchExecutionManager.Instance.SheetHasRemovedFunctions(sheetName) || sheet.ContainsFormulas(JetFunction.FunctionNames));
        }

        /// <summary>
        /// Opens the report options dialog when the workbook has an options sheet. If that sheet
        /// has a report formula copy, the options' lookup ranges are converted back to values after
        /// the dialog closes, even when it throws, provided there are options and a lookup column.
        /// </summary>
        private void ShowReportOptions(out bool canceled)
        {
            JetLogger.Instance.Log();
            canceled = false;

            // Open Report Options
            IJetWorksheet reportOptionsSheetBackup = null;

            using (var reportOptionsSheet = ExcelContext.Instance.Report.GetReportOptionsSheet())
            using (var reportOptions = reportOptionsSheet?.GetReportOptions())
            {
                if (reportOptionsSheet != null)
                {
                    try
                    {
                        reportOptionsSheetBackup = ExcelContext.Instance.Report.GetFormulaSheet(reportOptionsSheet, FormulaSheetType.Report);
                        JetTools.Instance.ShowReportOptions(out canceled);
                    }
                    finally
                    {
                        if (reportOptionsSheetBackup != null)
                        {
                            reportOptionsSheetBackup.Dispose();
                            if (reportOptions.Count > 0 && reportOptions.LookupColumn > 0)
                            {
                                var lookupRanges = reportOptions.Where(o => o.LookupRange != null).Select(o => o.LookupRange);
                                BreakLinks(lookupRanges.ToArray());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unprotects the active sheet and reports whether it had been protected, so callers
        /// reprotect only in that case.
        /// </summary>
        private bool UnprotectSheet()
        {
            JetLogger.Instance.Log();

            using (var activeSheet = ExcelContext.Instance.Application.ActiveWorksheet)
            {
                return UnprotectSheet(activeSheet);
            }
        }

        /// <summary>
        /// A null sheet counts as unprotected.
        /// </summary>
        private bool UnprotectSheet(IJetWorksheet worksheet)
        {
            JetLogger.Instance.Log();
            var worksheetProtected = false;

            if (worksheet != null)
            {
                worksheetProtected = worksheet.IsProtected;
                if (worksheetProtected)
                {
                    worksheet.Unprotect();
                }
            }

            return worksheetProtected;
        }

        private void ProtectSheet()
        {
            JetLogger.Instance.Log();

            using (var activeSheet = ExcelContext.Instance.Application.ActiveWorksheet)
            {
                ProtectSheet(activeSheet);
            }
        }

        private void ProtectSheet(IJetWorksheet worksheet)
        {
            JetLogger.Instance.Log();

            if (worksheet != null)
            {
                JetLogger.Instance.Log();
                worksheet.Protect();
            }
        }

        /// <summary>
        /// Briefly turns screen updating on and back, then lets Windows Forms process pending
        /// messages while a long expansion is running.
        /// </summary>
        private void UpdateScreen()
        {
            ExcelContext.Instance.Application.EnableScreenUpdating();     // Redraws screen if the worksheet is visible.
            ExcelContext.Instance.Application.RestoreScreenUpdating();
            Application.DoEvents();
        }

        /// <summary>
        /// True when any report sheet's report formula copy contains a cell starting with
        /// =NL("Table". Design mode always gives false, and the search stops at the first match.
        /// </summary>
        private bool HasReportModeTableFunctions()
        {
            // Look for table functions like =NL("Table",...) in the saved formula sheets
            if (ExcelContext.Instance.InDesignMode)
            {
                return false;
            }

            using (var sheets = ExcelContext.Instance.Report.ReportSheets)
            {
                foreach (var sheet in sheets)
                {
                    using (sheet)
                    {
                        if (sheet.ContainsTag("Formulas"))
                        {
                            using (var formulasSheet = ExcelContext.Instance.Report.GetFormulaSheet(sheet, FormulaSheetType.Report))
                            using (var usedRange = formulasSheet.UsedRange)
                            {
                                // InDesignMode is always false at this point, since design mode
                                // returned above.
                                using (var tableRange = usedRange.FastFindStartsWith(SearchDirection.AcrossRows | SearchDirection.DownColumns, ExcelContext.Instance.InDesignMode, "=NL(\"Table\"").FirstOrDefault())
                                {
                                    if (tableRange != null)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Public unlock: returns the report to its formulas without going through design mode, and
        /// refuses with a message when report-mode table functions exist. Otherwise it suspends
        /// Excel, removes drilldown buttons, unlocks and saves user data. It then copies formulas
        /// back from the Design formula copies, deletes those copies and restores user data.
        /// </summary>
        public void Unlock()
        {
            JetLogger.Instance.Log();

            if (HasReportModeTableFunctions())
            {
                JetMessageBoxNoHeader.Show(StringResources.UnlockWithTableMessage, ExcelContext.Instance.Handle, JetDialogIcon.Information, null, null, null, JetDialogButtons.OK);
                return;
            }

            ExcelContext.Instance.CheckWorkbookProtection();
            DataSourceManager.Instance.KeepConnectionsOpen = true;
            JetAddIn.Instance.DrawDrilldownButton = false;

            try
            {
                DisableExcel(false);

                if (ExcelContext.Instance.Application.Visible)
                {
                    ProgressManager.Instance.BeginProgress(ExcelContext.Instance.Handle, false, true);
                }

                // Remove Jet Buttons
                JetAddIn.Instance.RemoveDrilldownButtons();

                // Unlock sheets & report
                ExcelContext.Instance.Report.Unlock();

                // Save user data - not needed for restoring.
                SaveUserData();

                // Restore Excel formulas
                var designSheets = RestoreFormulaSheets(FormulaSheetType.Design, false);
                // The returned names are the formula copies just used; deletion failures are only
                // logged.
                DeleteSheets(designSheets);

                // Restore saved user data
                RestoreUserData(true);
            }
            finally
            {
                RestoreExcel(false);

                ProgressManager.Instance.EndProgress(false);
                DataSourceManager.Instance.CloseAll();
                DataSourceManager.Instance.KeepConnectionsOpen = false;
                // Buttons are drawn again only when the workbook is not in design mode.
                JetAddIn.Instance.DrawDrilldownButton = !ExcelContext.Instance.InDesignMode;
                JetAddIn.Instance.ShowDrilldownButton();
            }
        }

        /// <summary>
        /// Public unhide: refuses when report-mode table functions exist; otherwise it unlocks the
        /// report and unhides auto-hidden content, with Excel suspended around both steps.
        /// </summary>
        public void Unhide()
        {
            JetLogger.Instance.Log();

            ExcelContext.Instance.CheckWorkbookProtection();
            DataSourceManager.Instance.KeepConnectionsOpen = true;
            JetAddIn.Instance.DrawDrilldownButton = false;

            try
            {
                if (ExcelContext.Instance.Application.Visible)
                {
                    ProgressManager.Instance.BeginProgress(ExcelContext.Instance.Handle, false, true);
                }

                // Remove Jet Buttons
                JetAddIn.Instance.RemoveDrilldownButtons();

                if (HasReportModeTableFunctions())
                {
                    // Progress ends before the message is shown, and the outer finally ends it a
                    // second time.
                    ProgressManager.Instance.EndProgress(false);
                    JetMessageBoxNoHeader.Show(StringResources.UnhideWithTableMessage, ExcelContext.Instance.Handle, JetDialogIcon.Information, null, null, null, JetDialogButtons.OK);
                    return;
                }

                DisableExcel(false);

                try
                {
                    // Unlock
                    Unlock();

                    // Unhide
                    ProgressManager.Instance.WriteProgress(ProgressType.Calculating, StringResources.UnhidingMessage);
                    // By now Unlock has run its whole sequence, including its own table check, its
                    // DisableExcel/RestoreExcel pair and its progress end.
                    ExcelContext.Instance.Report.AutoUnhide();
                }
                finally
                {
                    RestoreExcel(false);
                }
            }
            finally
            {
                ProgressManager.Instance.EndProgress(false);
                DataSourceManager.Instance.CloseAll();
                DataSourceManager.Instance.KeepConnectionsOpen = false;
                JetAddIn.Instance.DrawDrilldownButton = !ExcelContext.Instance.InDesignMode;
                JetAddIn.Instance.ShowDrilldownButton();
            }
        }

        /// <summary>
        /// Calculates the cell and returns the JetFunction in the cell
        /// </summary>
        /// <param name="cell">Cell containing JetFunction</param>
        /// <returns>JetFunction from evaluating the cell</returns>
        private JetFunction BatchCalculateCell(IJetRange cell)
        {
            JetLogger.Instance.Log();
            // Clearing first makes the result null when the cell runs no function.
            FunctionCache.ClearLast();
            CalculateCell(cell, false);
            return FunctionCache.LastFunction;
        }

        /// <summary>
        /// Evaluates the table query of the JetFunction
        /// </summary>
        /// <param name="function">JetFunction containing the table query</param>
        private void BatchEvaluateTableQuery(JetFunction function)
        {
            JetFunctionEvaluator.Instance.EvaluateTableFunction(function);
        }

        /// <summary>
        /// Called during a calculation to issue prefetch queries for a function. It acts only
        /// inside PrefetchReplicatedData's window and when the calling cell's address is known; the
        /// converter turns the function and that cell into queries. Each query is prefetched once
        /// per company from SafeGetCompanies when the source supports companies, and otherwise once
        /// for the single company.
        /// </summary>
        public void PrefetchFunctionQuery(JetFunction function)
        {
            if (ShouldPrefetchFunction(function) && !string.IsNullOrEmpty(ExcelDnaFunctions.CurrentCallerAddress))
            {
                // The data source is opened even when the converter later returns no queries.
                var dataSource = DataSourceManager.Instance.OpenDataSource(function.DataSourceName);

                using (var cell = ExcelContext.Instance.Application.GetRange(ExcelDnaFunctions.CurrentCallerAddress))
                {
                    if (PrefetchQueryConverter != null && PrefetchQueryConverter.TryConvert(function, cell, out var queries))
                    {
                        foreach (var query in queries)
                        {
                            // An empty company name falls back to the data source's default
                            // company.
                            var company = string.IsNullOrEmpty(function.CompanyName) ? dataSource.Info.DefaultCompany.Value : function.CompanyName;

                            if (dataSource.Info.SupportsCompanies)
                            {
                                foreach (var c in dataSource.SafeGetCompanies(company))
                                {
                                    dataSource.PrefetchQuery(query, c);
                                }
                            }
                            else
                            {
                                dataSource.PrefetchQuery(query, company);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides prefetching in a fixed order. It is never done outside the prefetch window or
        /// for GpGLFunction, and a query's own CacheTables value wins. Next come the report's
        /// DisableCacheTables tag, then its CacheTables tag, then the user setting for sources of
        /// the web-services kind checked below; everything else is false. For example, a query with
        /// CacheTables false in a report tagged CacheTables is not prefetched.
        /// </summary>
        private bool ShouldPrefetchFunction(JetFunction function)
        {
            if (ShouldPreFetchQueryData && !(function is GpGLFunction))
            {
                if (function.QueryInfo.CacheTables.HasValue)
                {
                    return function.QueryInfo.CacheTables.Value;
                }

                if (ReportContainsDisableCacheTablesTag)
                {
                    return false;
                }

                if (ReportContainsCacheTablesTag)
                {
                    return true;
                }

                if (FunctionDataSourceIsNavBusinessCentralWebServices(function))
                {
                    return JetSettings.Instance.EnableCacheTablesForBusinessCentral;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty data source name means the default source, and any failure looking it up counts
        /// as false.
        /// </summary>
        private static bool FunctionDataSourceIsNavBusinessCentralWebServices(JetFunction function)
        {
            var dataSourceName = function.DataSourceName;
            if (string.IsNullOrEmpty(dataSourceName))
            {
                dataSourceName = JetDataSourceSettings.DataSources.Default.Name;
            }

            try
            {
                var dataSourceInfo = JetDataSourceSettings.DataSources[dataSourceName];
                return dataSourceInfo != null && dataSourceInfo.IsNavBusinessCentralWebServicesDataSource;
            }
            catch
            {
                // Need a try-catch block since we catch JetFunctions that may or may not have a valid DataSource value
                return false;
            }
        }

        /// <summary>
        /// Set only for the duration of PrefetchReplicatedData.
        /// </summary>
        private bool ReportContainsCacheTablesTag { get; set; }
        private bool ReportContainsDisableCacheTablesTag { get; set; }

        /// <summary>
        /// Prepares and hands off a background run. The workbook must be saved to disk and of a
        /// supported type. The same checks and report options dialog as a normal run follow, each
        /// skipped after a cancel, then a final confirmation. On success the design-mode flag is
        /// put back, the workbook is saved over itself and closed, and an update command for the
        /// same path goes to the background runner. A cancel restores the design-mode flag.
        /// </summary>
        private void RunInBackground(out bool canceled)
        {
            JetLogger.Instance.Log();
            canceled = false;
            // The flag is cleared while the checks run and put back before saving, so the saved
            // file keeps the mode it had.
            var designMode = ExcelContext.Instance.InDesignMode;
            ExcelContext.Instance.InDesignMode = false;

            IsRunning = true;
            DisableExcel(true);

            try
            {
                if (!canceled && !ExcelContext.Instance.Report.SavedToDisk)
                {
                    JetMessageBoxNoHeader.Show(StringResources.RunInBackgroundSaveMessage, ExcelContext.Instance.Handle, JetDialogIcon.Warning, null, null, null, JetDialogButtons.OK);
                    canceled = true;
                }

                if (!canceled && BackgroundReportRunner.IsSupportedFileType(ExcelContext.Instance.Report.SavedPath))
                {
                    // Unlock
                    ExcelContext.Instance.Report.Unlock();

                    // only show report options if visible, if not, we will use what is currently set?
                    CheckAutoFilters(ref canceled);

                    if (!canceled)
                    {
                        CheckTables(ref canceled);
                    }

                    if (!canceled)
                    {
                        CheckCompatibilityMode(ref canceled);
                    }

                    if (!canceled)
                    {
                        ShowReportOptions(out canceled);
                    }

                    if (!canceled)
                    {
                        // Cancel on the confirmation counts as a cancel; OK continues.
                        canceled = JetMessageBoxNoHeader.Show(string.Format(StringResources.RunInBackgroundMessage2, "BelroTia Queue"), ExcelContext.Instance.Handle, JetDialogIcon.Warning, null, null, null, JetDialogButtons.OKCancel) == JetDialogResult.Cancel;
                    }

                    if (!canceled)
                    {
                        ExcelContext.Instance.InDesignMode = designMode;
                        // The workbook is overwritten at its saved path, which the command below
                        // uses as both input and output.
                        ExcelContext.Instance.Report.SaveAs(ExcelContext.Instance.Report.SavedPath, JetWorkbookFileFormats.ExcelWorkbook, overwriteExisting : true);

                        // Start up the service if it is not running
                        var command = new AutoPilotCommand
                        {
                            Id = Guid.NewGuid().ToString(),
                            Mode = AutoPilotModes.Update,
                            RunInBackground = true,
                            InputPath = ExcelContext.Instance.Report.SavedPath,
                            OutputPath = ExcelContext.Instance.Report.SavedPath
                        };

                        // The report is closed before the tray application starts and the command
                        // is run.
                        ExcelContext.Instance.CloseReport();
                        BackgroundReportRunner.StartTrayApplication();
                        BackgroundReportRunner.Run(command, false);
                    }
                }
                else if (!canceled)
                {
                    // The file type of the report is not supported for background runs
                    JetMessageBoxNoHeader.Show(StringResources.BackgroundReportingFileTypeNotSupported, ExcelContext.Instance.Handle, JetDialogIcon.Error, null, null, null, JetDialogButtons.OK);
                    canceled = true;
                }
            }
            finally
            {
                if (canceled)
                {
                    ExcelContext.Instance.InDesignMode = designMode;
                }

                // The active location is not restored, because after a successful hand-off the
                // report has been closed.
                RestoreExcel(true, false);
                IsRunning = false;
            }
        }

        /// <summary>
        /// Only Yes confirms; any other result returns false.
        /// </summary>
        private bool ConfirmPurgeUserData()
        {
            var response = JetMessageBoxNoHeader.Show(StringResources.PurgeUserDataMessage, ExcelContext.Instance.Handle, JetDialogIcon.Question, null, null, null, JetDialogButtons.YesNo); 
            return response == JetDialogResult.Yes;
        }
    }
}
