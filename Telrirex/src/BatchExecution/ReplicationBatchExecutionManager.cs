/*
 * Batches the function formulas in a replicated region that depend on the replicator cell, so they
 * are computed together for every replicated block instead of one cell at a time.
 * RemoveBatchFunctions builds a tree of tokens from the region formulas and drops tokens whose
 * precedents fail validation. It then blanks the remaining cells with a marker and records them in
 * RemovedTokens. InsertBatchValues then pushes the replicator's values down that tree: each
 * token's query results become the input values of its dependents. Initialize must supply the two
 * delegates before values are inserted. InsertBatchedFunctionDrilldownFormulas later rebuilds the
 * formulas as text from RemovedTokens, which persists until Reset.
 */
namespace Telrirex.BatchExecution
{
	using Data;
	using Data.Ado;
	using Data.Nav;
	using Data.Shared;
	using Excel;
	using Framework;
	using Functions;
	using Functions.Shared;
	using Shared;
	using Shared.Resources;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Text;

	

	internal class ReplicationBatchExecutionManager
	{
		/// <summary>
		/// A one-character marker that RemoveJetFunctions writes over each batched function cell,
		/// so the cell holds no formula while its value is pending.
		/// </summary>
		public static readonly string JetFunctionReplacementCharacter = char.ConvertFromUtf32(65533);

		/// <summary>
		/// Single shared instance, created on first access through Instance.
		/// </summary>
		private static ReplicationBatchExecutionManager myInstance;
		/// <summary>
		/// Token tree for the replicator being processed. Top-level entries depend directly on the
		/// replicator cell, and each token's Dependents list holds the functions that depend on
		/// that token's cell. RemoveBatchFunctions rebuilds it on each call.
		/// </summary>
		private List<ReplicationJetFunctionToken> myInProcessTokens;
		/// <summary>
		/// Every token removed so far, grouped by sheet name. It survives across replicators until
		/// Reset, so drilldown formulas can be rebuilt after all values are in.
		/// </summary>
		private ReplicationJetFunctionTokenCollection<ReplicationJetFunctionToken> myRemovedTokens;

		public static ReplicationBatchExecutionManager Instance
		{
			get { return myInstance ?? (myInstance = new ReplicationBatchExecutionManager()); }
		}

		public ReplicationJetFunctionTokenCollection<ReplicationJetFunctionToken> RemovedTokens
		{
			get
			{
				return myRemovedTokens ?? (myRemovedTokens = new ReplicationJetFunctionTokenCollection<ReplicationJetFunctionToken>());
			}
		}

		/// <summary>
		/// Set by Initialize and returns the function evaluated at a cell. InsertJetFunctionValues
		/// calls it without a null check, so Initialize must run before any values are inserted.
		/// </summary>
		private Func<JetRange, JetFunction> CalculateCell { get; set; }

		/// <summary>
		/// Set by Initialize. It runs a lookup function's query so that the function's LookupValues
		/// are filled.
		/// </summary>
		private Action<JetFunction> EvaluateTableQuery { get; set; }

		private List<ReplicationJetFunctionToken> InProcessTokens
		{
			get { return myInProcessTokens ?? (myInProcessTokens = new List<ReplicationJetFunctionToken>()); }
		}

		private ReplicationBatchExecutionManager() { }

		/// <summary>
		/// Both delegates are required, and a later call replaces the earlier ones.
		/// </summary>
		public void Initialize(Func<JetRange, JetFunction> calculateCell, Action<JetFunction> evaluateTableQuery)
		{
			if (calculateCell == null) { throw new ArgumentNullException("calculateCell"); }
			if (evaluateTableQuery == null) { throw new ArgumentNullException("evaluateTableQuery"); }

			CalculateCell = calculateCell;
			EvaluateTableQuery = evaluateTableQuery;
		}

		/// <summary>
		/// Only RemovedTokens is cleared here; InProcessTokens is cleared at the start of the next
		/// RemoveBatchFunctions.
		/// </summary>
		public void Reset()
		{
			RemovedTokens.Clear();
		}

		/// <summary>
		/// Does nothing unless the context says to batch the current replicator. The steps are to
		/// collect tokens, prune the invalid ones, and then blank the survivors.
		/// </summary>
		public void RemoveBatchFunctions()
		{
			if (ReplicationBatchExecutionContext.Current.ShouldBatchCurrentReplicator)
			{
				JetLogger.Instance.Log();

				// Must be emptied before collection because the duplicate check in
				// AddJetFunctionToken searches this list.
				InProcessTokens.Clear();

				AddJetFunctionTokens(((Replicator)ReplicationBatchExecutionContext.Current.Replicator).Cell, InProcessTokens);

				// Validation must come before removal. A rejected token gets its formula written
				// back and must never reach RemovedTokens or be overwritten with the marker.
				ValidateJetFunctionTokens();

				List<CellKey> cells = new List<CellKey>();
				string sheetName = ReplicationBatchExecutionContext.Current.Sheet.Name;

				// Fills cells with the key of every token in the tree, dependents included, so the
				// report's function registry forgets all of them at once.
				RemoveJetFunctions(InProcessTokens, cells, sheetName);

				ReportRunContext.Current.JetFunctions.RemoveCells(sheetName, cells);
			}
		}

		/// <summary>
		/// values holds one entry per replicated block, taken from the replicator cell. When no
		/// tokens survived removal, nothing is computed.
		/// </summary>
		public void InsertBatchValues(object[] values)
		{
			if (values == null) { throw new ArgumentNullException("values"); }

			if (ReplicationBatchExecutionContext.Current.ShouldBatchCurrentReplicator && InProcessTokens.Count > 0)
			{
				// The replicator cell is the precedent of the top-level tokens, and the initial
				// success flag is true; failures only arise further down.
				InsertJetFunctionValues(values, InProcessTokens, ((Replicator)ReplicationBatchExecutionContext.Current.Replicator).Cell, true);
			}
		}

