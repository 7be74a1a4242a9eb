using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Replication;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.BatchExecution
{
    internal class ReplicationBatchExecutionManager
    {
        /// <summary>
        /// The single shared instance; it is assigned only inside Initialize and is never replaced
        /// once set.
        /// </summary>
        private static ReplicationBatchExecutionManager myInstance;
        /// <summary>
        /// Throws instead of creating the instance lazily, because construction needs the delegates
        /// and services that only Initialize receives.
        /// </summary>
        public static ReplicationBatchExecutionManager Instance
        {
            get
            {
                if (myInstance == null)
                {
                    throw new InvalidOperationException("Instance not initialized. Call Initialize first.");
                }

                return myInstance;
            }
        }

        #region Singleton Pattern

        /// <summary>
        /// Token tree for the replicator now being processed. RemoveBatchFunctions clears and fills
        /// it, and InsertBatchValues consumes it, so both calls must happen for the same replicator
        /// and in that order.
        /// </summary>
        private List<ReplicationJetFunctionToken> myInProcessTokens;
        private readonly IJetDataSourceManager myJetDataSourceManager;
        private readonly IJetDataSourceSettings myJetDataSourceSettings;
        private readonly IJetProgressManager myJetProgressManager;
        /// <summary>
        /// Evaluates the Jet function held in a cell; InsertJetFunctionValues uses it to learn
        /// whether the replicator cell holds an NL function.
        /// </summary>
        private Func<IJetRange, JetFunction> CalculateCell { get; set; }
        /// <summary>
        /// Runs a table lookup for a function, after which the function's LookupValues is read as a
        /// two-dimensional result array.
        /// </summary>
        private Action<JetFunction> EvaluateTableQuery { get; set; }
        private readonly IJetFunctionFactory myJetFunctionFactory;
        /// <summary>
        /// Created on first use, so RemoveBatchFunctions and InsertBatchValues never see a null
        /// list.
        /// </summary>
        private List<ReplicationJetFunctionToken> InProcessTokens => myInProcessTokens ?? (myInProcessTokens = new List<ReplicationJetFunctionToken>());


        /// <summary>
        /// Every token removed across all replicators, grouped by sheet name; kept until Reset so
        /// drilldown formulas can be rebuilt after replication finishes.
        /// </summary>
        private ReplicationJetFunctionTokenCollection<ReplicationJetFunctionToken> myRemovedTokens;
        public ReplicationJetFunctionTokenCollection<ReplicationJetFunctionToken> RemovedTokens
        {
            get { return myRemovedTokens ?? (myRemovedTokens = new ReplicationJetFunctionTokenCollection<ReplicationJetFunctionToken>()); }
        }


        /// <summary>
        /// Throws ArgumentNullException for a missing data source manager, settings, progress
        /// manager or either delegate; the function factory is stored as given.
        /// </summary>
        private ReplicationBatchExecutionManager(Func<IJetRange, JetFunction> calculateCell, Action<JetFunction> evaluateTableQuery,
            IJetDataSourceManager jetDataSourceManager, IJetDataSourceSettings jetDataSourceSettings, IJetProgressManager progressManager,
            IJetFunctionFactory jetFunctionFactory)
        {
            myJetDataSourceManager = jetDataSourceManager ?? throw new ArgumentNullException(nameof(jetDataSourceManager));
            myJetDataSourceSettings = jetDataSourceSettings ?? throw new ArgumentNullException(nameof(jetDataSourceSettings));
            myJetProgressManager = progressManager ?? throw new ArgumentNullException(nameof(progressManager));
            CalculateCell = calculateCell ?? throw new ArgumentNullException(nameof(calculateCell));
            EvaluateTableQuery = evaluateTableQuery ?? throw new ArgumentNullException(nameof(evaluateTableQuery));
            myJetFunctionFactory = jetFunctionFactory;
        }
        #endregion

        /// <summary>
        /// Once an instance exists, later calls do nothing, so the arguments of a second call have
        /// no effect.
        /// </summary>
        public static void Initialize(Func<IJetRange, JetFunction> calculateCell, Action<JetFunction> evaluateTableQuery, IJetDataSourceManager dataSourceManager,
            IJetDataSourceSettings dataSourceSettings, IJetProgressManager progressManager, IJetFunctionFactory jetFunctionFactory)
        {
            if (myInstance == null)
            {
                myInstance = new ReplicationBatchExecutionManager(calculateCell, evaluateTableQuery, dataSourceManager, dataSourceSettings, progressManager, jetFunctionFactory);
            }
        }

        /// <summary>
        /// Clears only the removed-token history; InProcessTokens is cleared separately at the
        /// start of each RemoveBatchFunctions.
        /// </summary>
        public void Reset()
        {
            RemovedTokens.Clear();
        }

        /// <summary>
        /// Placeholder written over each removed function so the cell stops holding a formula;
        /// formulas that refer to a cell holding it can later look like tokens, which
        /// ValidateJetFunctionTokens guards against.
        /// </summary>
        public static readonly string JetFunctionReplacementCharacter = '�'.ToString();
        /// <summary>
        /// Excel's error text; used both as the cell value for failed rows and as the in-memory
        /// marker that a precedent value failed.
        /// </summary>
        public static readonly string ExcelValueError = "#VALUE!";

        /// <summary>
        /// Does nothing unless the context says the current replicator should be batched.
        /// </summary>
        public void RemoveBatchFunctions()
        {
            if (ReplicationBatchExecutionContext.Current.ShouldBatchCurrentReplicator)
            {
                JetLogger.Instance.Log();
                // The tree is rebuilt from scratch for every replicator, so tokens from an earlier
                // replicator never leak into this one.
                InProcessTokens.Clear();
                // Collects, recursively, every function in the region that depends on the
                // replicator cell, then every function that depends on those.
                AddJetFunctionTokens(((Telrirex.Excel.Replicator)ReplicationBatchExecutionContext.Current.Replicator).Cell, InProcessTokens);

                // Must run before removal so tokens that fail validation get their formula back
                // and never receive the placeholder.
                ValidateJetFunctionTokens();

                List<CellKey> cells = new List<CellKey>();
                string sheetName = ReplicationBatchExecutionContext.Current.Sheet.Name;
                // Walks the tree depth-first, collecting each token's cell key and replacing its
                // formula with the placeholder.
                RemoveJetFunctions(InProcessTokens, cells, sheetName);
                // Keeps the run context's function list in step with the sheet, whose cells no
                // longer hold these formulas.
                ReportRunContext.Current.JetFunctions.RemoveCells(sheetName, cells);
            }
        }

        /// <summary>
        /// Values holds one entry per replicated row of the replicator cell.
        /// ReplicationErrorsExpected comes back true when any lookup returned a different number of
        /// rows than expected, or when a dependent reported that.
        /// </summary>
        public void InsertBatchValues(object[] values, out bool replicationErrorsExpected)
        {
            replicationErrorsExpected = false;

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // Nothing to insert when the current replicator produced no tokens.
            if (ReplicationBatchExecutionContext.Current.ShouldBatchCurrentReplicator && InProcessTokens.Count > 0)
            {
                // The replicator cell is the root precedent, and the root starts out as a
                // successful query so the first-level tokens run their own queries.
                InsertJetFunctionValues(values, InProcessTokens, ((Telrirex.Excel.Replicator)ReplicationBatchExecutionContext.Current.Replicator).Cell, true, out replicationErrorsExpected);
            }
        }

        /// <summary>
        /// For each token removed on sheet, rebuilds the function text for every replicated row and
        /// writes it as quoted text into the matching range of reportFormulaSheet. Row-relative
        /// range arguments are shifted by the replicator region for each row.
        /// </summary>
        public void InsertBatchedFunctionDrilldownFormulas(IJetWorksheet sheet, IJetWorksheet reportFormulaSheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (reportFormulaSheet == null)
            {
                throw new ArgumentNullException(nameof(reportFormulaSheet));
            }

            JetLogger.Instance.Log();
            foreach (ReplicationJetFunctionToken token in RemovedTokens.GetTokens(sheet.Name))
            {
                // Refreshed before its name, arguments and counts are read to build the text.
                token.Update();
                JetLogger.Instance.Log(() =>
                {
                    return token.ToString();
                });
                using (IJetRange tokenRange = GetTokenRange(token, reportFormulaSheet))
                {
                    object[,] formulas = tokenRange.FormulaList;
                    for (int i = 1; i <= token.ValueCount; i++)
                    {
                        StringBuilder formula = new StringBuilder("'="); // Must quote ASAP because formula contents are not Excel friendly.
                        if (token.ReverseSign)
                        {
                            formula.Append("-");
                        }

                        formula.Append(token.FunctionName.ToString());
                        formula.Append("(");
                        foreach (ReplicationArgumentToken arg in token.Arguments)
                        {
                            if (arg.IsRange)
                            {
                                if (arg.HasSpecialCharactersEscaped)
                                {
                                    formula.Append("@@".Quote()); // Strip the @@ later.
                                    formula.Append("&"); // This will treat everything literally from this point on.
                                }
                                // Example: RangeRow 10, ReplicatorRegion 3, third value (i 3)
                                // gives row 10 + 2*3 = 16; an absolute row stays at 10 for every
                                // value.
                                int argRow = arg.RangeRowAbsolute ? arg.RangeRow : arg.RangeRow + ((i - 1) * token.ReplicatorRegion);
                                int argColumn = arg.RangeColumn;
                                // Unnamed ranges are rebuilt as an address, with the sheet prefix
                                // dropped for the same sheet; named ranges are written by name
                                // unchanged.
                                if (string.IsNullOrEmpty(arg.RangeName))
                                {
                                    formula.Append(GetAddressString(sheet, argRow, argColumn, arg.RangeRowAbsolute, arg.RangeColumnAbsolute, arg.RangeSheet));
                                }
                                else
                                {
                                    formula.Append(arg.RangeName);
                                }
                            }
                            else
                            {
                                // Literals are written exactly as tokenized, quotes included.
                                formula.Append(arg.Literal);
                            }

                            formula.Append(",");
                        }

                        // Drops the comma that follows the last argument.
                        formula.Remove(formula.Length - 1, 1);
                        formula.Append(")");
                        // Example: ReplicatorRegion 3 puts values 1, 2, 3 at range rows 1, 4, 7,
                        // leaving rows 2–3 and 5–6 as read from the sheet.
                        int outputRow = 1 + ((i - 1) * token.ReplicatorRegion);

                        formulas[outputRow, 1] = formula.ToString();
                    }

                    // The token range spans (ValueCount − 1) * ReplicatorRegion + 1 rows, so this
                    // differs from ValueCount whenever the region is larger than one row. In that
                    // case the in-between rows may still hold live formulas, and these are quoted
                    // as well.
                    if (formulas.GetLength(0) != token.ValueCount)
                    {
                         QuoteNonOptimizedFunctions(formulas);
                    }

                    tokenRange.TrySetFormulaList(formulas, false, true);
                }
            }
        }

        /// <summary>
        /// Returns true at the first report sheet, outside dashboard mode, that has a formula
        /// starting with NF( or GL(, or with NL( whose first argument is text, First, Last, Sum or
        /// an integer; each may carry a leading minus sign.
        /// </summary>
        public bool HasBatchableFunctions(IJetWorkbook report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }

            JetLogger.Instance.Log();
            foreach (IJetWorksheet sheet in report.ReportSheets)
            {
                // Dashboard-mode sheets never count toward batching.
                if (sheet.IsInDashboardMode())
                {
                    continue;
                }
                using (IJetRange used = sheet.UsedRange)
                {
                    // Only whether any NF or GL exists matters, so just the first match is taken
                    // and then disposed.
                    using (IJetRange range = used.FastFindStartsWith(SearchDirection.AcrossRows, "=NF(", "=GL(", "=-NF(", "=-GL(").FirstOrDefault())
                    {
                        if (range != null)
                        {
                            return true;
                        }
                    }

                    // NL formulas need their first argument inspected, so every match is
                    // enumerated.
                    foreach (IJetRange range in used.FastFindStartsWith(SearchDirection.AcrossRows, "=NL(", "=-NL("))
                    {
                        string formula = range.FormulaString;
                        if (TryTokenizeFormula(formula, out FunctionTokenizer tokenizer) && tokenizer.Count > 1)
                        {
                            FunctionToken parameter = tokenizer[0];
                            // For "=-NL(...)" the first token is the minus prefix, so the first
                            // argument sits two tokens on instead of one.
                            parameter = (parameter.Type == FunctionTokenType.OperatorPrefix) && (parameter.Value == "-") ? tokenizer[2] : tokenizer[1];
                            string value = parameter.Value;
                            // Example: =NL("First","Customer") qualifies through the First
                            // keyword, and =NL(3,...) qualifies because "3" parses as an integer.
                            if ((parameter.Subtype == FunctionTokenSubtype.Text) ||
                                JetTags.AreEqual(value, "First") ||
                                JetTags.AreEqual(value, "Last") ||
                                JetTags.AreEqual(value, "Sum") ||
                                int.TryParse(value, out _))
                            {
                                // The enumerated range is released before the early return, since
                                // leaving the foreach does not dispose it.
                                range.Dispose();
                                return true;
                            }
                        }
                    }
                } // using (used) {}
            }

            return false;
        }

        /// <summary>
        /// Scans the replicator key's captured region formulas, which are one-based and offset by
        /// the key's row, for formulas that depend on cell. Each match becomes a token in tokens
        /// and is scanned again for its own dependents. Entries that are empty, not formulas or not
        /// tokenizable are blanked in RegionFormulas, while entries skipped as the cell itself or
        /// as non-dependent are kept for later scans.
        /// </summary>
        private void AddJetFunctionTokens(IJetRange cell, List<ReplicationJetFunctionToken> tokens)
        {
            ReplicatorKey replicatorKey = ReplicationBatchExecutionContext.Current.ReplicatorKey;
            int cellRow = cell.Row;
            int cellColumn = cell.Column;
            JetLogger.Instance.Log(() =>
            {
                return $"R{cellRow}C{cellColumn} {replicatorKey}";
            });

            for (int y = 1; y <= replicatorKey.RegionFormulas.GetLength(0); y++)
            {
                for (int x = 1; x <= replicatorKey.RegionFormulas.GetLength(1); x++)
                {
                    // RegionCells is keyed by sheet row and column: with the key's Row at 10, y of
                    // 2 looks up row 11.
                    IJetRange precedentCell = replicatorKey.RegionCells[new Tuple<int, int>(y + replicatorKey.Row - 1, x)];
                    string formula = Convert.ToString(replicatorKey.RegionFormulas[y, x]);
                    // Skips the replicator's own cell, which is the first region row at the
                    // replicator column.
                    if ((formula.Length > 0) && ((y != 1) || (x != replicatorKey.Column)))
                    {
                        // A candidate is captured text starting with "=" whose live cell no longer
                        // reports a formula and whose text tokenizes into at least one token.
                        if (formula.StartsWith("=") && (precedentCell.HasFormula == RangeHasFormula.False) && TryTokenizeFormula(formula, out FunctionTokenizer precedentTokenizer) && (precedentTokenizer.Count > 0))
                        {
                            if ((cellColumn == x) && (cellRow == y + replicatorKey.Row - 1))
                            {
                                // This token is the cell on which Excel's "Find and Replace All" operation was performed and there is no need to recurse further.
                                continue;
                            }
                            // Only formulas with a range operand covering this cell, or a named
                            // range starting at it, become tokens.
                            if (!IsDependent(cellRow, cellColumn, precedentTokenizer))
                            {
                                // No precedents match the cell, so batching of this cell is impossible.
                                continue;
                            }

                            // Adds the token and recurses into functions that depend on this one.
                            AddJetFunctionToken(precedentCell, formula, precedentTokenizer, cell, tokens);
                            continue;
                        }
                    }

                    // Clear if starts with equal but has HasFormula property indicating no function is present.
                    // Or HasFormula property is false, because of a "Find and Replace All" operation just occurred wherein formula now contains Jet's replacement character used to remove a function.
                    replicatorKey.RegionFormulas[y, x] = string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns true at the first range operand that refers to the current sheet, or names no
        /// sheet, and whose rectangle contains the cell. Operands that don't parse as an address
        /// are tried as named ranges, which match only when the name's top-left cell is exactly the
        /// cell. Example: operand B2:D10 contains row 5, column 3, so the result is true.
        /// </summary>
        private bool IsDependent(int cellRow, int cellColumn, FunctionTokenizer dependentFormula)
        {
            foreach (FunctionToken operand in dependentFormula)
            {
                if (operand.Subtype == FunctionTokenSubtype.Range)
                {
                    if (ExcelReference.ParseString(operand.Value, out string sheetName, out Location location, out _))
                    {
                        // Unqualified operands are taken to be on the current sheet; operands
                        // naming another sheet are skipped.
                        if (!string.IsNullOrEmpty(sheetName) && !sheetName.IsEquivalentTo(ReplicationBatchExecutionContext.Current.Sheet.Name))
                        {
                            // Operand worksheet name doesn't match current worksheet name.
                            continue;
                        }
                        // Four bounds checks; the operand matches only when the cell lies inside
                        // all of them.
                        if (location.Start.Y > cellRow)
                        {
                            // Precedent is below the formula's cell.
                            continue;
                        }
                        if (location.End.Y < cellRow)
                        {
                            // Precedent is above the formula's cell.
                            continue;
                        }
                        if (location.Start.X > cellColumn)
                        {
                            // Precedent is to the right of the formula's cell.
                            continue;
                        }
                        if (location.End.X < cellColumn)
                        {
                            // Precedent is to the left of the formula's cell.
                            continue;
                        }
                        return true;
                    }
                    else if (ReplicationBatchExecutionContext.Current.TryGetNamedRange(operand.Value, out IJetNamedRange namedRange))
                    {
                        try
                        {
                            // The named range's cell is disposed after its row and column are
                            // compared.
                            using (IJetRange range = namedRange.Range)
                            {
                                if ((range.Row == cellRow) && (range.Column == cellColumn))
                                {
                                    return true;
                                }
                            }
                        }
                        catch
                        {
                            // Eat it because this can occur with out of range edge case precedents.
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// FunctionCell holds formula and precedentCell is the cell it depends on. A formula that
        /// TryParseFunction rejects is dropped without logging beyond the formula itself.
        /// </summary>
        private void AddJetFunctionToken(IJetRange functionCell, string formula, FunctionTokenizer tokenizer, IJetRange precedentCell, List<ReplicationJetFunctionToken> tokens)
        {
            JetLogger.Instance.Log(() =>
            {
                return formula;
            });
            if (ReplicationJetFunctionToken.TryParseFunction(functionCell, formula, tokenizer, precedentCell, out ReplicationJetFunctionToken token))
            {
                JetLogger.Instance.Log(() =>
                {
                    return token.ToString();
                });
                // Validate that token has not yet been added. For example, something like this would add the SUM token more than once: =SUM(NL(A1,"Balance"),NL(B1,"Balance"))
                if (!TokenExists(InProcessTokens, token))
                {
                    tokens.Add(token);
                    AddJetFunctionTokens(functionCell, token.Dependents);
                }
            }
        }

        /// <summary>
        /// Depth-first search of tokens and their Dependents, comparing FunctionAddress ordinally.
        /// The first match is removed from whichever list holds it, and the search then stops.
        /// </summary>
        private bool TokenExists(List<ReplicationJetFunctionToken> tokens, ReplicationJetFunctionToken token)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                ReplicationJetFunctionToken compare = tokens[i];
                // If dependent already exists in the main tokenization chain, remove this token WITH its dependents and abort since all precedent down this branch have also
                // been tokenized previously.
                if (compare.FunctionAddress.Equals(token.FunctionAddress, StringComparison.Ordinal))
                {
                    JetLogger.Instance.Log(() =>
                    {
                        return $"Token already exists and will be removed along with its dependents: {token}";
                    });
                    tokens.RemoveAt(i);
                    return true;
                }

                // Validate and continue down the main tokenization chain.
                if (TokenExists(compare.Dependents, token))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any exception from the tokenizer becomes false, leaving tokenizer null.
        /// </summary>
        private bool TryTokenizeFormula(string formula, out FunctionTokenizer tokenizer)
        {
            tokenizer = null;
            try
            {
                tokenizer = FunctionTokenizer.GetTokenizer(formula);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps only tokens whose precedents inside the replicator rows lead, through other
        /// tokens, back to the replicator cell. Any token failing this has its original formula
        /// written back and is dropped with its subtree.
        /// </summary>
        private void ValidateJetFunctionTokens()
        {
            JetLogger.Instance.Log();

            // Insure that all of the tokens are referenced by the key and replicator's cells set. This is necessary because in the case of using
            // "Find and Replace All" to remove functions, any formula that references the jet replacement character will be considered a token,
            // so these could possible be batched but from Excel's perspective they are part of the user's built formula.
            // Example: (NL is batched) =SUM(NL(...),10), =AVERAGE(A1,�),NL(A1,"Balance"),A1+A2, etc.
            HashSet<string> tokenCells = new HashSet<string>();
            // Gathers the address of every token in the tree; the replicator's address is added
            // next as the valid end of every chain.
            GetTokenCells(InProcessTokens, tokenCells);

            string replicatorAddress = ExcelReference.GetString(string.Empty, ReplicationBatchExecutionContext.Current.ReplicatorKey.Row, ReplicationBatchExecutionContext.Current.ReplicatorKey.Column, false, false);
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
        /// Checks the tree depth-first. An invalid token is removed and its subtree's addresses
        /// leave tokenCells, so later tokens that depend on it reach the non-token path and fail
        /// too.
        /// </summary>
        private void ValidateJetFunctionTokens(string replicatorAddress, List<ReplicationJetFunctionToken> tokens, HashSet<string> tokenCells)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                ReplicationJetFunctionToken token = tokens[i];
                if (!ValidateTokenCell(token.FunctionRange, token.FunctionAddress, tokenCells, replicatorAddress))
                {
                    JetLogger.Instance.Log(() =>
                    {
                        return $"Invalid token: {token}";
                    });
                    // The removed token gets its captured formula back; its dependents are dropped
                    // from the list along with it.
                    token.FunctionRange.Formula = token.Formula; // Replace the function.

                    // The index is decremented so the sibling that shifts into this slot is still
                    // checked.
                    tokens.RemoveAt(i--);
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
            foreach (ReplicationJetFunctionToken dependent in token.Dependents)
            {
                RemoveCells(dependent, tokenCells);
            }
        }

        /// <summary>
        /// A cell is valid when it is the replicator cell, or when every direct precedent inside
        /// the replicator rows is either a valid token cell or a non-token cell whose own chain
        /// reaches no token cell. Example: Row 10 and Region 3 check only precedents on rows 10 to
        /// 12.
        /// </summary>
        private bool ValidateTokenCell(IJetRange cell, string cellAddress, HashSet<string> tokenCells, string replicatorAddress)
        {
            if (cellAddress.Equals(replicatorAddress, StringComparison.Ordinal))
            {
                return true;
            }

            // No direct precedents counts as valid.
            using (IJetRange precedentCells = cell.DirectPrecedents)
            {
                if (precedentCells != null)
                {
                    foreach (IJetRange precedentCell in precedentCells.ReplicationCells)
                    {
                        using (precedentCell)
                        {
                            ReplicatorKey replicatorKey = ReplicationBatchExecutionContext.Current.ReplicatorKey;
                            if ((precedentCell.Row < replicatorKey.Row) ||
                                (precedentCell.Row > (replicatorKey.Row + replicatorKey.Region - 1)))
                            {
                                // Don't validate precedents outside of the replicator region.
                                continue;
                            }

                            string precedentAddress = precedentCell.GetAddress(AddressMode.Relative);
                            if (tokenCells.Contains(precedentAddress))
                            {
                                if (!ValidateTokenCell(precedentCell, precedentAddress, tokenCells, replicatorAddress))
                                {
                                    return false;
                                }
                            }
                            else if (!ValidateNonTokenCell(precedentCell, precedentAddress, tokenCells, replicatorAddress))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fails when a non-token cell depends, directly or through other non-token cells within
        /// the replicator rows, on a token cell, as with =SUM(NL(...),10). Reaching the replicator
        /// cell through non-token cells alone is fine.
        /// </summary>
        private bool ValidateNonTokenCell(IJetRange cell, string cellAddress, HashSet<string> tokenCells, string replicatorAddress)
        {
            if (!cellAddress.Equals(replicatorAddress))
            {
                using (IJetRange precedentCells = cell.DirectPrecedents)
                {
                    if (precedentCells != null)
                    {
                        foreach (IJetRange precedentCell in precedentCells.ReplicationCells)
                        {
                            using (precedentCell)
                            {
                                ReplicatorKey replicatorKey = ReplicationBatchExecutionContext.Current.ReplicatorKey;
                                if ((precedentCell.Row < replicatorKey.Row) ||
                                    (precedentCell.Row > (replicatorKey.Row + replicatorKey.Region - 1)))
                                {
                                    // Don't validate precedents outside of the replicator region.
                                    continue;
                                }

                                string precedentAddress = precedentCell.GetAddress(AddressMode.Relative);
                                if (tokenCells.Contains(precedentAddress))
                                {
                                    // This will cause the replicator cell not to pass validation so all of the children will be re-written back to Excel.
                                    return false;
                                }

                                if (!ValidateNonTokenCell(precedentCell, precedentAddress, tokenCells, replicatorAddress))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Depth-first over the tree: records each token's cell key and stores the token under the
        /// current sheet for drilldown. It also drops the token from RegionCells and overwrites its
        /// formula with the placeholder.
        /// </summary>
        private void RemoveJetFunctions(List<ReplicationJetFunctionToken> tokens, List<CellKey> cells, string sheetName)
        {
            foreach (ReplicationJetFunctionToken token in tokens)
            {
                JetLogger.Instance.Log(() =>
                {
                    return token.ToString();
                });
                cells.Add(CellKey.Create(sheetName, token.Row, token.Column));
                RemovedTokens.Add(ReplicationBatchExecutionContext.Current.Sheet.Name, token);
                // Uses the same row and column key that AddJetFunctionTokens reads from.
                ReplicationBatchExecutionContext.Current.ReplicatorKey.RegionCells.Remove(new Tuple<int, int>(token.Row, token.Column));
                token.FunctionRange.Formula = JetFunctionReplacementCharacter; // Replace the function.
                RemoveJetFunctions(token.Dependents, cells, sheetName);
            }
        }

        /// <summary>
        /// Values are precedentCell's replicated values. When precedentCell is the replicator cell
        /// and holds an NL function, qualifying tokens are split off into one table lookup, and the
        /// rest use per-value queries. The error flags from both paths are combined.
        /// </summary>
        private void InsertJetFunctionValues(object[] values, List<ReplicationJetFunctionToken> tokens, IJetRange precedentCell, bool queryExecutedSuccessfully, out bool replicationErrorsExpected)
        {
            JetLogger.Instance.Log();
            bool nfLookupsReplicationErrorsExpected = false;
            bool nlLookupsReplicationErrorsExpected = false;

            // Evaluated at every level, but the table-lookup path only applies at the replicator
            // cell itself.
            JetFunction function = CalculateCell(precedentCell);
            IEnumerable<ReplicationJetFunctionToken> nlTokens = tokens;

            // Check if any NF lookups can be also be batched by using the table query method.
            if ((function is NLFunction lookupFunction) && precedentCell.Equals(((Telrirex.Excel.Replicator)ReplicationBatchExecutionContext.Current.Replicator).Cell))
            {
                // Determine if we can batch these tokens into one query as long as their arguments are either the $Record ID or the lookup value as the first argument.
                IJetDataSource dataSource = OpenNLDataSource(lookupFunction);
                bool lastFunctionHasFlowFilters = false;
                // When the table is not in the schema, table stays null, and IsValidNfLookupToken
                // then skips its field checks.
                if (dataSource.Schema.Tables.TryGetSchemaObject(function.QueryInfo.Table, out TableInfo table))
                {
                    lastFunctionHasFlowFilters = FunctionHasFlowFilters(lookupFunction, dataSource, table);
                }
                // Computed once as a list; the negated query below is lazy and is materialized at
                // the ToList that follows.
                List<ReplicationJetFunctionToken> nfLookupTokens = tokens.Where(t => IsValidNfLookupToken(t, dataSource.Schema, table, lastFunctionHasFlowFilters)).ToList();
                if (nfLookupTokens.Any())
                {
                    // The same predicate negated, so each token goes to exactly one of the two
                    // paths.
                    nlTokens = tokens.Where(t => !IsValidNfLookupToken(t, dataSource.Schema, table, lastFunctionHasFlowFilters));
                    InsertNFFunctionValues(lookupFunction, dataSource, table, nfLookupTokens, out nfLookupsReplicationErrorsExpected);
                }
            }

            // Evaluates the deferred filter once so Any and the insertion loop see the same
            // tokens.
            List<ReplicationJetFunctionToken> nlTokensList = nlTokens.ToList();
            if (nlTokensList.Any())
            {
                InsertJetFunctionValues(nlTokensList, values, queryExecutedSuccessfully, out nlLookupsReplicationErrorsExpected);
            }

            // Reports expected errors when either path mismatched row counts.
            replicationErrorsExpected = nfLookupsReplicationErrorsExpected || nlLookupsReplicationErrorsExpected;
        }

        /// <summary>
        /// For each token, builds one query per precedent value and runs them together unless a
        /// parent already failed. It flips signs when needed, writes the results, then recurses
        /// with these results as the dependents' precedent values.
        /// </summary>
        private void InsertJetFunctionValues(IEnumerable<ReplicationJetFunctionToken> tokens, object[] values, bool queryExecutedSuccessfully, out bool replicationErrorsExpected)
        {
            replicationErrorsExpected = false;
            foreach (ReplicationJetFunctionToken token in tokens)
            {
                JetLogger.Instance.Log(() =>
                {
                    return token.ToString();
                });

                List<IQuery> queries = CreateJetFunctionQueries(token, values, out List<int> errorIndices, out string dataSourceName, out string companyName);

                // Needed because the out assignment below is skipped when
                // queryExecutedSuccessfully is already false; the dependents then get an empty
                // value array and write #VALUE! rows.
                List<object> results = new List<object>();
                // Once a parent query fails, this token and its dependents receive #VALUE!
                // without querying; later siblings still run their own queries.
                bool tokenQueryExecutedSuccessfully = queryExecutedSuccessfully && TryExecuteQueries(queries, errorIndices, dataSourceName, companyName, out results);

                // Only successful results are negated; #VALUE! strings at error positions are not
                // numeric and stay as they are.
                if (tokenQueryExecutedSuccessfully && token.ReverseSign)
                {
                    ReverseSigns(results);
                }

                InsertJetFunctionResults(token, results, tokenQueryExecutedSuccessfully);
                InsertJetFunctionValues(results.ToArray(), token.Dependents, token.FunctionRange, tokenQueryExecutedSuccessfully, out bool dependentErrorsExpected);
                replicationErrorsExpected |= dependentErrorsExpected;
            }
        }

        /// <summary>
        /// Opens the named data source, and opens the function's company only when the source
        /// supports companies.
        /// </summary>
        private IJetDataSource OpenNLDataSource(NLFunction function)
        {
            IJetDataSource dataSource = myJetDataSourceManager.OpenDataSource(function.DataSourceName);
            if (dataSource.Info.SupportsCompanies)
            {
                dataSource.OpenCompany(function.CompanyName);
            }
            return dataSource;
        }

        /// <summary>
        /// True only for a Nav data source whose table has a string filter on a field of class
        /// FlowFilter.
        /// </summary>
        private bool FunctionHasFlowFilters(NLFunction function, IJetDataSource dataSource, TableInfo table)
        {
            if (dataSource is INavDataSource)
            {
                if (table is NavTableInfo navTable)
                {
                    foreach (StringFilterPair stringFilter in function.QueryInfo.StringFilters)
                    {
                        if (navTable.NavFields.TryGetSchemaObject(stringFilter.Field, out NavFieldInfo field) && (field.Class == NavFieldClass.FlowFilter))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one query per precedent value. Indices whose value is #VALUE! or whose function
        /// can't be built go into errorIndices instead, so queries can be shorter than values. The
        /// first NF function with a query key fixes the data source and company; until one appears,
        /// each created function overwrites them. On cancel, all lists come back empty.
        /// </summary>
        private List<IQuery> CreateJetFunctionQueries(ReplicationJetFunctionToken jetFunctionToken, object[] values, out List<int> errorIndices, out string dataSourceName, out string companyName)
        {
            List<IQuery> queries = new List<IQuery>();
            errorIndices = new List<int>();
            dataSourceName = string.Empty;
            companyName = string.Empty;
            bool queryInfoSet = false;

            if (myJetProgressManager.Canceled)
            {
                return queries;
            }

            for (int i = 0; i < values.Length; i++)
            {
                object precedentValue = values[i];
                object[] args = GetFunctionArgs(jetFunctionToken, precedentValue, i);

                // The && binds tighter than ||, so a #VALUE! string skips creation. Example:
                // values ["A","#VALUE!","C"] give errorIndices [1] and two queries.
                if (precedentValue is string && (string)precedentValue == ExcelValueError || 
                    !TryCreateJetFunction(jetFunctionToken.FunctionName, args, out JetFunction jetFunction))
                {
                    errorIndices.Add(i);
                    continue;
                }

                if (jetFunction is NFFunction && jetFunction.QueryInfo.Key != null && !queryInfoSet)
                {
                    dataSourceName = jetFunction.QueryInfo.Key.DataSource;
                    companyName = jetFunction.QueryInfo.Key.Company;
                    queryInfoSet = true;
                }
                else if (!queryInfoSet)
                {
                    dataSourceName = jetFunction.DataSourceName;
                    companyName = jetFunction.CompanyName;
                }

                // Option filters are converted before the query is queued, since the queued object
                // is this same QueryInfo.
                ParseOptionValues(jetFunction);
                queries.Add(jetFunction.QueryInfo);
            }

            return queries;
        }

        /// <summary>
        /// For local Nav data sources, rewrites string filter values on Option-type fields through
        /// NavFilterParser, changing the function's QueryInfo in place.
        /// </summary>
        private void ParseOptionValues(JetFunction function)
        {
            IJetDataSource dataSource = myJetDataSourceManager.OpenDataSource(function.DataSourceName);
            if (dataSource is NavDataSource navDataSource)
            {
                if (navDataSource.NavSchema.Tables.TryGetSchemaObject(function.QueryInfo.Table, out NavTableInfo navTable))
                {
                    foreach (StringFilterPair stringFilter in function.QueryInfo.StringFilters)
                    {
                        if (navTable.Fields.TryGetSchemaObject(stringFilter.Field, out FieldInfo fieldInfo) &&
                            dataSource.Info.IsLocalDatasource && (fieldInfo.Type == (int)NavFieldType.Option))
                        {
                            NavFilterParser filterParser = new NavFilterParser(null, null, null);
                            NavFilterInfo<string> filterInfo = new NavFilterInfo<string>((NavFieldInfo)fieldInfo, stringFilter.Value, false);
                            stringFilter.Value = filterParser.Parse(filterInfo, null);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Qualifies a token for the single table lookup. It must be a non-negated NL with exactly
        /// two arguments whose first is a row-relative range. When the table is known, its field
        /// must exist, must not be binary or the record id, and must not be a FlowField when the
        /// replicator's NL has flow filters.
        /// </summary>
        private bool IsValidNfLookupToken(ReplicationJetFunctionToken token, DataSourceSchema schema, TableInfo table, bool hasFlowFilters)
        {
            if ((token.FunctionName != JetFunctionNames.NL) || (token.Arguments.Count != 2))
            {
                return false;
            }

            if (token.ReverseSign)
            {
                return false;
            }

            ReplicationArgumentToken firstArg = token.Arguments[0];
            if (!firstArg.IsRange || firstArg.RangeRowAbsolute)
            {
                return false;
            }

            if (table != null)
            {
                if (TryGetNFField(token, out string field))
                {
                    if (!table.Fields.TryGetSchemaObject(field, out FieldInfo fieldInfo))
                    {
                        return false;
                    }
                    if (schema.FieldIsBinary(fieldInfo) || schema.FieldIsRecordId(fieldInfo))
                    {
                        return false;
                    }
                    if (hasFlowFilters)
                    {
                        if (fieldInfo is NavFieldInfo navFieldInfo && (navFieldInfo.Class == NavFieldClass.FlowField))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool TryGetNFField(ReplicationJetFunctionToken token, out string field)
        {
            if ((token.FunctionName == JetFunctionNames.NL) && (token.Arguments.Count > 1))
            {
                ReplicationArgumentToken nfField = token.Arguments[1];
                // A range argument uses the value captured in the token; a literal has its quotes
                // removed.
                field = nfField.IsRange ? Convert.ToString(nfField.RangeValue) : nfField.Literal.Unquote();
                return true;
            }
            field = null;
            return false;
        }

        /// <summary>
        /// Factory exceptions are logged and turned into false, so the caller can mark that row as
        /// an error.
        /// </summary>
        private bool TryCreateJetFunction(JetFunctionNames name, object[] args, out JetFunction function)
        {
            try
            {
                function = myJetFunctionFactory.CreateFunctionWrapper(name.ToString(), args);
                return true;
            }
            catch (Exception e)
            {
                JetLogger.Instance.Log(e);
                function = null;
                return false;
            }
        }

        /// <summary>
        /// Writes one value per replicated row at range rows 1, 1+Region, and so on. A failed query
        /// or a #VALUE! result yields #VALUE!. On success, queryResults must hold at least
        /// ValueCount entries, since it is indexed by row.
        /// </summary>
        private void InsertJetFunctionResults(ReplicationJetFunctionToken jetFunctionToken, List<object> queryResults, bool queryExecutedSuccessfully)
        {
            JetLogger.Instance.Log();
            using (IJetRange tokenRange = GetTokenRange(jetFunctionToken))
            {
                object[,] formulas = tokenRange.FormulaList;
                for (int i = 0; i < ReplicationBatchExecutionContext.Current.ValueCount; i++)
                {
                    int outputRow = 1 + (i * jetFunctionToken.ReplicatorRegion);
                    if (queryExecutedSuccessfully)
                    {
                        if (!(queryResults[i] is string) || ((string)queryResults[i] != ExcelValueError))
                        {
                            formulas[outputRow, 1] = ExcelUtility.ConvertToFormula(queryResults[i]);
                            continue;
                        }
                    }

                    formulas[outputRow, 1] = ExcelValueError;
                }
                tokenRange.TrySetFormulaList(formulas, false, true);
            }
        }

        /// <summary>
        /// Returns false when canceled before or after execution, when a company is given but
        /// unsupported, when the company list doesn't hold exactly one entry, or on any exception.
        /// Example: queries for rows 0 and 2 with errorIndices [1] return [r0,r2], and the insert
        /// step makes this [r0,#VALUE!,r2].
        /// </summary>
        private bool TryExecuteQueries(List<IQuery> queries, List<int> errorIndices, string dataSourceName, string companyName, out List<object> results)
        {
            JetLogger.Instance.Log();
            results = new List<object>();
            if (myJetProgressManager.Canceled)
            {
                return false;
            }

            IJetDataSource dataSource = null;
            try
            {
                dataSource = myJetDataSourceManager.OpenDataSource(dataSourceName);
                // Hooked so a cancel during execution can cancel the running query; finally always
                // unhooks it.
                myJetProgressManager.ReportCanceled += dataSource.CancelQuery;
                if (!string.IsNullOrEmpty(companyName) && !dataSource.Info.SupportsCompanies)
                {
                    return false;
                }

                string[] companies = dataSource.SafeGetCompanies(companyName);
                if (companies.Length != 1)
                {
                    return false; // Only batch when 1 company is specified and can execute the query multiple times.
                }

                dataSource.OpenCompany(companies[0]);
                // Results are expected in the same order as the queries passed in.
                results = new List<object>((object[])dataSource.ExecuteQueries(queries.ToArray()));
                if (myJetProgressManager.Canceled)
                {
                    return false;
                }
            }
            catch (Exception e)   // Do not rethrow because run will be canceled by other route.
            {
                JetLogger.Instance.Log(e);
                return false;
            }
            finally
            {
                if (dataSource != null)
                {
                    myJetProgressManager.ReportCanceled -= dataSource.CancelQuery;
                }
            }

            // ErrorIndices were added in ascending order, so each insert lands at its original row
            // position.
            foreach (int index in errorIndices)
            {
                results.Insert(index, ExcelValueError);
            }

            return true;
        }

        /// <summary>
        /// Negates numeric values in place through dynamic arithmetic; text and other types are
        /// left unchanged. Example: 5 becomes −5, and a byte or short becomes an int, following
        /// C#'s arithmetic promotion.
        /// </summary>
        private void ReverseSigns(List<object> values)
        {
            JetLogger.Instance.Log();
            for (int i = 0; i < values.Count; i++)
            {
                dynamic value = values[i];
                if ((value is byte) || (value is short) || (value is int) || (value is long) || (value is float) || (value is double) || (value is decimal))
                {
                    value *= -1;
                    values[i] = value;
                }
            }
        }

        /// <summary>
        /// Fills a fixed-size argument array, leaving slots past the token's arguments null.
        /// Row-relative arguments that refer to the precedent take the precedent value for this
        /// row; other ranges read their cell, and literals are unquoted.
        /// </summary>
        private object[] GetFunctionArgs(ReplicationJetFunctionToken jetFunctionToken, object precedentValue, int valueIndex)
        {
            object[] args = new object[GetArgumentCount(jetFunctionToken)];

            for (int i = 0; i < jetFunctionToken.Arguments.Count; i++)
            {
                ReplicationArgumentToken argumentToken = jetFunctionToken.Arguments[i];
                if (argumentToken.RangeRefersToPrecedent && !argumentToken.RangeRowAbsolute)
                {
                    args[i] = EscapeValue(precedentValue, argumentToken.HasSpecialCharactersEscaped);
                }
                else
                {
                    args[i] = argumentToken.IsRange ? GetRangeArgumentValue(jetFunctionToken, argumentToken, valueIndex) : argumentToken.Literal.Unquote();
                }
            }
            return args;
        }

        private object GetRangeArgumentValue(ReplicationJetFunctionToken jetFunctionToken, ReplicationArgumentToken argumentToken, int valueIndex)
        {
            /////////////////////////////////////////////////////////////////////
            // NOTE: Can't just use ReplicatorRegion because CELL first argument
            // might just be a static reference outside of the replicator region.
            /////////////////////////////////////////////////////////////////////

            if (argumentToken.RangeRowAbsolute)
            {
                return EscapeValue(argumentToken.RangeValue, argumentToken.HasSpecialCharactersEscaped);
            }

            // Example: RangeRow 5, valueIndex 2 and ReplicatorRegion 3 read row 5 + 2*3 = 11 in
            // the argument's column.
            Location valueLocation = new Location(0, argumentToken.RangeColumn, argumentToken.RangeRow + (valueIndex * jetFunctionToken.ReplicatorRegion));
            // Same-sheet references are read from the current sheet; others through the context's
            // sheet lookup.
            if (argumentToken.RangeSheet == ReplicationBatchExecutionContext.Current.Sheet.Name)
            {
                using (IJetRange valueRange = ReplicationBatchExecutionContext.Current.Sheet.ReplicationCell(valueLocation.Start.Y, valueLocation.Start.X))
                {
                    return EscapeValue(valueRange.Value, argumentToken.HasSpecialCharactersEscaped);
                }
            }
            else
            {
                IJetWorksheet externalSheet = ReplicationBatchExecutionContext.Current.GetSheet(argumentToken.RangeSheet);
                using (IJetRange valueRange = externalSheet.ReplicationCell(valueLocation.Start.Y, valueLocation.Start.X))
                {
                    return EscapeValue(valueRange.Value, argumentToken.HasSpecialCharactersEscaped);
                }
            }
        }

        private object EscapeValue(object value, bool hasSpecialCharacterEscape)
        {
            if (hasSpecialCharacterEscape)
            {
                StringBuilder replacement = new StringBuilder("@@");
                if (value is DateTime date)
                {
                    replacement.Append(DateUtility.DateTimeToString(date, null));
                }
                else
                {
                    replacement.Append(Convert.ToString(value));
                }

                return replacement.ToString();
            }

            return value;
        }

        /// <summary>
        /// Every function name, listed or not, gets the same slot count.
        /// </summary>
        private int GetArgumentCount(ReplicationJetFunctionToken jetFunctionToken)
        {
            switch (jetFunctionToken.FunctionName)
            {
                case JetFunctionNames.NF:
                case JetFunctionNames.NL:
                case JetFunctionNames.GL:
                default:
                    return 23;
            }
        }

        /// <summary>
        /// Runs one lookup for all qualifying tokens, writes each token's column, then processes
        /// that token's dependents with the values just written. An exception is logged and
        /// swallowed; only tokens handled before it contribute to the error flag.
        /// </summary>
        private void InsertNFFunctionValues(JetFunction function, IJetDataSource dataSource, TableInfo table, IEnumerable<ReplicationJetFunctionToken> tokens, out bool replicationErrorsExpected)
        {
            JetLogger.Instance.Log();
            replicationErrorsExpected = false;
            List<bool> nfTableLookupErrorsExpected = new List<bool>();
            try
            {
                List<ReplicationJetFunctionToken> tokensList = tokens.ToList();
                // The rebuilt function comes back through ref, and its QueryInfo.Fields tells
                // InsertNFValues which result column to read.
                bool queryExecutedSuccessfully = TryExecuteNFLookupQuery(dataSource, table, tokensList, ref function, out object[,] lookupResults);
                foreach (ReplicationJetFunctionToken token in tokensList)
                {
                    InsertNFValues(token, function.QueryInfo, table, lookupResults, queryExecutedSuccessfully, out object[] tokenValues, out bool valueErrorsExpected, dataSource.Info.IsLocalDatasource);
                    InsertJetFunctionValues(tokenValues, token.Dependents, token.FunctionRange, queryExecutedSuccessfully, out bool replicationErrorsExpectedDependent);
                    nfTableLookupErrorsExpected.Add(valueErrorsExpected || replicationErrorsExpectedDependent);
                }
            }
            catch (Exception e)
            {
                JetLogger.Instance.Log(e);
            }
            replicationErrorsExpected = nfTableLookupErrorsExpected.Any(e => e);
        }

        /// <summary>
        /// Handles three cases. A known table gets a field-restricted NL evaluated as a table
        /// query. A table name with the SqlEquals prefix gets an NL re-created from the same
        /// arguments. Any other table is logged and fails. A cancel seen after the attempt also
        /// counts as failure.
        /// </summary>
        private bool TryExecuteNFLookupQuery(IJetDataSource dataSource, TableInfo table, IEnumerable<ReplicationJetFunctionToken> tokens, ref JetFunction function, out object[,] results)
        {
            JetLogger.Instance.Log();
            // An empty result array, so later bounds checks see an upper bound of −1 when no
            // lookup runs.
            results = new object[0, 0];
            bool queryExecutedSuccessfully = true;
            try
            {
                myJetProgressManager.ReportCanceled += dataSource.CancelQuery;
                if (table != null)
                {
                    function = GetNFLookupFunction(table, tokens, function);
                    EvaluateTableQuery(function);
                    results = (object[,])function.LookupValues;
                }
                else if (function.QueryInfo.Table.StartsWith(SqlEquals.Prefix, StringComparison.OrdinalIgnoreCase))
                {
                    object[] args = function.GetArgs();
                    args[0] = JetFunctionNames.NL.ToString();
                    function = myJetFunctionFactory.CreateFunctionWrapper(JetFunctionNames.NL.ToString(), args);
                    EvaluateTableQuery(function);
                    results = (object[,])function.LookupValues;
                }
                else
                {
                    string queryTable = function.QueryInfo.Table;
                    JetLogger.Instance.Log(() =>
                    {
                        return $"Could not find table '{queryTable}'.";
                    });
                    queryExecutedSuccessfully = false;
                }
            }
            catch (Exception e)
            {
                JetLogger.Instance.Log(e);
                queryExecutedSuccessfully = false;
            }
            finally
            {
                if (dataSource != null)
                {
                    myJetProgressManager.ReportCanceled -= dataSource.CancelQuery;
                }
            }

            if (myJetProgressManager.Canceled)
            {
                queryExecutedSuccessfully = false;
            }

            return queryExecutedSuccessfully;
        }

        /// <summary>
        /// Builds an NL with the replicator's arguments whose field list, argument slot 2, is
        /// either the original NL's fields or, when it named none, the primary key plus every
        /// token's field. Smart lookup is turned off, and for four data source types the default
        /// sort is replaced by the primary key order.
        /// </summary>
        private JetFunction GetNFLookupFunction(TableInfo table, IEnumerable<ReplicationJetFunctionToken> tokens, JetFunction function)
        {
            JetLogger.Instance.Log();
            if (!(function is NLFunction))
            {
                throw new InvalidOperationException("Last function was not an NL function.");
            }

            object[] wrappedLookupArguments = function.GetArgs();
            wrappedLookupArguments[0] = JetFunctionNames.NL.ToString();

            List<string> fields = new List<string>();
            AddNFFields(table, function.QueryInfo.Fields, fields);
            // Example: an NL naming no fields, a key of "No." and tokens asking for Name and City
            // give ["No.","Name","City"].
            bool addAllFields = fields.Count == 0;
            if (addAllFields)
            {
                AddPrimaryKeyFields(table, fields); // Ensure primary key fields are added.
                IEnumerable<string> nfArgFields = tokens.Select(t => TryGetNFField(t, out string field) ? field : string.Empty);
                AddNFFields(table, nfArgFields, fields);
            }

            StringBuilder message = new StringBuilder("Table: " + table.Name + " Fields: ");
            fields.ForEach(f =>
            {
                message.Append(f + ", ");
            });

            JetLogger.Instance.Log(() =>
            {
                return message.ToString();
            });

            wrappedLookupArguments[2] = fields.ToArray();

            function = myJetFunctionFactory.CreateFunctionWrapper(JetFunctionNames.NL.ToString(), wrappedLookupArguments);

            // Turn off smart lookup so only lookup one value (not multiple) when find is not valid.
            function.QueryInfo.SmartLookup = false;
            // Settings for the named source when one is given, otherwise the default settings.
            DataSourceInfo dataSourceInfo = myJetDataSourceSettings.Default;
            if (!string.IsNullOrEmpty(function.DataSourceName))
            {
                dataSourceInfo = myJetDataSourceSettings[function.DataSourceName];
            }

            // Only when the field list was built here, and only for the four listed data source
            // types.
            if (addAllFields && dataSourceInfo != null)
            {
                // Remove default sort fields to speed up query.
                // Also append the $Record ID (or a primary key) as the last sort field to insure each record gets exactly one value inserted.
                // This assumes that the records aren't sorting on a key field for each record.
                if ((dataSourceInfo.Type == DataSourceType.Navision) || (dataSourceInfo.Type == DataSourceType.NavisionWebService) || (dataSourceInfo.Type == DataSourceType.NavisionSql) || (dataSourceInfo.Type == DataSourceType.BusinessCentral))
                {
                    function.QueryInfo.ApplyDefaultSort = false;
                    AppendPrimaryKeyToSortFields(function, table);
                }
            }

            return function;
        }

        /// <summary>
        /// Copies the token's field column from results into every replicated row. It returns the
        /// raw values so dependents can use them as precedents. With no matching column, or a
        /// failed query, every row gets #VALUE!.
        /// </summary>
        private void InsertNFValues(ReplicationJetFunctionToken token, QueryInfo query, TableInfo table, object[,] results, bool queryExecutedSuccessfully, out object[] values, out bool replicationErrorsExpected, bool isLocalDatasource)
        {
            JetLogger.Instance.Log(() =>
            {
                return $"Query succeeded: {queryExecutedSuccessfully} Token: {token}";
            });
            using (IJetRange tokenRange = GetTokenRange(token))
            {
                object[,] formulas = tokenRange.FormulaList;
                values = new object[ReplicationBatchExecutionContext.Current.ValueCount];

                // Choose index of insertion based on the column in results.
                int columnValueIndex = -1;
                NavFieldInfo optionFieldInfo = null;
                // The schema's canonical name is looked up in the query fields; otherwise the raw
                // field text is compared against each query field.
                if (TryGetNFField(token, out string field) && (table != null) && table.Fields.TryGetSchemaObject(field, out FieldInfo fieldInfo))
                {
                    columnValueIndex = query.Fields.IndexOf(fieldInfo.Name);
                    optionFieldInfo = fieldInfo as NavFieldInfo;
                }
                else // Use column number instead.
                {
                    for (int i = 0; i < query.Fields.Count; i++)
                    {
                        if (query.Fields[i].IsEquivalentTo(field))
                        {
                            columnValueIndex = i;
                            break;
                        }
                    }
                }

                // GetUpperBound gives the last index, so an empty result gives −1. Example:
                // ValueCount 4 with three result rows gives 2, which is not 3, so errors are
                // expected.
                int resultValueCount = results.GetUpperBound(0);
                replicationErrorsExpected = queryExecutedSuccessfully && (resultValueCount != (ReplicationBatchExecutionContext.Current.ValueCount - 1));

                if (queryExecutedSuccessfully)
                {
                    JetLogger.Instance.Log(() =>
                    {
                        return $"Replication Expected Value Count: {ReplicationBatchExecutionContext.Current.ValueCount} <---> Replication Results Count: {resultValueCount + 1}";
                    });
                }
                for (int i = 0; i < ReplicationBatchExecutionContext.Current.ValueCount; i++)
                {
                    int outputRow = 1 + (i * token.ReplicatorRegion);
                    if (queryExecutedSuccessfully && (columnValueIndex != -1))
                    {
                        if (i <= resultValueCount)
                        {
                            // Values keeps the raw result before option conversion, so dependents
                            // see the option text while the cell shows the integer.
                            values[i] = results[i, columnValueIndex];
                            // If an option field's value is the option string, then convert it to the corresponding integer value.
                            if (isLocalDatasource && (optionFieldInfo != null) && (optionFieldInfo.Type == NavFieldType.Option))
                            {
                                results[i, columnValueIndex] = optionFieldInfo.GetEnumOption(results[i, columnValueIndex].ToString());
                            }
                            formulas[outputRow, 1] = ExcelUtility.ConvertToFormula(results[i, columnValueIndex]);
                        }
                        else
                        {
                            // Less results than expected so insert empty strings for the surplus.
                            values[i] = string.Empty;
                            formulas[outputRow, 1] = string.Empty;
                        }
                    }
                    else
                    {
                        values[i] = ExcelValueError;
                        formulas[outputRow, 1] = ExcelValueError;
                    }
                }
                tokenRange.TrySetFormulaList(formulas, false, true);
            }
        }

        /// <summary>
        /// Adds schema-canonical names without duplicates; names not in the schema are added as
        /// given, even if repeated, and logged.
        /// </summary>
        private void AddNFFields(TableInfo table, IEnumerable<string> toAdd, List<string> fields)
        {
            foreach (string fieldToAdd in toAdd)
            {
                if (table.Fields.TryGetSchemaObject(fieldToAdd, out FieldInfo fieldInfo))
                {
                    if (!fields.Contains(fieldInfo.Name))
                    {
                        fields.Add(fieldInfo.Name);
                    }
                }
                else
                {
                    // SQL on-demand tables might allow types to be casted without jet's knowledge.  
                    fields.Add(fieldToAdd);
                    JetLogger.Instance.Log(() =>
                    {
                        return "Field not found: " + fieldToAdd;
                    });
                }
            }
        }

        /// <summary>
        /// Appends an ascending sort on each primary key field not already sorted, placing it after
        /// the existing sort fields.
        /// </summary>
        private void AppendPrimaryKeyToSortFields(JetFunction function, TableInfo table)
        {
            List<FieldInfo> sortFields = new List<FieldInfo>();
            foreach (SortField sortField in function.QueryInfo.SortFields)
            {
                if (table.Fields.TryGetSchemaObject(sortField.Name, out FieldInfo fieldInfo))
                {
                    sortFields.Add(fieldInfo);
                }
            }

            foreach (string key in table.PrimaryKey)
            {
                table.Fields.TryGetSchemaObject(key, out FieldInfo field);
                if (!sortFields.Contains(field))
                {
                    function.QueryInfo.SortFields.Add(new SortField(key, SortTypes.Ascending));
                }
            }
        }

        /// <summary>
        /// Only key fields found in the schema are added; missing ones are logged.
        /// </summary>
        private void AddPrimaryKeyFields(TableInfo table, List<string> fields)
        {
            foreach (string field in table.PrimaryKey)
            {
                if (table.Fields.TryGetSchemaObject(field, out FieldInfo fieldInfo))
                {
                    if (!fields.Contains(fieldInfo.Name))
                    {
                        fields.Add(fieldInfo.Name);
                    }
                }
                else
                {
                    // SQL on-demand tables might allow types to be casted without jet's knowledge.  
                    JetLogger.Instance.Log(() =>
                    {
                        return "Field not found: " + field;
                    });
                }
            }
        }

        /// <summary>
        /// The range runs from the token's cell to the same column on the last replicated row,
        /// including the rows in between. Example: Row 10, ValueCount 4 and Region 3 cover rows 10
        /// to 19.
        /// </summary>
        private IJetRange GetTokenRange(ReplicationJetFunctionToken token, IJetWorksheet sheet = null)
        {
            JetLogger.Instance.Log();
            if (sheet == null)
            {
                sheet = ReplicationBatchExecutionContext.Current.Sheet;
            }

            string firstCellAddress = token.FunctionRange.GetAddress(AddressMode.Relative);
            string lastCellAddress = ExcelReference.GetString(string.Empty, token.Row + ((token.ValueCount - 1) * token.ReplicatorRegion), token.Column, false, false);
            return sheet.GetReplicationRange(firstCellAddress + ":" + lastCellAddress);
        }

        /// <summary>
        /// The sheet prefix is omitted when it names the sheet being written.
        /// </summary>
        private string GetAddressString(IJetWorksheet sheet, int row, int column, bool rowAbsolute, bool columnAbsolute, string sheetName)
        {
            if ((sheetName != null) && sheetName.IsEquivalentTo(sheet.Name))
            {
                sheetName = string.Empty;
            }

            return ExcelReference.GetString(sheetName, row, column, rowAbsolute, columnAbsolute);
        }

        /// <summary>
        /// Prefixes an apostrophe to any text starting with "=", so it is stored as text; strings
        /// already starting with an apostrophe are untouched.
        /// </summary>
        private void QuoteNonOptimizedFunctions(object[,] formulas)
        {
            for (int i = 1; i <= formulas.GetLength(0); i++)
            {
                if (formulas[i, 1] is string formulaString && formulaString.StartsWith("="))
                {
                    formulas[i, 1] = "'" + formulaString;
                }
            }
        }
    }
}
