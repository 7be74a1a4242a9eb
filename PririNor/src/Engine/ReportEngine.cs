/*
 * Runs one report against the EPPlus workbook held in ExecutionContext.Instance. It adds hidden
 * shadow copies of each sheet's formulas, then expands sheet, column and row replicators and table
 * cells, and refreshes or flags pivot caches. After that it post-processes each sheet
 * (calculation, value overwrite, conditional-format remapping, hiding, grouping), inserts pictures
 * and removes dashboard shadow sheets. Per-sheet steps walk ReportManager.SheetMappings inside
 * PushTransform, so TransformName resolves a template name to the current expanded sheet, and
 * SheetSummaries MapRow/MapColumn turn template coordinates into current ones.
 * ExpandSheetReplicators must run first because it creates those mappings and summaries; the
 * static prefetch fields are set only while PrefetchReplicatedData runs and are read by
 * PrefetchFunctionQuery.
 */
using Telrirex.Data.Shared;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Functions;
using PririNor.EPPlus;
using PririNor.Extensions;
using PririNor.Models;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting;
using OfficeOpenXml.ConditionalFormatting.Contracts;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.LexicalAnalysis;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

namespace PririNor.Engine
{
    using Point = System.Drawing.Point;

    /// <summary>
    /// Has only static members; its working state comes from ExecutionContext.Instance and from the
    /// static prefetch fields below.
    /// </summary>
    internal class ReportEngine
    {
        /// <summary>
        /// Stripped from copied formulas in CopyFormulasToShadowSheet, so the text "_xll.GL(1)" is
        /// stored in a shadow sheet as "GL(1)".
        /// </summary>
        public const string XllFunctionPrefix = "_xll.";

        /// <summary>
        /// True only from inside the prefetch try block until its finally. While it is false,
        /// ShouldPrefetchFunction returns false, so PrefetchFunctionQuery does no work.
        /// </summary>
        public static bool ShouldPreFetchQueryData { get; private set; }
        /// <summary>
        /// Set from the workbook's CacheTables tag at the start of prefetching and reset to false
        /// in its finally. It makes functions without their own CacheTables setting prefetch,
        /// unless the disable tag is also present.
        /// </summary>
        public static bool ReportContainsCacheTablesTag = false;
        /// <summary>
        /// Set from the DisableCacheTables tag during prefetching. ShouldPrefetchFunction checks it
        /// before the CacheTables tag, so it wins when a workbook carries both.
        /// </summary>
        public static bool ReportContainsDisableCacheTablesTag { get; set; } = false;
        /// <summary>
        /// Built from the top-level row replicators and workbook names for one prefetch pass, and
        /// null at every other time. PrefetchFunctionQuery checks for null before converting.
        /// </summary>
        public static PrefetchQueryConverter PrefetchQueryConverter { get; set; } = null;

