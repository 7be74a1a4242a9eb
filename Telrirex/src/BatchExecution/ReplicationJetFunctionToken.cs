namespace Telrirex.BatchExecution
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using Telrirex.Data;
    using Telrirex.Data.Shared;
    using Telrirex.Excel;
    using Telrirex.Framework;
    using Telrirex.Functions;
    using GartaDex;
    using GartaDex.Resources;

    /// <summary>
    /// Responsible for feeding a single Jet function into a ReplicationDependency object for use in Batch Execution.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Formula}")]
    internal class ReplicationJetFunctionToken : IDisposable
    {
        #region Public class constructors

        public ReplicationJetFunctionToken(JetFunctionNames functionName, string formula, int functionRow, int functionColumn, JetRange functionRange, int replicatorRegion, int valueCount, bool reverseSign)
        {
            if (formula == null) throw new ArgumentNullException("formula");
            if (functionRange == null) throw new ArgumentNullException("functionRange");

            this.FunctionName = functionName;
            this.Formula = formula;
            this.Row = functionRow;
            this.Column = functionColumn;
            this.FunctionRange = functionRange;
            this.FunctionAddress = functionRange.GetAddress(); // Not JetRange.Address (includes a worksheet name).
            this.ReplicatorRegion = replicatorRegion;
            this.ValueCount = valueCount;
            this.ReverseSign = reverseSign;
        }

        #endregion

        #region Public class properties

        /// <summary>
        /// The cell which contains the Jet function.
        /// </summary>
        public JetRange FunctionRange { get; private set; }

        /// <summary>
        /// The address of <see cref="FunctionRange"/> without a worksheet name. It is used in 
        /// comparing two instances of this class.
        /// </summary>
        public string FunctionAddress { get; }

        /// <summary>
        /// Represents the name of the Jet cell formula. Example: EntityData, GLAmount, etc.
        /// </summary>
        public JetFunctionNames FunctionName { get; private set; }

        /// <summary>
        /// Contains the original Excel formula within the precedent cell.
        /// </summary>
        public string Formula { get; private set; }

        /// <summary>
        /// The current Excel row for the precedent cell. This value can change in relation to sorting
        /// after a successful batch function execution.
        /// </summary>
        public int Row { get; private set; }

        /// <summary>
        /// The current Excel column for the precedent cell.
        /// </summary>
        public int Column { get; private set; }

        /// <summary>
        /// The Jet replicator value. When iterating through a list of objects for dependent replicators
        /// this value determined the number of rows or columns.
        /// </summary>
        public int ReplicatorRegion { get; private set; }

        /// <summary>
        /// The number of values returned by the replicator.
        /// </summary>
        public int ValueCount { get; private set; }

        /// <summary>
        /// Some slightly modified formulas use a leading minus such as =-EntityData(xyz, Option).
        /// This property determines if such is in play. Example use: =-GLAmount(xxx) where the custom
        /// function's return value Data.Sign = -1. Therefore when updating the results on replication
        /// we multiple results by -1.
        /// </summary>
        public bool ReverseSign { get; private set; }

        /// <summary>
        /// When a Jet function comes from a replicated table or field value, it gets parsed
        /// into <see cref="ReplicationJetFunctionToken"/>s before being added to it's dependents
        /// collection. Note that only the first dependant value is retained when storing dependencies
        /// or evaluating Jet function similarity for batching. Only the first replicator can create
        /// dependencies because of the dependent replicator value parsing restriction.
        /// </summary>
        public List<ReplicationJetFunctionToken> Dependents
        {
            get
            {
                // Created on first use, so Dependents is never null.
                if (myDependents == null) myDependents = new List<ReplicationJetFunctionToken>();
                return myDependents;
            }
        }
        private List<ReplicationJetFunctionToken> myDependents;

        /// <summary>
        /// Returns a collection of parsed function tokens for the Jet function.
        /// </summary>
        public List<ReplicationArgumentToken> Arguments
        {
            get
            {
                // Created on first use, so Arguments is never null.
                if (myArguments == null) myArguments = new List<ReplicationArgumentToken>();
                return myArguments;
            }
        }
        private List<ReplicationArgumentToken> myArguments;

        #endregion

        #region Public and private static: create and validate instance

        /// <summary>
        /// Returns true if the formula contains Jet function which can be replicated.
        /// </summary>
        /// <remarks>
        /// In addition to basic Jet function formulas there are numerous errors this method handles.
        /// They are all edge cases, but the following are some examples.
        /// 1. =-GLAmount(...) : Some users prefer to use a minus symbol instead of Data.Sign property.
        /// 2. =GLAmount(...)/xyz : Sheet developer inappropriately assigns a value on to a Jet cell which
        ///    wipes out the original formula. Jet doesn't guard against this sort of action.
        /// 3. =Concat(DataA, DataB): Some developers use the Concat function to replicate a single value.
        ///    We can't handle a nested Jet function when will simple yield an error.
        /// </remarks>
        public static bool TryParseFunction(JetRange functionCell, string formula, FunctionTokenizer tokenizer, JetRange precedentCell, out ReplicationJetFunctionToken jetFunctionToken)
        {
            if (functionCell == null) throw new ArgumentNullException(nameof(functionCell));
            // An empty formula is rejected the same way as a null one.
            if (string.IsNullOrEmpty(formula)) throw new ArgumentNullException(nameof(formula));
            if (tokenizer == null) throw new ArgumentNullException(nameof(tokenizer));
            if (precedentCell == null) throw new ArgumentNullException(nameof(precedentCell));

            jetFunctionToken = null;
            // Token 0 is the function's opening token, so arguments start at 1. A leading minus
            // shifts both by one.
            int tokenIndex = 1;
            bool reverseSign = false;

            var token = tokenizer[0];
            if (token.Type == FunctionTokenType.Operator && token.Value == "-")
            {
                // We have something like =-data(...)
                if (tokenizer.Count == 1)
                    return false; // It's a single - sign followed by nothing.
                token = tokenizer[1];
                reverseSign = true;
                tokenIndex++;
            }
            if (token.Type != FunctionTokenType.Function || token.Subtype != FunctionTokenSubtype.Open ||
             !EnumUtility.IsNameDefined<JetFunctionNames>(token.Value))
                return false; // It's not a Jet function, but some function not supported by Jet. (EDate, today, etc).

            // The out token is assigned here, so every false return from this point on still hands
            // the caller a constructed token. Only the earlier returns leave it null.
            jetFunctionToken = new ReplicationJetFunctionToken(EnumUtility.GetValueFromName<JetFunctionNames>(token.Value), formula, functionCell.Row, functionCell.Column, functionCell, ReplicationBatchExecutionContext.Current.ReplicatorKey.Region, ReplicationBatchExecutionContext.Current.ValueCount, reverseSign);
            if (jetFunctionToken.FunctionName == JetFunctionNames.Concat)
                return false; // We don't handle nested Jet functions like =Concat(JetFunction,'Jet Region').

            // The first EntityData argument must be empty, First, Last, Sum or an integer. Any
            // other option cannot be batched.
            if (jetFunctionToken.FunctionName == JetFunctionNames.EntityData)
            {
                // Handle cases which can't be replicated.
                var argument = tokenizer[tokenIndex].Value;
                int numericOption;

                if ((tokenizer[tokenIndex].Type != FunctionTokenType.OperandMissingArgument) &&
                    !JetTags.AreEqual(argument, "First") &&
                    !JetTags.AreEqual(argument, "Last") &&
                    !JetTags.AreEqual(argument, "Sum") &&
                    !int.TryParse(argument, out numericOption))
                    return false;
            }

            // Each argument call leaves tokenIndex on the separator or closing parenthesis that
            // follows the argument, and the increment steps past it. With =GLAmount("A",B2) the
            // index goes 1, 3, 5, and the loop stops at Count. Any token after the closing
            // parenthesis, as in =GLAmount(...)/x, fails the next argument call.
            while (tokenIndex < tokenizer.Count)
            {
                if (!TryParseArgument(tokenizer, precedentCell, jetFunctionToken, ref tokenIndex))
                    return false; // The token contained an operator other than COMMA or PAREN.

                tokenIndex++; // Skip arg separator.
            }

            // The checks below read Arguments, so they must run after all arguments are parsed.
            if (!IsCompanyOrDataSourceValid(jetFunctionToken))
                return false; // Invalid company or data source token.

            if (IsJetBudgetFunction(jetFunctionToken))
                return false; // values will be tedious to calculate and keep duplicate from sheet to sheet.

            // Fail if token references other replicated data, since there's no guarantee replicated function exist with the specific replicator region and data.
            if (IsTableOrFieldReplicated(jetFunctionToken))
                return false;

            return true;
        }

        private static bool TryParseArgument(FunctionTokenizer tokenizer, JetRange precedentCell, ReplicationJetFunctionToken jetFunctionToken, ref int tokenIndex)
        {
            var token = tokenizer[tokenIndex];

            if (token.Type == FunctionTokenType.Operand)
            {
                // An operand is always followed by a separator or the closing parenthesis, so the
                // index + 1 read stays inside the token list.
                var nextToken = tokenizer[tokenIndex + 1];

                if (token.Subtype == FunctionTokenSubtype.Range)
                {
                    // Handle a range argument.
                    ReplicationArgumentToken argumentToken;
                    if (TryParseRangeToken(precedentCell, jetFunctionToken, token, tokenIndex, out argumentToken))
                        jetFunctionToken.Arguments.Add(argumentToken);
                    else
                        return false;
                }
                else if (token.Subtype == FunctionTokenSubtype.Text && token.Value == "@@")
                {
                    // Handle the special non-quote escaped characters next.
                    if (!TryParseSpecialCharacterEscapeToken(precedentCell, jetFunctionToken, tokenizer, ref nextToken, ref tokenIndex))
                        return false;
                }
                else if (token.Subtype == FunctionTokenSubtype.Text)
                {
                    // These are all TEXT literals with Jet Option and Data.
                    jetFunctionToken.Arguments.Add(new ReplicationArgumentToken(token.Value.Quote()));
                }
                else if (token.Subtype == FunctionTokenSubtype.Number || token.Subtype == FunctionTokenSubtype.Logical)
                {
                    // Parameters that evaluate to a non-quoted literal.
                    jetFunctionToken.Arguments.Add(new ReplicationArgumentToken(token.Value));
                }
                else
                {
                    return false; // We really don't know what's going on here, so fail.
                }

                // Argument separator always exists next even if it's the last one in a Jet function.
                if ((nextToken.Type == FunctionTokenType.OperandMissingArgument && nextToken.Subtype == FunctionTokenSubtype.Missing) ||
                    (nextToken.Type == FunctionTokenType.Function && nextToken.Subtype == FunctionTokenSubtype.Close))
                {
                    tokenIndex = tokenIndex + 1;
                }
                else
                {
                    // Anything other than a separator after the operand means the argument is an
                    // expression, not a single value.
                    return false; // The jet formula contains another argument, e.g. =GLAmount("Amount", Index, Table);
                }
            }
            else if (token.Type == FunctionTokenType.OperandMissingArgument && token.Subtype == FunctionTokenSubtype.Missing)
            {
                // An empty argument still adds a token, so the positions used later (1, 2, 11, 12,
                // 21, 22) line up with the formula's argument order.
                jetFunctionToken.Arguments.Add(new ReplicationArgumentToken(string.Empty)); // Handle EntityData first arg blank case.
            }
            else
            {
                return false;
            }

            return true;
        }

        private static bool TryParseRangeToken(JetRange precedentCell, ReplicationJetFunctionToken jetFunctionToken, FunctionToken token, int tokenIndex, out ReplicationArgumentToken argumentToken)
        {
            argumentToken = null;
            string sheetName;
            Location location;
            AddressMode addressMode;

            if (ExcelReference.ParseString(token.Value, out sheetName, out location, out addressMode))
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    // A reference without a sheet name is recorded under the current sheet, so
                    // every range argument carries a sheet name.
                    sheetName = ReplicationBatchExecutionContext.Current.Sheet.Name; // Range of the same sheet. Set the worksheet name.
                }

                object rangeValue = string.Empty;

                // The first argument of EntityField (token 1, or token 2 after a leading minus) is
                // never read from the sheet. Its value stays an empty string, and only its address
                // is kept.
                if (!(jetFunctionToken.FunctionName == JetFunctionNames.EntityField && (!jetFunctionToken.ReverseSign && tokenIndex == 1 || jetFunctionToken.ReverseSign && tokenIndex == 2)))
                {
                    rangeValue = GetRangeValue(sheetName, ref location);
                }

                // We only care about string values for now because a string value would indicate an Excel formula error.
                if (Convert.ToString(rangeValue).StartsWith("||"))
                    return false;

                var loc = location.Start;

                // Only single-cell references are batched.
                if (!loc.Equals(location.End))
                    return false; // It's not a single cell range. Let's not deal with.

                argumentToken = GetArgumentToken(precedentCell, jetFunctionToken, location, addressMode, sheetName, rangeValue);
            }
            else
            {
                // The reference is a special named range which need to be handled as a Range cell lookup.
                JetNamedRange replicationNamedRange;

                if (ReplicationBatchExecutionContext.Current.TryGetNamedRange(token.Value, out replicationNamedRange))
                {
                    // The range and its parent sheet are released on exit. The value and name are
                    // passed on before that.
                    using (var replicatedRange = replicationNamedRange.Range)
                    {
                        // Only names that cover a single cell are supported.
                        if (replicatedRange.Count > 1)
                            return false; // Names with an size larger than 1 will not be supported.

                        using (var worksheet = replicatedRange.Parent)
                        {
                            location = new Location(0, replicatedRange.Column, replicatedRange.Row);
                            argumentToken = GetArgumentToken(precedentCell, jetFunctionToken, location, replicationNamedRange.AddressMode, worksheet.Name, replicatedRange.Value, replicationNamedRange.Name);
                        }
                    }
                }
                else
                {
                    // Assume this is a custom Excel name which we can't support.
                    return false;
                }
            }

            return true;
        }

        private static object GetRangeValue(string sheetName, ref Location location)
        {
            var worksheet = ReplicationBatchExecutionContext.Current.Sheet;
            if (sheetName != ReplicationBatchExecutionContext.Current.Sheet.Name)
                worksheet = ReplicationBatchExecutionContext.Current.GetSheet(sheetName);
            // Cell takes the row (Y) first and the column (X) second.
            var wsRange = worksheet.Cell(location.Start.Y, location.Start.X);
            try
            {
                return wsRange.Value;
            }
            finally
            {
                // The cell is released after its value is read, even when the read throws.
                wsRange?.Dispose();
            }
        }

        private static ReplicationArgumentToken GetArgumentToken(JetRange precedentCell, ReplicationJetFunctionToken jetFunctionToken, Location location, AddressMode addressMode, string sheetName, object rangeValue, string rangeName = null)
        {
            // Offsets are measured from the function's own cell. For a function at row 10, column
            // 3 that references row 12, column 5, the column offset is 2 and the row offset is 2.
            // ColumnOnly counts as a fixed column and RowOnly as a fixed row.
            return new ReplicationArgumentToken(
                location.Start.X == precedentCell.Column && location.Start.Y == precedentCell.Row, // True if IsRange and this range refers to the same cell as the function.
                location.Start.X, (addressMode == AddressMode.Absolute || addressMode == AddressMode.ColumnOnly),
                location.Start.X - jetFunctionToken.Column, location.Start.Y, (addressMode == AddressMode.Absolute || addressMode == AddressMode.RowOnly), location.Start.Y - jetFunctionToken.Row,
                sheetName, rangeValue, rangeName);
        }

        /// <summary>
        /// A table or field argument of EntityData (positions 1 and 2) that points into the
        /// replicated rows cannot be batched.
        /// </summary>
        private static bool IsTableOrFieldReplicated(ReplicationJetFunctionToken token)
        {
            if (token.FunctionName == JetFunctionNames.EntityData)
            {
                // Second argument.
                if (token.Arguments.Count > 1 && SpecifiesReplicatedRange(token.Arguments[1]))
                    return true;

                // Third argument.
                if (token.Arguments.Count > 2 && SpecifiesReplicatedRange(token.Arguments[2]))
                    return true;
            }
            return false;
        }

        private static bool IsCompanyOrDataSourceValid(ReplicationJetFunctionToken token)
        {
            if (token.FunctionName == JetFunctionNames.EntityData)
            {
                // Option "Company=" or "DataSource=" at arg position 3, 5, 7 and so on.
                for (int i = 3; i < token.Arguments.Count; i += 2)
                {
                    var arg = token.Arguments[i];
                    bool companyEquals = ArgumentSpecifiesCompanyEquals(arg);
                    // A literal or cell value of "0" counts as a company option, just like
                    // "Company=".
                    if (companyEquals || ArgumentSpecifiesDataSourceEquals(arg))
                    {
                        // ArgumentOption can't be the last one. If there is an argument value, test whether it's valid.
                        if (token.Arguments.Count > i + 1)
                        {
                            var argumentValue = token.Arguments[i + 1];
                            if (companyEquals)
                            {
                                if (!ValidateCompanyToken(argumentValue))
                                    return false;
                            }

                            // A company or data source value that points into the replicated rows
                            // changes per row, so the formula cannot be batched.
                            if (SpecifiesReplicatedRange(argumentValue))
                                return false;
                        }
                    }
                }
            }

            if (token.FunctionName == JetFunctionNames.GLAmount)
            {
                ReplicationArgumentToken dataSourceArgument;

                // A data source taken from the replicated rows cannot be batched.
                if (TryGetGLDataSourceArgumentToken(token, out dataSourceArgument) && SpecifiesReplicatedRange(dataSourceArgument))
                    return false;

                ReplicationArgumentToken companyArgument;

                // The company argument must name a single company and must not point into the
                // replicated rows.
                if (TryGetGLCompanyArgumentToken(token, dataSourceArgument, out companyArgument) && !ValidateCompanyToken(companyArgument))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The window is ReplicatorKey.Row through Row + Region - 1 inclusive. Row 5 with Region 3
        /// covers rows 5 to 7, and Region 0 gives an empty window. Absolute rows and literals never
        /// match.
        /// </summary>
        private static bool SpecifiesReplicatedRange(ReplicationArgumentToken token)
        {
            // True when the argument is a relative row reference inside the replicated region.
            return (token.IsRange && !token.RangeRowAbsolute &&  // Argument isn't an absolute and it's flagged as a range.
                    token.RangeRow >= ReplicationBatchExecutionContext.Current.ReplicatorKey.Row && // The row reference falls within the existing precedent range.
                    token.RangeRow <= ReplicationBatchExecutionContext.Current.ReplicatorKey.Row + ReplicationBatchExecutionContext.Current.ReplicatorKey.Region - 1);
        }

        private static bool ArgumentSpecifiesCompanyEquals(ReplicationArgumentToken token)
        {
            // Since replication will be impacted by Company replication-specific options,
            // we have to insure that selecting All or specifying =Company.* will be impacted.
            string argument = (token.IsRange ? Convert.ToString(token.RangeValue) : token.Literal);
            argument = argument.Unquote();
            return argument == "0" || JetTags.AreEqual(argument, "Company=");
        }

        private static bool ArgumentSpecifiesDataSourceEquals(ReplicationArgumentToken token)
        {
            // Detects the "DataSource=" or "Connection=" option.
            string argument = (token.IsRange ? Convert.ToString(token.RangeValue) : token.Literal);
            argument = argument.Unquote();
            return JetTags.AreEqual(argument, "DataSource=") || JetTags.AreEqual(argument, "Connection=");
        }

        private static bool ValidateCompanyToken(ReplicationArgumentToken companyToken)
        {
            if (SpecifiesReplicatedRange(companyToken)) return false;
            // This rewrites the caller's argument. A literal company is stored back scrubbed and
            // re-quoted, so later reads of Arguments see the new form.
            if (!companyToken.IsRange) companyToken.Literal = ScrubLiteral(companyToken.Literal).Quote();

            // Does the company filter specify a single company?
            if (!SpecifiesSingleCompany(companyToken.IsRange ? Convert.ToString(companyToken.RangeValue) : companyToken.Literal))
                return false;

            return true;
        }

        private static bool TryGetGLDataSourceArgumentToken(ReplicationJetFunctionToken token, out ReplicationArgumentToken arg)
        {
            arg = null;

            // Data source argument at position 12.
            if (token.Arguments.Count > 12)
            {
                arg = token.Arguments[12];
                if (arg.IsRange || !string.IsNullOrEmpty(arg.Literal))
                    return true;
            }

            // Alternate data source argument at position 22.
            if (token.Arguments.Count > 22)
            {
                arg = token.Arguments[22];
                if (arg.IsRange || !string.IsNullOrEmpty(arg.Literal))
                    return true;
            }

            arg = null;
            return false;
        }

        private static bool TryGetGLCompanyArgumentToken(ReplicationJetFunctionToken token, ReplicationArgumentToken dataSourceArgument, out ReplicationArgumentToken arg)
        {
            arg = null;
            // When no data source argument is given, the default data source decides where the
            // company argument sits.
            string dataSource = JetDataSourceSettings.DataSources.Default.Name;

            if (dataSourceArgument != null)
            {
                dataSource = dataSourceArgument.IsRange ? Convert.ToString(dataSourceArgument.RangeValue) : dataSourceArgument.Literal.Unquote();
            }

            var isGPDS = JetDataSourceSettings.DataSources[dataSource].IsGpDataSource;
            // A GP data source keeps its company at position 21, and any other data source keeps
            // it at 11.
            var argCompIdx = isGPDS ? 21 : 11;

            if (token.Arguments.Count > argCompIdx)
            {
                arg = token.Arguments[argCompIdx];
                if (arg.IsRange || !string.IsNullOrEmpty(arg.Literal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The filter must yield exactly one plain token with no wildcard or '?'. An empty filter
        /// fails.
        /// </summary>
        private static bool SpecifiesSingleCompany(string companyFilter)
        {
            var tokenizer = new FilterTokenizer(companyFilter.Unquote());

            // Iterate through each char in the filter and check how many company filters might exist.
            if (!tokenizer.MoveNext())
                return false;

            // Wildcard or placeholder characters don't apply to a singular company specification.
            if ((tokenizer.Token.TokenType != FilterTokenType.Token) ||
                (tokenizer.Token.Value.IsWildcardFilter() || tokenizer.Token.Value.Contains("?")))
                return false;

            // Is there another [SEPARATOR]?
            if (tokenizer.MoveNext())
                return false;

            return true;
        }

        private static string ScrubLiteral(string argument)
        {
            argument = argument.Unquote();
            if (argument.StartsWith("@@"))
            {
                return argument.Substring(2);
            }
            else if (argument.StartsWith("'") && argument.EndsWith("'"))
            {
                return argument.Unquote("'");
            }
            return argument;
        }

        private static bool TryParseSpecialCharacterEscapeToken(JetRange precedentCell, ReplicationJetFunctionToken jetFunctionToken, FunctionTokenizer tokenizer, ref FunctionToken nextToken, ref int tokenIndex)
        {
            // We can only assume that we're locally splitting a tokenized formula and in this case
            // the open parenthesis aren't relevant, but we still need to make sure we evaluate the entire argument as a single entity
            // including functions such as if(somecriteria, Branch1, Branch2) which only Excel can evaluate.

            if (nextToken.Type == FunctionTokenType.OperatorInfix && nextToken.Subtype == FunctionTokenSubtype.Concatenation)
            {
                // Skip the concatenation operator and advance to the next token which is a range.
                tokenIndex = tokenIndex + 1;
                // The pattern is "@@" & A5. The index moves to the & token, and then past the
                // range once that range is parsed.
                nextToken = tokenizer[tokenIndex + 1];

                ReplicationArgumentToken argumentToken;

                if (nextToken.Type == FunctionTokenType.Operand && nextToken.Subtype == FunctionTokenSubtype.Range &&
                     TryParseRangeToken(precedentCell, jetFunctionToken, nextToken, tokenIndex, out argumentToken))
                {
                    // We can't support something like GLAmt(..., @@absolutecolumnreference, A5) because it's only relevant when interacting
                    // with the ExcelReferencesParser where as the number of replicated cells injected into the text formula will result in the wrong argument.
                    // However something like Option =@@-500/2 will be supported with no referential arguments.

                    // Skip to the next argument, e.g. skip A5 in =GLAmt(...,"@@"&A5,...)
                    tokenIndex = tokenIndex + 1;
                    nextToken = tokenizer[tokenIndex + 1];

                    argumentToken.HasSpecialCharactersEscaped = true;
                    jetFunctionToken.Arguments.Add(argumentToken);
                }
                else
                {
                    return false; // The next token isn't a range, so we don't know what it is, so we fail safe.
                }
            }
            else if ((nextToken.Type == FunctionTokenType.OperandMissingArgument && nextToken.Subtype == FunctionTokenSubtype.Missing)
              || (nextToken.Type == FunctionTokenType.Function && nextToken.Subtype == FunctionTokenSubtype.Close))
            {
                // A bare "@@" argument is kept as a quoted literal.
                jetFunctionToken.Arguments.Add(new ReplicationArgumentToken("@@".Quote()));

                // Argument separator always exists next even if it's the last one in a Jet function.
            }

            // Any other follower adds no argument, and the caller's separator check then rejects
            // the formula.
            return true;
        }

        private static bool IsJetBudgetFunction(ReplicationJetFunctionToken token)
        {
            if (token.Arguments.Count > 0)
            {
                var arg = token.Arguments[0];
                string firstArg;

                if (!arg.IsRange)
                {
                    firstArg = arg.Literal.Unquote();
                }
                else
                {
                    firstArg = Convert.ToString(arg.RangeValue);
                }

                // The first argument is read from its literal or its cell value and compared to
                // the budget tag.
                if (JetTags.AreEqual(firstArg, "{0}Budget", "Jet"))
                    return true;
            }
            return false;
        }

        #endregion

        #region Public class methods

        /// <summary>
        /// Updates the current row and column position of the parsed Jet function and
        /// dependent arguments.
        /// </summary>
        public void Update()
        {
            // The function cell may have moved in a sort. Its live position becomes the new anchor
            // for the range arguments.
            JetLogger.Instance.Log(() => this.ToString());
            this.Row = FunctionRange.Row;
            this.Column = FunctionRange.Column;
            // Iterate through range arguments and update their positions.

            foreach (ReplicationArgumentToken arg in Arguments)
            {
                // Literal arguments have no position to update.
                if (!arg.IsRange) continue;
                arg.Update(this.Row, this.Column);
            }
        }

        #endregion

        #region Object equality comparisons

        public override bool Equals(object obj)
        {
            // Only the exact same type compares equal. A subclass instance never equals a base
            // instance.
            if (obj == null || GetType() != obj.GetType()) return false;

            ReplicationJetFunctionToken other = (ReplicationJetFunctionToken)obj;

            if (!this.FunctionRange.Equals(other.FunctionRange)) return false;
            if (!this.FunctionAddress.IsEquivalentTo(other.FunctionAddress)) return false;
            if (this.FunctionName != other.FunctionName) return false;
            if (this.Formula != other.Formula) return false;
            if (this.Row != other.Row) return false;
            if (this.Column != other.Column) return false;
            if (this.ReplicatorRegion != other.ReplicatorRegion) return false;
            if (this.ValueCount != other.ValueCount) return false;
            if (this.ReverseSign != other.ReverseSign) return false;
            if (!Arguments.SequenceEqual(other.Arguments)) return false;
            if (this.Dependents.Count != other.Dependents.Count) return false;
            // Dependents are compared by count and containment, so their order is ignored.
            if (Dependents.Any(d => !other.Dependents.Contains(d))) return false;

            return true;
        }

        /// <summary>
        /// The hash is a sum, so the order of arguments and dependents does not change it, which
        /// matches the order-free dependent comparison in Equals. Row and Column feed the hash and
        /// change on Update, so an instance's hash changes after a sort.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            Arguments.ForEach(a => hashCode += a.GetHashCode());
            hashCode += this.Column;
            Dependents.ForEach(d => hashCode += d.GetHashCode());
            hashCode += this.Formula.GetHashCode();
            hashCode += this.FunctionAddress.GetHashCode();
            hashCode += this.FunctionName.GetHashCode();
            hashCode += this.FunctionRange.GetHashCode();
            hashCode += this.ReplicatorRegion;
            hashCode += this.ReverseSign.GetHashCode();
            hashCode += this.Row;
            hashCode += this.ValueCount;
            return hashCode;
        }

        #endregion

        #region Object and other class methods

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Token: R{0}C{1} F{2} Depedendents:{3}", this.Row, this.Column, this.Formula, this.Dependents.Count);
        }

        #endregion

        #region Destructors

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A repeat call does nothing. Dependents are disposed in turn, so a whole dependency tree
        /// is released from its root.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (Disposed) return;

            // When called from the finalizer, other managed objects are left alone.
            if (disposing)
            {
                if (this.FunctionRange != null) this.FunctionRange.Dispose();

                foreach (var token in this.Dependents)
                {
                    token.Dispose();
                }
            }

            Disposed = true;
        }

        private bool Disposed { get; set; }

        ~ReplicationJetFunctionToken()
        {
            Dispose(false);
        }

        #endregion
    }
}
