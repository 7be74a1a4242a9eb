/*
 * Replaces parsed Jet function formulas in the workbook with placeholders, runs their queries in
 * batches, and writes the results back into the cells. A single instance is created by Initialize.
 * It holds the parsed tokens in RemovedFormulas and a memo of precedent checks, and Instance
 * throws until Initialize has run. RemoveBatchFunctions must come first: it parses the context's
 * formulas, drops any whose precedents reach another parsed formula or a replicated cell, and
 * writes placeholders. InsertBatchValues then turns the tokens into queries grouped by data
 * source, company and query type, executes them, and writes each cell once its token has every
 * result it needs. Reset empties both stores before the next run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Excel.Shared;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Functions;
using GartaDex;

namespace Telrirex.BatchExecution
{
    internal class StaticBatchExecutionManager
    {
        #region Fields

        /// <summary>
        /// Injected once through Initialize; used to open data sources during query execution.
        /// </summary>
        readonly IJetDataSourceManager myJetDataSourceManager;
        /// <summary>
        /// Supplies the default data source and the default company used when a formula leaves
        /// those names empty.
        /// </summary>
        readonly IJetDataSourceSettings myJetDataSourceSettings;
        /// <summary>
        /// Receives each executed function's result alongside its writing into the sheet.
        /// </summary>
        readonly IFunctionCache myFunctionCache;
        /// <summary>
        /// Set once by Initialize and never cleared, not even by Reset.
        /// </summary>
        static StaticBatchExecutionManager myInstance;
        /// <summary>
        /// Parsed tokens keyed by cell. RemoveBatchFunctions fills it, and every later step reads
        /// it until Reset.
        /// </summary>
        StaticCellDictionary<StaticFunctionToken> myRemovedFormulas;
        /// <summary>
        /// Memo of IsValidReferenceLocation answers per cell. It is shared across all tokens of a
        /// run, so a precedent used by many formulas is walked once.
        /// </summary>
        LargeDictionary<CellKey, bool> myReferenceLocationValidity;

        #endregion

        #region Properties

        public static StaticBatchExecutionManager Instance
        {
            get { return myInstance ?? throw new InvalidOperationException("Instance not initialized. Call Initialize first."); }
        }

        public bool HasRemovedFunctions
        {
            // Only sheets that still hold at least one token count, because StaticCellDictionary
            // drops a sheet once its last cell is removed.
            get { return RemovedFormulas.SheetNames.Any(); }
        }

        StaticCellDictionary<StaticFunctionToken> RemovedFormulas
        {
            get { return myRemovedFormulas ?? (myRemovedFormulas = new StaticCellDictionary<StaticFunctionToken>()); }
        }

        LargeDictionary<CellKey, bool> ReferenceLocationValidity
        {
            get { return myReferenceLocationValidity ?? (myReferenceLocationValidity = new LargeDictionary<CellKey, bool>()); }
        }

        #endregion

        #region Construction

        StaticBatchExecutionManager(IJetDataSourceManager dataSourceManager, IJetDataSourceSettings jetDataSourceSettings, IFunctionCache functionCache)
        {
            myJetDataSourceManager = dataSourceManager;
            myJetDataSourceSettings = jetDataSourceSettings;
            myFunctionCache = functionCache;
        }

        #endregion

        #region Methods

        public static void Initialize(IJetDataSourceManager dataSourceManager, IJetDataSourceSettings dataSourceSettings, IFunctionCache functionCache)
        {
            // Later calls are ignored, so dependencies passed after the first call are never used.
            if (myInstance == null)
            {
                myInstance = new StaticBatchExecutionManager(dataSourceManager, dataSourceSettings, functionCache);
            }
        }

        public void RemoveBatchFunctions()
        {
            JetLogger.Instance.Log();
            // Collect all formulas that must be replaced with the dummy formula.
            foreach (var formula in StaticBatchExecutionContext.Current.GetJetCellFormulas())
            {
                // Cells whose formula does not parse as a token are left untouched and are not
                // batched.
                if (StaticFunctionToken.TryParse(formula, out StaticFunctionToken token))
                {
                    RemovedFormulas.Add(formula.Key, token);
                }
            }
            JetLogger.Instance.Log(() => $"Parsed formulas: {RemovedFormulas.Count}");
            // Check whether formulas have shared references to other formulas.
            // Only formulas with precedents that are not formulas themselves can be batched.
            foreach (CellKey key in GetTokensWithInvalidReferences())
            {
                // The invalid keys are collected into a list before anything is removed, so
                // RemovedFormulas is not changed while being enumerated. The check also sees the
                // full parsed set, so a formula referencing another parsed formula is dropped even
                // if that other formula is dropped too.
                RemovedFormulas.Remove(key);
            }
            JetLogger.Instance.Log(() => $"Valid formulas: {RemovedFormulas.Count}");
            // Place dummy formulas in the formula sheets, where the original functions will be placed back after execution.
            InsertFormulaPlaceholders();
        }

        public void InsertBatchValues()
        {
            JetLogger.Instance.Log();
            // Remove all cell values from the formula sheets, since some might have been replaced with Jet functions.
            StaticBatchExecutionContext.Current.ClearCellValues();
            // Empty data source and company names are normalized here, so a formula without them
            // is grouped with the default data source and company.
            var queryDictionary = new StaticCellFunctionDictionary(NormalizeDataSourceName, NormalizeCompanyName);
            // Per-sheet list of cell and function index pairs that will get the Excel value error
            // instead of a query result.
            var errorCells = new LargeDictionary<string, List<Tuple<CellKey, int>>>(StringComparer.CurrentCultureIgnoreCase);
            // Parse Jet formulas and add the queries to a query dictionary.
            foreach (var keyToken in RemovedFormulas.Values)
            {
                // A token may hold several Jet functions. token.Index identifies each one so its
                // result can be put back into the same slot of the token.
                foreach (StaticJetFunctionToken token in keyToken.Value.JetFormulas)
                {
                    if (token.TryCreateFunction(keyToken.Key, out JetFunction function))
                    {
                        queryDictionary.Add(keyToken.Key, function, token.Index);
                    }
                    else
                    {
                        // A function that cannot be created is not queried. Its slot is filled
                        // with the value error later, in InsertQueryResults.
                        errorCells.TryAdd(keyToken.Key.SheetName,
                            () => new List<Tuple<CellKey, int>>(),
                            cells => cells.Add(new Tuple<CellKey, int>(keyToken.Key, token.Index)));
                    }
                }
            }
            // Execute all queries and save the results in a result dictionary.
            LargeDictionary<string, List<Tuple<CellKey, object>>> resultDictionary = ExecuteQueries(queryDictionary, errorCells);
            // Insert the results in the formula sheets, where the original functions were placed back after execution.
            InsertQueryResults(resultDictionary, errorCells);
        }

        public void WriteRemovedBatchFormulasToShadowSheet(FormulaSheetType type)
        {
            JetLogger.Instance.Log();
            foreach (string sheetName in RemovedFormulas.SheetNames)
            {
                // The rectangle spans every parsed cell on the sheet, and cell positions are
                // mapped into the range array relative to it.
                BoundingRectangle bounds = RemovedFormulas.GetBoundingRectangle(sheetName);
                IJetWorksheet worksheet = StaticBatchExecutionContext.Current.GetSheet(sheetName);
                IJetWorksheet shadowSheet = StaticBatchExecutionContext.Current.Workbook.GetFormulaSheet(worksheet, type);
                // Sheets without a shadow sheet of the requested type are skipped.
                if (shadowSheet == null)
                {
                    continue;
                }
                // Range address from the rectangle's top-left corner to its bottom-right corner,
                // with no sheet prefix.
                string address = ExcelReference.GetString(string.Empty, bounds.Top, bounds.Left, true, true) + ":" +
                                 ExcelReference.GetString(string.Empty, bounds.Bottom, bounds.Right, true, true);
                using (IJetRange range = shadowSheet.GetReplicationRange(address))
                {
                    object[,] formulas = range.FormulaList;
                    foreach (CellKey key in RemovedFormulas.GetCells(sheetName))
                    {
                        // The array is indexed from 1, as the loops below assume. With bounds.Top
                        // = 5 and a cell on row 7, row = 7 - 5 + 1 = 3.
                        int row = key.Row - bounds.Top + 1;
                        int column = key.Column - bounds.Left + 1;
                        // The leading apostrophe stores the original formula as text rather than
                        // as a live formula.
                        formulas[row, column] = "'" + RemovedFormulas.GetValue(key).OriginalFormula;
                    }
                    // Make sure formula sheets do not start values with '='
                    for (int row = 1; row <= formulas.GetLength(0); row++)
                    {
                        for (int column = 1; column <= formulas.GetLength(1); column++)
                        {
                            string cellValue = Convert.ToString(formulas[row, column]);
                            // Every other non-empty cell in the rectangle is also turned into
                            // text. Values that already start with an apostrophe are skipped, so
                            // nothing is prefixed twice.
                            if (!string.IsNullOrEmpty(cellValue) && !cellValue.StartsWith("'"))
                            {
                                formulas[row, column] = "'" + cellValue;
                            }
                        }
                    }
                    range.TrySetFormulaList(formulas, false, true);
                }
            }
        }

        public bool SheetHasRemovedFunctions(string sheetName)
        {
            JetLogger.Instance.Log(() => "SheetName: " + sheetName);
            if (!string.IsNullOrEmpty(sheetName))
            {
                // A sheet with no tokens yields an empty sequence, so the result is false rather
                // than an exception.
                return RemovedFormulas.GetCells(sheetName).Any();
            }
            throw new ArgumentNullException(sheetName);
        }

        public void Reset()
        {
            JetLogger.Instance.Log();
            // Both stores must be cleared together, because validity entries were computed against
            // the current token set and would misjudge cells in a later run.
            RemovedFormulas.Clear();
            ReferenceLocationValidity.Clear();
        }

        void InsertFormulaPlaceholders()
        {
            JetLogger.Instance.Log();
            foreach (string sheetName in RemovedFormulas.SheetNames)
            {
                BoundingRectangle bounds = RemovedFormulas.GetBoundingRectangle(sheetName);
                string address = ExcelReference.GetString(string.Empty, bounds.Top, bounds.Left, true, true) + ":" +
                                 ExcelReference.GetString(string.Empty, bounds.Bottom, bounds.Right, true, true);
                IJetWorksheet worksheet = StaticBatchExecutionContext.Current.GetSheet(sheetName);
                // Placeholders go into the design formula sheet when one exists, and otherwise
                // into the sheet itself.
                IJetWorksheet formulaSheet = StaticBatchExecutionContext.Current.Workbook.GetFormulaSheet(worksheet, FormulaSheetType.Design);
                string formulaAddress = formulaSheet?.Name ?? sheetName;
                IJetRange formulaRange = StaticBatchExecutionContext.Current.GetRange(formulaAddress, address);
                object[,] formulas = formulaRange.FormulaList;
                foreach (CellKey key in RemovedFormulas.GetCells(sheetName))
                {
                    int row = key.Row - bounds.Top + 1;
                    int column = key.Column - bounds.Left + 1;
                    // Only parsed cells get the replacement character. Other cells in the
                    // rectangle are written back as FormulaList returned them.
                    formulas[row, column] = ReplicationBatchExecutionManager.JetFunctionReplacementCharacter;
                }
                // The cells are also taken out of the run context's Jet function set.
                ReportRunContext.Current.JetFunctions.RemoveCells(sheetName, RemovedFormulas.GetCells(sheetName));
                // Apostrophes are added only when writing to a separate formula sheet. Writing to
                // the sheet itself keeps its other formulas live.
                if (formulaAddress != sheetName)
                {
                    // Add an apostrophe in front to make sure '= and < characters work.
                    for (int row = 1; row <= formulas.GetLength(0); row++)
                    {
                        for (int column = 1; column <= formulas.GetLength(1); column++)
                        {
                            // Non-string and empty cells are left as they are.
                            if (formulas[row, column] is string value && !string.IsNullOrEmpty(value))
                            {
                                formulas[row, column] = "'" + value;
                            }
                        }
                    }
                }
                // If the bulk write fails, the fallback writes the placeholder cell by cell.
                if (!formulaRange.TrySetFormulaList(formulas, false, false))
                {
                    InsertFormulaPlaceholdersFallback(sheetName, worksheet, formulaSheet);
                }
            }
        }

        void InsertFormulaPlaceholdersFallback(string sheetName, IJetWorksheet worksheet, IJetWorksheet formulaSheet)
        {
            JetLogger.Instance.Log(() => "SheetName: " + sheetName);
            if (formulaSheet != null)
            {
                // Targets the same sheet as the bulk write, but writes only the parsed cells and
                // adds no apostrophes.
                worksheet = formulaSheet;
            }
            foreach (CellKey key in RemovedFormulas.GetCells(sheetName))
            {
                using (IJetRange range = worksheet.ReplicationCell(key.Row, key.Column))
                {
                    range.Formula = ReplicationBatchExecutionManager.JetFunctionReplacementCharacter;
                }
            }
        }

        LargeDictionary<string, List<Tuple<CellKey, object>>> ExecuteQueries(StaticCellFunctionDictionary queryDictionary, LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            JetLogger.Instance.Log();
            // The nested try blocks contain failures at each level. A data source that fails to
            // open marks all its queries as errors. A failing company marks only its own queries.
            // The remaining sources and companies still run.
            var resultDictionary = new LargeDictionary<string, List<Tuple<CellKey, object>>>(StringComparer.CurrentCultureIgnoreCase);
            foreach (string dataSourceName in queryDictionary.DataSources)
            {
                try
                {
                    IJetDataSource dataSource = myJetDataSourceManager.OpenDataSource(dataSourceName);
                    foreach (string company in queryDictionary.GetCompanies(dataSourceName))
                    {
                        try
                        {
                            // OpenCompany is called only for sources that support companies. For
                            // other sources the company name still groups the queries.
                            if (dataSource.Info.SupportsCompanies)
                            {
                                dataSource.OpenCompany(company);
                            }
                            foreach (QueryTypes queryType in queryDictionary.GetQueryTypes(dataSourceName, company))
                            {
                                JetLogger.Instance.Log(() => $"Data Source: {dataSourceName}, Company: {company}, Query type: {queryType}");
                                var queries = queryDictionary.GetQueries(dataSourceName, company, queryType);
                                // Each query type forms one batch, sent to the data source in a
                                // single call.
                                ExecuteQueries(dataSource, queries, resultDictionary, errorCells);
                            }
                        }
                        catch (Exception exception)
                        {
                            JetLogger.Instance.Log(exception);
                            AddCompanyErrorCells(dataSourceName, company, queryDictionary, errorCells);
                        }
                    }
                }
                catch (Exception exception)
                {
                    JetLogger.Instance.Log(exception);
                    AddDataSourceErrorCells(dataSourceName, queryDictionary, errorCells);
                }
            }
            return resultDictionary;
        }

        void ExecuteQueries(IJetDataSource dataSource, Tuple<CellKey, JetFunction, int>[] queries, LargeDictionary<string, List<Tuple<CellKey, object>>> resultDictionary,
            LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            try
            {
                // Apply sort rule override if the JCellFunction.Criteria.Sorting option is used.
                foreach (var query in queries)
                {
                    // Each function sets its sort override before its query info is read for
                    // execution.
                    query?.Item2?.SetSortRuleOverrideFunction();
                }
                // results[i] belongs to queries[i], so both arrays must keep the same order.
                object[] results = dataSource.ExecuteQueries(queries.Select(q => q.Item2.QueryInfo).ToArray());
                for (int i = 0; i < queries.Length; i++)
                {
                    // Makes sure the sheet has a result list for the indexer below, even when this
                    // query completes no token.
                    resultDictionary.TryAdd(queries[i].Item1.SheetName, () => new List<Tuple<CellKey, object>>(), null);
                    var token = RemovedFormulas.GetValue(queries[i].Item1);
                    // Item3 is the function's index within the token. The token keeps each result
                    // until all of its functions have one.
                    token.InsertQueryResult(results[i], queries[i].Item3);
                    myFunctionCache.CacheResultWrapper(queries[i].Item2, results[i], false);
                    // A cell is written only when its token needs no more results. For example, a
                    // cell with two Jet functions is written after the second result arrives,
                    // which may come from another batch.
                    if (!token.NeedsResults)
                    {
                        resultDictionary[queries[i].Item1.SheetName].Add(new Tuple<CellKey, object>(queries[i].Item1, token.GetResultFormula()));
                    }
                }
            }
            catch (Exception exception)
            {
                JetLogger.Instance.Log(exception);
                // When the batch throws, every query in it is recorded as an error cell.
                AddQueryErrorCells(queries, errorCells);
            }
        }

        void AddDataSourceErrorCells(string dataSourceName, StaticCellFunctionDictionary queryDictionary, LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            // Marks every query of every company under a data source that could not be opened.
            foreach (string company in queryDictionary.GetCompanies(dataSourceName))
            {
                AddCompanyErrorCells(dataSourceName, company, queryDictionary, errorCells);
            }
        }

        void AddCompanyErrorCells(string dataSourceName, string company, StaticCellFunctionDictionary queryDictionary, LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            foreach (QueryTypes queryType in queryDictionary.GetQueryTypes(dataSourceName, company))
            {
                var queries = queryDictionary.GetQueries(dataSourceName, company, queryType);
                // Marks every query of each query type under the given company.
                AddQueryErrorCells(queries, errorCells);
            }
        }

        void AddQueryErrorCells(Tuple<CellKey, JetFunction, int>[] queries, LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            foreach (Tuple<CellKey, JetFunction, int> query in queries)
            {
                // Each error keeps its function index, so InsertQueryResults can put the value
                // error into the right slot of the token.
                errorCells.TryAdd(query.Item1.SheetName,
                    () => new List<Tuple<CellKey, int>>(),
                    cells => cells.Add(new Tuple<CellKey, int>(query.Item1, query.Item3)));
            }
        }

        void InsertQueryResults(LargeDictionary<string, List<Tuple<CellKey, object>>> resultDictionary, LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            JetLogger.Instance.Log();
            // Every sheet with parsed cells is rewritten in one call per sheet, whether or not it
            // has results.
            foreach (string sheetName in RemovedFormulas.SheetNames)
            {
                BoundingRectangle bounds = RemovedFormulas.GetBoundingRectangle(sheetName);
                string address = ExcelReference.GetString(string.Empty, bounds.Top, bounds.Left, true, true) + ":" +
                                 ExcelReference.GetString(string.Empty, bounds.Bottom, bounds.Right, true, true);
                IJetRange range = StaticBatchExecutionContext.Current.GetRange(sheetName, address);
                object[,] formulas = range.FormulaList;
                // sheetResults and sheetErrors stay null when the sheet has no entry, and the
                // fallback checks for that.
                if (resultDictionary.TryGetValue(sheetName, out List<Tuple<CellKey, object>> sheetResults))
                {
                    foreach (Tuple<CellKey, object> result in sheetResults)
                    {
                        int row = result.Item1.Row - bounds.Top + 1;
                        int column = result.Item1.Column - bounds.Left + 1;
                        formulas[row, column] = result.Item2;
                    }
                }
                if (errorCells.TryGetValue(sheetName, out List<Tuple<CellKey, int>> sheetErrors))
                {
                    foreach (Tuple<CellKey, int> error in sheetErrors)
                    {
                        var token = RemovedFormulas.GetValue(error.Item1);
                        // The value error fills the failed function's slot. The cell is written
                        // only when this completes the token, so a token still missing other
                        // results is left alone.
                        token.InsertQueryResult(ReplicationBatchExecutionManager.ExcelValueError, error.Item2);
                        if (!token.NeedsResults)
                        {
                            int row = error.Item1.Row - bounds.Top + 1;
                            int column = error.Item1.Column - bounds.Left + 1;
                            formulas[row, column] = token.GetResultFormula();
                        }
                    }
                }
                if (!range.TrySetFormulaList(formulas, false, false))
                {
                    // The fallback gets the same lists and writes each cell separately.
                    InsertQueryResultsFallback(sheetName, sheetResults, sheetErrors);
                }
            }
        }

        void InsertQueryResultsFallback(string sheetName, List<Tuple<CellKey, object>> results, List<Tuple<CellKey, int>> errors)
        {
            JetLogger.Instance.Log(() => "Sheet Name: " + sheetName);
            IJetWorksheet worksheet = StaticBatchExecutionContext.Current.GetSheet(sheetName);
            // A value the cell rejects as a formula is retried as text with a leading apostrophe.
            if (results != null)
            {
                foreach (Tuple<CellKey, object> result in results)
                {
                    using (IJetRange range = worksheet.ReplicationCell(result.Item1.Row, result.Item1.Column))
                    {
                        try
                        {
                            range.Formula = result.Item2;
                        }
                        catch (Exception exception)
                        {
                            JetLogger.Instance.Log(exception);
                            range.Formula = $"'{result.Item2}";
                        }
                    }
                }
            }
            if (errors != null)
            {
                foreach (Tuple<CellKey, int> error in errors)
                {
                    using (IJetRange range = worksheet.ReplicationCell(error.Item1.Row, error.Item1.Column))
                    {
                        // The value errors were already inserted into the tokens before the bulk
                        // write. Here only complete tokens are written, and no error is inserted a
                        // second time.
                        var token = RemovedFormulas.GetValue(error.Item1);
                        if (!token.NeedsResults)
                        {
                            range.Formula = token.GetResultFormula();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parsed cells whose precedents lead, directly or through plain cells, to
        /// another parsed formula or to a replicated cell.
        /// </summary>
        List<CellKey> GetTokensWithInvalidReferences()
        {
            var tokensWithInvalidReferences = new List<CellKey>();
            foreach (KeyValuePair<CellKey, StaticFunctionToken> keyToken in RemovedFormulas.Values)
            {
                // Seeding the set with the formula's own cell makes a reference back to it count
                // as valid instead of as a parsed formula.
                var cellsChecked = new HashSet<CellKey> { keyToken.Key };
                foreach (CellKey precedent in StaticBatchExecutionContext.Current.GetPrecedents(keyToken.Key))
                {
                    if (!IsValidReferenceLocation(precedent, cellsChecked))
                    {
                        tokensWithInvalidReferences.Add(keyToken.Key);
                        // One invalid precedent is enough, so the rest are not checked.
                        break;
                    }
                }
            }
            return tokensWithInvalidReferences;
        }

        /// <summary>
        /// Decides whether a batched formula may read this cell, recursing through its precedents
        /// and memoizing each answer.
        /// </summary>
        bool IsValidReferenceLocation(CellKey key, HashSet<CellKey> cellsChecked)
        {
            // A cell already on the current walk is treated as valid, which stops a reference
            // cycle from recursing forever.
            if (cellsChecked.Contains(key))
            {
                return true;
            }
            if (ReferenceLocationValidity.TryGetValue(key, out bool isValid))
            {
                return isValid;
            }
            isValid = true;
            // Another parsed formula as a precedent makes the cell invalid.
            if (RemovedFormulas.ContainKey(key))
            {
                isValid = false;
            }
            else if (StaticBatchExecutionContext.Current.IsReplicated(key))
            {
                isValid = false;
            }
            else
            {
                cellsChecked.Add(key);
                // The loop does not stop at the first invalid precedent, so every precedent
                // reached gets its own memo entry.
                foreach (CellKey precedent in StaticBatchExecutionContext.Current.GetPrecedents(key))
                {
                    if (!IsValidReferenceLocation(precedent, cellsChecked))
                    {
                        isValid = false;
                    }
                }
            }
            // Example: A1 is a batch formula over B1, B1 = C1 + 1, and C1 is a parsed formula. C1
            // is invalid, so B1 is stored as false and A1 is dropped.
            ReferenceLocationValidity.Add(key, isValid);
            return isValid;
        }

        string NormalizeDataSourceName(string dataSourceName)
        {
            // Null or empty names fall back to the default data source.
            if (string.IsNullOrEmpty(dataSourceName))
            {
                return myJetDataSourceSettings.Default.Name;
            }
            return dataSourceName;
        }

        string NormalizeCompanyName(string dataSourceName, string companyName)
        {
            // An empty company name becomes the source's default company, but only when the source
            // supports companies.
            if (string.IsNullOrEmpty(companyName))
            {
                DataSourceInfo info = myJetDataSourceSettings[dataSourceName];
                if (info.SupportsCompanies)
                {
                    companyName = (string)info.DefaultCompany;
                }
            }
            // A missing company ends up as an empty string, never null.
            return companyName ?? string.Empty;
        }

        #endregion
    }
}
