/*
 * Scans the replication worksheets of an Excel context once, when a run begins, and records where
 * formulas and special functions sit so later steps can look them up by sheet and cell. Begin
 * creates the single Current instance, whose constructor walks each report sheet and feeds every
 * formula cell through ParseFormula. Formulas come from a paired formula sheet when one exists,
 * otherwise from the report sheet, while values always come from the report sheet. ParseFormula
 * registers the formula, marks cells holding a listed error code, and sorts the first recognised
 * function into the jet, picture or table collections or into sheet, row and column replicator
 * records. Dispose releases the collections and clears Current so another run can begin.
 */
namespace Telrirex.BatchExecution
{
    using Telrirex.Excel.Shared.Enums;
    using Telrirex.Excel.Shared.Interfaces;
    using Telrirex.Excel.Shared.Replication;
    using Telrirex.Functions;
    using GartaDex;
    using GartaDex.Resources;
    using System;
    using System.Collections.Generic;

    internal class ReportRunContext : IDisposable
    {
        /// <summary>
        /// Set only by Begin and cleared only by Dispose; Begin refuses while it is non-null, so at
        /// most one context is reachable here at a time.
        /// </summary>
        public static ReportRunContext Current { get; private set; }

        static HashSet<int> myErrorCodes;

        /// <summary>
        /// Built on first access; an int cell value found in this set makes ParseFormula add that
        /// cell to ErrorCells.
        /// </summary>
        static HashSet<int> ErrorCodes => myErrorCodes ?? (myErrorCodes = new HashSet<int>(new[]
        {
            -2146826281,
            -2146826246,
            -2146826259,
            -2146826288,
            -2146826252,
            -2146826265,
            int.MinValue,
            -2146826273,
        }));

        /// <summary>
        /// Read only during Initialize; this class never disposes it.
        /// </summary>
        readonly IExcelContext myExcelContext;

        /// <summary>
        /// Becomes true once any report sheet has a separate formula sheet of the Report type.
        /// </summary>
        public bool HasFormulaSheets { get; private set; }

        /// <summary>
        /// Holds cells with a recognised function, including picture functions and replicators, but
        /// not NL table functions, which go only to TableFunctions.
        /// </summary>
        public JetFunctionLocationCollection JetFunctions { get; } = new JetFunctionLocationCollection();

        public JetFunctionLocationCollection PictureFunctions { get; } = new JetFunctionLocationCollection();

        public JetFunctionLocationCollection TableFunctions { get; } = new JetFunctionLocationCollection();

        /// <summary>
        /// Keys use current-culture, case-insensitive comparison, so sheet names differing only in
        /// case share one entry.
        /// </summary>
        public LargeDictionary<string, SheetReplicator> SheetReplicators { get; } = new LargeDictionary<string, SheetReplicator>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// One entry per sheet: the row of its first Rows replicator in row-by-row scan order.
        /// </summary>
        public LargeDictionary<string, int> FirstReplicatedRow { get; } = new LargeDictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Per sheet, the smallest column holding any Columns replicator.
        /// </summary>
        public LargeDictionary<string, int> FirstReplicatedColumn { get; } = new LargeDictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);

        public LargeDictionary<CellKey, CellFormula> AllFormulas { get; } = new LargeDictionary<CellKey, CellFormula>();

        public HashSet<CellKey> ErrorCells { get; } = new HashSet<CellKey>();

        private ReportRunContext(IExcelContext excelContext)
        {
            // Checked before Initialize runs, since the scan dereferences the context at once.
            myExcelContext = excelContext ?? throw new ArgumentNullException(nameof(excelContext));

            Initialize();
        }

        /// <summary>
        /// Returns the instance as IDisposable so a caller can wrap a run in a using block; it
        /// stays reachable through Current until disposed.
        /// </summary>
        public static IDisposable Begin(IExcelContext excelContext)
        {
            if (Current != null)
            {
                throw new InvalidOperationException($"You can only create one {nameof(ReportRunContext)} at a time.");
            }

            // Assigned only after the constructor finishes, so if the scan throws, Current stays
            // null and Begin can be called again.
            Current = new ReportRunContext(excelContext);

            return Current;
        }

