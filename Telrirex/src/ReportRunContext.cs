using System;
using System.Collections.Generic;
using System.Linq;

using Telrirex.BatchExecution;
using Telrirex.Excel;
using Telrirex.Functions;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex
{
    /// <summary>
    /// Contains all cells and ranges copied from a report to run calculations.
    /// </summary>
    class ReportRunContext: IDisposable
    {
        /// <summary>
        /// Only int cell values found in ErrorCodes mark a cell as an error. The set is built on
        /// first use and shared by all contexts.
        /// </summary>
        static HashSet<int> myErrorCodes;

        #region Properties

        /// <summary>
        /// Gets the Context for the current report run.
        /// </summary>
        public static ReportRunContext Current { get; private set; }

        /// <summary>
        /// Gets and sets the indicator to determine if the report has any formula sheets.
        /// </summary>
        public bool HasFormulaSheets { get; private set; }

        /// <summary>
        /// Codes that indicate the cell has no valid value, these values are dependent
        /// on the locale of the excel instance.
        /// </summary>
        static HashSet<int> ErrorCodes => myErrorCodes ?? (myErrorCodes = new HashSet<int>(new[]
        {
            -2146826281, -2146826246, -2146826259, -2146826288,
            -2146826252, -2146826265, int.MinValue, -2146826273
        }));

        /// <summary>
        /// Contains a list of tuples [sheet, row, column] for cells that have Jet functions.
        /// </summary>
        public JetFunctionLocationCollection JetFunctions { get; }
            = new JetFunctionLocationCollection();

        /// <summary>
        /// Contains a list of tuples [sheet, row, column] for cells that have picture functions.
        /// </summary>
        public JetFunctionLocationCollection PictureFunctions { get; }
            = new JetFunctionLocationCollection();

        /// <summary>
        /// Contains a list of tuples [sheet, row, column] for cells that have table functions.
        /// </summary>
        public JetFunctionLocationCollection TableFunctions { get; }
            = new JetFunctionLocationCollection();

        /// <summary>
        /// Contains sheet replicators mapped by sheet name.
        /// </summary>
        public LargeDictionary<string, SheetReplicator> SheetReplicators { get; }
            = new LargeDictionary<string, SheetReplicator>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Key is a standarized sheet name from a report and the value is either
        /// the first Jet var next to the date tag or 1. This is required to
        /// balance the rows authored in other sheets and terminal rows that should
        /// be crossed with terminal columns in other sheets.
        /// </summary>
        public LargeDictionary<string, int> FirstReplicatedRow { get; }
            = new LargeDictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Key is a standarized sheet name from a report and the value is either the first
        /// column to the left of the var next to the date tag or 1. This is required to
        /// balance the rows authored in other sheets and terminal rows that should be
        /// crossed with terminal columns in other sheets.
        /// </summary>
        public LargeDictionary<string, int> FirstReplicatedColumn { get; }
            = new LargeDictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Cache for parsed formulas.
        /// </summary>
        public LargeDictionary<CellKey, CellFormula> AllFormulas { get; }
            = new LargeDictionary<CellKey, CellFormula>();

        /// <summary>
        /// Contains a list of all the cells with error values in the report. These cells
        /// are always an input with some value that couldn't be parsed properly maybe due
        /// to locale of dates or numbers.
        /// </summary>
        public HashSet<CellKey> ErrorCells { get; }
            = new HashSet<CellKey>();
        #endregion

        /// <summary>
        /// The constructor scans every report sheet, so a context is complete before Begin
        /// publishes it.
        /// </summary>
        private ReportRunContext()
        {
            Initialize();
        }

        /// <summary>
        /// Creates a new context as soon as it is requested.
        /// </summary>
        public static IDisposable Begin()
        {
            // Only one context may exist at a time. Current returns to null only in Dispose, so
            // every Begin must be paired with disposing the returned object.
            if (Current != null)
            {
                throw new InvalidOperationException("You can only create one ReportRunContext at a time.");
            }
            // Current is set only after construction succeeds, so a failed scan leaves no context
            // behind.
            Current = new ReportRunContext();
            return Current;
        }

        #region Privates

        /// <summary>
        /// Fills up the context dictionaries containing:
        /// - Dates that trigger replicators.
        /// - Formulas and their precedents.
        /// - Locations of Jet functions.
        /// </summary>
        void Initialize()
        {
            foreach (var reportSheet in ExcelContext.Instance.Report.ReportSheets)
            {
                // Each report sheet and its formula sheet are disposed as soon as they are parsed.
                using (reportSheet)
                using (var formulaSheet = ExcelContext.Instance.Report.GetFormulaSheet(reportSheet, FormulaSheetType.Streamlined))
                {
                    if (formulaSheet != null)
                    {
                        HasFormulaSheets = true;
                    }
                    // Without a formula sheet, the report sheet supplies both formulas and values.
                    // HasFormulaSheets becomes true if any sheet had one.
                    ParseFormulas(reportSheet, formulaSheet?? reportSheet);
                }
            }
        }

        /// <summary>
        /// Parses the formulas of a sheet.
        /// </summary>
        /// <param name="reportSheet">sheet containing formatting.</param>
        /// <param name="formulaSheet">sheet from where to take the formulas from.</param>
        void ParseFormulas(JetWorksheet reportSheet, JetWorksheet formulaSheet)
        {
            // Values are read from the report sheet at the formula range's address, so formulas[i,
            // j] and values[i, j] describe the same cell.
            using (var usedRange = formulaSheet.UsedRange)
            using (var valuesRange = reportSheet.GetRange(usedRange.GetAddress(AddressMode.AbsoluteColumnAbsoluteRow, false)))
            {
                var sheetName = reportSheet.Name;
                var formulas = usedRange.FormulaList;
                var values = valuesRange.ValueList;
                var firstRow = usedRange.Row;
                var firstColumn = usedRange.Column;
                // Both trackers last for one sheet: only that sheet's first Rows marker is kept,
                // and its leftmost Columns marker wins.
                var foundFirstRowReplicator = false;
                var firstReplicatedColumn = int.MaxValue;
                // One failure stops the rest of this sheet but not the other sheets.
                try
                {
                    // The arrays are indexed from 1. Example: a used range starting at row 3,
                    // column 2 maps i = 1, j = 1 to row 3, column 2.
                    for (var i = 1; i <= formulas.GetLength(0); i++)
                    {
                        for (var j = 1; j <= formulas.GetLength(1); j++)
                        {
                            // Relative indices based on a Used Range start address
                            var row = firstRow + i - 1;
                            var column = firstColumn + j - 1;
                            var formula = Convert.ToString(formulas[i, j]);
                            
                            // We don't want values
                            if (formula?.StartsWith("=") == true)
                            {
                                // Every formula must be cached to calculate errors.
                                ParseFormula(reportSheet, formulaSheet, sheetName, row, column, formula, values[i, j],
                                    ref foundFirstRowReplicator, ref firstReplicatedColumn);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    JetLogger.Instance.Log(e);
                }
            }
        }

        /// <summary>
        /// Parses a given cell to see if there is a formula and replicator associated with it.
        /// </summary>
        /// <param name="reportSheet">sheet containing formatting.</param>
        /// <param name="formulaSheet">sheet from where the formulas come from.</param>
        /// <param name="sheetName">name of the sheet in the current report.</param>
        /// <param name="row">row index.</param>
        /// <param name="column">column index.</param>
        /// <param name="formula">formula to parse.</param>
        /// <param name="value">formula value.</param>
        /// <param name="foundFirstRowReplicator">this is a parameter that doesn't belongs to most scenarios,
        /// can be ignored.</param>
        /// <param name="firstReplicatedColumn">this is a parameter that doesn't belongs to most scenarios,
        /// can be ignored.</param>
        void ParseFormula(JetWorksheet reportSheet, JetWorksheet formulaSheet, string sheetName, int row, int column, string formula, object value, ref bool foundFirstRowReplicator, ref int firstReplicatedColumn)
        {
            try
            {
                var cellKey = CellKey.Create(sheetName, row, column);
                
                // Only common errors
                if (value is int errorCode)
                {
                    // The error is recorded before parsing, so it stays even if the formula later
                    // fails to parse.
                    if (ErrorCodes.Contains(errorCode))
                    {
                        ErrorCells.Add(cellKey);
                    }
                }

                var cellFormula = new CellFormula(cellKey, formula);
                
                // This is a pure formula to parse its precedents.
                AllFormulas.Add(cellKey, cellFormula);

                // Only the first Jet function start token is considered; the loop breaks after it
                // either way.
                for (var i = 0; i < cellFormula.Tokenizer.Count; i++)
                {
                    var token = cellFormula.Tokenizer[i];
                    if (token.Type == FunctionTokenType.Function &&
                        token.Subtype == FunctionTokenSubtype.Start &&
                        JetFunction.IsJetFunction(token.Value))
                    {
                        // Jet function
                        var addJetFunction = true;
                        // Markers count only when the Jet function opens the formula and is
                        // followed by a non-empty text argument.
                        if (i == 0 && cellFormula.Tokenizer.Count > 1)
                        {
                            var nextToken = cellFormula.Tokenizer[i + 1];
                            if (nextToken.Type == FunctionTokenType.Operand &&
                                nextToken.Subtype == FunctionTokenSubtype.Text &&
                                !string.IsNullOrEmpty(nextToken.Value))
                            {
                                var nl = token.Value.IsEquivalentTo("NL");
                                var parsed = false;
                                if (nl)
                                {
                                    parsed = ParseNLScalar(sheetName, row, column, nextToken.Value, ref addJetFunction);
                                }
                                // An NL call that is neither Picture nor Table, or any GL call, is
                                // checked for replicator markers and is still recorded as a Jet
                                // function.
                                if (!parsed)
                                {
                                    var gl = token.Value.IsEquivalentTo("GL");
                                    if (nl || gl) // only one of these
                                    {
                                        ParseReplicator(reportSheet, formulaSheet, sheetName, row, column, nextToken.Value,
                                            ref foundFirstRowReplicator, ref firstReplicatedColumn);
                                    }
                                }
                            }
                        }
                        // Table cells go only to TableFunctions, while Picture cells go to both
                        // PictureFunctions and JetFunctions.
                        if (!addJetFunction)
                        {
                            break;
                        }
                        // We only care for formulas with Jet functions.
                        JetFunctions.Add(sheetName, row, column);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged per cell, so one bad formula does not stop the sheet. Entries
                // added to ErrorCells or AllFormulas before the failure remain.
                JetLogger.Instance.Log(e);
            }
        }

        /// <summary>
        /// Parses a NL formula with picture or table.
        /// </summary>
        /// <param name="sheetName">name of the report sheet.</param>
        /// <param name="row">row of the formula.</param>
        /// <param name="column">column of the formula.</param>
        /// <param name="whatValue">value of the NL function.</param>
        /// <param name="addJetFunction">output to determine if the add to Jet functions.</param>
        /// <returns>true if the NL function value is 'Picture' or 'Table'.</returns>
        bool ParseNLScalar(string sheetName, int row, int column, string whatValue, ref bool addJetFunction)
        {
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
        
        /// <summary>
        /// Parses a replicator
        /// </summary>
        void ParseReplicator(JetWorksheet reportSheet, JetWorksheet formulaSheet, string sheetName, int row, int column, string whatValue, ref bool foundFirstRowReplicator, ref int firstReplicatedColumn)
        {
            // Only the first Sheets marker found on a sheet creates a replicator.
            if (JetTags.AreEqual(whatValue, "Sheets") &&
                !SheetReplicators.ContainsKey(sheetName))
            {
                // When formulaSheet is null, the formula cell comes from the report sheet and no
                // separate report cell is passed.
                var formulaCell = formulaSheet == null? reportSheet.Cell(row, column) : formulaSheet.Cell(row, column);
                var reportCell = formulaSheet == null ? null : reportSheet.Cell(row, column);
                SheetReplicators.Add(sheetName, new SheetReplicator(formulaCell, reportCell));
            }
            else if (!foundFirstRowReplicator && JetTags.StartsWith(whatValue, "Rows"))
            {
                // Cells are scanned row by row, so this keeps the topmost Rows marker, and the
                // leftmost one within that row.
                foundFirstRowReplicator = true;
                FirstReplicatedRow.Add(sheetName, row);
            }
            else if(JetTags.StartsWith(whatValue, "Columns"))
            {
                // The entry is overwritten with the running minimum. Example: markers in columns 7
                // and then 4 leave 4.
                firstReplicatedColumn = Math.Min(firstReplicatedColumn, column);
                FirstReplicatedColumn[sheetName] = firstReplicatedColumn;
            }
        }
        #endregion

        #region Dispose fields and methods

        // Flag: Has Dispose already been called?
        bool Disposed
        {
            get;
            set;
        }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected void Dispose(bool disposing)
        {
            if (Disposed) 
                return;

            if (disposing)
            {
                JetFunctions.Dispose();
                PictureFunctions.Dispose();
                TableFunctions.Dispose();
                SheetReplicators.Clear();
                FirstReplicatedRow.Clear();
                FirstReplicatedColumn.Clear();
                // Clearing Current lets the next Begin create a new context.
                Current = null;
            }

            Disposed = true;
        }

        #endregion
    }
}
