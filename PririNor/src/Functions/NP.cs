using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using OfficeOpenXml.Table.PivotTable;
using Telrirex.Data;
using Telrirex.Data.Shared.Nav;
using Telrirex.DynamicWebServices;
using Telrirex.Functions;
using PririNor.EPPlus;
using PririNor.Engine;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Functions
{
    internal class NP : FunctionBase
    {
        public const string NPFormat = "[{0}]!NP";

        private NL myNL;

        /// <summary>
        /// NL is created on first use, and one instance serves all caption requests of this NP.
        /// </summary>
        private NL NL
        {
            get
            {
                if (myNL == null)
                    myNL = new NL();
                return myNL;
            }
        }

        protected override CompileResult ExecuteJetFunction(IList<FunctionArgument> arguments, ParsingContext context)
        {
            // More than 23 arguments always yields #VALUE!.
            if (arguments.Count() > 23)
                return new CompileResult(eErrorType.Value);

            // align the indexes of function arguments with what the argument numbers are in the report xml
            FunctionContext functionContext = new FunctionContext(-1, context, arguments);

            // need to get the FunctionArgument.Value before column, and row settings are set
            var translatedArguments = arguments.Select(a => a.Value).ToArray();

            string ?what = NPFunction.GetWhatValue(translatedArguments);
            bool?evaluateFilterArgs = NPFunction.ShouldEvaluateFilterArgs(what, translatedArguments);


            // When ShouldEvaluateFilterArgs gives null, filter arguments are not evaluated.
            object[] convertedArguments = ConvertArguments(arguments, functionContext.Worksheet, evaluateFilterArgs ?? false, false);

            // Captions go to NL with the original arguments, before the cache lookup. They are
            // therefore never cached or prefetched here.
            if (JetTags.AreEqual(what, "Caption"))
            {
                return NL.Execute(arguments, context);
            }



            NPFunction function = new NPFunction(convertedArguments);
            // On a cache hit the whole evaluation branch below is skipped.
            var lastResult = GetCachedResult(function);

            if (lastResult == null)
            {
                 if (function.UtilityInfo.UtilityType == UtilityTypes.Formula)
                {

                    string evalFormula = function.UtilityInfo.EvalFormula;

                    // An empty formula records #VALUE! as the last result and returns before
                    // anything is cached.
                    if (string.IsNullOrEmpty(evalFormula))
                    {
                        ExecutionContext.Instance.LastResult = eErrorType.Value;
                        return new CompileResult(eErrorType.Value);
                    }

                    // This is a workaround for a bug in the xlsx reports.
                    // Where formulas start with an english function while the users environment
                    // is run on another language.
                    evalFormula = ExecutionContext.Instance.ConvertToInvariant(evalFormula);

                    // Create an evaluation worksheet. When a function referenced another cell, you can specify the worksheet from the formula.
                    ExcelWorksheet? evalWorksheet = GetFirstReferencedWorksheetOrDefault(functionContext, evalFormula);

                    // Circular references are allowed. The formula is evaluated relative to this
                    // function's row and column, on the referenced sheet when one is found.
                    lastResult = EPPlusUtility.CalculateUtil(evalWorksheet,
                                                      evalFormula,
                                                      new ExcelCalculationOption{AllowCirculareReferences = true}, functionContext.Row,
                                                      functionContext.Column);
                }
                // Slicers have an extra required property (name), handle these here.
                else if (function.UtilityInfo.UtilityType == UtilityTypes.Slicer)
                {
                    // Slicer results return directly. They skip the cache, LastResult and
                    // PrefetchFunctionQuery.
                    return EvaluateSlicer(function.UtilityInfo);
                }
                else if (function.UtilityInfo.UtilityType == UtilityTypes.Codeunit)
                {
                    lastResult = EvaluateCodeunitFunction(function);
                }
                else if (function.UtilityInfo.UtilityType == UtilityTypes.Unknown)
                {
                    // RDLC expressions are not evaluated here and always produce #VALUE!.
                    ExecutionContext.Instance.LastResult = eErrorType.Value;
                    return new CompileResult(eErrorType.Value);
                }
                else
                {
                    // All other utility types are handled by UtilityEvaluator.
                    lastResult = UtilityEvaluator.Evaluate(function.UtilityInfo);
                }
                // Save the result in the context
                if (lastResult != null)
                {
                    ExecutionContext.Instance.LastResult = lastResult;
                    ExecutionContext.Instance.Cache[function] = lastResult;
                }
            }
            // Prefetch runs on both cache hits and fresh evaluations. It does not run for
            // captions, slicers or early error returns.
            ReportEngine.PrefetchFunctionQuery(function, context);
            // The value handed to the engine is read from ExecutionContext.Instance.LastResult,
            // not from lastResult. ResultFactory's Create method is called through reflection with
            // a null target and a single object argument.
            return (CompileResult) EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new [] { ExecutionContext.Instance.LastResult },new [] { typeof (object) });
        }

        private CompileResult EvaluateSlicer(UtilityInfo utilityInfo)
        {
            // check for the named slicer first
            if (string.IsNullOrEmpty(utilityInfo.SlicerName))
            {
                return new CompileResult(eErrorType.Value);
            }

            // Every worksheet is searched, and the first slicer whose name matches exactly with ==
            // wins. SlicerName is known to be non-empty here.
            var slicer = FindExcelSlicer(ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets, utilityInfo.SlicerName!);
            if (slicer?.SlicerCache == null)
            {
                return new CompileResult(eErrorType.Value);
            }
            string? filter;
            // Tabular data is tried first, and OLAP only when tabular returns false. Either one
            // returning true guarantees filter is non-null.
            if (TryGetTabularDataSourceSelectionFilter(slicer.SlicerCache, out filter) || TryGetOlapDataSourceSelectionFilter(slicer.SlicerCache, out filter))
            {
                return CreateResult(filter!, DataType.String);
            }
            return new CompileResult(eErrorType.Value);
        }

        private ExcelSlicer? FindExcelSlicer(ExcelWorksheets worksheets, string slicerName)
        {
            // find the right slicer: slicer caches are shared between slicers, but the name is unique to the slicer
            foreach (var window in worksheets)
            {
                // A new ExcelSlicers is built for each worksheet on every call.
                var slicers = new ExcelSlicers(window);
                foreach (var slicer in slicers.Slicers)
                {
                    if (slicer.Name == slicerName)
                    {
                        return slicer;
                    }
                }
            }

            return null;
        }

        private bool TryGetOlapDataSourceSelectionFilter(ExcelSlicerCache slicerCache, out string? filter)
        {
            filter = null;

            // Only the first OLAP data source is considered.
            var slicerCacheOlapDataSource = slicerCache.OlapDataSources.FirstOrDefault();
            if (slicerCacheOlapDataSource == null)
            {
                return false;
            }
            var slicerRanges =
                slicerCacheOlapDataSource.SlicerLevels.SelectMany(sl => sl.SlicerRanges);

            var selectionNames = slicerCacheOlapDataSource.Selections.Select(s => s.Name);

            // fetch the items from the range node matching the selection node name
            var displayValues = slicerRanges
                .SelectMany(r => r.Items)
                .Where(i => selectionNames.Contains(i.Name) ||
                            selectionNames.Contains(i.Parents.FirstOrDefault()?.Name ?? string.Empty))
                .Select(n => n.DisplayName);

            if (displayValues.Any())
            {
                filter = BuildFilter(displayValues);
                return true;
            }

            // select all is a special case, where we have to search the ranges node names from the selection node names
            var selectionName = slicerCacheOlapDataSource.Selections.FirstOrDefault()?.Name;
            if (selectionName == null)
            {
                return false;
            }

            var safeRange = slicerRanges.FirstOrDefault(r => r.Items.Any(n => n.Name.StartsWith(selectionName)));
            if (safeRange == null)
            {
                return false;
            }

            filter = BuildFilter(safeRange.Items.Select(i => i.DisplayName));
            return true;
        }

        private bool TryGetTabularDataSourceSelectionFilter(ExcelSlicerCache slicerCache, out string? filter)
        {
            filter = null;

            // the slicer cache target object is refering to the name of the pivot table, find a matching one.
            var pivotTable =
                ExecutionContext.Instance.ExcelPackage.Workbook.Worksheets.SelectMany(w => w.PivotTables)
                    .FirstOrDefault(p => p.Name.IsEquivalentTo(slicerCache.PivotTables.FirstOrDefault()?.PivotTableName ?? string.Empty));
            if (pivotTable == null)
            {
                return false;
            }

            var cachedFields = EPPlusUtility.GetCacheFields(pivotTable);

            var cachedField = cachedFields.FirstOrDefault(cf => cf.Name.IsEquivalentTo(slicerCache.SourceName));
            if (cachedField == null)
            {
                return false;
            }

            // get selected slicer label references to the cache cachedField`s values, query them
            var selectedCacheItems = slicerCache.TabularDataNode.Items.Where(i => i.IsSelected).ToArray();

            // AtomIndex is used as a position in the cache field's shared items.
            filter = BuildFilter(selectedCacheItems.Select(s => cachedField.SharedItems[s.AtomIndex].Value));
            return true;
        }

        private string BuildFilter(IEnumerable<string> filterItems)
        {
            // Each item goes through Quote with a single quote character, and the results are
            // joined with '|'. Two items give one separator, and no items give an empty string.
            return string.Join("|", filterItems.Select(s => s.Quote('\'')));
        }

        private object EvaluateCodeunitFunction(NPFunction function)
        {
            IJetDataSource dataSource = ExecutionContext.Instance.OpenDataSource(function.DataSourceName);
            // A company name on a data source without companies is rejected before any company is
            // opened.
            if (!string.IsNullOrEmpty(function.CompanyName) && !dataSource.Info.SupportsCompanies)
                throw new CompaniesNotSupportedException();
            // OpenCompany runs even when CompanyName is null or empty.
            dataSource.OpenCompany(function.CompanyName);
            // Codeunit calls need a NavDataSourceInfoBase. This is only checked after the company
            // has been opened.
            var navInfo = dataSource.Info as NavDataSourceInfoBase;
            if (navInfo == null)
                throw new NpCodeunitNotSupportedForDataSourceException();
            DynamicNavWebService webService = WebServiceManager.Instance.GetWebService(navInfo, true);
            webService.Open(navInfo.ShouldImpersonate, navInfo.ImpersonationDomain, navInfo.ImpersonationUsername, navInfo.ImpersonationPassword);
            // Only the first entry of Lists is passed, so Lists must hold at least one element.
            return webService.QueryValue(dataSource.CurrentCompany, function.UtilityInfo.Codeunit!, function.UtilityInfo.CodeunitFunction!, function.UtilityInfo.Lists[0]);
        }

        /// <summary>
        /// This returns the first existing worksheet named in the formula, otherwise the function's
        /// own worksheet. It yields null only if that worksheet is null.
        /// </summary>
        private static ExcelWorksheet GetFirstReferencedWorksheetOrDefault(FunctionContext functionContext, string evalFormula)
        {
            // If formula is empty, return the default worksheet
            if (string.IsNullOrEmpty(evalFormula))
                return functionContext.Worksheet;

            // Remove leading equals sign for cleaner parsing
            string cleanFormula = evalFormula.TrimStart('=');

            // Get the workbook to access all worksheets
            var workbook = functionContext.Worksheet.Workbook;

            // Use the centralized sheet finder
            var targetSheet = FindFirstSheetReference(cleanFormula, workbook);

            // Return found sheet or default
            return targetSheet ?? functionContext.Worksheet;
        }

        /// <summary>
        /// Finds the first valid worksheet reference in an Excel formula.
        /// </summary>
        /// <param name="formula">Formula to search, without leading '='</param>
        /// <param name="workbook">Excel workbook containing sheets</param>
        /// <returns>First valid worksheet or null if none found</returns>
        private static ExcelWorksheet? FindFirstSheetReference(string formula, ExcelWorkbook workbook)
        {
            // This is a single left-to-right pass that returns at the first reference whose sheet
            // exists. References to sheets that don't exist are skipped and the scan goes on, so
            // in "Missing!A1+Data!B2" the result is Data when that sheet exists.
            int i = 0;
            while (i < formula.Length)
            {
                // Skip double-quoted string literals to avoid misinterpreting string content as sheet references
                // Excel uses double quotes for string literals: ="Sheet1!A1" is a string, not a reference
                if (formula[i] == '"')
                {
                    // Remember start position for error reporting
                    int startQuotePos = i;
                    
                    // Skip opening quote
                    i++;
                    
                    // According to Excel formula syntax:
                    // 1. Double quotes inside a string are escaped by doubling them: "He said ""Hello""" 
                    // 2. Strings cannot span multiple lines
                    // 3. Every opening quote must have a matching closing quote
                    
                    bool properlyTerminated = false;
                    
                    // Scan until finding closing quote or error conditions
                    while (i < formula.Length)
                    {
                        // Check for quote character
                        if (formula[i] == '"')
                        {
                            // Check if this is an escaped quote (double quote)
                            if (i + 1 < formula.Length && formula[i + 1] == '"')
                            {
                                // This is an escaped quote, skip both characters and continue
                                i += 2;
                            }
                            else
                            {
                                // This is the closing quote
                                properlyTerminated = true;
                                i++; // Skip past the closing quote
                                break;
                            }
                        }
                        else
                        {
                            // Regular string character
                            i++;
                        }
                    }
                    
                    // Check if we found a proper closing quote
                    if (!properlyTerminated)
                    {
                        // No closing quote found or end of formula reached without closing quote
                        // This means we have a malformed string literal
                        
                        try
                        {
                            // Log warning with details for debugging
                            LogBuilder.WriteMessage(LogLevel.All, 
                                $"Malformed string literal: unclosed double quote in formula at position {startQuotePos}. " + 
                                "Continuing search for sheet references.");
                        }
                        catch (Exception)
                        {
                        }
                        
                        // Continue processing despite malformed string - we've already advanced i to the end
                    }
                }
                // Handle single-quoted sheet references: 'Sheet Name'!A1
                else if (formula[i] == '\'')
                {
                    // Remember start position for error reporting
                    int startQuotePos = i;
                    
                    // Skip opening quote
                    i++;
                    
                    // Buffer to build sheet name
                    var nameBuilder = new System.Text.StringBuilder();
                    bool properlyTerminated = false;
                    
                    // Read until closing quote, handling escaped quotes
                    while (i < formula.Length)
                    {
                        // Any unescaped closing quote marks the text as terminated, even if it
                        // turns out not to be a sheet reference.
                        if (formula[i] == '\'')
                        {
                            properlyTerminated = true;
                            if (i + 1 < formula.Length && formula[i + 1] == '\'')
                            {
                                // Escaped quote: add single quote and skip both
                                nameBuilder.Append('\'');
                                // A doubled quote inside the name stands for one quote, so
                                // 'Q''s'!A1 looks up a sheet named Q's.
                                i += 2;
                                // Reset properlyTerminated since we found an escaped quote
                                // and we're still looking for the real closing quote
                                properlyTerminated = false;
                            }
                            else if (i + 1 < formula.Length && formula[i + 1] == '!')
                            {
                                // End of sheet name, check if it's valid
                                string possibleSheetName = nameBuilder.ToString();
                                // A name with no matching sheet gives null and the scan continues
                                // after the '!'.
                                var sheet = workbook.Worksheets[possibleSheetName];
                                if (sheet != null)
                                {
                                    return sheet;
                                }
                                // Not a valid sheet, skip past the closing quote and exclamation
                                i += 2;
                                break;
                            }
                            else
                            {
                                // End of quoted section, but not a sheet reference
                                i++; // Skip past the closing quote
                                // Quoted text not followed by '!' is skipped as a whole.
                                break;
                            }
                        }
                        else
                        {
                            nameBuilder.Append(formula[i]);
                            i++;
                        }
                    }
                    
                    // Check if the single-quoted string was properly terminated
                    if (!properlyTerminated)
                    {
                        // No closing quote found or end of formula reached without closing quote
                        // This means we have a malformed sheet reference in single quotes
                        
                        try
                        {
                            // Log warning with details for debugging
                            LogBuilder.WriteMessage(LogLevel.All, 
                                $"Malformed quoted sheet reference: unclosed single quote in formula at position {startQuotePos}. " + 
                                "Continuing search for other valid sheet references.");
                        }
                        catch (Exception ex)
                        {
                            try 
                            {
                                // If logging fails, the message falls back to standard error, and
                                // any failure there is ignored.
                                Console.Error.WriteLine($"[NP.Parse] Failed to log malformed sheet reference warning: {ex.Message}");
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // Handle unquoted sheet references: Sheet1!A1
                else if ((char.IsLetter(formula[i]) || formula[i] == '_'))
                {
                    var nameBuilder = new System.Text.StringBuilder();
                    while (i < formula.Length && 
                           (char.IsLetterOrDigit(formula[i]) || 
                            formula[i] == '_' || 
                            formula[i] == '.'))
                    {
                        nameBuilder.Append(formula[i]);
                        i++;
                    }
                    
                    // The '!' must directly follow the token. Any other character is left for the
                    // next iteration of the outer loop.
                    if (i < formula.Length && formula[i] == '!')
                    {
                        string possibleSheetName = nameBuilder.ToString();
                        var sheet = workbook.Worksheets[possibleSheetName];
                        if (sheet != null)
                        {
                            return sheet;
                        }
                        // After a failed lookup the '!' is skipped so it is not scanned again.
                        i++; // Skip the exclamation mark
                    }
                }
                else
                {
                    // Operators, digits, spaces and other characters are skipped one at a time.
                    i++;
                }
            }

            // Null here makes the caller fall back to the function's own worksheet.
            return null;
        }
    }
}
