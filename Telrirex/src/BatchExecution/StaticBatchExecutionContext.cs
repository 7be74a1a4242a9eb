/*
 * Serves cell values, ranges, named-range values and formula precedents for one workbook during a
 * batch run, caching each in the context so repeated lookups do not go back to the workbook. Begin
 * installs a per-thread context that callers reach through Current, and Dispose releases the
 * cached ranges and report sheets and clears Current so Begin can be called again. Most caches are
 * built lazily on first access. Names are read in a single pass that fills three maps together,
 * and sheet values are read once per sheet into a grid indexed by sheet row and column. Precedent
 * lookups tokenize formulas from ReportRunContext.Current and resolve each range token, name or NP
 * Eval argument into cell keys.
 */
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.BatchExecution {
    /// <summary>
    /// Holds the batch caches for a single workbook; an instance is only created through Begin and
    /// is owned by whoever disposes the IDisposable that Begin returns.
    /// </summary>
    class StaticBatchExecutionContext : IDisposable {
        /// <summary>
        /// ThreadStatic gives each thread its own slot, so a context begun on one thread is
        /// invisible to Current on another, and Begin on a second thread does not see the first.
        /// </summary>
        [ThreadStatic]
        private static StaticBatchExecutionContext myCurrent;

        /// <summary>
        /// Both sheet maps use the current-culture case-insensitive comparer, so "Data" and "DATA"
        /// resolve to the same sheet.
        /// </summary>
        private Dictionary<string, JetWorksheet> myWorksheets;
        private Dictionary<string, JetWorksheet> myReportSheets;

        private LargeDictionary<CellKey, JetRange> myCells;
        private LargeDictionary<Tuple<string, string>, JetRange> myRanges;
        private LargeDictionary<CellKey, CellKeyCollection> myPrecedents;
        private LargeDictionary<CellKey, CellFormula> myJetCellFormulas;

        private Dictionary<string, CellKeyCollection> myNameKeys;
        private Dictionary<string, object> myNameValues;
        /// <summary>
        /// Per relative name: the address mode, the sheet name, and a row and column pair that
        /// holds an absolute number on the fixed axis and an offset from a reference cell on the
        /// relative axis, as filled in by PopulateNames.
        /// </summary>
        private LargeDictionary<string, Tuple<AddressMode, string, int, int>> myRelativeNameOffsets;

        /// <summary>
        /// Keyed by sheet name; each grid is indexed so that [row, column] is the sheet's own row
        /// and column, as arranged by PopulateCellValues.
        /// </summary>
        private Dictionary<string, object[,]> myCellValues;

        private bool? myHasGpDataSource;

        /// <summary>
        /// Throws rather than returning null, so any code that runs outside a Begin/Dispose pair
        /// fails at the first access.
        /// </summary>
        public static StaticBatchExecutionContext Current {
            get {
                if (myCurrent == null) {
                    throw new InvalidOperationException("You must call Begin before requesting the current context.");
                }

                return myCurrent;
            }
        }

        public JetWorkbook Workbook { get; }
        FunctionLiterals Literals { get; }

        /// <summary>
        /// Built on first use from Workbook.Worksheets; the enumerable is disposed after copying,
        /// but the sheet objects it produced stay in the map. Dictionary.Add throws if two sheet
        /// names are equal under the case-insensitive comparer.
        /// </summary>
        Dictionary<string, JetWorksheet> Worksheets {
            get {
                if (myWorksheets == null) {
                    myWorksheets = new Dictionary<string, JetWorksheet>(StringComparer.CurrentCultureIgnoreCase);
                    using (var sheets = Workbook.Worksheets) {
                        foreach (var sheet in sheets) {
                            myWorksheets.Add(sheet.Name, sheet);
                        }
                    }
                }

                return myWorksheets;
            }
        }

        /// <summary>
        /// Built the same way as Worksheets but from Workbook.ReportSheets; these sheet objects are
        /// the ones Dispose releases.
        /// </summary>
        Dictionary<string, JetWorksheet> ReportSheets {
            get {
                if (myReportSheets == null) {
                    myReportSheets = new Dictionary<string, JetWorksheet>(StringComparer.CurrentCultureIgnoreCase);
                    using (var sheets = Workbook.ReportSheets) {
                        foreach (var sheet in sheets) {
                            myReportSheets.Add(sheet.Name, sheet);
                        }
                    }
                }

                return myReportSheets;
            }
        }


        LargeDictionary<CellKey, JetRange> Cells => myCells ?? (myCells = new LargeDictionary<CellKey, JetRange>());
        /// <summary>
        /// Uses CompareKey and HashKey so a (sheet, address) pair matches regardless of letter case
        /// in either part.
        /// </summary>
        LargeDictionary<Tuple<string, string>, JetRange> Ranges => myRanges ?? (myRanges = new LargeDictionary<Tuple<string, string>, JetRange>(CompareKey, HashKey));
        LargeDictionary<CellKey, CellKeyCollection> Precedents => myPrecedents ?? (myPrecedents = new LargeDictionary<CellKey, CellKeyCollection>());
        /// <summary>
        /// The first access runs LoadCellFormulas, which scans every eligible report sheet and sets
        /// FormulasLoaded.
        /// </summary>
        LargeDictionary<CellKey, CellFormula> JetCellFormulas => myJetCellFormulas ?? (myJetCellFormulas = LoadCellFormulas());

        /// <summary>
        /// NameKeys, NameValues and RelativeNameOffsets each call PopulateNames when their own
        /// field is null, and that call rebuilds all three fields together.
        /// </summary>
        Dictionary<string, CellKeyCollection> NameKeys {
            get {
                if (myNameKeys == null) {
                    PopulateNames();
                }

                return myNameKeys;
            }
        }

        Dictionary<string, object> NameValues {
            get {
                if (myNameValues == null) {
                    PopulateNames();
                }

                return myNameValues;
            }
        }

        LargeDictionary<string, Tuple<AddressMode, string, int, int>> RelativeNameOffsets {
            get {
                if (myRelativeNameOffsets == null) {
                    PopulateNames();
                }

                return myRelativeNameOffsets;
            }
        }

        /// <summary>
        /// Filled one sheet at a time by PopulateCellValues and emptied by ClearCellValues.
        /// </summary>
        Dictionary<string, object[,]> CellValues => myCellValues ?? (myCellValues = new Dictionary<string, object[,]>(StringComparer.CurrentCultureIgnoreCase));

        bool FormulasLoaded { get; set; }

        bool HasGpDataSource {
            // Scans the configured data sources only once; the nullable field stores the result,
            // whether true or false, so later reads do not repeat the Any check.
            get => myHasGpDataSource ?? (myHasGpDataSource = JetDataSourceSettings.DataSources.Any((DataSourceInfo ds) => ds.IsGpDataSource)).Value;
        }


        StaticBatchExecutionContext(JetWorkbook workbook, FunctionLiterals literals) {
            Workbook = workbook;
            Literals = literals;
        }

        /// <summary>
        /// A null literals argument is replaced with a new FunctionLiterals, so the instance always
        /// has a non-null Literals for tokenizing Eval formulas.
        /// </summary>
        public static IDisposable Begin(JetWorkbook workbook, FunctionLiterals literals = null) {
            if (workbook == null) {
                throw new ArgumentNullException(nameof(workbook));
            }

            // Only one context may be active per thread; the previous one must be disposed first,
            // because Dispose(true) is what sets myCurrent back to null.
            if (myCurrent != null) {
                throw new InvalidOperationException("You must dispose of the current context before beginning a new one.");
            }

            myCurrent = new StaticBatchExecutionContext(workbook, literals ?? new FunctionLiterals());

            return myCurrent;
        }

        /// <summary>
        /// Looks up only ordinary worksheets, not ReportSheets; an unknown name raises
        /// ArgumentOutOfRangeException, and a null or empty name raises ArgumentNullException.
        /// </summary>
        public JetWorksheet GetSheet(string name) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentNullException(nameof(name));
            }

            JetWorksheet sheet;
            if (!Worksheets.TryGetValue(name, out sheet)) {
                throw new ArgumentOutOfRangeException(nameof(name));
            }

            return sheet;
        }

        /// <summary>
        /// Reads from the cached grid for the key's sheet, loading the whole sheet on first use; a
        /// row or column beyond the grid's length returns String.Empty instead of indexing past the
        /// grid.
        /// </summary>
        public object GetCellValue(CellKey key) {
            if (key == null) {
                throw new ArgumentNullException(nameof(key));
            }

            object[,] values;
            if (!CellValues.TryGetValue(key.SheetName, out values)) {
                values = PopulateCellValues(key.SheetName);
            }

            return ((values.GetLength(0) < key.Row) || (values.GetLength(1) < key.Column)) ? String.Empty : values[key.Row, key.Column];
        }

        /// <summary>
        /// Both keys must be on the same sheet, and last must not lie above or to the left of
        /// first, otherwise ArgumentOutOfRangeException names last.
        /// </summary>
        public object[,] GetCellValues(CellKey first, CellKey last) {
            if (first == null) {
                throw new ArgumentNullException(nameof(first));
            }

            if (last == null) {
                throw new ArgumentNullException(nameof(last));
            }

            if (!first.SheetName.IsEquivalentTo(last.SheetName)) {
                throw new ArgumentOutOfRangeException(nameof(last));
            }

            if ((last.Row < first.Row) || (last.Column < first.Column)) {
                throw new ArgumentOutOfRangeException(nameof(last));
            }

            object[,] sheetValues;
            if (!CellValues.TryGetValue(first.SheetName, out sheetValues)) {
                sheetValues = PopulateCellValues(first.SheetName);
            }

            // The result is 1-based in both dimensions. For first R2C3 and last R4C5 it is 3 by 3,
            // and sheet cell (3,4) lands at [2,2]; cells past the cached sheet grid stay null,
            // unlike GetCellValue, which returns String.Empty.
            var values = (object[,])Array.CreateInstance(typeof(object), new int[] { (last.Row - first.Row + 1), (last.Column - first.Column + 1) }, new int[] { 1, 1 });
            for (var i = first.Row; i <= last.Row; i++) {
                for (var j = first.Column; j <= last.Column; j++) {
                    if ((sheetValues.GetLength(0) >= i) && (sheetValues.GetLength(1) >= j)) {
                        values[i - first.Row + 1, j - first.Column + 1] = sheetValues[i, j];
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Ranges are cached per (sheet, address) pair and owned by this context, which disposes
        /// them in Dispose, so callers should not dispose a returned range themselves.
        /// </summary>
        public JetRange GetRange(string sheetName, string address) {
            if (string.IsNullOrEmpty(sheetName)) {
                throw new ArgumentNullException(nameof(sheetName));
            }

            if (string.IsNullOrEmpty(address)) {
                throw new ArgumentNullException(nameof(address));
            }

            JetRange range;
            var key = new Tuple<string, string>(sheetName, address);
            // A cache hit returns before the sheet is checked, so a range already cached for a
            // sheet name is returned without looking that sheet up again.
            if (Ranges.TryGetValue(key, out range)) {
                return range;
            }

            JetWorksheet sheet;
            if (!Worksheets.TryGetValue(sheetName, out sheet)) {
                // The sheet name was found in an Excel reference, but there is no sheet with that name.
                throw new ArgumentOutOfRangeException(nameof(sheetName));
            }

            range = sheet.GetRange(address);
            Ranges.Add(key, range);

            return range;
        }

        /// <summary>
        /// The result never includes the cell itself. A cached entry is reused; otherwise the
        /// cell's formula from ReportRunContext.Current.AllFormulas is tokenized once. A cell
        /// without a formula yields an empty array and is not cached.
        /// </summary>
        public IEnumerable<CellKey> GetPrecedents(CellKey cell) {
            if (cell == null) {
                throw new ArgumentNullException(nameof(cell));
            }

            JetLogger.Instance.Log(() => $"Sheet: '{cell.SheetName}' R{cell.Row}C{cell.Column}");

            CellKeyCollection cellPrecedents;
            if (Precedents.TryGetValue(cell, out cellPrecedents)) {
                return cellPrecedents.GetKeys().Except(new CellKey[] { cell });
            }

            CellFormula formula;
            if (ReportRunContext.Current.AllFormulas.TryGetValue(cell, out formula)) {
                AddPrecedents(formula);
                // This lookup depends on AddPrecedents having created an entry under formula.Key,
                // which is expected to be the same cell used for the AllFormulas lookup.
                return Precedents[cell].GetKeys().Except(new CellKey[] { cell });
            }

            return new CellKey[0];
        }

        public IEnumerable<CellFormula> GetJetCellFormulas() => JetCellFormulas.Values;

        /// <summary>
        /// A cell counts as replicated when its whole sheet has a replicator, or its row is at or
        /// below the sheet's first replicated row, or its column is at or right of the first
        /// replicated column. For example, with a first replicated row of 20, row 20 is replicated
        /// and row 19 is not.
        /// </summary>
        public bool IsReplicated(CellKey key) {
            if (ReportRunContext.Current.SheetReplicators.ContainsKey(key.SheetName)) {
                return true;
            }

            int firstReplicatedRow;
            if (ReportRunContext.Current.FirstReplicatedRow.TryGetValue(key.SheetName, out firstReplicatedRow) && key.Row >= firstReplicatedRow) {
                return true;
            }

            int firstReplicatedColumn;
            if (ReportRunContext.Current.FirstReplicatedColumn.TryGetValue(key.SheetName, out firstReplicatedColumn) && key.Column >= firstReplicatedColumn) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves a name as seen from functionCell. A fixed name returns the value read when
        /// names were loaded, and a relative name is shifted by the function cell's position and
        /// read from the sheet grid.
        /// </summary>
        public bool TryGetNameValue(string name, CellKey functionCell, out object value) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentNullException(nameof(name));
            }

            if (functionCell == null) {
                throw new ArgumentNullException(nameof(functionCell));
            }

            value = null;

            // Try to find name value for sheet-local name.
            var localName = GetSheetLocalName(name, functionCell.SheetName);
            // The sheet-local form is tried first, so a name scoped to the function cell's sheet
            // wins over a workbook-wide name with the same text.
            if (NameValues.TryGetValue(localName, out value) || NameValues.TryGetValue(name, out value)) {
                return true;
            }

            // Try to find value from a addresss-mode name.
            Tuple<AddressMode, string, int, int> relative;
            if (RelativeNameOffsets.TryGetValue(localName, out relative) || RelativeNameOffsets.TryGetValue(name, out relative)) {
                CellKey key = null;
                // In Row mode the row is fixed and the column is offset by the calling cell's
                // column; Column mode is the reverse, and RowColumn offsets both. For example,
                // RowColumn offsets (3, -2) from a function at row 5, column 10 give row 8, column
                // 8.
                if (relative.Item1 == AddressMode.Row) {
                    key = CellKey.Create(relative.Item2, relative.Item3, relative.Item4 + functionCell.Column);
                } else if (relative.Item1 == AddressMode.Column) {
                    key = CellKey.Create(relative.Item2, relative.Item3 + functionCell.Row, relative.Item4);
                } else {
                    key = CellKey.Create(relative.Item2, relative.Item3 + functionCell.Row, relative.Item4 + functionCell.Column);
                }

                value = GetCellValue(key);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks fixed and relative names in both global and sheet-local form, without reading any
        /// values; loading names on first call is the only side effect.
        /// </summary>
        public bool NameExists(string name, string sheetName) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrEmpty(sheetName)) {
                throw new ArgumentNullException(nameof(sheetName));
            }

            var localName = GetSheetLocalName(name, sheetName);

            return NameKeys.ContainsKey(name) || NameKeys.ContainsKey(localName) || RelativeNameOffsets.ContainsKey(name) || RelativeNameOffsets.ContainsKey(localName);
        }

        /// <summary>
        /// Dropping myNameValues makes the next access to any name map rerun PopulateNames, so name
        /// values are reread along with the sheet grids; cached ranges and precedents are kept.
        /// </summary>
        public void ClearCellValues() {
            CellValues.Clear();
            myNameValues = null;
        }

        /// <summary>
        /// The hash adds the two case-insensitive hashes, which keeps it consistent with
        /// CompareKey: any two keys CompareKey treats as equal hash the same.
        /// </summary>
        int HashKey(Tuple<string, string> key) => StringComparer.CurrentCultureIgnoreCase.GetHashCode(key.Item1) + StringComparer.CurrentCultureIgnoreCase.GetHashCode(key.Item2);
        bool CompareKey(Tuple<string, string> key1, Tuple<string, string> key2) {
            if (StringComparer.CurrentCultureIgnoreCase.Compare(key1.Item1, key2.Item1) != 0) { return false; }
            if (StringComparer.CurrentCultureIgnoreCase.Compare(key1.Item2, key2.Item2) != 0) { return false; }
            return true;
        }

        /// <summary>
        /// Collects formulas from every report sheet except sheets in dashboard mode or tagged
        /// DisableStaticBatching, then marks FormulasLoaded once all sheets are done.
        /// </summary>
        LargeDictionary<CellKey, CellFormula> LoadCellFormulas() {
            JetLogger.Instance.Log();

            var formulas = new LargeDictionary<CellKey, CellFormula>();

            foreach (var sheet in ReportSheets.Values) {
                if (sheet.IsInDashboardMode() || sheet.ContainsTag("DisableStaticBatching")) {
                    continue;
                }

                var sheetName = sheet.Name;
                formulas.AddRange(LoadSheetCellFormulas(sheetName));
            }

            FormulasLoaded = true;

            return formulas;
        }

        /// <summary>
        /// Returns formulas only for sheets that have functions and no sheet replicator. Rows from
        /// the first replicated row down and columns from the first replicated column right are
        /// left out, and so are cells listed in ErrorCells.
        /// </summary>
        List<KeyValuePair<CellKey, CellFormula>> LoadSheetCellFormulas(string sheetName) {
            JetLogger.Instance.Log(() => "Sheet Name: " + sheetName);

            var formulas = new List<KeyValuePair<CellKey, CellFormula>>();

            try {
                if (ReportRunContext.Current.JetFunctions.SheetHasJetFunctions(sheetName) && !ReportRunContext.Current.SheetReplicators.ContainsKey(sheetName)) {
                    // Without a replicated row both bounds stay -1; with a first replicated row of
                    // 12 the request covers rows 1 through 11.
                    var firstRow = -1;
                    var lastRow = -1;
                    int replicatedRow;
                    if (ReportRunContext.Current.FirstReplicatedRow.TryGetValue(sheetName, out replicatedRow)) {
                        firstRow = 1;
                        lastRow = replicatedRow - 1;
                    }

                    int firstReplicatedColumn;
                    // When the sheet has no entry, TryGetValue leaves firstReplicatedColumn at 0,
                    // and the check below then skips no columns.
                    ReportRunContext.Current.FirstReplicatedColumn.TryGetValue(sheetName, out firstReplicatedColumn);

                    // Populate a list of formula "adapters" for all formulas in the sheet, 
                    // that will be used to create the KeyValuePair's of CellFormula's.
                    var formulaLocations = ReportRunContext.Current.JetFunctions.GetJetFunctionLocations(sheetName, firstRow, lastRow);

                    foreach (var location in formulaLocations) {
                        // Location Y is the row and X is the column, matching the
                        // CellKey.Create(sheet, row, column) argument order used elsewhere in this
                        // class.
                        var key = CellKey.Create(sheetName, location.Y, location.X);
                        if ((firstReplicatedColumn > 0) && (location.X >= firstReplicatedColumn)) {
                            continue;
                        }

                        if (!ReportRunContext.Current.ErrorCells.Contains(key)) {
                            var formula = ReportRunContext.Current.AllFormulas[key];
                            formulas.Add(new KeyValuePair<CellKey, CellFormula>(key, formula));
                        }
                    }
                }
            }
            catch (Exception exception) {
                // Any failure is logged and whatever formulas were collected before it are still
                // returned, so one bad sheet does not stop LoadCellFormulas from processing the
                // other sheets.
                JetLogger.Instance.Log(exception);
                // Purposely swallow exception here.
            }

            return formulas;
        }

        void AddPrecedents(CellFormula formula) {
            if (formula == null) {
                throw new ArgumentNullException(nameof(formula));
            }

            // The empty entry is created before scanning so that AddPrecedent can append through
            // Precedents[formula.Key]; a formula with no range tokens still ends up cached with no
            // precedents.
            Precedents.Add(formula.Key, CellKeyCollection.Empty);
            var enumerator = formula.Tokenizer.GetEnumerator();
            while (enumerator.MoveNext()) {
                var token = enumerator.Current;

                if (token.Subtype == FunctionTokenSubtype.Range) {
                    AddPrecedent(formula.Key, token.Value);
                }

                // An NP reference hands the same enumerator to AddNpPrecedents after one advance,
                // so that method starts at the token following NP and may consume further tokens
                // from this loop.
                if ((token.Type == FunctionTokenType.TfuncVar) && (token.Subtype == FunctionTokenSubtype.Nounreference) && token.Value.IsEquivalentTo("NP")) {
                    enumerator.MoveNext();
                    AddNpPrecedents(formula.Key, enumerator);
                }
            }
        }

        /// <summary>
        /// Adds the NP argument's range. When that argument's value is "Eval", it also takes the
        /// token after the opening parenthesis, adds it if it is a range, and tokenizes its value
        /// as a formula to add the ranges inside. For example, NP("Eval", B2) with B2 holding C5+D6
        /// adds B2, C5 and D6.
        /// </summary>
        void AddNpPrecedents(CellKey key, IEnumerator<FunctionToken> enumerator) {
            var token = enumerator.Current;
            if (token.Subtype == FunctionTokenSubtype.Range) {
                AddPrecedent(key, token.Value);
            }

            string function;
            if (TryGetTokenValue(key, token, out function) && JetTags.AreEqual(function, "Eval")) {
                enumerator.MoveNext();
                // Open paren is last; gotta skip it.
                if (enumerator.Current.Subtype == FunctionTokenSubtype.Start) {
                    enumerator.MoveNext();
                    token = enumerator.Current;

                    if (token.Subtype == FunctionTokenSubtype.Range) {
                        AddPrecedent(key, token.Value);
                    }

                    string formula;
                    if (TryGetTokenValue(key, token, out formula)) {
                        // The tokenizer is given text that starts with "=", so an Eval argument
                        // written as C5+D6 becomes =C5+D6 before tokenizing.
                        if (!formula.StartsWith("=")) {
                            formula = "=" + formula;
                        }

                        var tokenizer = new FunctionTokenizer(formula, Literals, false);
                        foreach (var innerToken in tokenizer) {
                            if (innerToken.Subtype == FunctionTokenSubtype.Range) {
                                AddPrecedent(key, innerToken.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives a token's text value. A range token that parses as a reference is read through
        /// GetRange, using the calling cell's sheet when the reference names none. A range token
        /// that does not parse is tried as a name. A text token returns its literal. Anything else
        /// yields null and false.
        /// </summary>
        bool TryGetTokenValue(CellKey key, FunctionToken token, out string value) {
            if (token.Subtype == FunctionTokenSubtype.Range) {
                string sheetName;
                Location location;
                AddressMode mode;
                if (ExcelReference.ParseString(token.Value, out sheetName, out location, out mode)) {
                    if (string.IsNullOrEmpty(sheetName)) {
                        sheetName = key.SheetName;
                    }

                    var range = GetRange(sheetName, token.Value);
                    value = range.ValueString;
                    return true;
                }

                object nameValue;
                if (TryGetNameValue(token.Value, key, out nameValue)) {
                    value = Convert.ToString(nameValue);
                    return true;
                }
            }
            else if (token.Subtype == FunctionTokenSubtype.Text) {
                value = token.Value;
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Turns one address into cell keys in this order: a literal reference on the cell's sheet,
        /// then a fixed name in global or sheet-local form, then a relative name shifted to this
        /// cell. An address that matches none of these adds nothing.
        /// </summary>
        void AddPrecedent(CellKey cellKey, string address) {
            var localName = GetSheetLocalName(address, cellKey.SheetName);

            CellKeyCollection keys;
            if (CellKeyCollection.TryParse(address, cellKey.SheetName, out keys)) {
                Precedents[cellKey].Add(keys);
            }
            else if (NameKeys.TryGetValue(address, out keys) || NameKeys.TryGetValue(localName, out keys)) {
                // Adds the copy made by Clone rather than the collection stored in NameKeys.
                Precedents[cellKey].Add(keys.Clone());
            }
            else if (RelativeNameOffsets.TryGetValue(address, out var relative) || RelativeNameOffsets.TryGetValue(localName, out relative)) {
                string reference = null;
                if (relative.Item1 == AddressMode.Row) {
                    // The relative name is turned into a reference string for this cell's position
                    // and then parsed on the name's own sheet; this uses the same offset rules as
                    // TryGetNameValue.
                    reference = ExcelReference.GetString(relative.Item2, relative.Item3, relative.Item4 + cellKey.Column, false, false);
                } else if (relative.Item1 == AddressMode.Column) {
                    reference = ExcelReference.GetString(relative.Item2, relative.Item3 + cellKey.Row, relative.Item4, false, false);
                } else {
                    reference = ExcelReference.GetString(relative.Item2, relative.Item3 + cellKey.Row, relative.Item4 + cellKey.Column, false, false);
                }

                if (CellKeyCollection.TryParse(reference, relative.Item2, out keys)) {
                    Precedents[cellKey].Add(keys);
                }
            }
        }

        /// <summary>
        /// Gets the values for the specified sheet as 2-dimensional array.
        /// </summary>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <returns></returns>
        object[,] PopulateCellValues(string sheetName) {
            JetLogger.Instance.Log();

            using (var range = GetSheet(sheetName).UsedRange) {
                var row = range.Row;
                var column = range.Column;
                object[,] values;
                // When the used range does not start at A1, the sheet is read from A1 to the last
                // used cell instead, so that grid indices equal sheet row and column numbers. For
                // example, a used range of C3:F10 is read as A1:F10.
                if (row != 1 || column != 1) {
                    // If the first row and column are not 1, the UsedRange.ValueArray property
                    // will still return as if they were have to have the property start at 1,1.
                    // However, Excel continues to work correctly.  However, we need to use the
                    // GetCellValue, which calls this method adjust it's array indexing to
                    // properly pull the right values.
                    var endAddress = ExcelReference.GetString(string.Empty, range.LastRow, range.LastColumn);
                    // Reading through GetRange caches that range in Ranges, so Dispose releases it
                    // along with the other cached ranges.
                    values = GetRange(sheetName, "A1:" + endAddress).ValueList;
                }
                else {
                    values = range.ValueList;
                }

                // Dictionary.Add throws if the sheet is already cached, so callers check
                // CellValues before calling this method.
                CellValues.Add(sheetName, values);

                return values;
            }
        }

        /// <summary>
        /// Rebuilds all three name maps from scratch, case-insensitively for the two dictionaries.
        /// Names with no range are skipped. Relative names go only into the offsets map, and every
        /// other name goes into both the keys and the values maps.
        /// </summary>
        void PopulateNames() {
            JetLogger.Instance.Log();

            myNameValues = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
            myNameKeys = new Dictionary<string, CellKeyCollection>(StringComparer.CurrentCultureIgnoreCase);
            myRelativeNameOffsets = new LargeDictionary<string, Tuple<AddressMode, string, int, int>>();

            using (var names = Workbook.Names) {
                foreach (var name in names) {
                    using (name) {
                        using (var refersTo = name.Range) {
                            if (refersTo == null) {
                                continue;
                            }

                            var key = name.Name;

                            switch (name.AddressMode) {
                                case AddressMode.Row:
                                case AddressMode.Column:
                                case AddressMode.RowColumn:
                                    // The sheet and then cell (1000,1000) are activated before the
                                    // name's range is read again, so the relative reference
                                    // resolves against that known origin. The stored offset is the
                                    // resolved position minus the origin, for example row 1003
                                    // giving an offset of 3.
                                    using (var sheet = refersTo.Parent) {
                                        using (var origin = sheet.Cell(1000, 1000)) {
                                            var sheetName = sheet.Name;
                                            sheet.Activate();
                                            origin.Activate();

                                            using (var relativeRange = name.Range) {
                                                if (name.AddressMode == AddressMode.Row) {
                                                    // Row mode stores the absolute row and a column
                                                    // offset, and Column mode stores a row offset and
                                                    // the absolute column; these are the slots that
                                                    // TryGetNameValue and AddPrecedent shift by the
                                                    // calling cell.
                                                    myRelativeNameOffsets.Add(key, new Tuple<AddressMode, string, int, int>(name.AddressMode, sheetName, relativeRange.Row, relativeRange.Column - origin.Column));
                                                }
                                                else if (name.AddressMode == AddressMode.Column) {
                                                    myRelativeNameOffsets.Add(key, new Tuple<AddressMode, string, int, int>(name.AddressMode, sheetName, relativeRange.Row - origin.Row, relativeRange.Column));
                                                }
                                                else {
                                                    myRelativeNameOffsets.Add(key, new Tuple<AddressMode, string, int, int>(name.AddressMode, sheetName, relativeRange.Row - origin.Row, relativeRange.Column - origin.Column));
                                                }
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    // The address is parsed with an empty default sheet, and the
                                    // keys are stored even when TryParse fails; the value is read
                                    // once here and served until ClearCellValues forces a reload.
                                    CellKeyCollection.TryParse(refersTo.GetAddress(), string.Empty, out var keys);
                                    myNameKeys.Add(key, keys);
                                    myNameValues.Add(key, refersTo.Value);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the sheet-scoped form of a name. "Data" and "Total" give "Data!Total", while a
        /// sheet name containing a space or "!", or one that looks like a cell reference, is passed
        /// through Quote before the "!" is added.
        /// </summary>
        string GetSheetLocalName(string name, string sheetName) {
            if (sheetName.Contains(' ') || sheetName.Contains('!') || ExcelReference.IsReference(sheetName)) {
                sheetName = sheetName.Quote();
            }

            return sheetName + "!" + name;
        }

        bool Disposed { get; set; }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases cached ranges and report sheets and clears Current; the
        /// Disposed flag makes any second call do nothing. Reading ReportSheets here builds it
        /// first if it was never loaded.
        /// </summary>
        protected void Dispose(bool disposing) {
            if (!Disposed) {
                if (disposing) {
                    foreach (var range in Cells.Values) {
                        range.Dispose();
                    }
                    Cells.Clear();

                    foreach (var range in Ranges.Values) {
                        range.Dispose();
                    }
                    Ranges.Clear();

                    foreach (var sheet in ReportSheets.Values) {
                        sheet.Dispose();
                    }
                    ReportSheets.Clear();

                    // Clearing the thread-static slot is what lets Begin start a new context on
                    // this thread.
                    myCurrent = null;
                }

                Disposed = true;
            }
        }
    }
}