        private void Initialize()
        {
            foreach (var reportSheet in myExcelContext.ReplicationWorksheets)
            {
                // Each report sheet and its formula sheet are disposed as soon as that sheet has
                // been scanned.
                using (reportSheet)
                {
                    using (var formulaSheet = myExcelContext.GetReplicationFormulaSheet(reportSheet, FormulaSheetType.Report))
                    {
                        if (formulaSheet != null)
                        {
                            HasFormulaSheets = true;
                        }

                        // Without a formula sheet the report sheet is passed twice, supplying both
                        // formulas and values.
                        ParseFormulas(reportSheet, formulaSheet ?? reportSheet);
                    }
                }
            }
        }

        private void ParseFormulas(IJetWorksheet reportSheet, IJetWorksheet formulaSheet)
        {
            using (var formulaRange = formulaSheet.UsedRange)
            {
                // Values are read over the same address as the formula sheet's used range, so
                // formula and value arrays line up index for index.
                using (var reportRange = reportSheet.GetReplicationRange(formulaRange.GetAddress()))
                {
                    var sheetName = reportSheet.Name;
                    var formulas = formulaRange.FormulaList;
                    var values = reportRange.ValueList;
                    var row0 = formulaRange.Row;
                    var column0 = formulaRange.Column;
                    var foundFirstRowReplicator = false;
                    // Starts at int.MaxValue so the first Columns replicator's column always wins
                    // the first Math.Min.
                    var firstReplicatedColumn = int.MaxValue;

                    try
                    {
                        for (var i = 1; i <= formulas.GetLength(0); i++)
                        {
                            for (var j = 1; j <= formulas.GetLength(1); j++)
                            {
                                // The arrays are indexed from 1; with a used range starting at row
                                // 3, column 2, element [2,4] maps to row 4, column 5.
                                var row = row0 + i - 1;
                                var column = column0 + j - 1;
                                var formula = Convert.ToString(formulas[i, j]);
                                // Only text starting with "=" counts as a formula, so constants
                                // and blank cells are skipped.
                                if (formula?.StartsWith("=") == true)
                                {
                                    ParseFormula(
                                        reportSheet, 
                                        formulaSheet, 
                                        sheetName, 
                                        row,
                                        column,
                                        formula, 
                                        values[i, j],
                                        ref foundFirstRowReplicator,
                                        ref firstReplicatedColumn);
                                }
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        // A failure stops the rest of this sheet only; it is logged and Initialize
                        // moves on to the next sheet.
                        JetLogger.Instance.Log(error);
                    }
                }
            }
        }

        private void ParseFormula(
            IJetWorksheet reportSheet,
            IJetWorksheet formulaSheet,
            string sheetName, 
            int row, 
            int column, 
            string formula, 
            object value,
            ref bool foundFirstRowReplicator,
            ref int firstReplicatedColumn)
        {
            try
            {
                var key = CellKey.Create(sheetName, row, column);

                //If value is an integer and is also an error, add to the register.
                if (value is int number && ErrorCodes.Contains(number))
                {
                    ErrorCells.Add(key);
                }

                // Every formula is registered here, whether or not it contains a recognised
                // function.
                var cellFormula = new CellFormula(key, formula);
                AllFormulas.Add(key, cellFormula);

                // The loop ends at the first function-start token naming a recognised function;
                // later ones in the same formula are not examined.
                for (var i = 0; i < cellFormula.Tokenizer.Count; i++)
                {
                    var functionToken = cellFormula.Tokenizer[i];
                    if (functionToken.Type == FunctionTokenType.Function &&
                        functionToken.Subtype == FunctionTokenSubtype.Start &&
                        JetFunction.IsJetFunction(functionToken.Value))
                    {
                        var addJetFunctions = true;
                        // The argument is inspected only when the function is the very first token
                        // and is followed by a non-empty text operand, as in =NL("Rows", ...).
                        if (i == 0 && cellFormula.Tokenizer.Count > 1)
                        {
                            var function = cellFormula.Tokenizer[i + 1];
                            if (function.Type == FunctionTokenType.Operand &&
                                function.Subtype == FunctionTokenSubtype.Text &&
                                !string.IsNullOrEmpty(function.Value))
                            {
                                var isNlFunction = functionToken.Value.IsEquivalentTo("NL");
                                var isGlFunction = functionToken.Value.IsEquivalentTo("GL");

                                //Check here to see if it's a scalar value.
                                if ((isNlFunction && !ParseNLScalar(sheetName, row, column, function.Value, ref addJetFunctions)) ||
                                    isGlFunction)
                                {
                                    ParseReplicator(
                                        reportSheet, 
                                        formulaSheet, 
                                        sheetName, 
                                        row,
                                        column,
                                        function.Value, 
                                        ref foundFirstRowReplicator,
                                        ref firstReplicatedColumn);
                                }
                            }
                        }

                        // Table functions stop here without a JetFunctions entry, while picture
                        // functions and replicators are still added below.
                        if (!addJetFunctions)
                        {
                            break;
                        }

                        JetFunctions.Add(sheetName, row, column);
                        break;
                    }
                }
            }
            catch (Exception error)
            {
                JetLogger.Instance.Log(error);
            }
        }

        /// <summary>
        /// Returns true when the NL argument names a scalar kind; only Table clears addJetFunction,
        /// so a picture cell is recorded both as a picture and a jet function.
        /// </summary>
        private bool ParseNLScalar(string sheetName, int row, int column, string whatValue, ref bool addJetFunction)
        {
            //Check here to see if it's a scalar value.
            if (JetTags.AreEqual(whatValue, "Picture"))
            {
                PictureFunctions.Add(sheetName, row, column);
                return true;
            }

            if (JetTags.AreEqual(whatValue, "Table"))
            {
                addJetFunction = false;
                TableFunctions.Add(sheetName, row, column);
                return true;
            }

            return false;
        }

        private void ParseReplicator(
            IJetWorksheet reportSheet,
            IJetWorksheet formulaSheet,
            string sheetName, 
            int row, 
            int column, 
            string whatValue, 
            ref bool foundFirstRowReplicator,
            ref int firstReplicatedColumn)
        {
            // Only the first Sheets replicator per sheet is kept; a later one on the same sheet is
            // not recorded here.
            if (JetTags.AreEqual(whatValue, "Sheets") &&
                !SheetReplicators.ContainsKey(sheetName))
            {
                // When a formula sheet is present, the replicator cell comes from it and the
                // matching report cell is kept alongside it.
                var cell = formulaSheet == null
                    ? reportSheet.ReplicationCell(row, column)
                    : formulaSheet.ReplicationCell(row, column);

                var reportCell = formulaSheet == null
                    ? null
                    : reportSheet.ReplicationCell(row, column);

                SheetReplicators.Add(sheetName, new SheetReplicator(cell, reportCell));
                return;
            }

            // The flag is shared for the whole sheet scan, and rows are scanned top to bottom, so
            // the topmost Rows replicator is the one stored.
            if (!foundFirstRowReplicator && JetTags.StartsWith(whatValue, "Rows"))
            {
                foundFirstRowReplicator = true;
                FirstReplicatedRow.Add(sheetName, row);
                return;
            }

            if (JetTags.StartsWith(whatValue, "Columns"))
            {
                // Each Columns replicator lowers the running minimum; seeing columns 7 then 4
                // stores 7, then overwrites it with 4.
                firstReplicatedColumn = Math.Min(firstReplicatedColumn, column);
                FirstReplicatedColumn[sheetName] = firstReplicatedColumn;
            }
        }

        #region IDisposable

        /// <summary>
        /// Guards Dispose so repeated calls do nothing.
        /// </summary>
        private bool Disposed { get; set; }

        /// <summary>
        /// Disposes the <see cref="ReportRunContext"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the <see cref="ReportRunContext"/>.
        /// </summary>
        /// <param name="disposing">True if disposing;  otherwise, false.</param>
        protected void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    JetFunctions.Dispose();
                    PictureFunctions.Dispose();
                    TableFunctions.Dispose();
                    SheetReplicators.Clear();
                    FirstReplicatedRow.Clear();
                    FirstReplicatedColumn.Clear();
                    // Clearing Current allows Begin to create the next context.
                    Current = null;
                }
                Disposed = true;
            }
        }

        #endregion
    }
}
