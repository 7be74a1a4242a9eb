/*
 * Caches the workbook data that formula evaluation reads during one batch run on the current
 * thread: sheets by name, replication ranges, per-sheet value arrays, defined names, and each
 * formula's precedent cells. Begin puts a new instance in a thread-static slot that Current reads.
 * Disposing it releases the cached ranges and sheets and empties that slot. Each cache is filled
 * lazily on first access, and the three name caches are built together in one pass over the
 * workbook's names. Precedents come from tokenizing formulas and resolving addresses, absolute
 * names, and relative names shifted by the formula cell's position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Telrirex.Data;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;


namespace Telrirex.BatchExecution
{
	/// <summary>
	/// Provides access to cached metadata and cell values.
	/// </summary>
	internal class StaticBatchExecutionContext: IDisposable
	{
		/// <summary>
		/// Each thread has its own slot, so contexts on different threads are independent; Begin
		/// fills it and Dispose(true) clears it on the thread that calls it.
		/// </summary>
		[ThreadStatic]
		private static StaticBatchExecutionContext myCurrent;

		private Dictionary<string, IJetWorksheet> myWorksheets;
		private Dictionary<string, IJetWorksheet> myReportSheets;
		private LargeDictionary<CellKey, IJetRange> myCells;
		private LargeDictionary<Tuple<string, string>, IJetRange> myRanges;
		private LargeDictionary<CellKey, CellKeyCollection> myPrecedents;
		private LargeDictionary<CellKey, CellFormula> myJetCellFormulas;
		private Dictionary<string, CellKeyCollection> myNameKeys;
		private Dictionary<string, object> myNameValues;
		private LargeDictionary<string, Tuple<AddressMode, string, int, int>> myRelativeNameOffsets;
		private Dictionary<string, object[,]> myCellValues;
		private bool? myHasGpDataSource;
		private readonly IJetDataSourceSettings myJetDataSourceSettings;

		#region Properties

		/// <summary>
		/// Gets the current context.
		/// </summary>
		public static StaticBatchExecutionContext Current
		{
			// Throws rather than returning null, so any caller reached before Begin, or after the
			// context was disposed, fails at once.
			get { return myCurrent ?? throw new InvalidOperationException("You must call Begin before requesting the current context."); }
		}

		/// <summary>
		/// Gets the current workbook.
		/// </summary>
		public IJetWorkbook Workbook { get; }

		/// <summary>
		/// Gets the literals to use for tokenizing formulas.
		/// </summary>
		private FunctionLiterals Literals { get; }

		/// <summary>
		/// Gets a dictionary of named worksheets in the workbook.
		/// </summary>
		private Dictionary<string, IJetWorksheet> Worksheets
		{
			// Built once from Workbook.Worksheets and keyed ignoring case under the current
			// culture, so "Sheet1" and "SHEET1" find the same entry; two sheet names differing
			// only by case would make Add throw.
			get
			{
				if (myWorksheets == null)
				{
					myWorksheets = new Dictionary<string, IJetWorksheet>(StringComparer.CurrentCultureIgnoreCase);
					using (var worksheets = Workbook.Worksheets)
					{
						foreach (var worksheet in worksheets)
						{
							myWorksheets.Add(worksheet.Name, worksheet);
						}
					}
				}

				return myWorksheets;
			}
		}

		/// <summary>
		/// Gets a dictionary of named report sheets in the workbook.
		/// </summary>
		private Dictionary<string, IJetWorksheet> ReportSheets
		{
			// Same lazy build as Worksheets but from Workbook.ReportSheets; LoadCellFormulas walks
			// these values and Dispose releases them.
			get
			{
				if (myReportSheets == null)
				{
					myReportSheets = new Dictionary<string, IJetWorksheet>(StringComparer.CurrentCultureIgnoreCase);
					using (var worksheets = Workbook.ReportSheets)
					{
						foreach (var worksheet in worksheets)
						{
							myReportSheets.Add(worksheet.Name, worksheet);
						}
					}
				}

				return myReportSheets;
			}
		}

		/// <summary>
		/// Gets a dictionary of cached cell references.
		/// </summary>
		private LargeDictionary<CellKey, IJetRange> Cells => myCells ?? (myCells = new LargeDictionary<CellKey, IJetRange>());

		/// <summary>
		/// Gets a dictionary of cached Range references.
		/// </summary>
		private LargeDictionary<Tuple<string, string>, IJetRange> Ranges
		{
			// Uses CompareKey and HashKey so both the sheet name and the address match ignoring
			// case; ("Data","a1") and ("DATA","A1") share one cached range.
			get { return myRanges ?? (myRanges = new LargeDictionary<Tuple<string, string>, IJetRange>(CompareKey, HashKey)); }
		}

		/// <summary>
		/// Gets the precedents for each formula cell.
		/// </summary>
		LargeDictionary<CellKey, CellKeyCollection> Precedents => myPrecedents ?? (myPrecedents = new LargeDictionary<CellKey, CellKeyCollection>());

		/// <summary>
		/// Gets the formulas for all Jet cells.
		/// </summary>
		private LargeDictionary<CellKey, CellFormula> JetCellFormulas => myJetCellFormulas ?? (myJetCellFormulas = LoadCellFormulas());

		/// <summary>
		/// Gets the CellKeys for named references.
		/// </summary>
		private Dictionary<string, CellKeyCollection> NameKeys
		{
			// Any of the three name properties calls PopulateNames, which replaces all three
			// fields at once; a null field here means the whole set is rebuilt.
			get
			{
				if (myNameKeys == null)
				{
					PopulateNames();
				}

				return myNameKeys;
			}
		}

		/// <summary>
		/// Gets the values for named references.
		/// </summary>
		private Dictionary<string, object> NameValues
		{
			// Becomes null again after ClearCellValues, so the next read re-runs PopulateNames and
			// fresh name values are read from the workbook.
			get
			{
				if (myNameValues == null)
				{
					PopulateNames();
				}

				return myNameValues;
			}
		}

		/// <summary>
		/// Gets relative named references and their offsets.
		/// </summary>
		private LargeDictionary<string, Tuple<AddressMode, string, int, int>> RelativeNameOffsets
		{
			get
			{
				if (myRelativeNameOffsets == null)
				{
					PopulateNames();
				}

				return myRelativeNameOffsets;
			}
		}

		/// <summary>
		/// Gets the cell values for each sheet.
		/// </summary>
		private Dictionary<string, object[,]> CellValues
		{
			get { return myCellValues ?? (myCellValues = new Dictionary<string, object[,]>(StringComparer.CurrentCultureIgnoreCase)); }
		}

		/// <summary>
		/// Gets whether the formulas have been loaded.
		/// </summary>
		private bool FormulasLoaded { get; set; }
		
		/// <summary>
		/// Gets whether any of the data sources are GP data sources.
		/// </summary>
		private bool HasGpDataSource
		{
			get
			{
				if (myHasGpDataSource == null)
				{
					// Evaluated once over the data source settings and remembered in the nullable
					// field, so later reads do not enumerate the settings again.
					myHasGpDataSource = myJetDataSourceSettings.Any(ds => ds.IsGpDataSource);
				}

				return myHasGpDataSource.Value;
			}
		}

		#endregion

		#region Constructor

		private StaticBatchExecutionContext(IJetWorkbook workbook, FunctionLiterals literals, IJetDataSourceSettings jetDataSourceSettings)
		{
			Workbook = workbook;
			Literals = literals;
			myJetDataSourceSettings = jetDataSourceSettings;
		}

		#endregion
		#region Static Methods

		/// <summary>
		/// Begins a new context for the specified workbook.
		/// </summary>
		/// <param name="workbook">The workbook to cache.</param>
		/// <exception cref="ArgumentNullException">The specified workbook is null.</exception>
		/// <exception cref="InvalidOperationException">There is an existing context that has not been disposed.</exception>
		public static IDisposable Begin(IJetWorkbook workbook, IJetDataSourceSettings dataSourceSettings, FunctionLiterals literals = null)
		{
			if (workbook == null) { throw new ArgumentNullException(nameof(workbook)); }
			if (myCurrent != null) { throw new InvalidOperationException("You must dispose of the current context before beginning a new one."); }

			// When no literals are supplied, a default FunctionLiterals is used; these are the
			// literals handed to the FunctionTokenizer in AddNpPrecedents.
			myCurrent = new StaticBatchExecutionContext(workbook, literals ?? new FunctionLiterals(), dataSourceSettings);
			// The context is returned as IDisposable so callers can scope it with using; disposing
			// it is what allows the next Begin on this thread.
			return myCurrent;
		}

		#endregion
		#region Methods

		public IJetWorksheet GetSheet(string name)
		{
			// An empty name is reported as ArgumentNullException, the same as null; an unknown
			// name raises ArgumentOutOfRangeException rather than returning null.
			if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }

			IJetWorksheet worksheet;
			if (Worksheets.TryGetValue(name, out worksheet))
			{
				return worksheet;
			}

			throw new ArgumentOutOfRangeException(nameof(name));
		}

		/// <summary>
		/// Reads from the sheet's cached value array, loading it through PopulateCellValues on the
		/// first request for that sheet. The bounds check compares GetLength with the row and
		/// column themselves, so for a 10-row by 5-column array, row 12 or column 6 falls outside
		/// and yields string.Empty instead of an exception.
		/// </summary>
		public object GetCellValue(CellKey key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			object[,] cellValues;
			if (!CellValues.TryGetValue(key.SheetName, out cellValues))
			{
				cellValues = PopulateCellValues(key.SheetName);
			}

			if (cellValues.GetLength(0) >= key.Row && cellValues.GetLength(1) >= key.Column)
			{
				return cellValues[key.Row, key.Column];
			}

			return string.Empty;
		}

		/// <summary>
		/// Copies a rectangle from the sheet's cached array into a new array whose indexes start at
		/// 1 in both dimensions. For first R2C3 and last R4C5 the result is 3 by 3, and the value
		/// of R3C4 lands at [2,2]. Cells beyond the cached array are left null here, whereas
		/// GetCellValue returns string.Empty for them. Both keys must name the same sheet and last
		/// must not be above or left of first.
		/// </summary>
		public object[,] GetCellValues(CellKey first, CellKey last)
		{
			if (first == null) { throw new ArgumentNullException(nameof(first)); }
			if (last == null) { throw new ArgumentNullException(nameof(last)); }
			if (!first.SheetName.IsEquivalentTo(last.SheetName))
			{
				throw new ArgumentOutOfRangeException(nameof(last));
			}

			if (last.Row < first.Row || last.Column < first.Column)
			{
				throw new ArgumentOutOfRangeException(nameof(last));
			}

			object[,] cellValues;
			if (!CellValues.TryGetValue(first.SheetName, out cellValues))
			{
				cellValues = PopulateCellValues(first.SheetName);
			}

			var result = (object[,])Array.CreateInstance(typeof(object), new[] { last.Row - first.Row + 1, last.Column - first.Column + 1 }, new[] { 1, 1 });

			for (var row = first.Row; row <= last.Row; row++)
			{
				for (var column = first.Column; column <= last.Column; column++)
				{
					if (cellValues.GetLength(0) >= row && cellValues.GetLength(1) >= column)
					{
						result[row - first.Row + 1, column - first.Column + 1] = cellValues[row, column];
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the cached range for a sheet and address when present; otherwise it looks up the
		/// worksheet, asks it for a replication range, and caches the result so Dispose can release
		/// it later.
		/// </summary>
		public IJetRange GetRange(string sheetName, string address)
		{
			if (string.IsNullOrEmpty(sheetName)) { throw new ArgumentNullException(nameof(sheetName)); }
			if (string.IsNullOrEmpty(address)) { throw new ArgumentNullException(nameof(address)); }

			var key = new Tuple<string, string>(sheetName, address);
			IJetRange range;
			if (Ranges.TryGetValue(key, out range))
			{
				return range;
			}

			IJetWorksheet worksheet;
			if (!Worksheets.TryGetValue(sheetName, out worksheet))
			{
				throw new ArgumentOutOfRangeException(nameof(sheetName));
			}

			range = worksheet.GetReplicationRange(address);
			Ranges.Add(key, range);
			return range;
		}

		/// <summary>
		/// The first call for a formula cell tokenizes its formula from
		/// ReportRunContext.Current.AllFormulas and stores the precedents; later calls reuse that
		/// entry. The cell itself is removed from the result, so a range that covers its own cell
		/// does not list it. A cell with no formula returns an empty sequence and nothing is cached
		/// for it.
		/// </summary>
		public IEnumerable<CellKey> GetPrecedents(CellKey cell)
		{
			if (cell == null)
			{
				throw new ArgumentNullException(nameof(cell));
			}

			JetLogger.Instance.Log(() => $"Sheet: '{cell.SheetName}' R{cell.Row}C{cell.Column}");

			CellKeyCollection collection;
			if (Precedents.TryGetValue(cell, out collection))
			{
				return collection.GetKeys().Except(new[] {cell});
			}

			CellFormula formula;
			if (ReportRunContext.Current.AllFormulas.TryGetValue(cell, out formula))
			{
				AddPrecedents(formula);
				return Precedents[cell].GetKeys().Except(new[] { cell });
			}

			return new CellKey[0];
		}

		public IEnumerable<CellFormula> GetJetCellFormulas()
		{
			// The first call loads formulas from every eligible report sheet through
			// LoadCellFormulas; later calls return the same cached values.
			return JetCellFormulas.Values;
		}

		/// <summary>
		/// Indicates whether the specified cell is included in a replication range.
		/// </summary>
		public bool IsReplicated(CellKey key)
		{
			// A sheet with its own replicator counts as replicated in every cell.
			if (ReportRunContext.Current.SheetReplicators.ContainsKey(key.SheetName))
			{
				return true;
			}

			// check for a dynamic range going from the top left of the sheet to the replication start cell
			int firstRow;
			int firstColumn;

			// With a first replicated row of 20, a cell in row 20 or below is replicated and row
			// 19 is not, unless its column reaches the sheet's first replicated column.
			return (ReportRunContext.Current.FirstReplicatedRow.TryGetValue(key.SheetName, out firstRow) && key.Row >= firstRow) ||
			       (ReportRunContext.Current.FirstReplicatedColumn.TryGetValue(key.SheetName, out firstColumn) && key.Column >= firstColumn);
		}

		public bool TryGetNameValue(string name, CellKey functionCell, out object value)
		{
			if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
			if (functionCell == null) { throw new ArgumentNullException(nameof(functionCell)); }

			// The sheet-qualified name is tried before the bare one, so a name scoped to the
			// function cell's sheet wins over a workbook-level name of the same text.
			var localName = GetSheetLocalName(name, functionCell.SheetName);

			if (NameValues.TryGetValue(localName, out value) || NameValues.TryGetValue(name, out value))
			{
				return true;
			}

			Tuple<AddressMode, string, int, int> offsets;
			if (!RelativeNameOffsets.TryGetValue(localName, out offsets) && !RelativeNameOffsets.TryGetValue(name, out offsets)) return false;

			CellKey cellKey;
			// RowAbsolute keeps the stored row and shifts only the column. For example, a stored
			// column offset of 2 used from column 4 gives column 6. ColumnAbsolute shifts only the
			// row, and the remaining modes shift both.
			if (offsets.Item1 == AddressMode.RowAbsolute)
			{
				cellKey = CellKey.Create(offsets.Item2, offsets.Item3, offsets.Item4 + functionCell.Column);
			}
			else if (offsets.Item1 == AddressMode.ColumnAbsolute)
			{
				cellKey = CellKey.Create(offsets.Item2, offsets.Item3 + functionCell.Row, offsets.Item4);
			}
			else
			{
				cellKey = CellKey.Create(offsets.Item2, offsets.Item3 + functionCell.Row, offsets.Item4 + functionCell.Column);
			}

			// The shifted cell is read through GetCellValue, so a relative name resolves to the
			// current cached sheet value at the position implied by the calling cell.
			value = GetCellValue(cellKey);
			return true;
		}

		/// <summary>
		/// Reports a name as existing when it is either an absolute name with cell keys or a
		/// relative name with offsets, under either its bare or sheet-qualified form.
		/// </summary>
		public bool NameExists(string name, string sheetName)
		{
			if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
			if (string.IsNullOrEmpty(sheetName)) { throw new ArgumentNullException(nameof(sheetName)); }

			var localName = GetSheetLocalName(name, sheetName);

			return NameKeys.ContainsKey(name) || NameKeys.ContainsKey(localName) ||
			       RelativeNameOffsets.ContainsKey(name) || RelativeNameOffsets.ContainsKey(localName);
		}

		/// <summary>
		/// Drops every cached sheet array so the next GetCellValue reloads from the sheet. Nulling
		/// the name values makes the next name lookup rebuild all three name caches through
		/// PopulateNames.
		/// </summary>
		public void ClearCellValues()
		{
			CellValues.Clear();
			myNameValues = null;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Sums the case-insensitive hashes of both parts, which matches CompareKey: keys equal
		/// ignoring case always give the same hash.
		/// </summary>
		private int HashKey(Tuple<string, string> key)
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(key.Item1) +
			       StringComparer.CurrentCultureIgnoreCase.GetHashCode(key.Item2);
		}

		private bool CompareKey(Tuple<string, string> key1, Tuple<string, string> key2)
		{
			return StringComparer.CurrentCultureIgnoreCase.Compare(key1.Item1, key2.Item1) == 0 &&
			       StringComparer.CurrentCultureIgnoreCase.Compare(key1.Item2, key2.Item2) == 0;
		}

		/// <summary>
		/// Only report sheets that are neither in dashboard mode nor tagged DisableStaticBatching
		/// contribute formulas; FormulasLoaded is set once the pass is done.
		/// </summary>
		private LargeDictionary<CellKey, CellFormula> LoadCellFormulas()
		{
			JetLogger.Instance.Log();

			var result = new LargeDictionary<CellKey, CellFormula>();
			foreach (var sheet in ReportSheets.Values)
			{
				if (!sheet.IsInDashboardMode() && !sheet.ContainsTag("DisableStaticBatching"))
				{
					var sheetName = sheet.Name;
					result.AddRange(LoadSheetCellFormulas(sheetName));
				}
			}

			FormulasLoaded = true;
			return result;
		}

		private List<KeyValuePair<CellKey, CellFormula>> LoadSheetCellFormulas(string sheetName)
		{
			JetLogger.Instance.Log(() => "Sheet Name: " + sheetName);

			var result = new List<KeyValuePair<CellKey, CellFormula>>();

			try
			{
				// Sheets with a sheet replicator, or with no Jet functions, contribute nothing.
				if (ReportRunContext.Current.JetFunctions.SheetHasJetFunctions(sheetName) &&
				    !ReportRunContext.Current.SheetReplicators.ContainsKey(sheetName))
				{
					var firstRow = -1;
					var lastRow = -1;
					// When the sheet has a first replicated row, only rows 1 through the row
					// before it are searched; a first replicated row of 15 limits the search to
					// rows 1 to 14.
					if (ReportRunContext.Current.FirstReplicatedRow.TryGetValue(sheetName, out var predefinedRow))
					{
						firstRow = 1;
						lastRow = predefinedRow - 1;
					}

					// Left at 0 when the sheet has no first replicated column, which the check
					// below treats as no column limit.
					ReportRunContext.Current.FirstReplicatedColumn.TryGetValue(sheetName, out var predefinedColumn);

					var points =
						ReportRunContext.Current.JetFunctions.GetJetFunctionLocations(sheetName, firstRow,
							lastRow);
					foreach (var point in points)
					{
						// Point.Y is used as the row and Point.X as the column.
						var key = CellKey.Create(sheetName, point.Y, point.X);
						// With a first replicated column of 5, functions in columns 1 to 4 are
						// kept and those in column 5 or later are left out.
						if (predefinedColumn <= 0 || point.X < predefinedColumn)
						{
							if (!ReportRunContext.Current.ErrorCells.Contains(key))
							{
								// The indexer requires an entry for every listed location; if one
								// is missing, the exception is logged below and the cells gathered
								// so far are returned.
								var formula = ReportRunContext.Current.AllFormulas[key];
								result.Add(new KeyValuePair<CellKey, CellFormula>(key, formula));
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				JetLogger.Instance.Log(ex);
			}

			return result;
		}

		private void AddPrecedents(CellFormula formula)
		{
			if (formula == null) { throw new ArgumentNullException(nameof(formula)); }

			// The entry is created before any token is read, because AddPrecedent and
			// AddNpPrecedents add to Precedents[cellKey] and need it to exist. Add throws if the
			// cell already has an entry, which GetPrecedents avoids by checking first.
			Precedents.Add(formula.Key, CellKeyCollection.Empty);

			var enumerator = formula.Tokenizer.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var token = enumerator.Current;
				if (token.Subtype == FunctionTokenSubtype.Range)
				{
					AddPrecedent(formula.Key, token.Value);
				}

				// On an NP call the enumerator is advanced to the first token inside it and shared
				// with AddNpPrecedents, which may advance it further; the outer loop then resumes
				// after whatever that method consumed.
				if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start &&
				    token.Value.IsEquivalentTo(@"NP"))
				{
					enumerator.MoveNext();
					AddNpPrecedents(formula.Key, enumerator);
				}
			}
		}

		/// <summary>
		/// Handles the NP call's first argument, and when that argument resolves to the Eval tag,
		/// the second argument too. That second argument is resolved to text and tokenized as a
		/// formula, so for NP("Eval", "SUM(B1:B3)") the text becomes "=SUM(B1:B3)" and B1:B3 is
		/// added as a precedent. If the token after the first argument is not an argument
		/// separator, nothing more is read.
		/// </summary>
		private void AddNpPrecedents(CellKey key, IEnumerator<FunctionToken> enumerator)
		{
			var token = enumerator.Current;
			if (token.Subtype == FunctionTokenSubtype.Range)
			{
				AddPrecedent(key, token.Value);
			}

			string value;
			if (TryGetTokenValue(key, token, out value) && JetTags.AreEqual(value, "Eval"))
			{
				enumerator.MoveNext();
				if (enumerator.Current.Type != FunctionTokenType.Argument)
				{
					return;
				}

				enumerator.MoveNext();
				token = enumerator.Current;
				if (token.Subtype == FunctionTokenSubtype.Range)
				{
					AddPrecedent(key, token.Value);
				}

				string formula;
				if (TryGetTokenValue(key, token, out formula))
				{
					if (!formula.StartsWith(@"="))
					{
						formula = "=" + formula;
					}

					foreach (var t in new FunctionTokenizer(formula, Literals, false))
					{
						if (t.Subtype == FunctionTokenSubtype.Range)
						{
							AddPrecedent(key, t.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// A range token that parses as a cell reference is read as text through GetRange, falling
		/// back to the formula cell's sheet when the reference names none; otherwise it is tried as
		/// a defined name. Text tokens give their literal value; any other token gives false with a
		/// null value.
		/// </summary>
		private bool TryGetTokenValue(CellKey key, FunctionToken token, out string value)
		{
			if (token.Subtype == FunctionTokenSubtype.Range)
			{
				string sheetName;
				Location location;
				AddressMode addressMode;

				if (ExcelReference.ParseString(token.Value, out sheetName, out location, out addressMode))
				{
					if (string.IsNullOrEmpty(sheetName))
					{
						sheetName = key.SheetName;
					}

					var range = GetRange(sheetName, token.Value);
					value = range.ValueString;
					return true;
				}

				object nameValue;
				if (TryGetNameValue(token.Value, key, out nameValue))
				{
					value = Convert.ToString(nameValue);
					return true;
				}
			}
			else if (token.Subtype == FunctionTokenSubtype.Text)
			{
				value = token.Value;
				return true;
			}

			value = null;
			return false;
		}
			
		/// <summary>
		/// Resolves an address in three steps: a literal address parsed against the formula cell's
		/// sheet, then an absolute defined name, then a relative name shifted by the formula cell's
		/// row and column in the same way as TryGetNameValue. An address matching none of these
		/// adds nothing.
		/// </summary>
		private void AddPrecedent(CellKey cellKey, string address)
		{
			var localName = GetSheetLocalName(address, cellKey.SheetName);

			CellKeyCollection collection;
			if (CellKeyCollection.TryParse(address, cellKey.SheetName, out collection))
			{
				Precedents[cellKey].Add(collection);
				return;
			}

			if (NameKeys.TryGetValue(address, out collection) || NameKeys.TryGetValue(localName, out collection))
			{
				Precedents[cellKey].Add(collection.Clone());
				return;
			}

			if (!RelativeNameOffsets.TryGetValue(address, out var offsets) && !RelativeNameOffsets.TryGetValue(localName, out offsets)) return;

			string nameAddress;

			if (offsets.Item1 == AddressMode.RowAbsolute)
			{
				nameAddress = ExcelReference.GetString(offsets.Item2, offsets.Item3, offsets.Item4 + cellKey.Column, false, false);
			}
			else if (offsets.Item1 == AddressMode.ColumnAbsolute)
			{
				nameAddress = ExcelReference.GetString(offsets.Item2, offsets.Item3 + cellKey.Row, offsets.Item4, false, false);
			}
			else
			{
				nameAddress = ExcelReference.GetString(offsets.Item2, offsets.Item3 + cellKey.Row, offsets.Item4 + cellKey.Column, false, false);
			}

			// The shifted address is parsed against the name's own sheet stored in the offsets,
			// not against the formula cell's sheet.
			if (CellKeyCollection.TryParse(nameAddress, offsets.Item2, out collection))
			{
				Precedents[cellKey].Add(collection);
			}
		}

		/// <summary>
		/// Builds the sheet's value array so that its indexes equal sheet row and column numbers.
		/// </summary>
		private object[,] PopulateCellValues(string sheetName)
		{
			JetLogger.Instance.Log();

			using (var usedRange = GetSheet(sheetName).UsedRange)
			{
				// Despite their names, these hold the used range's starting row and starting
				// column.
				var first = usedRange.Row;
				var last = usedRange.Column;

				object[,] values;
				// When the used range does not start at A1, the values are read from A1 to its
				// bottom-right cell so indexes still line up with sheet positions. For a used
				// range C5:F20 the read covers A1:F20, and F20's value sits at [20,6].
				if (first != 1 || last != 1)
				{
					var bottomRight = ExcelReference.GetString(string.Empty, usedRange.LastRow, usedRange.LastColumn, false, false);
					values = GetRange(sheetName, "A1:" + bottomRight).ValueList;
				}
				else
				{
					values = usedRange.ValueList;
				}

				// Add throws if the sheet is already cached, which is why both callers try the
				// cache first.
				CellValues.Add(sheetName, values);
				return values;
			}
		}

		/// <summary>
		/// Rebuilds all three name caches in one pass over Workbook.Names. Names without a range
		/// are skipped. Relative, RowAbsolute and ColumnAbsolute names become offsets; all others
		/// become absolute cell keys plus their current value. Two names equal ignoring case make
		/// Add throw.
		/// </summary>
		private void PopulateNames()
		{
			JetLogger.Instance.Log();

			myNameValues = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
			myNameKeys = new Dictionary<string, CellKeyCollection>(StringComparer.CurrentCultureIgnoreCase);
			myRelativeNameOffsets = new LargeDictionary<string, Tuple<AddressMode, string, int, int>>();

			using (var names = Workbook.Names)
			{
				foreach (var name in names)
				{
					using (name)
					{
						using (var range = name.Range)
						{
							if (range == null) continue;
							var key = name.Name;
							var mode = name.AddressMode;
							if (mode == AddressMode.Relative || mode == AddressMode.RowAbsolute || mode == AddressMode.ColumnAbsolute)
							{
								using (var worksheet = range.Parent)
								{
									using (var replicationRange = worksheet.ReplicationCell(1000, 1000))
									{
										var sheetName = worksheet.Name;
										// The name's sheet and a replication cell on it are
										// activated, and the name's range is read again after
										// that, so its position is taken with that cell active and
										// the offsets are measured from that cell.
										worksheet.Activate();
										replicationRange.Activate();
										using (var nameRange = name.Range)
										{
											if (name.AddressMode == AddressMode.RowAbsolute)
											{
												// RowAbsolute stores the absolute row and the
												// column distance from the replication cell.
												myRelativeNameOffsets.Add(key,
													new Tuple<AddressMode, string, int, int>(mode, sheetName, nameRange.Row,
														nameRange.Column - replicationRange.Column));
											}
											else if (name.AddressMode == AddressMode.ColumnAbsolute)
											{
												// ColumnAbsolute stores the row distance and the
												// absolute column.
												myRelativeNameOffsets.Add(key,
													new Tuple<AddressMode, string, int, int>(mode, sheetName, nameRange.Row - replicationRange.Row,
														nameRange.Column));
											}
											else
											{
												// Relative names store the distance in both row and
												// column; a name one row above and two columns left
												// of the replication cell stores -1 and -2.
												myRelativeNameOffsets.Add(key,
													new Tuple<AddressMode, string, int, int>(mode, sheetName,
														nameRange.Row - replicationRange.Row, nameRange.Column - replicationRange.Column));
											}
										}
									}
								}
							}
							else
							{
								CellKeyCollection collection;
								// The absolute address is parsed with an empty default sheet name,
								// and the name's current value is cached alongside its keys.
								CellKeyCollection.TryParse(range.GetAddress(AddressMode.Absolute, true), string.Empty, out collection);
								myNameKeys.Add(key, collection);
								myNameValues.Add(key, range.Value);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds an empty inner dictionary for the name only when it is not already present, so
		/// existing entries are kept.
		/// </summary>
		private void PopulateRelativeNameValue(string name, Dictionary<string, Dictionary<int, object>> rangeValues)
		{
			if (!rangeValues.ContainsKey(name))
			{
				rangeValues.Add(name, new Dictionary<int, object>());
			}
		}

		/// <summary>
		/// Builds the sheet-qualified form of a name, for example "Summary!Rate". Sheet names that
		/// contain a space or '!', or that look like a cell reference, are quoted with single
		/// quotes first.
		/// </summary>
		private string GetSheetLocalName(string name, string sheetName)
		{
			if (sheetName.Contains(' ') || sheetName.Contains('!') || ExcelReference.IsReference(sheetName))
			{
				sheetName = sheetName.Quote('\'');
			}

			return sheetName + "!" + name;
		}

		#endregion

		#region Disposable Implementation

		private bool Disposed { get; set; }
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The Disposed flag makes repeated calls do nothing.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (Disposed)
			{
				return;
			}

			if (disposing)
			{
				// Cached ranges, worksheets and report sheets are released before the thread's
				// current context is cleared.
				foreach (var range in Cells.Values)
				{
					range.Dispose();
				}

				Cells.Clear();

				foreach (var range in Ranges.Values)
				{
					range.Dispose();
				}

				Ranges.Clear();

				foreach (var worksheet in Worksheets.Values)
				{
					worksheet.Dispose();
				}

				Worksheets.Clear();

				foreach (var worksheet in ReportSheets.Values)
				{
					worksheet.Dispose();
				}

				ReportSheets.Clear();

				// Clearing the thread's slot is what lets Current throw again and lets a later
				// Begin on this thread succeed.
				myCurrent = null;
			}

			Disposed = true;
		}

		#endregion
	}
}
