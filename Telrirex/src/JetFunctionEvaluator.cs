using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;
using Telrirex.Data;
using Telrirex.Framework;
using Telrirex.Functions;

namespace Telrirex
{
    /// <summary>
    /// Computes the worksheet functions for Excel, one call at a time: the result comes from the
    /// function cache when it holds one, otherwise from the function's data source (or, for a
    /// utility, from UtilityEvaluator), and is cached for the next call. Batch runs (Telrirex.BatchExecution) fill the
    /// cache first, so their cells are answered from it.
    /// </summary>
    internal class JetFunctionEvaluator : IDisposable
    {
        private readonly HashSet<string> mySlicersLoaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Tuple<string, Location>> myCalcFormulaCells = new List<Tuple<string, Location>>();

        public static JetFunctionEvaluator Instance { get; private set; }

        public static void Init()
        {
            Instance = new JetFunctionEvaluator();
        }

        /// <summary>
        /// Set while the drilldown recalculates a cell: its result is not cached.
        /// </summary>
        public bool IsDrilldownEvaluation { get; set; }

        /// <summary>
        /// While set, each NP Eval cell that calculates is recorded in EvalLocations.
        /// </summary>
        public bool RecordEvalFunctionLocations { get; set; }

        /// <summary>
        /// The NP Eval cells by sheet name, recalculated once batch values are in place.
        /// </summary>
        public Dictionary<string, List<Location>> EvalLocations { get; } = new Dictionary<string, List<Location>>(StringComparer.OrdinalIgnoreCase);

        public bool SlicersLoaded(string reportName) => mySlicersLoaded.Contains(reportName);

        public void ClearSlicers(string reportName) => mySlicersLoaded.Remove(reportName);

        /// <summary>
        /// Runs the function and returns its result as the cell shows it: the first value of a
        /// list or table, and an empty string for no value.
        /// </summary>
        public object Evaluate(JetFunctionNames functionName, object[] args)
        {
            var function = JetFunctionFactory.CreateFunction(functionName, args);
            bool designMode = ExcelContext.Instance.InDesignMode;

            object result;
            if (IsDrilldownEvaluation || !FunctionCache.TryFindResult(function, designMode, out result))
            {
                // The prefetch works only for a calling cell, so outside a calculation the report
                // manager is not asked.
                if (!string.IsNullOrEmpty(ExcelDnaFunctions.CurrentCallerAddress))
                {
                    ReportManager.Instance.PrefetchFunctionQuery(function);
                }
                result = Execute(function);
                if (!IsDrilldownEvaluation)
                {
                    FunctionCache.CacheResult(function, result, designMode);
                }
            }

            RecordLocations(function);
            return ToCellValue(result);
        }

        /// <summary>
        /// An NL Table function's records go into its LookupValues, which the report expands.
        /// </summary>
        public void EvaluateTableFunction(JetFunction function)
        {
            if (function.LookupValues == null)
            {
                function.LookupValues = Execute(function) as object[,] ?? new object[0, 0];
            }
        }

        /// <summary>
        /// Recalculates the cells whose functions hold a calculated formula, after the whole
        /// report has calculated.
        /// </summary>
        public void CalculateCalcFormulaCells()
        {
            if (myCalcFormulaCells.Count == 0 || ExcelContext.Instance.Report == null)
            {
                return;
            }

            var cells = myCalcFormulaCells.ToList();
            myCalcFormulaCells.Clear();
            using (var sheets = ExcelContext.Instance.Report.Worksheets)
            {
                foreach (var cell in cells.Where(c => sheets.Contains(c.Item1)))
                {
                    using (var sheet = sheets[cell.Item1])
                    using (var range = sheet.ReplicationCell(cell.Item2.Start.Y, cell.Item2.Start.X))
                    {
                        range.Calculate();
                    }
                }
            }
        }

        private static object Execute(JetFunction function)
        {
            if (function.FunctionType == FunctionTypes.Utility)
            {
                return UtilityEvaluator.Evaluate(function.UtilityInfo);
            }
            if (function.LookupValues != null)
            {
                return function.LookupValues;
            }

            var dataSource = DataSourceManager.Instance.OpenDataSource(function.DataSourceName);
            if (!dataSource.TryExecuteMultiCompanySumQuery(function.CompanyName, function.QueryInfo, out var result))
            {
                if (!string.IsNullOrEmpty(function.CompanyName))
                {
                    dataSource.OpenCompany(function.CompanyName);
                }
                result = dataSource.ExecuteQuery(function.QueryInfo);
            }
            return result;
        }

        private void RecordLocations(JetFunction function)
        {
            bool isEval = function is NPFunction && function.FunctionType == FunctionTypes.Utility && function.UtilityInfo.UtilityType == UtilityTypes.Eval;
            if (!(isEval && RecordEvalFunctionLocations) && !function.ContainsCalcFormula)
            {
                return;
            }

            string caller = ExcelDnaFunctions.CurrentCallerAddress;
            if (caller == null || !ExcelReference.ParseString(caller, out string sheetName, out Location location, out AddressMode _) || string.IsNullOrEmpty(sheetName))
            {
                return;
            }

            if (function.ContainsCalcFormula)
            {
                myCalcFormulaCells.Add(Tuple.Create(sheetName, location));
            }
            if (isEval && RecordEvalFunctionLocations)
            {
                if (!EvalLocations.TryGetValue(sheetName, out var locations))
                {
                    EvalLocations[sheetName] = locations = new List<Location>();
                }
                locations.Add(location);
            }
        }

        private static object ToCellValue(object result)
        {
            if (result is Array values && !(result is byte[]))
            {
                result = values.Length == 0 ? null : values.Cast<object>().First();
            }
            return result == null || result is DBNull ? string.Empty : result;
        }

        public void Dispose()
        {
            mySlicersLoaded.Clear();
            myCalcFormulaCells.Clear();
            EvalLocations.Clear();
        }
    }
}
