/*
 * Lifts batch-capable formulas out of a workbook, runs their queries in bulk and writes the
 * combined results back into the cells. RemoveBatchFunctions parses the formulas into
 * RemovedFormulas, drops any that depend on other removed or replicated cells, and puts a
 * placeholder in each remaining cell. InsertBatchValues later groups every parsed sub-function by
 * data source, company and query type, runs each group as one call, and writes each cell's result
 * formula once all of its parts have a value. The singleton keeps RemovedFormulas and the validity
 * cache between calls until Reset clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.DataSources;
using Telrirex.Data.Shared;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Functions;
using GartaDex;

namespace Telrirex.BatchExecution
{
    internal class StaticBatchExecutionManager
    {
        /// <summary>
        /// Created on first read of Instance, so every caller shares the same removed formulas and
        /// validity cache.
        /// </summary>
        private static StaticBatchExecutionManager myInstance;
        /// <summary>
        /// Holds each removed cell's parsed token, keyed by sheet and cell; every later step reads
        /// its cell set and bounding rectangle from here.
        /// </summary>
        private StaticCellDictionary<StaticFunctionToken> myRemovedFormulas;
        /// <summary>
        /// Caches whether a cell is a usable precedent, so shared precedents are walked only once;
        /// entries last until Reset.
        /// </summary>
        private LargeDictionary<CellKey, bool> myReferenceLocationValidity;

        public static StaticBatchExecutionManager Instance => myInstance ?? (myInstance = new StaticBatchExecutionManager());

        /// <summary>
        /// True when at least one sheet still holds a removed formula.
        /// </summary>
        public bool HasRemovedFunctions => RemovedFormulas.SheetNames.Count() > 0;

        private StaticCellDictionary<StaticFunctionToken> RemovedFormulas => myRemovedFormulas ?? (myRemovedFormulas = new StaticCellDictionary<StaticFunctionToken>());

        private LargeDictionary<CellKey, bool> ReferenceLocationValidity => myReferenceLocationValidity ?? (myReferenceLocationValidity = new LargeDictionary<CellKey, bool>());

        private StaticBatchExecutionManager()
        {
        }

        /// <summary>
        /// Must run before InsertBatchValues, which only processes cells recorded here.
        /// </summary>
        public void RemoveBatchFunctions()
        {
            JetLogger.Instance.Log();

            foreach(CellFormula cellFormula in StaticBatchExecutionContext.Current.GetJetCellFormulas())
            {
                // Cells whose formula does not parse as a batch token stay in the workbook
                // untouched.
                if(StaticFunctionToken.TryParse(cellFormula, out StaticFunctionToken functionToken))
                {
                    RemovedFormulas.Add(cellFormula.Key, functionToken);
                }
            }

            JetLogger.Instance.Log(() => $"Parsed formulas: {RemovedFormulas.Count}");

            // Validity is checked against the full parsed set before anything is removed. A
            // formula that refers to another parsed formula is therefore dropped even when that
            // other formula is itself dropped here.
            foreach(CellKey key in GetTokensWithInvalidReferences())
            {
                RemovedFormulas.Remove(key);
            }

            JetLogger.Instance.Log(() => $"Valid formulas: {RemovedFormulas.Count}");

            // Only the formulas that survived the reference check get placeholders.
            InsertFormulaPlaceholders();
        }

        public void InsertBatchValues()
        {
            JetLogger.Instance.Log();

            // Cell values held by the context are cleared before new results are written.
            StaticBatchExecutionContext.Current.ClearCellValues();

            // The normalizers map an empty data source name to the default source and an empty
            // company to that source's default company, so unnamed and explicitly named defaults
            // fall into the same group.
            StaticCellFunctionDictionary queryDictionary = new StaticCellFunctionDictionary(NormalizeDataSourceName, NormalizeCompanyName);
            // Maps sheet name (case-insensitive) to the cells and sub-function indexes that will
            // receive "#VALUE!" instead of a query result.
            LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells = new LargeDictionary<string, List<Tuple<CellKey, int>>>(StringComparer.CurrentCultureIgnoreCase);

            foreach(KeyValuePair<CellKey, StaticFunctionToken> keyToken in RemovedFormulas.Values)
            {
                // A cell may hold several batch functions; the token index tells InsertQueryResult
                // which part of the cell's formula the result belongs to.
                foreach(StaticJetFunctionToken token in keyToken.Value.JetFormulas)
                {
                    if(token.TryCreateFunction(keyToken.Key, out JetFunction function))
                    {
                        queryDictionary.Add(keyToken.Key, function, token.Index);
                    }
                    else
                    {
                        // A sub-function that cannot be built becomes an error entry for its
                        // sheet, and the lambda adds this cell and index to that sheet's list.
                        errorCells.TryAdd(keyToken.Key.SheetName,
                                          () => new List<Tuple<CellKey, int>>(),
                                          cells => cells.Add(new Tuple<CellKey, int>(keyToken.Key, token.Index)));
                    }
                }
            }

            // Errors found while running queries are added to the same errorCells, so
            // InsertQueryResults handles both kinds together.
            LargeDictionary<string, List<Tuple<CellKey, object>>> resultDictionary = ExecuteQueries(queryDictionary, errorCells);

            InsertQueryResults(resultDictionary, errorCells);
        }

        /// <summary>
        /// Writes each removed formula's original text, as literal text, into the matching cell of
        /// the requested formula sheet; sheets without such a formula sheet are skipped.
        /// </summary>
        public void WriteRemovedBatchFormulasToShadowSheet(FormulaSheetType type)
        {
            JetLogger.Instance.Log();

            foreach(string sheetName in RemovedFormulas.SheetNames)
            {
                BoundingRectangle boundingRectangle = RemovedFormulas.GetBoundingRectangle(sheetName);
                JetWorksheet worksheet = StaticBatchExecutionContext.Current.GetSheet(sheetName);
                JetWorksheet shadowSheet = StaticBatchExecutionContext.Current.Workbook.GetFormulaSheet(worksheet, type);
                if (shadowSheet == null)
                {
                    continue;
                }

                // Builds an absolute range from the bounding rectangle; e.g. Top 5, Left 2, Bottom
                // 9, Right 4 gives a five-row, three-column block.
                string range = ExcelReference.GetString(string.Empty, boundingRectangle.Top, boundingRectangle.Left, true, true) + ":" +
                               ExcelReference.GetString(string.Empty, boundingRectangle.Bottom, boundingRectangle.Right, true, true);

                using(JetRange shadowSheetRange = shadowSheet.GetRange(range))
                {
                    object[,] formulas = shadowSheetRange.FormulaList;
                    foreach(CellKey key in RemovedFormulas.GetCells(sheetName))
                    {
                        // FormulaList indexes from 1, so a cell at row 7 in a block whose Top is 5
                        // lands at index 3.
                        int row = key.Row - boundingRectangle.Top + 1;
                        int column = key.Column - boundingRectangle.Left + 1;
                        // The leading apostrophe makes the spreadsheet store the formula as text
                        // instead of evaluating it.
                        formulas[row, column] = "'" + RemovedFormulas.GetValue(key).OriginalFormula;
                    }

                    for(int row = 1; row <= formulas.GetLength(0); row++)
                    {
                        for(int column = 1; column <= formulas.GetLength(1); column++)
                        {
                            string formula = Convert.ToString(formulas[row, column]);
                            // Every other non-empty formula in the block is turned into text too;
                            // the StartsWith check skips cells already prefixed, including those
                            // written above.
                            if(!string.IsNullOrEmpty(formula) && !formula.StartsWith("'"))
                            {
                                formulas[row, column] = "'" + formula;
                            }
                        }
                    }

                    shadowSheetRange.TrySetFormulaList(formulas, setEmptyStrings: false, setEmptyBreaksFormulaSetting: true);
                }
            }
        }

        /// <summary>
        /// An empty name throws as well as null, both as ArgumentNullException.
        /// </summary>
        public bool SheetHasRemovedFunctions(string sheetName)
        {
            JetLogger.Instance.Log(() => "SheetName: " + sheetName);
            if(string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException(nameof(sheetName));
            }

            return RemovedFormulas.GetCells(sheetName).Count() > 0;
        }

        /// <summary>
        /// Because the instance is a singleton, this is the only way to discard formulas and cached
        /// validity from an earlier run.
        /// </summary>
        public void Reset()
        {
            JetLogger.Instance.Log();

            RemovedFormulas.Clear();
            ReferenceLocationValidity.Clear();
        }

        /// <summary>
        /// Replaces each removed cell with the replacement character in one bulk write per sheet,
        /// using the sheet's normal formula sheet when one exists.
        /// </summary>
        private void InsertFormulaPlaceholders()
        {
            JetLogger.Instance.Log();

            foreach(string sheetName in RemovedFormulas.SheetNames)
            {
                BoundingRectangle boundingRectangle = RemovedFormulas.GetBoundingRectangle(sheetName);

                string range = ExcelReference.GetString(string.Empty, boundingRectangle.Top, boundingRectangle.Left, true, true) + ":" +
                               ExcelReference.GetString(string.Empty, boundingRectangle.Bottom, boundingRectangle.Right, true, true);

                JetWorksheet worksheet = StaticBatchExecutionContext.Current.GetSheet(sheetName);
                JetWorksheet formulaSheet = StaticBatchExecutionContext.Current.Workbook.GetFormulaSheet(worksheet, FormulaSheetType.Normal);

                // With no formula sheet, the placeholders go straight into the original sheet.
                string workingSheetName = formulaSheet?.Name ?? sheetName;
                JetRange range2 = StaticBatchExecutionContext.Current.GetRange(workingSheetName, range);
                object[,] formulaList = range2.FormulaList;

                foreach(CellKey key in RemovedFormulas.GetCells(sheetName))
                {
                    int row = key.Row - boundingRectangle.Top + 1;
                    int column = key.Column - boundingRectangle.Left + 1;
                    formulaList[row, column] = ReplicationBatchExecutionManager.JetFunctionReplacementCharacter;
                }

                // The removed cells are taken off the run context's function list for this sheet
                // so they are not handled again as ordinary functions.
                ReportRunContext.Current.JetFunctions.RemoveCells(sheetName, RemovedFormulas.GetCells(sheetName));

                // Only when writing to a separate formula sheet, every non-empty string in the
                // block is stored as text with a leading apostrophe.
                if(workingSheetName != sheetName)
                {
                    for(int row = 1; row <= formulaList.GetLength(0); row++)
                    {
                        for(int column = 1; column <= formulaList.GetLength(1); column++)
                        {
                            if(formulaList[row, column] is string formula &&
                               !string.IsNullOrEmpty(formula))
                            {
                                formulaList[row, column] = "'" + formula;
                            }
                        }
                    }
                }

                // If the bulk write fails, the placeholders are written one cell at a time; the
                // apostrophe prefixing above is not repeated there.
                if(!range2.TrySetFormulaList(formulaList, setEmptyStrings: false, setEmptyBreaksFormulaSetting: false))
                {
                    InsertFormulaPlaceholdersFallback(sheetName, worksheet, formulaSheet);
                }
            }
        }

        private void InsertFormulaPlaceholdersFallback(string sheetName, JetWorksheet worksheet, JetWorksheet formulaSheet)
        {
            JetLogger.Instance.Log(() => "SheetName: " + sheetName);

            // Uses the same target as the bulk write: the formula sheet when present, otherwise
            // the original sheet.
            if(formulaSheet != null)
            {
                worksheet = formulaSheet;
            }

            foreach(CellKey key in RemovedFormulas.GetCells(sheetName))
            {
                using(JetRange cell = worksheet.Cell(key.Row, key.Column))
                {
                    cell.Formula = ReplicationBatchExecutionManager.JetFunctionReplacementCharacter;
                }
            }
        }

        /// <summary>
        /// Failures are contained at three levels: a data source that fails marks all its cells as
        /// errors, a company that fails marks only that company's cells, and a failed batch marks
        /// only that batch.
        /// </summary>
        private LargeDictionary<string, List<Tuple<CellKey, object>>> ExecuteQueries(StaticCellFunctionDictionary queryDictionary,
                                                                              LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            JetLogger.Instance.Log();

            LargeDictionary<string, List<Tuple<CellKey, object>>> resultDictionary = new LargeDictionary<string, List<Tuple<CellKey, object>>>(StringComparer.CurrentCultureIgnoreCase);

            foreach(string dataSourceName in queryDictionary.DataSources)
            {
                try
                {
                    IJetDataSource dataSource = DataSourceManager.Instance.OpenDataSource(dataSourceName);

                    foreach(string company in queryDictionary.GetCompanies(dataSourceName))
                    {
                        try
                        {
                            // Sources without company support run their queries without opening a
                            // company, and those queries arrive grouped under the empty company
                            // name.
                            if(dataSource.Info.SupportsCompanies)
                            {
                                dataSource.OpenCompany(company);
                            }

                            foreach(QueryTypes queryType in queryDictionary.GetQueryTypes(dataSourceName, company))
                            {
                                JetLogger.Instance.Log(() => $"Data Source: {dataSourceName}, Company: {company}, Query type: {queryType}");
                                Tuple<CellKey, JetFunction, int>[] queries = queryDictionary.GetQueries(dataSourceName, company, queryType);

                                ExecuteQueries(dataSource, queries, resultDictionary, errorCells);
                            }
                        }
                        catch(Exception ex)
                        {
                            JetLogger.Instance.Log(ex);
                            // Every query type for this company is marked as an error, including
                            // any types that already returned results before the failure.
                            AddCompanyErrorCells(dataSourceName, company, queryDictionary, errorCells);
                        }
                    }
                }
                catch(Exception ex)
                {
                    JetLogger.Instance.Log(ex);
                    AddDataSourceErrorCells(dataSourceName, queryDictionary, errorCells);
                }
            }

            return resultDictionary;
        }

        /// <summary>
        /// Runs one group of queries in a single data source call and feeds each result into its
        /// cell's token.
        /// </summary>
        private void ExecuteQueries(IJetDataSource dataSource, Tuple<CellKey, JetFunction, int>[] queries, LargeDictionary<string, List<Tuple<CellKey, object>>> resultDictionary,
                                    LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            try
            {
                // The result array is read index for index against the queries, so results[i] must
                // answer queries[i].
                object[] results = dataSource.ExecuteQueries(queries.Select(q => q.Item2.QueryInfo).ToArray());

                for(int index = 0; index < queries.Length; index++)
                {
                    // The sheet's list is made sure to exist even if no cell on the sheet is
                    // complete yet.
                    resultDictionary.TryAdd(queries[index].Item1.SheetName, () => new List<Tuple<CellKey, object>>());

                    StaticFunctionToken functionToken = RemovedFormulas.GetValue(queries[index].Item1);
                    // Item3 is the sub-function index, so only that part of the cell's formula
                    // receives this result.
                    functionToken.InsertQueryResult(results[index], queries[index].Item3);

                    // The result is also stored in the function cache for this function.
                    FunctionCache.CacheResult(queries[index].Item2, results[index], false);

                    // A cell's formula is queued only when all its parts have results; a cell with
                    // three functions is queued after its third result, whichever group supplies
                    // it.
                    if(!functionToken.NeedsResults)
                    {
                        resultDictionary[queries[index].Item1.SheetName].Add(new Tuple<CellKey, object>(queries[index].Item1, functionToken.GetResultFormula()));
                    }
                }
            }
            catch(Exception ex)
            {
                JetLogger.Instance.Log(ex);
                // A failed batch sends every cell and index in it to the error list, so those
                // parts end up as "#VALUE!".
                AddQueryErrorCells(queries, errorCells);
            }
        }

        private void AddDataSourceErrorCells(string dataSourceName, StaticCellFunctionDictionary queryDictionary, LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            foreach(string company in queryDictionary.GetCompanies(dataSourceName))
            {
                AddCompanyErrorCells(dataSourceName, company, queryDictionary, errorCells);
            }
        }

        private void AddCompanyErrorCells(string dataSourceName, string company, StaticCellFunctionDictionary queryDictionary,
                                          LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            foreach(QueryTypes queryType in queryDictionary.GetQueryTypes(dataSourceName, company))
            {
                AddQueryErrorCells(queryDictionary.GetQueries(dataSourceName, company, queryType), errorCells);
            }
        }

        private void AddQueryErrorCells(Tuple<CellKey, JetFunction, int>[] queries, LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            foreach(Tuple<CellKey, JetFunction, int> query in queries)
            {
                errorCells.TryAdd(query.Item1.SheetName, () => new List<Tuple<CellKey, int>>(), cells => cells.Add(new Tuple<CellKey, int>(query.Item1, query.Item3)));
            }
        }

        /// <summary>
        /// Writes results and errors back into each sheet's bounding block of the original sheet in
        /// one bulk write.
        /// </summary>
        private void InsertQueryResults(LargeDictionary<string, List<Tuple<CellKey, object>>> resultDictionary, LargeDictionary<string, List<Tuple<CellKey, int>>> errorCells)
        {
            JetLogger.Instance.Log();

            foreach(string sheetName in RemovedFormulas.SheetNames)
            {
                BoundingRectangle boundingRectangle = RemovedFormulas.GetBoundingRectangle(sheetName);

                string range = ExcelReference.GetString(string.Empty, boundingRectangle.Top, boundingRectangle.Left, true, true) + ":" +
                               ExcelReference.GetString(string.Empty, boundingRectangle.Bottom, boundingRectangle.Right, true, true);

                JetRange jetRange = StaticBatchExecutionContext.Current.GetRange(sheetName, range);
                object[,] formulaList = jetRange.FormulaList;

                // A sheet with no completed results skips this step, and results stays null.
                if(resultDictionary.TryGetValue(sheetName, out List<Tuple<CellKey, object>> results))
                {
                    foreach(Tuple<CellKey, object> tuple in results)
                    {
                        int row = tuple.Item1.Row - boundingRectangle.Top + 1;
                        int column = tuple.Item1.Column - boundingRectangle.Left + 1;
                        formulaList[row, column] = tuple.Item2;
                    }
                }

                if(errorCells.TryGetValue(sheetName, out List<Tuple<CellKey, int>> errors))
                {
                    foreach(Tuple<CellKey, int> tuple in errors)
                    {
                        StaticFunctionToken functionToken = RemovedFormulas.GetValue(tuple.Item1);
                        // An error fills its part with "#VALUE!", which can complete a cell whose
                        // other parts succeeded earlier but were still waiting; that cell is
                        // written here rather than from the results list.
                        functionToken.InsertQueryResult("#VALUE!", tuple.Item2);

                        if(!functionToken.NeedsResults)
                        {
                            int row = tuple.Item1.Row - boundingRectangle.Top + 1;
                            int column = tuple.Item1.Column - boundingRectangle.Left + 1;
                            formulaList[row, column] = functionToken.GetResultFormula();
                        }
                    }
                }

                // On failure, results or errors may still be null when their sheet had no entries,
                // which the fallback checks for.
                if(!jetRange.TrySetFormulaList(formulaList, setEmptyStrings: false, setEmptyBreaksFormulaSetting: false))
                {
                    InsertQueryResultsFallback(sheetName, results, errors);
                }
            }
        }

        /// <summary>
        /// Writes the same values one cell at a time; error cells are not given "#VALUE!" again
        /// because the main path already inserted it into their tokens.
        /// </summary>
        private void InsertQueryResultsFallback(string sheetName, List<Tuple<CellKey, object>> results, List<Tuple<CellKey, int>> errors)
        {
            JetLogger.Instance.Log(() => "Sheet Name: " + sheetName);

            JetWorksheet workingSheet = StaticBatchExecutionContext.Current.GetSheet(sheetName);

            if(results != null)
            {
                foreach(Tuple<CellKey, object> tuple in results)
                {
                    using(JetRange range = workingSheet.Cell(tuple.Item1.Row, tuple.Item1.Column))
                    {
                        //NOTE: Shadow worksheets seem to have random failures with inserting non-breaking normal text formulae into cells.  As a result,
                        // a try-catch block is required when attempting to assign a normal non-breaking XLSX formula to a cell that is not required in
                        // the cache version of the workbook.
                        try
                        {
                            range.Formula = tuple.Item2;
                        }
                        catch(Exception ex)
                        {
                            JetLogger.Instance.Log(ex);
                            // As a last resort the value is stored as text by prefixing an
                            // apostrophe.
                            range.Formula = $"'{tuple.Item2}";
                        }
                    }
                }
            }

            if(errors != null)
            {
                foreach(Tuple<CellKey, int> tuple in errors)
                {
                    using(JetRange range = workingSheet.Cell(tuple.Item1.Row, tuple.Item1.Column))
                    {
                        StaticFunctionToken functionToken = RemovedFormulas.GetValue(tuple.Item1);

                        if(!functionToken.NeedsResults)
                        {
                            range.Formula = functionToken.GetResultFormula();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A formula is rejected as soon as one of its direct precedents fails the recursive check.
        /// </summary>
        private List<CellKey> GetTokensWithInvalidReferences()
        {
            List<CellKey> invalidCells = new List<CellKey>();

            foreach(KeyValuePair<CellKey, StaticFunctionToken> valuePair in RemovedFormulas.Values)
            {
                // The formula's own cell is seeded as already checked, so a chain that leads back
                // to it counts as valid instead of recursing forever.
                HashSet<CellKey> cellsChecked = new HashSet<CellKey>(new[] { valuePair.Key });

                foreach(CellKey precedentKey in StaticBatchExecutionContext.Current.GetPrecedents(valuePair.Key))
                {
                    if(!IsValidReferenceLocation(precedentKey, cellsChecked))
                    {
                        invalidCells.Add(valuePair.Key);
                        break;
                    }
                }
            }

            return invalidCells;
        }

        /// <summary>
        /// A precedent is invalid if it is a removed formula, is replicated, or any of its own
        /// precedents is invalid.
        /// </summary>
        private bool IsValidReferenceLocation(CellKey key, HashSet<CellKey> cellsChecked)
        {
            // Cells already on the current walk count as valid, which ends cycles.
            if(cellsChecked.Contains(key))
            {
                return true;
            }

            // Earlier results are reused, including those computed during walks that started from
            // other formulas.
            if(ReferenceLocationValidity.TryGetValue(key, out bool isValid))
            {
                return isValid;
            }

            isValid = true;

            // Depending on another removed formula rules the cell out.
            if(RemovedFormulas.ContainKey(key))
            {
                isValid = false;
            }
            else if(StaticBatchExecutionContext.Current.IsReplicated(key))
            {
                isValid = false;
            }
            else
            {
                // The cell is marked before recursing so a precedent chain that returns to it
                // stops here.
                cellsChecked.Add(key);

                foreach(CellKey precedentKey in StaticBatchExecutionContext.Current.GetPrecedents(key))
                {
                    // There is no break, so every precedent is visited and cached even after one
                    // is found invalid.
                    if(!IsValidReferenceLocation(precedentKey, cellsChecked))
                    {
                        isValid = false;
                    }
                }
            }

            // Each checked cell is cached only once here, because the first line returned early
            // for cells already on the walk and the second for cells already cached.
            ReferenceLocationValidity.Add(key, isValid);

            return isValid;
        }

        /// <summary>
        /// An empty or null name maps to the default data source's name.
        /// </summary>
        private string NormalizeDataSourceName(string dataSourceName)
        {
            if(string.IsNullOrEmpty(dataSourceName))
            {
                return JetDataSourceSettings.DataSources.Default.Name;
            }

            return dataSourceName;
        }

        /// <summary>
        /// An empty company uses the source's default company only when the source supports
        /// companies; otherwise it stays empty.
        /// </summary>
        private string NormalizeCompanyName(string dataSourceName, string companyName)
        {
            if(string.IsNullOrEmpty(companyName))
            {
                DataSourceInfo dataSourceInfo = JetDataSourceSettings.DataSources[dataSourceName];
                if(dataSourceInfo.SupportsCompanies)
                {
                    companyName = (string)dataSourceInfo.DefaultCompany;
                }
            }

            // A null result becomes an empty string, so grouping never sees a null company.
            return companyName ?? string.Empty;
        }
    }
}