		/// <summary>
		/// Writes, into reportFormulaSheet, the formula each removed function would have had in
		/// every replicated block. Each formula is stored as text, with addresses built relative to
		/// sheet.
		/// </summary>
		public void InsertBatchedFunctionDrilldownFormulas(JetWorksheet sheet, JetWorksheet reportFormulaSheet)
		{
			if (sheet == null) { throw new ArgumentNullException("sheet"); }
			if (reportFormulaSheet == null) { throw new ArgumentNullException("reportFormulaSheet"); }

			JetLogger.Instance.Log();

			foreach (ReplicationJetFunctionToken token in RemovedTokens.GetTokens(sheet.Name))
			{
				token.Update();
				JetLogger.Instance.Log(() => token.ToString());

				using (JetRange normalizedRange = GetTokenRange(token, reportFormulaSheet))
				{
					object[,] tokenRangeFormulas = normalizedRange.FormulaList;

					// formulaIndex counts blocks from 1 to ValueCount. Block k's copy of the
					// function sits (k-1)*ReplicatorRegion rows below the token's cell.
					for (int formulaIndex = 1; formulaIndex <= token.ValueCount; formulaIndex++)
					{
						// The leading apostrophe makes the cell hold the formula as text rather
						// than a live formula.
						StringBuilder formula = new StringBuilder("'=");
						if (token.ReverseSign) { formula.Append("-"); }
						formula.Append(token.FunctionName.ToString());
						formula.Append("(");

						foreach (ReplicationArgumentToken argument in token.Arguments)
						{
							if (argument.IsRange)
							{
								if (argument.HasSpecialCharactersEscaped)
								{
									// Escaped arguments get a quoted @@ concatenated in front,
									// matching the @@ prefix that EscapeValue adds when the value
									// is computed.
									formula.Append("@@".Quote("\""));
									formula.Append("&");
								}

								// A relative row shifts with the block. For example, RangeRow 10
								// with a region of 3 gives 16 in block 3 (10 + 2*3), while an
								// absolute row stays at RangeRow.
								int rowNumber = argument.RangeRowAbsolute ? argument.RangeRow : argument.RangeRow + (formulaIndex - 1) * token.ReplicatorRegion;
								int columnNumber = argument.RangeColumn;
								// A named range is written by name and is not shifted per block.
								if (!string.IsNullOrEmpty(argument.RangeName))
								{
									formula.Append(argument.RangeName);
								}
								else
								{
									formula.Append(GetAddressString(sheet, rowNumber, columnNumber, argument.RangeRowAbsolute, argument.RangeColumnAbsolute, argument.RangeSheet));
								}
							}
							else
							{
								formula.Append(argument.Literal);
							}
							formula.Append(",");
						}
						// Drops the comma left after the last argument.
						formula.Remove(formula.Length - 1, 1);
						formula.Append(")");

						// Row inside the token range, which is 1-based. For example, a region of 3
						// puts block 3 at row 7 of the range.
						int rowIndex = 1 + ((formulaIndex - 1) * token.ReplicatorRegion);
						tokenRangeFormulas[rowIndex, 1] = formula.ToString();
					}

					// The range is longer than ValueCount whenever the region spans more than one
					// row. For example, 3 blocks with a region of 2 give 5 rows. In that case, the
					// rows in between are also quoted so that no entry is written as a live
					// formula; the rebuilt entries already begin with an apostrophe and are left
					// alone.
					if (tokenRangeFormulas.GetLength(0) != token.ValueCount)
					{
						QuoteNonOptimizedFunctions(tokenRangeFormulas);
					}

					normalizedRange.TrySetFormulaList(tokenRangeFormulas, false, true);
				}
			}
		}

