/*
 * Recognizes a worksheet formula whose outermost call is a JetFunctionNames function, optionally
 * negated. It builds a token holding the call's position, its arguments and its dependents.
 * TryParseFunction walks the FunctionTokenizer output and builds one ReplicationArgumentToken per
 * argument through TryParseArgument, TryParseRangeToken and TryParseSpecialCharacterEscapeToken.
 * It then rejects the formula when NL or GL company or data source arguments, or NL table and
 * field arguments, point into rows of the current replicator region, or when the first argument
 * matches the pattern tested by IsJetBudgetFunction. Parsing reads
 * ReplicationBatchExecutionContext.Current for the sheet, named ranges and replicator key, so that
 * context must be set, and GL parsing needs Initialize to have been called first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.BatchExecution
{
    [DebuggerDisplay("{Formula}")]
    internal class ReplicationJetFunctionToken : IDisposable
    {
        #region Fields

        /// <summary>
        /// Tokens registered as depending on this one; the list is created on first read of
        /// Dependents, compared without regard to order in Equals, and each entry is disposed along
        /// with this token.
        /// </summary>
        private List<ReplicationJetFunctionToken> myDependents;
        /// <summary>
        /// Parsed arguments in formula order, one entry per argument slot including empty ones; the
        /// fixed index positions used by the NL and GL checks refer to this list.
        /// </summary>
        private List<ReplicationArgumentToken> myArguments;
        /// <summary>
        /// Shared by every token and set only by Initialize; it is read when resolving the GL
        /// company argument, so a GL parse that reaches that point before Initialize hits a null
        /// reference.
        /// </summary>
        private static IJetDataSourceSettings myJetDataSourceSettings;

        #endregion

        #region Properties

        public IJetRange FunctionRange { get; private set; }

        /// <summary>
        /// Captured once from the range at construction; Update refreshes Row and Column but leaves
        /// this value unchanged.
        /// </summary>
        public string FunctionAddress { get; }

        public JetFunctionNames FunctionName { get; private set; }

        public string Formula { get; private set; }

        /// <summary>
        /// Starts at the cell position at parse time and is refreshed by Update; the argument
        /// offsets built in GetArgumentToken are measured from Row and Column.
        /// </summary>
        public int Row { get; private set; }

        public int Column { get; private set; }

        public int ReplicatorRegion { get; private set; }

        public int ValueCount { get; private set; }

        /// <summary>
        /// True when the formula began with a prefix minus before the function call, which shifts
        /// every argument one token later in the tokenizer output.
        /// </summary>
        public bool ReverseSign { get; private set; }

        public List<ReplicationJetFunctionToken> Dependents
        {
            get
            {
                if (myDependents == null)
                {
                    myDependents = new List<ReplicationJetFunctionToken>();
                }
                return myDependents;
            }
        }

        public List<ReplicationArgumentToken> Arguments
        {
            get
            {
                if (myArguments == null)
                {
                    myArguments = new List<ReplicationArgumentToken>();
                }
                return myArguments;
            }
        }

        private bool Disposed { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The address is read from functionRange immediately, so the range must already be usable
        /// here; a null formula or range throws before any later property is set.
        /// </summary>
        public ReplicationJetFunctionToken(
            JetFunctionNames functionName,
            string formula,
            int functionRow,
            int functionColumn,
            IJetRange functionRange,
            int replicatorRegion,
            int valueCount,
            bool reverseSign)
        {
            FunctionName = functionName;
            Formula = formula ?? throw new ArgumentNullException(nameof(formula));
            Row = functionRow;
            Column = functionColumn;
            FunctionRange = functionRange ?? throw new ArgumentNullException(nameof(functionRange));
            FunctionAddress = functionRange.GetAddress();
            ReplicatorRegion = replicatorRegion;
            ValueCount = valueCount;
            ReverseSign = reverseSign;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets the data source settings shared by all tokens; a null argument throws without
        /// replacing the settings already stored.
        /// </summary>
        public static void Initialize(IJetDataSourceSettings dataSourceSettings)
        {
            myJetDataSourceSettings = dataSourceSettings ?? throw new ArgumentNullException(nameof(dataSourceSettings));
        }

        /// <summary>
        /// Returns true only when the formula is a supported function call whose every argument
        /// parses and which passes the three checks at the end. On false, jetFunctionToken may
        /// still hold a partly built token, because it is assigned before the NP, NL filter and
        /// argument checks run. Null inputs or an empty formula throw instead of returning false.
        /// </summary>
        public static bool TryParseFunction(
            IJetRange functionCell,
            string formula,
            FunctionTokenizer tokenizer,
            IJetRange precedentCell,
            out ReplicationJetFunctionToken jetFunctionToken)
        {
            if (functionCell == null)
            {
                throw new ArgumentNullException(nameof(functionCell));
            }

            if (string.IsNullOrEmpty(formula))
            {
                throw new ArgumentNullException(nameof(formula));
            }

            if (tokenizer == null)
            {
                throw new ArgumentNullException(nameof(tokenizer));
            }

            if (precedentCell == null)
            {
                throw new ArgumentNullException(nameof(precedentCell));
            }

            jetFunctionToken = null;
            // Index of the first token after the function start; the argument loop begins here.
            var tokenIndex = 1;

            var reverseSign = false;
            // Example: "=-NL(...)" yields a prefix "-" at index 0 and the function start at index
            // 1, so the arguments begin at index 2 and ReverseSign is true.
            var functionToken = tokenizer[0];
            if (functionToken.Type == FunctionTokenType.OperatorPrefix && functionToken.Value == "-")
            {
                // A lone prefix minus has no function token after it to parse.
                if (tokenizer.Count == 1)
                {
                    return false;
                }
                functionToken = tokenizer[1];

                reverseSign = true;
                ++tokenIndex;
            }

            // The token must open a function call whose name matches a JetFunctionNames member; a
            // plain value or an unlisted function is not handled.
            if (!(functionToken.Type == FunctionTokenType.Function
                && functionToken.Subtype == FunctionTokenSubtype.Start
                && EnumUtility.IsNameDefined<JetFunctionNames>(functionToken.Value)))
            {
                return false;
            }

            // Row and column come from the function cell, while region and value count come from
            // the current batch execution context at parse time.
            jetFunctionToken = new ReplicationJetFunctionToken(
                EnumUtility.GetValueFromName<JetFunctionNames>(functionToken.Value),
                formula,
                functionCell.Row,
                functionCell.Column,
                functionCell,
                ReplicationBatchExecutionContext.Current.ReplicatorKey.Region,
                ReplicationBatchExecutionContext.Current.ValueCount,
                reverseSign);

            // NP calls are rejected even though their name is a defined member.
            if (jetFunctionToken.FunctionName == JetFunctionNames.NP)
            {
                return false;
            }

            // For NL, the first argument slot must be empty (a token of type Argument) or hold
            // "First", "Last", "Sum" or an integer such as "3"; any other value rejects the
            // formula.
            if (jetFunctionToken.FunctionName == JetFunctionNames.NL)
            {
                var filter = tokenizer[tokenIndex].Value;
                if (tokenizer[tokenIndex].Type != FunctionTokenType.Argument
                    && !JetTags.AreEqual(filter, "First")
                    && !JetTags.AreEqual(filter, "Last")
                    && !JetTags.AreEqual(filter, "Sum")
                    && !int.TryParse(filter, out _))
                {
                    return false;
                }
            }

            // Each TryParseArgument call consumes one argument and leaves tokenIndex on the
            // separator or closing token it ended at; the increment then moves to the start of the
            // next argument.
            while (tokenIndex < tokenizer.Count)
            {
                if (!TryParseArgument(tokenizer, precedentCell, jetFunctionToken, ref tokenIndex))
                {
                    return false;
                }

                ++tokenIndex;
            }

            // IsCompanyOrDataSourceValid runs first and may rewrite company literals in Arguments
            // through ValidateCompanyToken; because of short-circuiting, the later checks run only
            // when it passes.
            return IsCompanyOrDataSourceValid(jetFunctionToken)
                && !IsJetBudgetFunction(jetFunctionToken)
                && !IsTableOrFieldReplicated(jetFunctionToken);
        }

        /// <summary>
        /// Re-reads Row and Column from FunctionRange and hands the new position to every range
        /// argument; literal arguments are left untouched. The log message is built lazily from
        /// ToString.
        /// </summary>
        public void Update()
        {
            JetLogger.Instance.Log(() => ToString());

            Row = FunctionRange.Row;
            Column = FunctionRange.Column;
            foreach (var argumentToken in Arguments)
            {
                if (argumentToken.IsRange)
                {
                    argumentToken.Update(Row, Column);
                }
            }
        }

        /// <summary>
        /// Two tokens are equal when all scalar properties match, FunctionAddress matches by
        /// IsEquivalentTo and the arguments match in order. The dependents must also have the same
        /// count, and each of this token's dependents must be found in the other list through its
        /// own Equals, regardless of position.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (ReplicationJetFunctionToken)obj;

            if (!FunctionRange.Equals(other.FunctionRange))
            {
                return false;
            }

            if (!FunctionAddress.IsEquivalentTo(other.FunctionAddress))
            {
                return false;
            }

            if (FunctionName != other.FunctionName)
            {
                return false;
            }

            if (Formula != other.Formula)
            {
                return false;
            }

            if (Row != other.Row)
            {
                return false;
            }

            if (Column != other.Column)
            {
                return false;
            }

            if (ReplicatorRegion != other.ReplicatorRegion)
            {
                return false;
            }

            if (ValueCount != other.ValueCount)
            {
                return false;
            }

            if (ReverseSign != other.ReverseSign)
            {
                return false;
            }

            if (!Arguments.SequenceEqual(other.Arguments))
            {
                return false;
            }

            return !(Dependents.Count != other.Dependents.Count || Dependents.Any(d => !other.Dependents.Contains(d)));
        }

        /// <summary>
        /// Sums the hash codes of every part Equals compares; since addition ignores order,
        /// dependents in a different order give the same hash, consistent with Equals. Reading
        /// Arguments and Dependents through their properties creates the lists if they were still
        /// null.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;

            Arguments.ForEach(
                a =>
                {
                    hashCode += a.GetHashCode();
                });

            hashCode += Column;

            Dependents.ForEach(
                d =>
                {
                    hashCode += d.GetHashCode();
                });

            hashCode += Formula.GetHashCode();
            hashCode += FunctionAddress.GetHashCode();
            hashCode += FunctionName.GetHashCode();
            hashCode += FunctionRange.GetHashCode();
            hashCode += ReplicatorRegion;
            hashCode += ReverseSign.GetHashCode();
            hashCode += Row;
            hashCode += ValueCount;

            return hashCode;
        }

        public override string ToString()
        {
            return $"Token: R{Row}C{Column} F{Formula} Depedendents:{Dependents.Count}";
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Dispose(true) releases FunctionRange and, recursively, every dependent token, then
        /// suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Disposed flag makes repeated calls do nothing; from the finalizer (disposing false)
        /// only the flag is set, since other managed objects may already have been finalized.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    FunctionRange.Dispose();
                    foreach (var d in Dependents)
                    {
                        d.Dispose();
                    }
                }
                Disposed = true;
            }
        }

        ~ReplicationJetFunctionToken()
        {
            Dispose(false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Parses one argument starting at tokenIndex and appends it to jetFunctionToken.Arguments.
        /// An operand must be followed by a separator (type Argument, subtype Nothing) or the
        /// closing function token, and tokenIndex is advanced onto that follower. A separator met
        /// where an argument should start stands for an empty argument and adds an empty literal.
        /// Example: in NL(A1,,B1), the tokens after the start are A1, separator, separator, B1 and
        /// stop, producing the arguments A1, empty and B1.
        /// </summary>
        private static bool TryParseArgument(
            FunctionTokenizer tokenizer,
            IJetRange precedentCell,
            ReplicationJetFunctionToken jetFunctionToken,
            ref int tokenIndex)
        {
            var token = tokenizer[tokenIndex];
            if (token.Type == FunctionTokenType.Operand)
            {
                // Read before the subtype is checked; an operand is expected to be followed by at
                // least the closing token of its call.
                var nextToken = tokenizer[tokenIndex + 1];
                if (token.Subtype == FunctionTokenSubtype.Range)
                {
                    if (TryParseRangeToken(precedentCell, jetFunctionToken, token, tokenIndex, out var argumentToken))
                    {
                        jetFunctionToken.Arguments.Add(argumentToken);
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (token.Subtype == FunctionTokenSubtype.Text && token.Value == "@@")
                {
                    // A "@@" text operand goes to TryParseSpecialCharacterEscapeToken, which may
                    // consume a following "&" and range and updates nextToken, so the follower
                    // check below applies to the token after them.
                    if (!TryParseSpecialCharacterEscapeToken(precedentCell, jetFunctionToken, tokenizer, ref nextToken, ref tokenIndex))
                    {
                        return false;
                    }
                }
                else if (token.Subtype == FunctionTokenSubtype.Text)
                {
                    // Text arguments are stored quoted; numbers and logicals below are stored as
                    // written.
                    jetFunctionToken.Arguments.Add(new ReplicationArgumentToken(token.Value.Quote()));
                }
                else if (token.Subtype == FunctionTokenSubtype.Number
                    || token.Subtype == FunctionTokenSubtype.Logical)
                {
                    jetFunctionToken.Arguments.Add(new ReplicationArgumentToken(token.Value));
                }
                else
                {
                    return false;
                }

                // Any other follower, such as the operator in A1+1, means the argument is an
                // expression, and the whole formula is rejected.
                if (!((nextToken.Type == FunctionTokenType.Argument && nextToken.Subtype == FunctionTokenSubtype.Nothing)
                      || (nextToken.Type == FunctionTokenType.Function && nextToken.Subtype == FunctionTokenSubtype.Stop)))
                {
                    return false;
                }

                tokenIndex += 1;
            }
            else if (token.Type == FunctionTokenType.Argument
                && token.Subtype == FunctionTokenSubtype.Nothing)
            {
                jetFunctionToken.Arguments.Add(new ReplicationArgumentToken(string.Empty));
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a single-cell argument token from a range operand. Text that is not a cell
        /// reference is looked up as a named range of the current context; a named range over more
        /// than one cell is rejected. Otherwise the token is built from that cell with the named
        /// range's address mode, sheet, value and name. That path returns before the "||" and
        /// multi-cell checks further down.
        /// </summary>
        private static bool TryParseRangeToken(
            IJetRange precedentCell,
            ReplicationJetFunctionToken jetFunctionToken,
            FunctionToken token,
            int tokenIndex,
            out ReplicationArgumentToken argumentToken)
        {
            argumentToken = null;
            if (!ExcelReference.ParseString(token.Value, out var sheetName, out var location, out var addressMode))
            {
                if (!ReplicationBatchExecutionContext.Current.TryGetNamedRange(token.Value, out var namedRange))
                {
                    return false;
                }

                using (var range = namedRange.Range)
                {
                    if (range.Count > 1)
                    {
                        return false;
                    }

                    using (var sheet = range.Parent)
                    {
                        location = new Location(0, range.Column, range.Row);
                        argumentToken = GetArgumentToken(
                            precedentCell,
                            jetFunctionToken,
                            location,
                            namedRange.AddressMode,
                            sheet.Name,
                            range.Value,
                            namedRange.Name);
                    }
                }

                return true;
            }

            // A reference without a sheet prefix is taken to be on the current sheet.
            if (string.IsNullOrEmpty(sheetName))
            {
                sheetName = ReplicationBatchExecutionContext.Current.Sheet.Name;
            }

            // For NF only, the first argument's cell value is not read and stays an empty string:
            // tokenIndex 1 is that argument, or 2 when a prefix minus shifted it. Every other
            // argument, and every argument of other functions, has its value read.
            object rangeValue = string.Empty;

            if (jetFunctionToken.FunctionName != JetFunctionNames.NF
                || (!jetFunctionToken.ReverseSign && tokenIndex != 1)
                || (jetFunctionToken.ReverseSign && tokenIndex != 2))
            {
                rangeValue = GetRangeValue(sheetName, ref location);
            }

            // A cell whose value text starts with "||" rejects the whole formula; Convert.ToString
            // turns a null value into an empty string, so an empty cell passes.
            if (Convert.ToString(rangeValue).StartsWith("||"))
            {
                return false;
            }

            if (!location.Start.Equals(location.End))
            {
                // A range with more than one cell is not accepted
                return false;
            }

            argumentToken = GetArgumentToken(precedentCell, jetFunctionToken, location, addressMode, sheetName, rangeValue);
            return true;
        }

        /// <summary>
        /// Reads only the start cell of the location, passing Start.Y as the row and Start.X as the
        /// column. It uses the current sheet unless another sheet name is given and disposes the
        /// cell range once its value is read.
        /// </summary>
        private static object GetRangeValue(string sheetName, ref Location location)
        {
            var sheet = ReplicationBatchExecutionContext.Current.Sheet;
            if (sheetName != ReplicationBatchExecutionContext.Current.Sheet.Name)
            {
                sheet = ReplicationBatchExecutionContext.Current.GetSheet(sheetName);
            }

            using (var range = sheet.ReplicationCell(location.Start.Y, location.Start.X))
            {
                return range.Value;
            }
        }

        /// <summary>
        /// Describes the cell by absolute position and by offset from the function cell. Example: a
        /// relative reference at column 3, row 12 from a function at row 10, column 5 gives a
        /// column offset of -2 and a row offset of 2, with both relative flags true. The first
        /// value is true when the referenced cell is precedentCell itself. The column flag is true
        /// for the Relative and RowAbsolute modes, and the row flag for the Relative and
        /// ColumnAbsolute modes.
        /// </summary>
        private static ReplicationArgumentToken GetArgumentToken(
            IJetRange precedentCell,
            ReplicationJetFunctionToken jetFunctionToken,
            Location location,
            AddressMode addressMode,
            string sheetName,
            object rangeValue,
            string rangeName = null)
        {
            return new ReplicationArgumentToken(
                location.Start.X == precedentCell.Column && location.Start.Y == precedentCell.Row,
                location.Start.X,
                addressMode == AddressMode.Relative || addressMode == AddressMode.RowAbsolute,
                location.Start.X - jetFunctionToken.Column,
                location.Start.Y,
                addressMode == AddressMode.Relative || addressMode == AddressMode.ColumnAbsolute,
                location.Start.Y - jetFunctionToken.Row,
                sheetName,
                rangeValue,
                rangeName);
        }

        /// <summary>
        /// True when NL's second or third argument (index 1 or 2) refers to a row inside the
        /// replicator region; TryParseFunction then rejects the formula.
        /// </summary>
        private static bool IsTableOrFieldReplicated(ReplicationJetFunctionToken token)
        {
            if (token.FunctionName == JetFunctionNames.NL)
            {
                if (token.Arguments.Count > 1 && SpecifiesReplicatedRange(token.Arguments[1]))
                {
                    return true;
                }

                if (token.Arguments.Count > 2 && SpecifiesReplicatedRange(token.Arguments[2]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For NL, arguments from index 3 on are read as key and value pairs (3 and 4, 5 and 6, and
        /// so on). A key of "0" or "Company=" marks a company value, which must also pass
        /// ValidateCompanyToken, and "DataSource=" or "Connection=" marks a data source value.
        /// Either kind of value fails when it points into the replicator region. Other keys, and a
        /// key with nothing after it, are skipped. For GL, the data source comes from argument 12
        /// or 22, and the company from argument 11 or 21 depending on that data source. Other
        /// functions pass.
        /// </summary>
        private static bool IsCompanyOrDataSourceValid(ReplicationJetFunctionToken token)
        {
            if (token.FunctionName == JetFunctionNames.NL)
            {
                for (var index = 3; index < token.Arguments.Count; index += 2)
                {
                    var firstArgument = token.Arguments[index];
                    var isFirstArgumentCompany = ArgumentSpecifiesCompanyEquals(firstArgument);

                    if (!isFirstArgumentCompany &&
                        !ArgumentSpecifiesDataSourceEquals(firstArgument))
                    {
                        continue;
                    }

                    if (token.Arguments.Count <= index + 1)
                    {
                        continue;
                    }

                    var secondArgument = token.Arguments[index + 1];

                    if (isFirstArgumentCompany && !ValidateCompanyToken(secondArgument))
                    {
                        return false;
                    }

                    if (SpecifiesReplicatedRange(secondArgument))
                    {
                        return false;
                    }

                }
            }

            if (token.FunctionName == JetFunctionNames.GL)
            {
                ReplicationArgumentToken dataSourceArgument;
                if (TryGetGLDataSourceArgumentToken(token, out dataSourceArgument) && SpecifiesReplicatedRange(dataSourceArgument))
                {
                    return false;
                }

                ReplicationArgumentToken firstArgument;
                // dataSourceArgument is null when neither argument 12 nor 22 holds a value, and
                // the company lookup then falls back to the default data source.
                if (TryGetGLCompanyArgumentToken(token, dataSourceArgument, out firstArgument)
                    && !ValidateCompanyToken(firstArgument))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Example: with the replicator key at row 5 and region 3, a range argument whose row is
        /// not marked absolute and points to row 5, 6 or 7 counts as replicated. Row 8, an
        /// absolute-row reference or any literal does not count.
        /// </summary>
        private static bool SpecifiesReplicatedRange(ReplicationArgumentToken token)
        {
            return token.IsRange
                && !token.RangeRowAbsolute
                && token.RangeRow >= ReplicationBatchExecutionContext.Current.ReplicatorKey.Row
                && token.RangeRow <= ReplicationBatchExecutionContext.Current.ReplicatorKey.Row + ReplicationBatchExecutionContext.Current.ReplicatorKey.Region - 1;
        }

        /// <summary>
        /// Uses the cell value for range arguments and the literal otherwise, unquoted before
        /// matching; the data source variant below reads its text the same way.
        /// </summary>
        private static bool ArgumentSpecifiesCompanyEquals(ReplicationArgumentToken token)
        {
            var text = token.IsRange
                ? Convert.ToString(token.RangeValue)
                : token.Literal;

            text = text.Unquote();

            return text == "0" || JetTags.AreEqual(text, "Company=");
        }

        private static bool ArgumentSpecifiesDataSourceEquals(ReplicationArgumentToken token)
        {
            var text = token.IsRange
                ? Convert.ToString(token.RangeValue)
                : token.Literal;

            text = text.Unquote();

            return JetTags.AreEqual(text, "DataSource=") || JetTags.AreEqual(text, "Connection=");
        }

        /// <summary>
        /// Returns false for a company in replicated rows. For a literal, it rewrites the stored
        /// argument in place: the literal is cleaned by ScrubLiteral and quoted again. The company
        /// passes only when SpecifiesSingleCompany accepts its text.
        /// </summary>
        private static bool ValidateCompanyToken(ReplicationArgumentToken companyToken)
        {
            if (SpecifiesReplicatedRange(companyToken))
            {
                return false;
            }

            if (!companyToken.IsRange)
            {
                companyToken.Literal = ScrubLiteral(companyToken.Literal).Quote();
            }

            return SpecifiesSingleCompany(companyToken.IsRange
                ? Convert.ToString(companyToken.RangeValue)
                : companyToken.Literal);
        }

        /// <summary>
        /// Takes the first non-empty of arguments 12 and 22. On false, arg is null.
        /// </summary>
        private static bool TryGetGLDataSourceArgumentToken(ReplicationJetFunctionToken token, out ReplicationArgumentToken arg)
        {
            arg = null;
            if (token.Arguments.Count > 12)
            {
                arg = token.Arguments[12];
                if (arg.IsRange || (!string.IsNullOrEmpty(arg.Literal)))
                {
                    return true;
                }
            }

            if (token.Arguments.Count > 22)
            {
                arg = token.Arguments[22];
                if (arg.IsRange || (!string.IsNullOrEmpty(arg.Literal)))
                {
                    return true;
                }
            }

            arg = null;
            return false;
        }

        /// <summary>
        /// The key is the data source argument's text, or the default data source name when there
        /// is none. Settings that report IsGpDataSource select index 21, any others index 11. An
        /// empty literal at that index counts as no company argument.
        /// </summary>
        private static bool TryGetGLCompanyArgumentToken(ReplicationJetFunctionToken token, ReplicationArgumentToken dataSourceArgument, out ReplicationArgumentToken arg)
        {
            arg = null;

            var dataSourceKey = myJetDataSourceSettings.Default.Name;
            if (dataSourceArgument != null)
            {
                dataSourceKey = dataSourceArgument.IsRange
                    ? Convert.ToString(dataSourceArgument.RangeValue)
                    : dataSourceArgument.Literal.Unquote();
            }

            var index = myJetDataSourceSettings[dataSourceKey].IsGpDataSource ? 21 : 11;
            if (token.Arguments.Count > index)
            {
                arg = token.Arguments[index];
                if (arg.IsRange || (!string.IsNullOrEmpty(arg.Literal)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the filter yields exactly one token, of Literal type, that is neither a
        /// wildcard filter nor contains "?"; a filter producing no token yields false.
        /// </summary>
        private static bool SpecifiesSingleCompany(string companyFilter)
        {
            var tokenizer = new FilterTokenizer(companyFilter.Unquote());
            if (!tokenizer.MoveNext())
            {
                return false;
            }

            if (tokenizer.Token.TokenType == FilterTokenType.Literal)
            {
                if (!tokenizer.Token.Value.IsWildcardFilter() && !tokenizer.Token.Value.Contains("?"))
                {
                    return !tokenizer.MoveNext();
                }
            }

            return false;
        }

        private static string ScrubLiteral(string argument)
        {
            argument = argument.Unquote();

            if (argument.StartsWith("@@"))
            {
                return argument.Substring(2);
            }

            if (argument.StartsWith("'") && argument.EndsWith("'"))
            {
                return argument.Unquote("'");
            }

            return argument;
        }

        /// <summary>
        /// Handles a "@@" text operand. When "&amp;" and a range follow, the range becomes the
        /// argument with HasSpecialCharactersEscaped set, tokenIndex moves onto the range and
        /// nextToken to the token after it; a "&amp;" followed by anything else rejects. The index
        /// passed to TryParseRangeToken is that of the "&amp;", so the NF first-argument rule never
        /// skips this value. When a separator or the closing token follows directly, "@@" itself is
        /// stored quoted. Any other follower adds nothing, and the caller's follower check rejects
        /// it.
        /// </summary>
        private static bool TryParseSpecialCharacterEscapeToken(
            IJetRange precedentCell,
            ReplicationJetFunctionToken jetFunctionToken,
            FunctionTokenizer tokenizer,
            ref FunctionToken nextToken,
            ref int tokenIndex)
        {
            if (nextToken.Type == FunctionTokenType.OperatorInfix && nextToken.Subtype == FunctionTokenSubtype.Concatenation)
            {
                tokenIndex += 1;
                nextToken = tokenizer[tokenIndex + 1];
                if (nextToken.Type == FunctionTokenType.Operand
                    && nextToken.Subtype == FunctionTokenSubtype.Range
                    && TryParseRangeToken(precedentCell, jetFunctionToken, nextToken, tokenIndex, out var argumentToken))
                {
                    tokenIndex += 1;
                    nextToken = tokenizer[tokenIndex + 1];

                    argumentToken.HasSpecialCharactersEscaped = true;
                    jetFunctionToken.Arguments.Add(argumentToken);
                }
                else
                {
                    return false;
                }
            }
            else if ((nextToken.Type == FunctionTokenType.Argument && nextToken.Subtype == FunctionTokenSubtype.Nothing)
                || (nextToken.Type == FunctionTokenType.Function && nextToken.Subtype == FunctionTokenSubtype.Stop))
            {
                jetFunctionToken.Arguments.Add(new ReplicationArgumentToken("@@".Quote()));
            }

            return true;
        }

        /// <summary>
        /// Compares the first argument's text (the cell value for a range, the unquoted literal
        /// otherwise) through JetTags.AreEqual with "{0}Budget" and "Jet"; a match makes
        /// TryParseFunction reject the formula. A token with no arguments returns false.
        /// </summary>
        private static bool IsJetBudgetFunction(ReplicationJetFunctionToken token)
        {
            if (token.Arguments.Count > 0)
            {
                var dataSourceArgument = token.Arguments[0];

                var dataSourceKey = !dataSourceArgument.IsRange
                    ? dataSourceArgument.Literal.Unquote()
                    : Convert.ToString(dataSourceArgument.RangeValue);

                if (JetTags.AreEqual(dataSourceKey, "{0}Budget", "Jet"))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