        /// <summary>
        /// Returns Complete on success and Error for any exception raised inside the try block. The
        /// null-report and missing-context checks throw before that block, so those two exceptions
        /// reach the caller instead of becoming Error.
        /// </summary>
        public static ReportStatus Run(ReportModel report)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(Run)))
            {
                if (report == null)
                {
                    throw new ArgumentNullException(nameof(report));
                }

                if (ExecutionContext.Instance == null)
                {
                    throw new InvalidOperationException($"The Nimbus Engine cannot run without an initialized {nameof(ExecutionContext)}");
                }

                try
                {
                    RunReport(report);

                    // Reached only when RunReport finished without throwing; an exception here is
                    // also turned into Error.
                    SelectActiveWorksheet();
                }
                catch (Exception ex)
                {
                    // The exception is logged and recorded with its full type name and a flag for
                    // whether it is a BelroTiaException, then swallowed so the caller only sees
                    // the status.
                    LogBuilder.WriteException(ex);
                    ExecutionContext.Instance.TelemetryManager.RecordException(ex.GetType().FullName, ExecutionContext.Instance.TelemetryManager.RunId, ex is BelroTiaException);
                    return ReportStatus.Error;
                }

                return ReportStatus.Complete;
            }
        }

        /// <summary>
        /// Runs the phases in a fixed order: shadow sheets, workbook tags, sheet replication,
        /// column replicators, prefetch, row replicators, table cells, pivot refresh,
        /// post-processing, pictures, dashboard finalization. Each later phase reads mappings or
        /// summaries created by earlier ones.
        /// </summary>
        private static void RunReport(ReportModel report)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(RunReport)))
            {
                // Shadow sheets are created before any expansion, so they capture the template
                // formulas as written.
                AddShadowSheets(ExecutionContext.Instance.ExcelPackage, report);

                // Tag the workbook to let the add-ins know we're not in design mode and should not be showing dialog boxes.
                ExecutionContext.Instance.ExcelPackage.Workbook.Properties.SetCustomPropertyValue("BelroTia Design Mode Active", false);

                // The workbook is saved with automatic calculation, so Excel recalculates when the
                // file is opened.
                ExecutionContext.Instance.ExcelPackage.Workbook.CalcMode = ExcelCalcMode.Automatic;

                // Add/Update Tags
                ExecutionContext.Instance.ExcelPackage.Workbook.UpdateReportOptions(report.ReportOptions, ExecutionContext.Instance.ConvertToInvariant);

                // Expand sheet replicators, creating mappings with either original or expanded sheet name 
                ExpandSheetReplicators(report);

                // Collected once here and reused by the pivot refresh phase after all expansions
                // have changed the sheets.
                ExecutionContext.Instance.PivotCacheDefinitions = EPPlusUtility.GetExcelPivotCacheDefinitions(ExecutionContext.Instance.ExcelPackage.Workbook);

                using (LogBuilder.BeginActivity(LogLevel.All, "ColumnReplicators"))
                {
                    // Make sure any nested replicator regions are invalid
                    if (ContainsInvalidNestedReplicatorRegionCell(report, s => s.InvalidColumnReplicatorRegionCell, out var invalidCell))
                    {
                        // Validation happens before any column is expanded. The returned exception
                        // has already written its message into each mapped copy of the offending
                        // cell.
                        throw GetInvalidNestedReplicatorRegionCellException(invalidCell);
                    }

                    foreach (var sheetMapping in ExecutionContext.Instance.ReportManager.SheetMappings)
                    {
                        // The transform is pushed only for this one sheet and disposed after it,
                        // so TransformName inside the expander resolves to this mapping's sheet
                        // name.
                        using (ExecutionContext.Instance.ReportManager.PushTransform(sheetMapping.MapSheetName))
                            ExpandColumnReplicators(sheetMapping.Sheet);
                    }
                }

                // Pre-fetch data that is not nested within replicators to avoid unnecessary queries
                PrefetchReplicatedData(report);

                using (LogBuilder.BeginActivity(LogLevel.All, "RowReplicators"))
                {
                    // Make sure any nested replicator regions are invalid
                    if (ContainsInvalidNestedReplicatorRegionCell(report, s => s.InvalidRowReplicatorRegionCell, out var invalidCell))
                    {
                        // Row replicator regions are checked only now, after columns have been
                        // expanded and data prefetched.
                        throw GetInvalidNestedReplicatorRegionCellException(invalidCell);
                    }

                    foreach (var sheetMapping in ExecutionContext.Instance.ReportManager.SheetMappings)
                    {
                        using (ExecutionContext.Instance.ReportManager.PushTransform(sheetMapping.MapSheetName))
                            ExpandRowReplicators(sheetMapping.Sheet);
                    }
                }

                // Table cells are expanded last. Their template row and column go through
                // SheetSummaries, which at this point account for both replicator passes.
                using (LogBuilder.BeginActivity(LogLevel.All, "TableCells"))
                {
                    foreach (var sheetMapping in ExecutionContext.Instance.ReportManager.SheetMappings)
                    {
                        using (ExecutionContext.Instance.ReportManager.PushTransform(sheetMapping.MapSheetName))
                            ExpandTableCells(sheetMapping.Sheet);
                    }
                }

                using (LogBuilder.BeginActivity(LogLevel.All, "PivotTableRefresh"))
                {
                    // Starts from the context setting and is cleared if any cache reports
                    // unsupported features, so one unsupported cache stops data updates for every
                    // cache.
                    var refreshNeeded = ExecutionContext.Instance.RefreshPivotTables;
                    // Update any pivot table caches with data that got generated during this execution if the associated source data range is on this sheet.
                    if (ExecutionContext.Instance.RefreshPivotTables)
                    {
                        foreach (var cacheDefinition in ExecutionContext.Instance.PivotCacheDefinitions)
                        {
                            // Unsupported features are logged, recorded in telemetry with the flag
                            // true, and do not fail the run.
                            if (cacheDefinition.TryGetUnsupportedFeatures(out var unsupportedFeatures))
                            {
                                var unsupportedFeaturesString = string.Join(Environment.NewLine, unsupportedFeatures);
                                var message = $"Unsupported features found for pivot table cache definition {cacheDefinition.SourceRange}:" + Environment.NewLine + unsupportedFeaturesString;
                                LogBuilder.WriteMessage(LogLevel.None, message);
                                ExecutionContext.Instance.TelemetryManager.RecordException(unsupportedFeaturesString, ExecutionContext.Instance.TelemetryManager.RunId, true);
                                refreshNeeded = false;
                            }
                        }
                        if (refreshNeeded)
                        {
                            // Caches without a source range address are skipped here and are not
                            // marked for refresh on load either.
                            foreach (var cacheDefinition in ExecutionContext.Instance.PivotCacheDefinitions.Where(cacheDefinition => cacheDefinition.GetSourceRangeAddress() != null))
                            {
                                // Mark the source data for the cache as dirty because we don't update dependencies when cells are modified by expanders.
                                var range = cacheDefinition.GetSourceRangeAddress();
                                // A source given as a defined name is resolved to a cell range
                                // before it is calculated.
                                if (range.IsName)
                                {
                                    // If we're dealing with a name it may need to be converted to a range address
                                    range = EPPlusUtility.GetFormulaAsCellRange(ExecutionContext.Instance.ExcelPackage.Workbook, range.Worksheet, range.Address);
                                }
                                
                                // The source range is recalculated with circular references
                                // allowed before the cache reads it, so the cache picks up values
                                // written by expansion.
                                range.CalculateUtil(new ExcelCalculationOption() { AllowCirculareReferences = true }, false);

                                // Rebuilds the cache records from the freshly calculated source
                                // range.
                                cacheDefinition.UpdateData(StringResources.ResourceManager);
                            }
                        }
                    }
                    // When refresh is off or was cancelled, every collected cache is flagged
                    // RefreshOnLoad so it is rebuilt when the workbook is opened.
                    if (!refreshNeeded)
                    {
                        LogBuilder.WriteMessage(LogLevel.All, "Configuring pivot table cache definitions for refresh on load.");
                        ExecutionContext.Instance.PivotCacheDefinitions.ForEach(c => c.RefreshOnLoad = true);
                    }
                }

                using (LogBuilder.BeginActivity(LogLevel.All, "PostProcessing"))
                {
                    // Set before any sheet is post-processed, so code that checks the context flag
                    // during calculation sees expansion as finished.
                    ExecutionContext.Instance.ExpansionComplete = true;

                    // Calculate each sheet and remove shadow sheets
                    foreach (var sheetMapping in ExecutionContext.Instance.ReportManager.SheetMappings)
                    {
                        using (ExecutionContext.Instance.ReportManager.PushTransform(sheetMapping.MapSheetName))
                            PostProcessSheet(sheetMapping.Sheet);
                    }
                }

                using (LogBuilder.BeginActivity(LogLevel.All, "PictureProcessing"))
                {
                    // Runs after all sheets are calculated. Each key holds a sheet name and a
                    // 1-based row and column.
                    foreach (Tuple<string, int, int> sheetAddress in ExecutionContext.Instance.PictureResults.Keys)
                    {
                        PictureInfo pictureInfo = ExecutionContext.Instance.PictureResults[sheetAddress];
                        InsertPicture(sheetAddress, pictureInfo);
                    }
                }

                using (LogBuilder.BeginActivity(LogLevel.All, "FinalizeDashboardSheets"))
                {
                    // Remove any shadow sheets defined inside of dashboard sheets
                    foreach (var sheetMapping in ExecutionContext.Instance.ReportManager.SheetMappings)
                    {
                        using (ExecutionContext.Instance.ReportManager.PushTransform(sheetMapping.MapSheetName))
                            FinalizeDashboardSheet(sheetMapping.Sheet);
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the template rows of each top-level row replicator while prefetch mode is on,
        /// so functions evaluated there can queue their queries ahead of replication. Failures are
        /// logged and recorded but not rethrown. The finally block always turns prefetch mode off,
        /// and local data sources are reopened afterwards.
        /// </summary>
        private static void PrefetchReplicatedData(ReportModel report)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(PrefetchReplicatedData)))
            {
                // step 1 organize replicator model top-level declarations by report sheet name
                // loop over the report model's sheets and find top-level row replicators
                // flatten the hierarchical replicator into a list of top-level replicators
                // save the list in a replicatorShettes dictionary, sheet name -> List of top-level replicators
                var replicatorSheets = new Dictionary<string, List<ReplicatorModel>>(StringComparer.CurrentCultureIgnoreCase);
                foreach(SheetModel sheet in report.Sheets)
                {
                    if (sheet.RowReplicators != null && sheet.RowReplicators.Count > 0)
                    {
                        // The sheet's own list is copied, so removing child replicators leaves the
                        // model unchanged.
                        List<ReplicatorModel> topReplicators = new List<ReplicatorModel>(sheet.RowReplicators);

                        RemoveChildReplicators(topReplicators);
                        
                        replicatorSheets[sheet.Name] = topReplicators;
                        LogBuilder.WriteMessage(LogLevel.All, $"Found {topReplicators.Count} top-level row replicators in sheet {sheet.Name}");
                    }
                }
                
                // if no top-level row replicator declarations were found, the work is complete
                if (replicatorSheets.Count == 0)
                {
                    LogBuilder.WriteMessage(LogLevel.All, "No row replicators found for prefetching");
                    return;
                }

                // step 2 loop over the replicator sheets and apply prefetch query
                LogBuilder.WriteMessage(LogLevel.All, "Beginning prefetch of replicated data");
                try
                {
                    ExcelNamedRangeCollection names = ExecutionContext.Instance.ExcelPackage.Workbook.Names;
                    // The flags are set inside the try, so the finally resets them even when
                    // building the converter or reading tags throws.
                    ShouldPreFetchQueryData = true;
                    PrefetchQueryConverter = new PrefetchQueryConverter(replicatorSheets, names);
                    ReportContainsCacheTablesTag = ExecutionContext.Instance.ExcelPackage.Workbook.ContainsTag("CacheTables");
                    ReportContainsDisableCacheTablesTag = ExecutionContext.Instance.ExcelPackage.Workbook.ContainsTag("DisableCacheTables");
                    foreach (ReportManager.SheetMapping sheetMapping in ExecutionContext.Instance.ReportManager.SheetMappings)
                    {
                        using (ExecutionContext.Instance.ReportManager.PushTransform(sheetMapping.MapSheetName))
                        {
                            // The expanded sheet name is used for the worksheet and summary, while
                            // the replicator dictionary is looked up by the template name.
                            string mapSheetName = ExecutionContext.Instance.ReportManager.TransformName(sheetMapping.Sheet.Name);
                            ExcelWorksheet sheet = ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[mapSheetName];

                            // if replicators were found in theis sheet, execute them
                            if (replicatorSheets.TryGetValue(sheetMapping.Sheet.Name, out List<ReplicatorModel> replicatorDeclarations))
                            {
                                // loop over the sheet level row replicators
                                foreach(ReplicatorModel replicator in replicatorDeclarations)
                                {
                                    // prefetch the data for the replicator
                                    int replicatorStartRow = ExecutionContext.Instance.SheetSummaries[mapSheetName].MapRow(replicator.Row);
                                    // An empty sheet has no Dimension, so the range then spans
                                    // column 1 only.
                                    int lastColumn = sheet.Dimension?.End.Column ?? 1;
                                    ExcelAddress replicatorStart = new ExcelAddress(replicatorStartRow, 1, replicatorStartRow, lastColumn);
                                    ExcelAddress replicatorEnd = new ExcelAddress(replicatorStartRow + replicator.Region - 1, 1, replicatorStartRow + replicator.Region - 1, lastColumn);
                                    // With Row mapped to 5, Region 3 and 10 used columns, the two
                                    // addresses are A5:J5 and A7:J7, so the calculated rows are 5
                                    // through 7.
                                    ExcelRange readRange = sheet.Cells[replicatorStart.Address + ":" + replicatorEnd.Address];
                                    LogBuilder.WriteMessage(LogLevel.All, "Prefetching data for row replicator at " + mapSheetName + "!" + replicatorStart.Address + ":" + replicatorEnd.Address);
                                    readRange.CalculateUtil(new ExcelCalculationOption() { AllowCirculareReferences = true }, false);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Prefetch errors are swallowed; the report continues and functions then run
                    // their queries normally.
                    LogBuilder.WriteException(ex);
                    ExecutionContext.Instance.TelemetryManager.RecordException("Failed to prefetch replicated data: " + ex.Message, ExecutionContext.Instance.TelemetryManager.RunId, ex is BelroTiaException);
                }
                finally
                {
                    // stop prefetching in report engine post processing
                    ShouldPreFetchQueryData = false;
                    ReportContainsCacheTablesTag = false;
                    ReportContainsDisableCacheTablesTag = false;
                    PrefetchQueryConverter = null;
                }

                // make sure local sources are open for normal processing
                ExecutionContext.Instance.OpenLocalDataSources();
            }
        }

        /// <summary>
        /// Removes from the list every replicator that appears as a direct child of another entry,
        /// leaving the top-level ones. Removal shifts later items down while the loop re-reads
        /// Count. For [B, A] with B a child of A: index 0 keeps B, index 1 finds A and removes B,
        /// the list becomes [A] and the loop ends.
        /// </summary>
        private static void RemoveChildReplicators(List<ReplicatorModel> replicators)
        {
            for (int index = 0; index < replicators.Count; index++)
            {
                ReplicatorModel replicator = replicators[index];

                // If the replicator has child replicators, remove them from the parent list
                if (replicator.ChildReplicators?.Count > 0)
                {
                    foreach (ReplicatorModel childReplicator in replicator.ChildReplicators)
                    {
                        replicators.Remove(childReplicator);

                        // check if childReplicator has child replicators
                        if (childReplicator.ChildReplicators != null && childReplicator.ChildReplicators.Count > 0)
                        {
                            RemoveChildReplicators(new List<ReplicatorModel>(childReplicator.ChildReplicators));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the data source, asks PrefetchQueryConverter for queries for the cell being
        /// calculated, and prefetches each query with the function's company or the source's
        /// default company. It does nothing unless ShouldPrefetchFunction allows it, and it does
        /// nothing for unknown data sources. Errors are logged and swallowed.
        /// </summary>
        public static void PrefetchFunctionQuery(JetFunction function, ParsingContext context)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(PrefetchFunctionQuery)))
            {
                if (function == null)
                {
                    throw new ArgumentNullException(nameof(function));
                }

                if (context == null)
                {
                    throw new ArgumentNullException(nameof(context));
                }

                if (ShouldPrefetchFunction(function))
                {
                    // An empty data source name falls back to the context default; the same
                    // fallback is used for the prefetch decision.
                    string dataSourceName = string.IsNullOrEmpty(function.DataSourceName) ? ExecutionContext.Instance.DefaultDataSourceName : function.DataSourceName;
                    try
                    {
                        if (ExecutionContext.Instance.DataSources.TryGetValue(dataSourceName, out DataSourceInfo dataSourceInfo))
                        {
                            // The cell comes from the parsing context, so this is the cell
                            // currently being calculated.
                            ExcelWorksheet worksheet = context.CurrentWorksheet;
                            int row = context.CurrentCell.Row;
                            int col = context.CurrentCell.Column;
                            ExcelRange cell = worksheet.Cells[row, col];

                            LogBuilder.WriteMessage(LogLevel.All, "Prefetching query for function in " + worksheet.Name + "!" + cell.Address + ", table: " + function.QueryInfo.Table);
                            IJetRange excelRangeWrapper = new ExcelRangeJetWrapper(cell);
                            // No queries are sent when no converter exists or it declines the
                            // function.
                            if (PrefetchQueryConverter != null && PrefetchQueryConverter.TryConvert(function, excelRangeWrapper, out IQuery[] preFetchQueries))
                            {
                                foreach (IQuery query in preFetchQueries)
                                {
                                    // An empty company name falls back to the data source's
                                    // default company for each query.
                                    string companyName = string.IsNullOrEmpty(function.CompanyName) ? dataSourceInfo.DefaultCompany.Value : function.CompanyName;
                                    LogBuilder.WriteMessage(LogLevel.All, "Prefetching query for table: " + ((ITableQuery)query).Table + ", company: " + companyName);
                                    ExecutionContext.Instance.OpenDataSource(dataSourceName).PrefetchQuery(query, companyName);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogBuilder.WriteException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Decides in priority order: prefetch off or a GpGLFunction gives false; then the
        /// function's own CacheTables value; then the DisableCacheTables tag gives false; then the
        /// CacheTables tag gives true; then true only for a NAV/Business Central web services
        /// source. For example, a function with CacheTables false stays false even when the
        /// workbook has the CacheTables tag.
        /// </summary>
        private static bool ShouldPrefetchFunction(JetFunction function)
        {
            // if we are currently prefetching things go ahead and enable caching, we are
            // guaranteed to be the first call in the process so this will make the query
            // cachable.  .
            if (!ShouldPreFetchQueryData || function is GpGLFunction)
            {
                return false;
            }

            if(function.QueryInfo.CacheTables.HasValue)
            {
                // if cacheTables is a property on the function we use it to determine if we should cache the
                return function.QueryInfo.CacheTables.Value;
            }

            if(ReportContainsDisableCacheTablesTag)
            {
                // If we have a DisableCacheTables tag present in the workbook we don't want tables cached unless they specified it as a part of the function's call
                return false;
            }

            if (ReportContainsCacheTablesTag)
            {
                // if we have a CacheTables tag present in the workbook we want all tables cached
                return true;
            }

            if (FunctionDataSourceIsNavBusinessCentralWebServices(function))
            {
                // if we're not sure about the caching state yet, but we're going to talk to the navision data source we turn it on :)
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the default source when the function names none. Any lookup exception, such as an
        /// unknown name, gives false, as does a null entry.
        /// </summary>
        private static bool FunctionDataSourceIsNavBusinessCentralWebServices(JetFunction function)
        {
            string dataSourceName = function.DataSourceName;

            if(string.IsNullOrEmpty(dataSourceName))
            {
                dataSourceName = ExecutionContext.Instance.DefaultDataSourceName;
            }

            try
            {
                var dataSourceInfo = ExecutionContext.Instance.DataSources[dataSourceName];
                return dataSourceInfo != null && dataSourceInfo.IsNavBusinessCentralWebServicesDataSource;
            }
            catch
            {
                // This is not a valid data source, we will end up making the query again, but the service will throw an exception anyway.
                return false;
            }
        }



        #region Finalization

        /// <summary>
        /// Only dashboard sheets do anything here. The Formulas tag in A1 lists shadow sheets:
        /// formulas from INVARIANT ones are written back into this sheet at the same addresses, and
        /// then every listed sheet is deleted from the workbook.
        /// </summary>
        private static void FinalizeDashboardSheet(SheetModel sheetModel)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(FinalizeDashboardSheet), nameof(sheetModel), sheetModel.Name))
            {
                string mapSheetName = ExecutionContext.Instance.ReportManager.TransformName(sheetModel.Name);
                ExcelWorksheet worksheet = ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[mapSheetName];

                if (sheetModel.IsDashboardMode)
                {
                    foreach (string shadowSheetName in JetTags.GetTagValues(worksheet.Cells[1, 1].Value.ExtractString(), "Formulas"))
                    {
                        // Empty entries in the tag list are skipped, so a trailing comma deletes
                        // nothing.
                        if (!string.IsNullOrEmpty(shadowSheetName))
                        {
                            if (shadowSheetName.StartsWith("INVARIANT"))
                            {
                                // Restore formulas if this is an invariant sheet
                                foreach (ExcelRangeBase cell in ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[shadowSheetName].Cells)
                                {
                                    string value = cell.Value.ExtractString();
                                    // Only texts starting with "=" are restored as formulas; plain
                                    // values in the shadow sheet are ignored.
                                    if (value.StartsWith("="))
                                    {
                                        worksheet.Cells[cell.Address].SetFormulaUtility(value, false);
                                    }
                                }
                            }

                            // Delete tagged shadow sheet from workbook
                            ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets.Delete(shadowSheetName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-sheet finishing order: hide tags, calculation, report-mode shadow and value
        /// overwrite, conditional formatting, fit tags, hiding, grouping, lock tags. Hide tags run
        /// before calculation, and formatting addresses are remapped after the REPORT sheet exists.
        /// </summary>
        private static void PostProcessSheet(SheetModel sheetModel)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(PostProcessSheet), nameof(sheetModel), sheetModel.Name))
            {
                string mapSheetName = ExecutionContext.Instance.ReportManager.TransformName(sheetModel.Name);
                // Marks this expanded sheet's summary as finished before anything is calculated.
                ExecutionContext.Instance.SheetSummaries[mapSheetName].ExpansionsComplete = true;
                ExcelWorksheet worksheet = ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[mapSheetName];

                using (LogBuilder.BeginActivity(LogLevel.All, "Calculating"))
                {
                    // Process hide tags before we do the calculation so we don't accidentally change out results after calcualtion is complete
                    TagManager.ProcessHideTags(worksheet, sheetModel);

                    worksheet.CalculateUtil(new ExcelCalculationOption() { AllowCirculareReferences = true });
                }

                // Only process the remaining logic if we're not in dashboard mode
                if (!sheetModel.IsDashboardMode && sheetModel.ContainsJetFunctions)
                {
                    CreateReportModeShadowSheet(worksheet);

                    OverwriteJetFunctions(worksheet);
                }

                // Update any conditional formatting rules to run after the report mode sheets are created.
                UpdateConditionalFormattingRules(worksheet);

                TagManager.ProcessFitTags(worksheet, sheetModel);

                // Hide the sheet if appropriate
                if (sheetModel.IsHidden || WorksheetIsConditionallyHidden(sheetModel, worksheet))
                {
                    worksheet.Hidden = eWorkSheetHidden.Hidden;
                }

                CollapseGroups(worksheet);

                TagManager.ProcessLockTags(worksheet);
            }
        }

        /// <summary>
        /// Each recorded (row, column) pair for this sheet name has its computed value assigned
        /// back onto itself, fixing the calculated result in the cell. Sheets with no entry are
        /// left unchanged.
        /// </summary>
        private static void OverwriteJetFunctions(ExcelWorksheet worksheet)
        {
            if (ExecutionContext.Instance.JetFunctions.TryGetValue(worksheet.Name, out ISet<Tuple<int, int>> cells))
            {
                foreach (Tuple<int, int> cell in cells)
                {
                    int row = cell.Item1;
                    int column = cell.Item2;
                    var range = (ExcelRange)worksheet.Cells[row, column];
                    range.Value = range.Value;
                }
            }
        }

        /// <summary>
        /// Does nothing without image bytes. The picture is anchored at the top-left of its 1-based
        /// cell and named "AutoPicture:row:col". Its size defaults to the image's pixel size, and a
        /// width or height that parses to zero or more overrides it, truncated toward zero: a Width
        /// of 120.7 gives 120.
        /// </summary>
        private static void InsertPicture(Tuple<string, int, int> address, PictureInfo pictureInfo)
        {
            if (pictureInfo?.Bytes != null)
            {
                string sheetName = address.Item1;
                int row = address.Item2;
                int col = address.Item3;

                ExcelWorksheet worksheet = ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[sheetName];

                using (MemoryStream byteStream = new MemoryStream(pictureInfo.Bytes))
                {
                    using (Image img = Image.FromStream(byteStream))
                    {
                        ExcelPicture pic = worksheet.Drawings.AddPicture("AutoPicture" + ":" + row + ":" + col, img);
                        pic.EditAs = eEditAs.OneCell;

                        // SetPosition takes zero-based indices, so row 3 and column 2 place the
                        // picture at the top-left corner of B3.
                        pic.SetPosition(row - 1, 0, col - 1, 0);

                        var defaultWidth = img.Width;
                        var defaultHeight = img.Height;

                        // Check provided Width 
                        if (EPPlusUtility.TryParseObjectToDecimal(pictureInfo.Width, out double width) && width >= 0)
                        {
                            defaultWidth = (int)width;
                        }
                        // Check provided Height
                        if (EPPlusUtility.TryParseObjectToDecimal(pictureInfo.Height, out double height) && height >= 0)
                        {
                            defaultHeight = (int)height;
                        }

                        pic.SetSize(defaultWidth, defaultHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a very hidden REPORT sheet holding this sheet's formulas as text, with commas in
        /// the name replaced and the name made unique. It tags that sheet FormulasOnly and puts its
        /// name first in the Formulas list in this sheet's A1: "Formulas=X" becomes
        /// "Formulas=REPORT Sheet1,X". If A1 holds no "Formulas=", the list is left unchanged.
        /// </summary>
        private static void CreateReportModeShadowSheet(ExcelWorksheet currentWorksheet)
        {
            using (LogBuilder.BeginActivity(LogLevel.All, nameof(CreateReportModeShadowSheet)))
            {
                // Create REPORT shadow sheet
                string reportSheetName = "REPORT" + " " + currentWorksheet.Name.Replace(",", "_");
                // Ensure sheet name is unique and does NOT conditionally map for dependant sheet
                reportSheetName = ExecutionContext.Instance.GetSheetName(reportSheetName);
                ExcelWorksheet reportWorksheet = ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets.Add(reportSheetName);

                // If the sheet contains any Jet functions we need to copy over all formulas to ensure is is consistent and accurate
                ExcelPackageExtensions.TryGetJetLinkId(ExecutionContext.Instance.ExcelPackage, out int excelAddinId);
                CopyFormulasToShadowSheet(System.Convert.ToString(excelAddinId), currentWorksheet, reportWorksheet);

                // Tag sheet as containing formulas only (to be removed during finalization logic)
                reportWorksheet.Hidden = eWorkSheetHidden.VeryHidden;
                ExcelRange reportFormulaTagCell = (ExcelRange)reportWorksheet.Cells[1, 1];
                reportFormulaTagCell.Value = JetTags.AddTag(reportFormulaTagCell.Value.ExtractString(), "FormulasOnly", false);

                ExcelRange indexFormulaTagCell = (ExcelRange)currentWorksheet.Cells[1, 1];
                indexFormulaTagCell.Value = indexFormulaTagCell.Value.ExtractString().Replace("Formulas" + "=", "Formulas" + "=" + reportWorksheet.Name + ",");
            }
        }

        /// <summary>
        /// Walks the used rows, then the used columns, tracking the previous outline level. A row
        /// or column whose level drops below that level is marked collapsed, and every one with a
        /// level above zero is hidden. For row levels 0,1,1,0, rows 2 and 3 are hidden and row 4 is
        /// collapsed. An empty sheet returns at once.
        /// </summary>
        private static void CollapseGroups(ExcelWorksheet currentWorksheet)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(CollapseGroups)))
            {
                if (currentWorksheet.Dimension == null)
                {
                    return;
                }

                ExcelCellAddress start = currentWorksheet.Dimension.Start;
                ExcelCellAddress end = currentWorksheet.Dimension.End;
                int outlineLevel = 0;
                for (int index = start.Row; index < end.Row + 1; index++)
                {
                    ExcelRow r = currentWorksheet.Row(index);
                    if (r.OutlineLevel > outlineLevel)
                    {
                        outlineLevel = r.OutlineLevel;
                    }
                    else if (r.OutlineLevel < outlineLevel)
                    {
                        r.Collapsed = true;
                        outlineLevel = r.OutlineLevel;
                    }
                    // Make sure the rows are all hidden.  This is a cleanup of replicators in which they are nested.  After they are inserted
                    // they do not get properly reindexed so they stick around.  This causes the rows to collapse.  We are managing our own
                    // rows and do not care about replicator state, so this makes files a LOT saner.
                    if (r.OutlineLevel > 0)
                    {
                        r.Hidden = true;
                    }
                }

                outlineLevel = 0;
                for (int ColIndex = start.Column; ColIndex < end.Column +1; ColIndex++)
                {
                    ExcelColumn c = currentWorksheet.Column(ColIndex);
                    if (c.OutlineLevel > outlineLevel)
                    {
                        outlineLevel = c.OutlineLevel;
                    }
                    else if (c.OutlineLevel < outlineLevel)
                    {
                        c.Collapsed = true;
                        outlineLevel = c.OutlineLevel;
                    }
                    if (c.OutlineLevel > 0)
                    {
                        c.Hidden = true;
                    }
                }
            }
        }

        /// <summary>
        /// Remaps conditional formatting target ranges and formula references from template
        /// positions to their expanded positions. X14 formulas are transformed once, before their
        /// addresses are remapped.
        /// </summary>
        private static void UpdateConditionalFormattingRules(ExcelWorksheet worksheet)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(UpdateConditionalFormattingRules)))
            {
                // Standard rules are remapped first. X14 rules are kept in separate XML and are
                // handled next through the project's own collection.
                foreach (IExcelConditionalFormattingRule rule in worksheet.ConditionalFormatting)
                {
                    rule.Address = MapConditionalFormattingTargetAddress(rule.Address.Address, worksheet.Name);
                }

                // The worksheet's namespace manager is read by reflection because the X14
                // collection needs it to query the sheet XML.
                XmlNamespaceManager namespaceManager = (XmlNamespaceManager)EPPlusUtility.GetProperty(worksheet.GetType(), worksheet, "NameSpaceManager");
                PririNor.EPPlus.X14ConditionalFormattingCollection x14Collection = new PririNor.EPPlus.X14ConditionalFormattingCollection(worksheet, namespaceManager);
                x14Collection.TransformFormulaReferences(val => UpdateConditionalFormattingFormulaReferences(worksheet.Name, val));

                foreach (PririNor.EPPlus.X14CondtionalFormattingRule rule in x14Collection.X14Rules)
                {
                    rule.Address = MapConditionalFormattingTargetAddress(rule.Address, worksheet.Name).Address;
                }
            }
        }

        /// <summary>
        /// Splits a comma-separated target list, maps each area through the sheet summary (one area
        /// may become several), and joins the results with commas. For "A1:B2,D4", each part is
        /// mapped on its own and the parts are recombined in order.
        /// </summary>
        private static ExcelAddress MapConditionalFormattingTargetAddress(string oldAddress, string sheetName)
        {
            var addressList = new List<ExcelAddress>();
            foreach (string address in oldAddress.Split(','))
            {
                ExcelAddress oldExcelAddress = new ExcelAddress(address);
                addressList.AddRange(ExecutionContext.Instance.SheetSummaries[sheetName].MapRange(oldExcelAddress));
            }

            ExcelAddress newExcelAddress = new ExcelAddress(addressList.Select(t => t.Address).Join(","));
            LogBuilder.WriteMessage(LogLevel.All, "Mapping: " + oldAddress + " --> " + newExcelAddress.Address);

            return newExcelAddress;
        }

        /// <summary>
        /// Tokenizes the formula with an EPPlus parser created by reflection. Address tokens that
        /// have no sheet or name this sheet are rebuilt from mapped coordinates, and every other
        /// token is copied verbatim. For example, if row 5 maps to row 8, a reference to row 5 on
        /// this sheet is rewritten to row 8 with the same absolute flags.
        /// </summary>
        private static string UpdateConditionalFormattingFormulaReferences(string sheetName, string formula)
        {
            object provider = EPPlusUtility.CreateInstance("OfficeOpenXml.FormulaParsing.EpplusExcelDataProvider", ExecutionContext.Instance.ExcelPackage);
            FormulaParser formulaParser = (FormulaParser)EPPlusUtility.CreateInstance("OfficeOpenXml.FormulaParsing.FormulaParser", provider);
            var builder = new System.Text.StringBuilder();

            foreach (Token token in EPPlusUtility.GetTokens(formulaParser, formula, sheetName))
            {
                if ((long)EPPlusUtility.GetTokenType(token) == (long)TokenType.ExcelAddress && ExcelReference.ParseString(token.Value, out string oldAddressSheetRef, out Location oldAddressLocation, out AddressMode addressMode, out AddressMode addressMode2))
                {
                    // References to other sheets are copied unchanged, because only this sheet's
                    // summary is applied.
                    if (string.IsNullOrEmpty(oldAddressSheetRef) || oldAddressSheetRef.IsEquivalentTo(sheetName))
                    {
                        builder.Append(UpdateConditionalFormattingFormulaReference(sheetName, oldAddressLocation.Start, addressMode));
                        // A single-cell reference has End equal to Start, so no ":" part is
                        // written.
                        if (oldAddressLocation.End != oldAddressLocation.Start)
                        {
                            builder.Append(":");
                            builder.Append(UpdateConditionalFormattingFormulaReference(sheetName, oldAddressLocation.End, addressMode2));
                        }
                        continue;
                    }
                }

                builder.Append(token.Value);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Point.X is the column and Point.Y the row. The $ flags are kept from the address mode:
        /// Absolute fixes both, RowAbsolute only the row, ColumnAbsolute only the column.
        /// </summary>
        private static string UpdateConditionalFormattingFormulaReference(string sheetName, Point point, AddressMode addressMode)
        {
            bool fixedRow = addressMode == AddressMode.Absolute || addressMode == AddressMode.RowAbsolute;
            bool fixedCol = addressMode == AddressMode.Absolute || addressMode == AddressMode.ColumnAbsolute;
            int row = ExecutionContext.Instance.SheetSummaries[sheetName].MapRow(point.Y);
            int col = ExecutionContext.Instance.SheetSummaries[sheetName].MapColumn(point.X);
            return ExcelReference.GetString(string.Empty, row, col, fixedRow, fixedCol);
        }

        /// <summary>
        /// Only sheets with conditional row or column hiding are checked. They count as hidden when
        /// B2 holds a tag equal to HideSheet, and an empty B2 means visible.
        /// </summary>
        private static bool WorksheetIsConditionallyHidden(SheetModel sheetModel, ExcelWorksheet worksheet)
        {
            if (sheetModel.ConditionalHideColumns || sheetModel.ConditionalHideRows)
            {
                string hideTag = worksheet.Cells[2, 2].Value.ExtractString();
                return !string.IsNullOrEmpty(hideTag) && JetTags.AreEqual(hideTag, "HideSheet");
            }

            return false;
        }

        #endregion Finalization

        #region Expansions

        /// <summary>
        /// Every template sheet gets a SheetSummary. Unreplicated and dashboard sheets map to
        /// themselves. Replicated sheets are expanded, and each resulting sheet name gets a mapping
        /// and a summary if it has none yet. All later phases depend on these mappings.
        /// </summary>
        private static void ExpandSheetReplicators(ReportModel report)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(ExpandSheetReplicators)))
            {
                foreach (SheetModel sheet in report.Sheets)
                {
                    ExecutionContext.Instance.SheetSummaries.Add(sheet.Name, new SheetSummary());

                    if (sheet.SheetReplicator == null || sheet.IsDashboardMode)
                    {
                        ExecutionContext.Instance.ReportManager.AddSheetMapping(sheet.Name, sheet.Name);
                    }
                    else
                    {
                        SheetReplicationManager replicationManager = new SheetReplicationManager(ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[sheet.Name]);
                        foreach (string expansionSheetName in replicationManager.ExpandReplicator(sheet.SheetReplicator))
                        {
                            if (!ExecutionContext.Instance.SheetSummaries.ContainsKey(expansionSheetName))
                            {
                                ExecutionContext.Instance.SheetSummaries.Add(expansionSheetName, new SheetSummary());
                            }

                            // The mapping key is the replicator's SheetName, not sheet.Name.
                            ExecutionContext.Instance.ReportManager.AddSheetMapping(sheet.SheetReplicator.SheetName, expansionSheetName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skips dashboard sheets. Only the column is mapped; the template row is passed as is,
        /// because row replicators have not yet run.
        /// </summary>
        private static void ExpandColumnReplicators(SheetModel sheetModel)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(ExpandColumnReplicators), nameof(sheetModel), sheetModel.Name))
            {
                if (!sheetModel.IsDashboardMode)
                {
                    string mapSheetName = ExecutionContext.Instance.ReportManager.TransformName(sheetModel.Name);
                    ColumnReplicationManager columnReplicator = new ColumnReplicationManager(ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[mapSheetName]);
                    foreach (ReplicatorModel replicator in sheetModel.ColumnReplicators)
                    {
                        // Each replicator's column is mapped right before it expands, so earlier
                        // expansions on the same sheet are taken into account.
                        int column = ExecutionContext.Instance.SheetSummaries[mapSheetName].MapColumn(replicator.Column);
                        columnReplicator.ExpandReplicator(replicator, replicator.Row, column);
                    }
                }
            }
        }

        /// <summary>
        /// Skips dashboard sheets and maps both row and column for each replicator just before
        /// expanding it.
        /// </summary>
        private static void ExpandRowReplicators(SheetModel sheetModel)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(ExpandRowReplicators), nameof(sheetModel), sheetModel.Name))
            {
                if (!sheetModel.IsDashboardMode)
                {
                    string mapSheetName = ExecutionContext.Instance.ReportManager.TransformName(sheetModel.Name);
                    RowReplicationManager rowReplicator = new RowReplicationManager(ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[mapSheetName]);
                    foreach (ReplicatorModel replicator in sheetModel.RowReplicators)
                    {
                        int column = ExecutionContext.Instance.SheetSummaries[mapSheetName].MapColumn(replicator.Column);
                        int row = ExecutionContext.Instance.SheetSummaries[mapSheetName].MapRow(replicator.Row);
                        rowReplicator.ExpandReplicator(replicator, row, column);
                    }
                }
            }
        }

        /// <summary>
        /// Skips dashboard sheets and expands each table cell at its mapped position after all
        /// replicators have run.
        /// </summary>
        private static void ExpandTableCells(SheetModel sheetModel)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportEngine), nameof(ExpandTableCells), nameof(sheetModel), sheetModel.Name))
            {
                if (!sheetModel.IsDashboardMode)
                {
                    string mapSheetName = ExecutionContext.Instance.ReportManager.TransformName(sheetModel.Name);
                    TableExpansionManager tableExpansionManager = new TableExpansionManager(ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[mapSheetName]);
                    foreach (FunctionModel function in sheetModel.TableCells)
                    {
                        int column = ExecutionContext.Instance.SheetSummaries[mapSheetName].MapColumn(function.Column);
                        int row = ExecutionContext.Instance.SheetSummaries[mapSheetName].MapRow(function.Row);
                        tableExpansionManager.ExpandTableCell(function, row, column);
                    }
                }
            }
        }

        #endregion Expansions

        /// <summary>
        /// If every sheet is hidden or very hidden, the first sheet is made visible, so the final
        /// First always finds a match. Cell B2 of the first visible sheet is then selected. A
        /// workbook with no sheets throws here, which Run reports as Error.
        /// </summary>
        private static void SelectActiveWorksheet()
        {
            ExcelWorksheets worksheets = ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets;

            // Make sure at least one sheet is visible
            if (worksheets.All(worksheet => worksheet.Hidden != eWorkSheetHidden.Visible))
            {
                worksheets.First().Hidden = eWorkSheetHidden.Visible;
            }

            worksheets.First(worksheet => worksheet.Hidden == eWorkSheetHidden.Visible).Select(new ExcelAddress(2, 2, 2, 2), true);
        }

        #region Shadow Sheets

        /// <summary>
        /// For each sheet with Jet functions, adds a very hidden INVARIANT sheet with its formulas
        /// as text and a FormulasOnly tag, plus a LOCAL copy of that sheet. Both names are recorded
        /// in a Formulas tag in the source sheet's A1. For "Sales, East" the names start as
        /// "INVARIANT Sales_ East" and "LOCAL Sales_ East" before GetSheetName makes them unique.
        /// </summary>
        private static void AddShadowSheets(ExcelPackage excelPackage, ReportModel report)
        {
            ExcelPackageExtensions.TryGetJetLinkId(excelPackage, out int excelAddinId);
            foreach (string sheetName in report.Sheets.Where(s => s.ContainsJetFunctions).Select(sheetModel => sheetModel.Name))
            {
                // Create INVARIANT shadow sheet
                string invariantSheetName = "INVARIANT" + " " + sheetName.Replace(",", "_");

                // Ensure sheet name is unique and does NOT conditionally map for dependant sheet
                invariantSheetName = ExecutionContext.Instance.GetSheetName(invariantSheetName);

                ExcelWorksheet invariantSheet = excelPackage.Workbook.Worksheets.Add(invariantSheetName);
                invariantSheet.Hidden = eWorkSheetHidden.VeryHidden;
                ExcelWorksheet activeSheet = excelPackage.Workbook.Worksheets[sheetName];

                CopyFormulasToShadowSheet(Convert.ToString(excelAddinId), activeSheet, invariantSheet);

                // Ensure the invariant sheet will be conditionally hidden with its parent sheet
                ExcelRange invariantFormulaTagCell = (ExcelRange)invariantSheet.Cells[1, 1];
                invariantFormulaTagCell.Value = JetTags.AddTag(invariantFormulaTagCell.Value.ExtractString(), "FormulasOnly", false);

                // Create LOCAL shadow sheet
                string localSheetName = ExecutionContext.Instance.GetSheetName("LOCAL" + " " + sheetName.Replace(",", "_"));
                // Created as a copy of the invariant sheet, so it starts with the same text
                // formulas and FormulasOnly tag; it must be added after that tag is written.
                ExcelWorksheet localSheet = excelPackage.Workbook.Worksheets.Add(localSheetName, invariantSheet);
                localSheet.Hidden = eWorkSheetHidden.VeryHidden;

                ExcelRange localFormulaTagCell = (ExcelRange)activeSheet.Cells[1, 1];
                localFormulaTagCell.Value = JetTags.AddTag(localFormulaTagCell.GetValue<string>(), "Formulas", false, invariantSheetName, localSheetName);
            }
        }

        /// <summary>
        /// Copies every cell in the source sheet's Cells into the same address on the target with a
        /// quote prefix. Plain values are copied as they are. A formula is stored as the string "="
        /// plus its text, with any "[id]!" workbook prefix and every "_xll." removed, so with id 3
        /// the formula "[3]!_xll.GL(1)" becomes "=GL(1)".
        /// </summary>
        private static void CopyFormulasToShadowSheet(string excelAddinId, ExcelWorksheet sheet, ExcelWorksheet formulaSheet)
        {
            foreach (ExcelRangeBase cell in sheet.Cells)
            {
                ExcelRange newCell = formulaSheet.Cells[cell.Address];
                newCell.Style.QuotePrefix = true;
                if (string.IsNullOrEmpty(cell.Formula))
                {
                    newCell.Value = cell.Value;
                }
                else
                {
                    var cleanedFormula = cell.Formula;
                    if (!string.IsNullOrEmpty(excelAddinId))
                    {
                        cleanedFormula = cleanedFormula.Replace("[" + excelAddinId + "]!", string.Empty);
                    }

                    cleanedFormula = cleanedFormula.Replace(XllFunctionPrefix, string.Empty);
                    newCell.Value = "=" + cleanedFormula;
                }
            }
        }

        #endregion Shadow Sheets

        /// <summary>
        /// Returns the cell from the first sheet in model order whose selected field is set; any
        /// later sheets with such cells are not reported.
        /// </summary>
        private static bool ContainsInvalidNestedReplicatorRegionCell(ReportModel reportModel, Func<SheetModel, CellModel> regionField, out CellModel invalidCell)
        {
            invalidCell = null;
            var sheet = reportModel.Sheets.Find(s => regionField.Invoke(s) != null);
            if (sheet != null)
            {
                invalidCell = regionField.Invoke(sheet);
            }
            return invalidCell != null;
        }

        /// <summary>
        /// Writes the message into the mapped cell of every expanded copy of the cell's sheet and
        /// returns an exception carrying the first message. With no matching mapping, no cell is
        /// written and the message is null.
        /// </summary>
        private static BelroTiaException GetInvalidNestedReplicatorRegionCellException(CellModel cell)
        {
            var sheetMappings = ExecutionContext.Instance.ReportManager.SheetMappings.Where(s => s.Sheet.Name == cell.SheetName);
            string message = null;
            foreach (var sheetMapping in sheetMappings)
            {
                var newSheetName = sheetMapping.MapSheetName.Invoke(cell.SheetName);
                var row = ExecutionContext.Instance.SheetSummaries[newSheetName].MapRow(cell.Row);
                var col = ExecutionContext.Instance.SheetSummaries[newSheetName].MapColumn(cell.Column);

                string msg = string.Format(StringResources.InvalidNestedReplicatorMessage, newSheetName, new ExcelAddress(row, col, row, col).Address);
                if (message == null)
                {
                    message = msg;
                }
                ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets[newSheetName].Cells[row, col].WriteError(msg);
            }

            return new BelroTiaException(message);
        }
    }
}