		/// <summary>
		/// Returns true for the first sheet outside dashboard mode that holds a batchable function.
		/// That is an NF or GL formula, possibly negated, or an NL formula whose first argument is
		/// a cell reference, First, Last, Sum or an integer, as in =NL(First,...) or =-NL(3,...).
		/// </summary>
		public bool HasBatchableFunctions(JetWorkbook report)
		{
			if (report == null) { throw new ArgumentNullException("report"); }

			JetLogger.Instance.Log();

			foreach (JetWorksheet sheet in report.ReportSheets)
			{
				if (!sheet.IsInDashboardMode())
				{
					using (JetRange usedRange = sheet.UsedRange)
					{
						// One NF or GL match is enough, so only the first found range is taken; it
						// is disposed by the using block.
						using (JetRange catJetFunction = usedRange.FastFindStartsWith(SearchDirection.Columns, "=NF(", "=GL(", "=-NF(", "=-GL(").FirstOrDefault())
						{
							if (catJetFunction != default(JetRange)) { return true; }
						}

						IEnumerable<JetRange> rangeRangeCats = usedRange.FastFindStartsWith(SearchDirection.Columns, "=NL(", "=-NL(");
						foreach (JetRange rangeRangeCat in rangeRangeCats)
						{
							string formula = rangeRangeCat.FormulaString;
							FunctionTokenizer tokenizer;
							if (TryTokenizeFormula(formula, out tokenizer) && tokenizer.Count > 1)
							{
								FunctionToken firstArgumentToken;
								// In a negated formula the leading minus is the first token, which
								// pushes the first argument from index 1 to index 2.
								if (tokenizer[0].Type == FunctionTokenType.Operator && tokenizer[0].Value == "-")
								{
									firstArgumentToken = tokenizer[2];
								}
								else
								{
									firstArgumentToken = tokenizer[1];
								}

								string firstArgument = firstArgumentToken.Value;
								int tmp;
								if (firstArgumentToken.Type == FunctionTokenType.Reference ||
									JetTags.AreEqual(firstArgument, "First") ||
									JetTags.AreEqual(firstArgument, "Last") ||
									JetTags.AreEqual(firstArgument, "Sum") ||
									int.TryParse(firstArgument, out tmp))
								{
									// The early return leaves the loop, so this match is disposed
									// here before returning.
									rangeRangeCat.Dispose();
									return true;
								}
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Scans every cell of the replicator's region formula snapshot, where RegionFormulas is
		/// 1-based. Region row r maps to sheet row r + replicatorKey.Row - 1, so with Row 10, r = 3
		/// is sheet row 12; region columns are used directly as sheet columns. The recursion
		/// through AddJetFunctionToken grows the tree depth-first.
		/// </summary>
		private void AddJetFunctionTokens(JetRange cell, List<ReplicationJetFunctionToken> tokens)
		{
			ReplicatorKey replicatorKey = ReplicationBatchExecutionContext.Current.ReplicatorKey;
			int cellRow = cell.Row;
			int cellColumn = cell.Column;
			JetLogger.Instance.Log(() => string.Format("R{0}C{1} {2}", cellRow, cellColumn, replicatorKey));

			for (int regionRow = 1; regionRow <= replicatorKey.RegionFormulas.GetLength(0); regionRow++)
			{
				for (int regionCol = 1; regionCol <= replicatorKey.RegionFormulas.GetLength(1); regionCol++)
				{
					JetRange precedentCell = replicatorKey.RegionCells[Tuple.Create(regionRow + replicatorKey.Row - 1, regionCol)];
					string formula = Convert.ToString(replicatorKey.RegionFormulas[regionRow, regionCol]);
					FunctionTokenizer tokenizer;
					// A cell qualifies when it holds an "=" formula that tokenizes, is not the
					// replicator cell itself (row 1 at the replicator's column), and its live cell
					// has no formula. Any cell that does not qualify has its snapshot entry
					// blanked, so later recursive scans skip it immediately.
					if (formula.Length > 0 && !(regionRow == 1 && regionCol == replicatorKey.Column) && formula.StartsWith("=") &&
						precedentCell.HasFormula == RangeHasFormula.None && TryTokenizeFormula(formula, out tokenizer) && tokenizer.Count > 0)
					{
						// A formula cell is never counted as depending on itself.
						if ((cellColumn != regionCol || cellRow != regionRow + replicatorKey.Row - 1) &&
							IsDependent(cellRow, cellColumn, tokenizer))
						{
							// The region cell goes in as the function cell, and cell becomes its
							// precedent.
							AddJetFunctionToken(precedentCell, formula, tokenizer, cell, tokens);
						}
					}
					else { replicatorKey.RegionFormulas[regionRow, regionCol] = string.Empty; }
				}
			}
		}

		/// <summary>
		/// True when any range token in the formula covers the given cell on the current sheet; an
		/// unqualified reference also counts as the current sheet. Start and End Y are rows and X
		/// are columns, so B2:D5 covers row 3, column 3. A named range matches only when its
		/// top-left cell is the given cell, and any exception while resolving it counts as no
		/// match.
		/// </summary>
		private bool IsDependent(int cellRow, int cellColumn, FunctionTokenizer dependentFormula)
		{
			foreach (FunctionToken token in dependentFormula)
			{
				if (token.Subtype == FunctionTokenSubtype.Range)
				{
					Location location;
					string sheetName;
					AddressMode addressMode;
					if (ExcelReference.ParseString(token.Value, out sheetName, out location, out addressMode))
					{
						if (string.IsNullOrEmpty(sheetName) || sheetName.IsEquivalentTo(ReplicationBatchExecutionContext.Current.Sheet.Name))
						{
							if (location.Start.Y <= cellRow && location.End.Y >= cellRow &&
								location.Start.X <= cellColumn && location.End.X >= cellColumn)
							{
								return true;
							}
						}
					}
					else
					{
						JetNamedRange namedRange;
						if (ReplicationBatchExecutionContext.Current.TryGetNamedRange(token.Value, out namedRange))
						{
							try
							{
								using (JetRange range = namedRange.Range)
								{
									if (range.Row == cellRow && range.Column == cellColumn) { return true; }
								}
							}
							catch { }
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// If the formula cannot be parsed into a token, the cell is simply not batched.
		/// </summary>
		private void AddJetFunctionToken(JetRange functionCell, string formula, FunctionTokenizer tokenizer, JetRange precedentCell, List<ReplicationJetFunctionToken> tokens)
		{
			JetLogger.Instance.Log(() => formula);

			ReplicationJetFunctionToken token;
			if (ReplicationJetFunctionToken.TryParseFunction(functionCell, formula, tokenizer, precedentCell, out token))
			{
				JetLogger.Instance.Log(() => token.ToString());

				// TokenExists removes a token already in the tree at the same address. In that
				// case the new token is not added either, so a cell reached along two paths is
				// left out of batching along with its dependents.
				if (!TokenExists(InProcessTokens, token))
				{
					tokens.Add(token);
					// Rescans the region for formulas that depend on this function's cell, filling
					// the new token's Dependents.
					AddJetFunctionTokens(functionCell, token.Dependents);
				}
			}
		}

		/// <summary>
		/// Searches the whole tree depth-first, comparing FunctionAddress ordinally. A match is
		/// removed from whichever list holds it.
		/// </summary>
		private bool TokenExists(List<ReplicationJetFunctionToken> tokens, ReplicationJetFunctionToken token)
		{
			for (int index = 0; index < tokens.Count; index++)
			{
				ReplicationJetFunctionToken existingToken = tokens[index];
				if (existingToken.FunctionAddress.Equals(token.FunctionAddress, StringComparison.Ordinal))
				{
					JetLogger.Instance.Log(() => "Token already exists and will be removed along with its dependents: " + token.ToString());

					tokens.RemoveAt(index);
					return true;
				}
				else if (TokenExists(existingToken.Dependents, token))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Any exception from the tokenizer becomes false with a null tokenizer.
		/// </summary>
		private bool TryTokenizeFormula(string formula, out FunctionTokenizer tokenizer)
		{
			tokenizer = null;

			try { tokenizer = FunctionTokenizer.GetTokenizer(formula); }
			catch { return false; }

			return true;
		}

		/// <summary>
		/// Gathers the address of every token plus the replicator address, then checks each token's
		/// precedent chain against that set.
		/// </summary>
		private void ValidateJetFunctionTokens()
		{
			JetLogger.Instance.Log();

			HashSet<string> tokenCells = new HashSet<string>();
			GetTokenCells(InProcessTokens, tokenCells);

			// A relative A1 address with no sheet name, compared against the cell addresses found
			// while walking precedents.
			string replicatorAddress = ExcelReference.GetString(String.Empty, ReplicationBatchExecutionContext.Current.ReplicatorKey.Row, ReplicationBatchExecutionContext.Current.ReplicatorKey.Column, false, false);
			tokenCells.Add(replicatorAddress);

			ValidateJetFunctionTokens(replicatorAddress, InProcessTokens, tokenCells);
		}

		private void GetTokenCells(List<ReplicationJetFunctionToken> tokens, HashSet<string> tokenCells)
		{
			foreach (ReplicationJetFunctionToken token in tokens)
			{
				tokenCells.Add(token.FunctionAddress);
				GetTokenCells(token.Dependents, tokenCells);
			}
		}

		/// <summary>
		/// A token that fails gets its stored formula written back into its cell and is removed
		/// with its whole subtree. Its addresses leave tokenCells, so later tokens whose chain
		/// passes through it are checked under the stricter non-token rule. Dependents are only
		/// checked once their parent passes.
		/// </summary>
		private void ValidateJetFunctionTokens(string replicatorAddress, List<ReplicationJetFunctionToken> tokens, HashSet<string> tokenCells)
		{
			for (int tokenIndex = 0; tokenIndex < tokens.Count; tokenIndex++)
			{
				ReplicationJetFunctionToken token = tokens[tokenIndex];

				if (!ValidateTokenCell(token.FunctionRange, token.FunctionAddress, tokenCells, replicatorAddress))
				{
					JetLogger.Instance.Log(() => "Invalid token: " + token.ToString());

					token.FunctionRange.Formula = token.Formula;

					tokens.RemoveAt(tokenIndex);
					// Stepping back keeps the loop on the element that slid into the removed slot.
					tokenIndex--;
					RemoveCells(token, tokenCells);
				}
				else
				{
					ValidateJetFunctionTokens(replicatorAddress, token.Dependents, tokenCells);
				}
			}
		}

		private void RemoveCells(ReplicationJetFunctionToken token, HashSet<string> tokenCells)
		{
			tokenCells.Remove(token.FunctionAddress);

			foreach (ReplicationJetFunctionToken dependentToken in token.Dependents)
			{
				RemoveCells(dependentToken, tokenCells);
			}
		}

		/// <summary>
		/// Walks the cell's DirectPrecedents that lie in the replicator region's rows, Row through
		/// Row + Region - 1 (rows 10 to 12 for Row 10 and Region 3); precedents outside those rows
		/// are ignored. A token precedent is checked recursively under the same rule, and a
		/// non-token precedent must not lead back to any token. Reaching the replicator address
		/// ends a branch as valid.
		/// </summary>
		private bool ValidateTokenCell(JetRange cell, string cellAddress, HashSet<string> tokenCells, string replicatorAddress)
		{
			if (cellAddress.Equals(replicatorAddress, StringComparison.Ordinal)) { return true; }

			using (JetRange dependents = cell.DirectPrecedents)
			{
				if (dependents != default(JetRange))
				{
					foreach (JetRange dependent in dependents.Cells)
					{
						using (dependent)
						{
							ReplicatorKey replicatorKey = ReplicationBatchExecutionContext.Current.ReplicatorKey;
							if (dependent.Row >= replicatorKey.Row && dependent.Row <= replicatorKey.Row + replicatorKey.Region - 1)
							{
								string dependentAddress = dependent.GetAddress();
								if (tokenCells.Contains(dependentAddress))
								{
									if (!ValidateTokenCell(dependent, dependentAddress, tokenCells, replicatorAddress))
									{
										return false;
									}
								}
								else
								{
									if (!ValidateNonTokenCell(dependent, dependentAddress, tokenCells, replicatorAddress))
									{
										return false;
									}
								}
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Fails as soon as this non-token cell, directly or through other region cells, has a
		/// token cell as precedent. Such a cell would read the marker character instead of a
		/// computed value.
		/// </summary>
		private bool ValidateNonTokenCell(JetRange cell, string cellAddress, HashSet<string> tokenCells, string replicatorAddress)
		{
			if (cellAddress.Equals(replicatorAddress)) { return true; }

			using (JetRange dependents = cell.DirectPrecedents)
			{
				if (dependents != default(JetRange))
				{
					foreach (JetRange dependent in dependents.Cells)
					{
						using (dependent)
						{
							ReplicatorKey replicatorKey = ReplicationBatchExecutionContext.Current.ReplicatorKey;
							if (dependent.Row >= replicatorKey.Row && dependent.Row <= replicatorKey.Row + replicatorKey.Region - 1)
							{
								string dependentAddress = dependent.GetAddress();
								if (tokenCells.Contains(dependentAddress))
								{
									return false;
								}
								else
								{
									if (!ValidateNonTokenCell(dependent, dependentAddress, tokenCells, replicatorAddress))
									{
										return false;
									}
								}
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Depth-first, with each parent handled before its dependents. Each token is recorded for
		/// the registry, stored in RemovedTokens under the current sheet, and dropped from
		/// RegionCells, which is keyed by sheet row and column. Its cell is then overwritten with
		/// the marker.
		/// </summary>
		private void RemoveJetFunctions(List<ReplicationJetFunctionToken> tokens, List<CellKey> cells, string sheetName)
		{
			foreach (ReplicationJetFunctionToken token in tokens)
			{
				JetLogger.Instance.Log(() => token.ToString());

				cells.Add(CellKey.Create(sheetName, token.Row, token.Column));
				RemovedTokens.Add(ReplicationBatchExecutionContext.Current.Sheet.Name, token);
				ReplicationBatchExecutionContext.Current.ReplicatorKey.RegionCells.Remove(Tuple.Create(token.Row, token.Column));

				token.FunctionRange.Formula = JetFunctionReplacementCharacter;

				RemoveJetFunctions(token.Dependents, cells, sheetName);
			}
		}

		/// <summary>
		/// Obtains the function at precedentCell through CalculateCell. Only when that is an NL
		/// function at the replicator's own cell are qualifying NF tokens served by a single lookup
		/// query. All other tokens, and every deeper level where the precedent is a token cell,
		/// take the per-value query path.
		/// </summary>
		private void InsertJetFunctionValues(object[] values, List<ReplicationJetFunctionToken> tokens, JetRange precedentCell, bool queryExecutedSuccessfully)
		{
			JetLogger.Instance.Log();
			JetFunction function = CalculateCell(precedentCell);

			IEnumerable<ReplicationJetFunctionToken> nlLookupTokens = new ReplicationJetFunctionToken[0];
			IEnumerable<ReplicationJetFunctionToken> otherFunctionTokens = tokens;

			NLFunction nlFunction = function as NLFunction;
			if (nlFunction != null && precedentCell.Equals(((Replicator)ReplicationBatchExecutionContext.Current.Replicator).Cell))
			{
				IJetDataSource dataSource = OpenNLDataSource(nlFunction);

				TableInfo table = null;
				bool lastFunctionHasFlowFilters = false;
				if (dataSource.Schema.Tables.TryGetSchemaObject(function.QueryInfo.Table, out table))
				{
					lastFunctionHasFlowFilters = FunctionHasFlowFilters(nlFunction, dataSource, table);
				}

				// Where is lazy, so IsValidNfLookupToken runs again each time these sequences are
				// enumerated.
				nlLookupTokens = tokens.Where(t => IsValidNfLookupToken(t, dataSource.Schema, table, lastFunctionHasFlowFilters));
				if (nlLookupTokens.Any())
				{
					otherFunctionTokens = tokens.Where(t => !IsValidNfLookupToken(t, dataSource.Schema, table, lastFunctionHasFlowFilters));
					InsertNFFunctionValues(nlFunction, dataSource, table, nlLookupTokens);
				}
			}

			if (otherFunctionTokens.Any())
			{
				InsertJetFunctionValues(otherFunctionTokens, values, queryExecutedSuccessfully);
			}
		}

		/// <summary>
		/// A company is opened only when the data source supports companies.
		/// </summary>
		private IJetDataSource OpenNLDataSource(NLFunction function)
		{
			IJetDataSource dataSource = DataSourceManager.Instance.OpenDataSource(function.DataSourceName);
			if (dataSource.Info.SupportsCompanies) { dataSource.OpenCompany(function.CompanyName); }
			return dataSource;
		}

		/// <summary>
		/// True only for NAV sources where one of the NL query's string filters targets a
		/// FlowFilter field. IsValidNfLookupToken then excludes FlowField lookups from the shared
		/// query.
		/// </summary>
		private bool FunctionHasFlowFilters(NLFunction function, IJetDataSource dataSource, TableInfo table)
		{
			if (dataSource is INavDataSource)
			{
				NavTableInfo navTable = table as NavTableInfo;
				if (navTable != null)
				{
					foreach (StringFilterPair filter in function.QueryInfo.StringFilters)
					{
						NavFieldInfo field;
						if (navTable.NavFields.TryGetSchemaObject(filter.Field, out field) && field.Class == NavFieldClass.FlowFilter)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// For each token, builds one query per input value and runs them together. It negates the
		/// results for negated formulas, writes them into the token's cells, and then uses those
		/// results as the input values for its dependents, with the token's cell as precedent.
		/// </summary>
		private void InsertJetFunctionValues(IEnumerable<ReplicationJetFunctionToken> tokens, object[] values, bool queryExecutedSuccessfully)
		{
			foreach (ReplicationJetFunctionToken token in tokens)
			{
				JetLogger.Instance.Log(() => token.ToString());

				string dataSourceName;
				string companyName;
				List<int> errorIndices;
				List<IQuery> queries = CreateJetFunctionQueries(token, values, out errorIndices, out dataSourceName, out companyName);

				List<object> queryResults = new List<object>();
				// When an earlier level already failed, no query runs and queryResults stays
				// empty. The false flag then makes every cell, here and below, show #VALUE!.
				bool tokenQueryExecutedSuccessfully = queryExecutedSuccessfully && TryExecuteQueries(queries, errorIndices, dataSourceName, companyName, out queryResults);

				if (tokenQueryExecutedSuccessfully && token.ReverseSign) { ReverseSigns(queryResults); }

				InsertJetFunctionResults(token, queryResults, tokenQueryExecutedSuccessfully);

				InsertJetFunctionValues(queryResults.ToArray(), token.Dependents, token.FunctionRange, tokenQueryExecutedSuccessfully);
			}
		}

		/// <summary>
		/// Input values equal to "#VALUE!", or whose function cannot be created, are recorded in
		/// errorIndices instead of producing a query. For example, values [a, "#VALUE!", c] give
		/// queries for indices 0 and 2 and errorIndices [1]. The data source and company come from
		/// the first NF function with a query key, otherwise from the latest created function. On
		/// cancellation the list is empty.
		/// </summary>
		private List<IQuery> CreateJetFunctionQueries(ReplicationJetFunctionToken jetFunctionToken, object[] values, out List<int> errorIndices, out string dataSourceName, out string companyName)
		{
			List<IQuery> queries = new List<IQuery>();
			errorIndices = new List<int>();
			dataSourceName = string.Empty;
			companyName = string.Empty;
			bool isNFFunction = false;

			if (Framework.ProgressManager.Instance.Canceled) { return queries; }

			for (int valueIndex = 0; valueIndex < values.Length; valueIndex++)
			{
				object precedentValue = values[valueIndex];
				object[] functionArguments = GetFunctionArgs(jetFunctionToken, precedentValue, valueIndex);
				JetFunction function;
				if ((precedentValue is string && (string)precedentValue == "#VALUE!") || !TryCreateJetFunction(jetFunctionToken.FunctionName, functionArguments, out function))
				{
					errorIndices.Add(valueIndex);
				}
				else
				{
					if (function is NFFunction && function.QueryInfo.Key != null && !isNFFunction)
					{
						dataSourceName = function.QueryInfo.Key.DataSource;
						companyName = function.QueryInfo.Key.Company;
						isNFFunction = true;
					}
					else if (!isNFFunction)
					{
						dataSourceName = function.DataSourceName;
						companyName = function.CompanyName;
					}
					queries.Add(function.QueryInfo);
				}
			}

			return queries;
		}

		/// <summary>
		/// Accepts only non-negated NF calls with exactly two arguments whose first argument is a
		/// row-relative range, meaning the key changes per block. When the table is known, the
		/// field must also exist in it, must not be binary or a record id, and must not be a
		/// FlowField while flow filters apply.
		/// </summary>
		private bool IsValidNfLookupToken(ReplicationJetFunctionToken token, DataSourceSchema schema, TableInfo table, bool hasFlowFilters)
		{
			if (token.FunctionName != JetFunctionNames.NF ||
				token.Arguments.Count != 2 ||
				token.ReverseSign)
			{
				return false;
			}

			ReplicationArgumentToken keyArgument = token.Arguments[0];
			if (!keyArgument.IsRange || keyArgument.RangeRowAbsolute)
			{
				return false;
			}

			string field;
			if (table != null && this.TryGetNFField(token, out field))
			{
				FieldInfo fieldInfo;
				if (!table.Fields.TryGetSchemaObject(field, out fieldInfo)) { return false; }
				if (schema.FieldIsBinary(fieldInfo) || schema.FieldIsRecordId(fieldInfo)) { return false; }
				if (hasFlowFilters)
				{
					NavFieldInfo navField = fieldInfo as NavFieldInfo;
					if (navField != null && navField.Class == NavFieldClass.FlowField) { return false; }
				}
			}

			return true;
		}

		/// <summary>
		/// The field comes from the second argument: the referenced cell's RangeValue for a range,
		/// otherwise the literal without its surrounding quotes.
		/// </summary>
		private bool TryGetNFField(ReplicationJetFunctionToken token, out string field)
		{
			if (token.FunctionName == JetFunctionNames.NF && token.Arguments.Count > 1)
			{
				ReplicationArgumentToken fieldArgument = token.Arguments[1];
				if (fieldArgument.IsRange)
				{
					field = Convert.ToString(fieldArgument.RangeValue);
				}
				else
				{
					field = fieldArgument.Literal.Unquote("\"");
				}

				return true;
			}
			else
			{
				field = null;
				return false;
			}
		}

		/// <summary>
		/// Factory exceptions are logged and turned into false.
		/// </summary>
		private bool TryCreateJetFunction(JetFunctionNames name, object[] args, out JetFunction function)
		{
			try
			{
				function = JetFunctionFactory.CreateFunction(name.ToString(), args);
				return true;
			}
			catch (Exception err)
			{
				JetLogger.Instance.Log(err);
				function = null;
				return false;
			}
		}

		/// <summary>
		/// Writes one result per block into the first column of the token range, at rows 1, 1 +
		/// Region, and so on. When the query succeeded, queryResults must hold ValueCount entries
		/// in block order. A failed query or a "#VALUE!" placeholder writes #VALUE!.
		/// </summary>
		private void InsertJetFunctionResults(ReplicationJetFunctionToken jetFunctionToken, List<object> queryResults, bool queryExecutedSuccessfully)
		{
			JetLogger.Instance.Log();

			using (JetRange normalizedRange = GetTokenRange(jetFunctionToken))
			{
				//Must get the formula list here because only the topmost-leftmost cell formula is available via
				//R1C1 formula!
				object[,] tokenRangeFormulas = normalizedRange.FormulaList;
				for (int resultIndex = 0; resultIndex < ReplicationBatchExecutionContext.Current.ValueCount; resultIndex++)
				{
					int rowIndex = 1 + (resultIndex * jetFunctionToken.ReplicatorRegion);
					if (queryExecutedSuccessfully && (!(queryResults[resultIndex] is string) || (string)queryResults[resultIndex] != "#VALUE!"))
					{
						tokenRangeFormulas[rowIndex, 1] = ExcelUtility.ConvertToFormula(queryResults[resultIndex]);
					}
					else
					{
						tokenRangeFormulas[rowIndex, 1] = "#VALUE!";
					}
				}

				normalizedRange.TrySetFormulaList(tokenRangeFormulas, false, true);
			}
		}

		/// <summary>
		/// Needs exactly one company matching companyName, then runs all queries in a single call.
		/// The cancel handler is always detached in finally.
		/// </summary>
		private bool TryExecuteQueries(List<IQuery> queries, List<int> errorIndices, string dataSourceName, string companyName, out List<object> results)
		{
			JetLogger.Instance.Log();

			results = new List<object>();

			if (Framework.ProgressManager.Instance.Canceled) { return false; }

			IJetDataSource dataSource = null;
			try
			{
				dataSource = DataSourceManager.Instance.OpenDataSource(dataSourceName);
				Framework.ProgressManager.Instance.ReportCanceled += dataSource.CancelQuery;
				// Naming a company for a source without companies counts as failure.
				if (!string.IsNullOrEmpty(companyName) && !dataSource.Info.SupportsCompanies) { return false; }

				string[] companies = dataSource.SafeGetCompanies(companyName);
				if (companies.Length != 1) { return false; }
				dataSource.OpenCompany(companies[0]);

				results = new List<object>((object[])dataSource.ExecuteQueries(queries.ToArray()));
				if (Framework.ProgressManager.Instance.Canceled) { return false; }
			}
			catch (Exception err)
			{
				JetLogger.Instance.Log(err);
				return false;
			}
			finally
			{
				if (dataSource != null)
				{
					Framework.ProgressManager.Instance.ReportCanceled -= dataSource.CancelQuery;
				}
			}

			// Puts the placeholders back at their original positions. The indices ascend, so each
			// insert lands correctly: results [r0, r2] with errorIndices [1] become [r0,
			// "#VALUE!", r2].
			foreach (int errorIndex in errorIndices)
			{
				results.Insert(errorIndex, "#VALUE!");
			}

			return true;
		}

		/// <summary>
		/// Numeric values are multiplied by -1 through dynamic, so a byte comes back as an int.
		/// Text, dates and null are left unchanged.
		/// </summary>
		private void ReverseSigns(List<object> values)
		{
			JetLogger.Instance.Log();

			for (int index = 0; index < values.Count; index++)
			{
				dynamic value = values[index];
				if (value is byte || value is short || value is int ||
					value is long || value is float || value is double || value is decimal)
				{
					value *= -1;
					values[index] = value;
				}
			}
		}

		private object[] GetFunctionArgs(ReplicationJetFunctionToken jetFunctionToken, object precedentValue, int valueIndex)
		{
			// The array size comes from GetArgumentCount, and slots past the token's own arguments
			// stay null.
			object[] functionArguments = new object[GetArgumentCount(jetFunctionToken)];

			for (int argIndex = 0; argIndex < jetFunctionToken.Arguments.Count; argIndex++)
			{
				ReplicationArgumentToken argumentToken = jetFunctionToken.Arguments[argIndex];

				//We're a precedent cell reference within the replication region.
				if (argumentToken.RangeRefersToPrecedent && !argumentToken.RangeRowAbsolute)
				{
					functionArguments[argIndex] = this.EscapeValue(precedentValue, argumentToken.HasSpecialCharactersEscaped);
				}
				//We're an external reference within the replication region
				else if (argumentToken.IsRange)
				{
					functionArguments[argIndex] = GetRangeArgumentValue(jetFunctionToken, argumentToken, valueIndex);
				}
				//We're a string literal
				else
				{
					functionArguments[argIndex] = argumentToken.Literal.Unquote("\"");
				}
			}

			return functionArguments;
		}

		/// <summary>
		/// An absolute row uses the argument's RangeValue. Otherwise the cell is read at RangeRow +
		/// valueIndex * ReplicatorRegion, so RangeRow 10, valueIndex 2 and region 3 read row 16,
		/// from the argument's sheet.
		/// </summary>
		private object GetRangeArgumentValue(ReplicationJetFunctionToken jetFunctionToken, ReplicationArgumentToken argumentToken, int valueIndex)
		{
			if (argumentToken.RangeRowAbsolute)
			{
				return EscapeValue(argumentToken.RangeValue, argumentToken.HasSpecialCharactersEscaped);
			}

			// Location takes the column as Start.X and the row as Start.Y, which is how they are
			// read below.
			Location location = new Location(0, argumentToken.RangeColumn, argumentToken.RangeRow + (valueIndex * jetFunctionToken.ReplicatorRegion));

			if (argumentToken.RangeSheet == ReplicationBatchExecutionContext.Current.Sheet.Name)
			{
				using (JetRange range = ReplicationBatchExecutionContext.Current.Sheet.Cell(location.Start.Y, location.Start.X))
				{
					return EscapeValue(range.Value, argumentToken.HasSpecialCharactersEscaped);
				}
			}
			else
			{
				JetWorksheet sheet = ReplicationBatchExecutionContext.Current.GetSheet(argumentToken.RangeSheet);
				using (JetRange range = sheet.Cell(location.Start.Y, location.Start.X))
				{
					return EscapeValue(range.Value, argumentToken.HasSpecialCharactersEscaped);
				}
			}
		}

		private object EscapeValue(object value, bool hasSpecialCharacterEscape)
		{
			if (hasSpecialCharacterEscape)
			{
				StringBuilder builder = new StringBuilder("@@");
				if (value is DateTime)
				{
					builder.Append(((DateTime)value).DateTimeToString());
				}
				else
				{
					builder.Append(Convert.ToString(value));
				}
				return builder.ToString();
			}
			else
			{
				return value;
			}
		}

		private int GetArgumentCount(ReplicationJetFunctionToken jetFunctionToken)
		{
			JetFunctionNames name = jetFunctionToken.FunctionName;

			return 23;
		}

		/// <summary>
		/// Runs one lookup query for all lookup tokens and writes each token's column of results.
		/// It then continues down each token's dependents on the per-value path, using that token's
		/// values. Exceptions are logged and not rethrown.
		/// </summary>
		private void InsertNFFunctionValues(JetFunction function, IJetDataSource dataSource, TableInfo table, IEnumerable<ReplicationJetFunctionToken> tokens)
		{
			JetLogger.Instance.Log();

			try
			{
				object[,] results;
				bool queryExecutedSuccessfully = TryExecuteNFLookupQuery(dataSource, table, tokens, ref function, out results);
				foreach (ReplicationJetFunctionToken token in tokens)
				{
					object[] values;
					InsertNFValues(token, function.QueryInfo, table, results, queryExecutedSuccessfully, out values);
					InsertJetFunctionValues(values, token.Dependents, token.FunctionRange, queryExecutedSuccessfully);
				}
			}
			catch (Exception err)
			{
				JetLogger.Instance.Log(err);
			}
		}

		/// <summary>
		/// The function is passed by ref, so the caller reads field positions from the rebuilt
		/// lookup's QueryInfo. results has one row per block and one column per query field. A
		/// table that cannot be resolved, an exception or a cancellation yields false with an empty
		/// array.
		/// </summary>
		private bool TryExecuteNFLookupQuery(IJetDataSource dataSource, TableInfo table, IEnumerable<ReplicationJetFunctionToken> tokens, ref JetFunction function, out object[,] results)
		{
			JetLogger.Instance.Log();
			results = new object[0, 0];
			bool queryExecutedSuccessfully = true;

			try
			{
				Framework.ProgressManager.Instance.ReportCanceled += dataSource.CancelQuery;

				if (table != null)
				{
					function = GetNFLookupFunction(table, tokens, function);
					EvaluateTableQuery(function);

					results = (object[,])function.LookupValues;
				}
				else if (function.QueryInfo.Table.StartsWith(SqlEquals.Prefix, StringComparison.OrdinalIgnoreCase))
				{
					//The query info was changed in the tables dialog. We need to recreate the function here.
					object[] functionArguments = function.GetArgs();
					functionArguments[0] = "Lookup";
					function = JetFunctionFactory.CreateFunction(JetFunctionNames.NL.ToString(), functionArguments);

					EvaluateTableQuery(function);

					results = (object[,])function.LookupValues;
				}
				else
				{
					string queryTable = function.QueryInfo.Table;
					JetLogger.Instance.Log(() => "Could not find table '" + queryTable + "'.");
					queryExecutedSuccessfully = false;
				}
			}
			catch (Exception err)
			{
				JetLogger.Instance.Log(err);
				queryExecutedSuccessfully = false;
			}
			finally
			{
				if (dataSource != null)
				{
					Framework.ProgressManager.Instance.ReportCanceled -= dataSource.CancelQuery;
				}
			}

			if (Framework.ProgressManager.Instance.Canceled) { queryExecutedSuccessfully = false; }

			return queryExecutedSuccessfully;
		}

		/// <summary>
		/// Turns the NL into a lookup by setting argument 0 to "Lookup" and argument 2 to a field
		/// list. The list holds the NL's own fields under their schema names. If the NL has none,
		/// the list instead holds the primary key fields plus each lookup token's field.
		/// </summary>
		private JetFunction GetNFLookupFunction(TableInfo table, IEnumerable<ReplicationJetFunctionToken> tokens, JetFunction function)
		{
			JetLogger.Instance.Log();

			if (!(function is NLFunction)) { throw new InvalidOperationException("Last function was not an NL function."); }

			object[] args = function.GetArgs();
			args[0] = "Lookup";

			List<string> fields = new List<string>();
			AddNFFields(table, function.QueryInfo.Fields, fields);

			bool noFieldsWereOnTokenChain = fields.Count == 0;
			if (noFieldsWereOnTokenChain)
			{
				AddPrimaryKeyFields(table, fields);
				IEnumerable<string> nlTokenFields = tokens.Select(t =>
					{
						string field;
						return this.TryGetNFField(t, out field) ? field : string.Empty;
					});
				AddNFFields(table, nlTokenFields, fields);
			}

			StringBuilder message = new StringBuilder("Table: " + table.Name + " Fields: ");
			fields.ForEach(f => message.Append(f + ", "));
			JetLogger.Instance.Log(() => message.ToString());

			args[2] = fields.ToArray();
			function = JetFunctionFactory.CreateFunction(JetFunctionNames.NL.ToString(), args);
			function.QueryInfo.SmartLookup = false;

			// Uses the default data source settings unless the function names its own source.
			DataSourceInfo info = JetDataSourceSettings.DataSources.Default;
			if (!string.IsNullOrEmpty(function.DataSourceName))
			{
				info = JetDataSourceSettings.DataSources[function.DataSourceName];
			}

			// Only when the field list was built from keys and tokens, and only for these source
			// types, is the default sort turned off in favour of sorting by the primary key.
			if (noFieldsWereOnTokenChain && info != default(DataSourceInfo))
			{
				if (info.Type == DataSourceType.Custom ||
					info.Type == DataSourceType.Sql ||
					info.Type == DataSourceType.BusinessCentral ||
					info.Type == DataSourceType.Nav)
				{
					function.QueryInfo.ApplyDefaultSort = false;
					AppendPrimaryKeyToSortFields(function, table);
				}
			}

			return function;
		}

		/// <summary>
		/// Finds the token field's column in the query: by schema name when the table knows the
		/// field, otherwise by an equivalence match on the raw name. Each block's value is written
		/// to the sheet and also returned in values, to feed dependents. If no column is found
		/// (index -1), every block gets #VALUE!.
		/// </summary>
		private void InsertNFValues(ReplicationJetFunctionToken token, QueryInfo query, TableInfo table, object[,] results, bool queryExecutedSuccessfully, out object[] values)
		{
			JetLogger.Instance.Log(() => string.Format("Query succeeded: {0} Token: {1}", queryExecutedSuccessfully, token));

			using (JetRange range = GetTokenRange(token))
			{
				object[,] formulaList = range.FormulaList;
				values = new object[ReplicationBatchExecutionContext.Current.ValueCount];

				int fieldIndex = -1;
				string field;
				FieldInfo fieldInfo;
				if (TryGetNFField(token, out field) &&
					table != null &&
					table.Fields.TryGetSchemaObject(field, out fieldInfo))
				{
					fieldIndex = query.Fields.IndexOf(fieldInfo.Name);
				}
				else
				{
					for (int index = 0; index < query.Fields.Count; index++)
					{
						if (query.Fields[index].IsEquivalentTo(field))
						{
							fieldIndex = index;
							break;
						}
					}
				}

				for (int resultIndex = 0; resultIndex < ReplicationBatchExecutionContext.Current.ValueCount; resultIndex++)
				{
					int rowIndex = 1 + (resultIndex * token.ReplicatorRegion);
					if (queryExecutedSuccessfully && fieldIndex != -1)
					{
						values[resultIndex] = results[resultIndex, fieldIndex];
						formulaList[rowIndex, 1] = ExcelUtility.ConvertToFormula(results[resultIndex, fieldIndex]);
					}
					else
					{
						values[resultIndex] = "#VALUE!";
						formulaList[rowIndex, 1] = "#VALUE!";
					}
				}

				range.TrySetFormulaList(formulaList, false, true);
			}
		}

		/// <summary>
		/// Schema matches are added once under their schema name. Names with no match are added as
		/// given, even if repeated, and logged.
		/// </summary>
		private void AddNFFields(TableInfo table, IEnumerable<string> toAdd, List<string> fields)
		{
			foreach (string fieldToAdd in toAdd)
			{
				FieldInfo match;

				if (table.Fields.TryGetSchemaObject(fieldToAdd, out match))
				{
					if (!fields.Contains(match.Name)) { fields.Add(match.Name); }
					continue;
				}

				fields.Add(fieldToAdd);
				JetLogger.Instance.Log(() => "Field not found: " + fieldToAdd);
			}
		}

		/// <summary>
		/// Keeps the existing sort fields and appends each primary key field not already sorted,
		/// ascending, in key order.
		/// </summary>
		private void AppendPrimaryKeyToSortFields(JetFunction function, TableInfo table)
		{
			List<FieldInfo> sortFields = new List<FieldInfo>();
			foreach (SortField sortField in function.QueryInfo.SortFields)
			{
				FieldInfo fieldInfo;
				if (table.Fields.TryGetSchemaObject(sortField.Name, out fieldInfo))
				{
					sortFields.Add(fieldInfo);
				}
			}

			foreach (string primaryKeyField in table.PrimaryKey)
			{
				FieldInfo primaryKeyFieldInfo;
				table.Fields.TryGetSchemaObject(primaryKeyField, out primaryKeyFieldInfo);
				if (!sortFields.Contains(primaryKeyFieldInfo))
				{
					function.QueryInfo.SortFields.Add(new SortField(primaryKeyField, SortTypes.Ascending));
				}
			}
		}

		/// <summary>
		/// Adds each primary key field once under its schema name and logs any key field missing
		/// from the schema.
		/// </summary>
		private void AddPrimaryKeyFields(TableInfo table, List<string> fields)
		{
			foreach (string field in table.PrimaryKey)
			{
				FieldInfo match;
				if (table.Fields.TryGetSchemaObject(field, out match))
				{
					if (!fields.Contains(match.Name)) { fields.Add(match.Name); }
				}
				else
				{
					JetLogger.Instance.Log(() => "Field not found: " + field);
				}
			}
		}

		/// <summary>
		/// Spans the token's column from its cell down to its copy in the last block, so Row 10,
		/// ValueCount 4 and region 3 give rows 10 to 19. The caller disposes the range.
		/// </summary>
		private JetRange GetTokenRange(ReplicationJetFunctionToken token, JetWorksheet sheet = null)
		{
			JetLogger.Instance.Log();
			if (sheet == null) { sheet = ReplicationBatchExecutionContext.Current.Sheet; }
			string startCell = token.FunctionRange.GetAddress();
			string endCell = ExcelReference.GetString(string.Empty, token.Row + ((token.ValueCount - 1) * token.ReplicatorRegion), token.Column, false, false);
			return sheet.GetRange(startCell + ":" + endCell);
		}

		private string GetAddressString(JetWorksheet sheet, int row, int column, bool rowAbsolute, bool columnAbsolute, string sheetName)
		{
			// A reference to the sheet being written is left unqualified.
			if (sheetName != null && sheetName.IsEquivalentTo(sheet.Name)) { sheetName = string.Empty; }
			return ExcelReference.GetString(sheetName, row, column, rowAbsolute, columnAbsolute);
		}

		/// <summary>
		/// Adds an apostrophe to every first-column entry that starts with "=", so it is stored as
		/// text.
		/// </summary>
		private void QuoteNonOptimizedFunctions(object[,] formulas)
		{
			for (int row = 1; row <= formulas.GetLength(0); row++)
			{
				string formula = formulas[row, 1] as string;
				if (formula?.StartsWith("=") == true) { formulas[row, 1] = "'" + formula; }
			}
		}
	}
}
