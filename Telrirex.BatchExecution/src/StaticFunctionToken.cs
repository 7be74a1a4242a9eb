/*
 * Turns a cell formula that contains NL or GL calls into a template that can be filled with query
 * results in place of those calls. TryParse walks the formula's tokens and parses each NL or GL
 * call's arguments into a StaticJetFunctionToken. It checks them against the NL or GL rules and
 * swaps the call's text for a numbered marker such as {0}; an NF or NP call, an unsupported
 * argument or a failed rule rejects the whole formula. Initialize must run first, because parsing
 * and validation read the three static services it stores, and argument values come from
 * StaticBatchExecutionContext.Current. Each result then goes in through InsertQueryResult under
 * its marker number, and GetResultFormula returns the filled text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Telrirex.Data;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.BatchExecution
{
    internal class StaticFunctionToken
    {
        #region Fields

        /// <summary>
        /// One entry per NL or GL call in order of appearance; the entry at position n belongs to
        /// marker {n} in the replacement text.
        /// </summary>
        private Collection<StaticJetFunctionToken> myJetFormulas;

        /// <summary>
        /// These services are shared by every instance and set only by Initialize; TryParse and the
        /// validation helpers use them without null checks.
        /// </summary>
        private static IJetFunctionFactory myJetFunctionFactory;
        private static IJetDataSourceSettings myDataSourceSettings;
        private static IJetDataSourceManager myDataSourceManager;

        #endregion

        #region Properties

        public string OriginalFormula { get; }

        public Collection<StaticJetFunctionToken> JetFormulas
        {
            get { return myJetFormulas ?? (myJetFormulas = new Collection<StaticJetFunctionToken>()); }
        }

        /// <summary>
        /// Counts insertions, not distinct markers: with two calls, any two InsertQueryResult calls
        /// make this false whatever indices they carried.
        /// </summary>
        public bool NeedsResults
        {
            get { return InsertedResultCount < JetFormulas.Count; }
        }

        /// <summary>
        /// Set only when TryParse succeeds, so InsertQueryResult, GetResultFormula, Equals and
        /// GetHashCode need a token that was returned with true.
        /// </summary>
        private StringBuilder ReplacementFormula { get; set; }

        private int InsertedResultCount { get; set; }

        #endregion

        #region Constructor

        private StaticFunctionToken(string originalFormula)
        {
            OriginalFormula = originalFormula;
        }

        #endregion

        #region Methods

        public static void Initialize(IJetFunctionFactory jetFunctionFactory, IJetDataSourceSettings dataSourceSettings, IJetDataSourceManager dataSourceManager)
        {
            // A later call replaces the services for all tokens; each argument must be non-null.
            myJetFunctionFactory = jetFunctionFactory ?? throw new ArgumentNullException("jetFunctionFactory");
            myDataSourceSettings = dataSourceSettings ?? throw new ArgumentNullException("dataSourceSettings");
            myDataSourceManager = dataSourceManager ?? throw new ArgumentNullException("dataSourceManager");
        }

        /// <summary>
        /// Returns true only if at least one NL or GL call was found and every one parsed and
        /// passed its rules. The out token can be non-null even when false is returned, so callers
        /// go by the return value.
        /// </summary>
        public static bool TryParse(CellFormula formula, out StaticFunctionToken token)
        {
            if (formula == null)
            {
                throw new ArgumentNullException("formula");
            }
            token = null;
            // Cells that the batch context reports as replicated are never turned into templates.
            if (StaticBatchExecutionContext.Current.IsReplicated(formula.Key))
            {
                return false;
            }
            var replacementFormula = new StringBuilder(formula.Formula);
            var jetIndex = 0;
            // Net number of characters removed from the builder so far. Token positions refer to
            // the original text, so each one is shifted left by this amount. Example: replacing a
            // 20-character call with "{0}" adds 17, and the next call's positions are reduced by
            // 17.
            var insertedJetLength = 0;
            token = new StaticFunctionToken(formula.Formula);
            for (var tokenIndex = 0; tokenIndex < formula.Tokenizer.Count; tokenIndex++)
            {
                var functionToken = formula.Tokenizer[tokenIndex];
                if (functionToken.Type == FunctionTokenType.Function && functionToken.Subtype == FunctionTokenSubtype.Start)
                {
                    var functionName = functionToken.Value.ToUpper();
                    // An NF or NP call anywhere rejects the formula, even after earlier NL or GL
                    // calls were collected.
                    if (functionName == "NF" || functionName == "NP")
                    {
                        return false;
                    }
                    if (functionName == "NL" || functionName == "GL")
                    {
                        var jetFunctionToken = new StaticJetFunctionToken(functionName, jetIndex, myJetFunctionFactory);
                        var removeIndex = functionToken.Position - 2 - insertedJetLength;
                        // Step past the start token. The loop below ends on the call's Stop token;
                        // each TryParseArgument call consumes one argument plus its separator.
                        tokenIndex++;
                        while (tokenIndex < formula.Tokenizer.Count && (formula.Tokenizer[tokenIndex].Type != FunctionTokenType.Function || formula.Tokenizer[tokenIndex].Subtype != FunctionTokenSubtype.Stop))
                        {
                            if (!TryParseArgument(formula.Tokenizer, jetFunctionToken, formula.Key.SheetName, ref tokenIndex))
                            {
                                return false;
                            }
                        }
                        if (functionName == "NL")
                        {
                            if (!IsNLValid(jetFunctionToken, formula.Key))
                            {
                                return false;
                            }
                        }
                        else if (functionName == "GL")
                        {
                            if (!IsGLValid(jetFunctionToken, formula.Key))
                            {
                                return false;
                            }
                        }

                        // The cut runs from removeIndex to the Stop token's shifted position, so
                        // the call's text is replaced by the marker in one place.
                        var removeLength = formula.Tokenizer[tokenIndex].Position - insertedJetLength - removeIndex;
                        // Doubled braces in the format string produce literal braces; for example,
                        // jetIndex 2 gives "{2}".
                        var replacementString = string.Format("{{{0}}}", jetIndex);
                        insertedJetLength += removeLength - replacementString.Length;
                        replacementFormula.Remove(removeIndex, removeLength);
                        replacementFormula.Insert(removeIndex, replacementString);

                        token.JetFormulas.Add(jetFunctionToken);
                        jetIndex++;
                    }
                }
            }

            // A formula without any NL or GL call yields false.
            if (token.JetFormulas.Count > 0)
            {
                token.ReplacementFormula = replacementFormula;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves a reference argument through the batch context. A name is looked up relative to
        /// the function's cell. A single cell (no end, or an end equal to the start) gives one
        /// value, and a true range gives GetCellValues from start to end. Literal or null arguments
        /// return false with value null.
        /// </summary>
        public static bool TryGetResolvedValue(FunctionArgument argument, CellKey functionCell, out object value)
        {
            if (argument?.StartReference != null)
            {
                if (argument.StartReference.Name != null)
                {
                    return StaticBatchExecutionContext.Current.TryGetNameValue(argument.StartReference.Name, functionCell, out value);
                }
                else if (argument.EndReference == null || argument.EndReference.Equals(argument.StartReference))
                {
                    value = StaticBatchExecutionContext.Current.GetCellValue(argument.StartReference.Cell);
                    return true;
                }
                else
                {
                    value = StaticBatchExecutionContext.Current.GetCellValues(argument.StartReference.Cell, argument.EndReference.Cell);
                    return true;
                }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Rules in order: at least one argument. The first argument, when present, must be a
        /// literal number or text; non-empty text must be First, Last or Sum by tag comparison, or
        /// an integer string, and Sum also needs a single-company filter. Then the field, table,
        /// filter-field and filter-value checks must all pass. An empty first argument (null) skips
        /// the first-argument checks.
        /// </summary>
        private static bool IsNLValid(StaticJetFunctionToken jetFunctionToken, CellKey functionCell)
        {
            if (jetFunctionToken.Arguments.Count == 0)
            {
                return false;
            }

            var firstArgument = jetFunctionToken.Arguments[0];
            string firstValue = null;
            if (firstArgument != null)
            {
                if (firstArgument.StartReference != null)
                {
                    return false;
                }
                var firstObjectValue = firstArgument.Value;
                firstValue = firstObjectValue as string;
                if (!(firstObjectValue is double) && firstValue == null)
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(firstValue))
            {
                var isSum = JetTags.AreEqual(firstValue, "Sum");
                if (!JetTags.AreEqual(firstValue, "First") && !JetTags.AreEqual(firstValue, "Last") && !isSum)
                {
                    // Any text that int.TryParse accepts passes, for example "3" or "-1", while
                    // "2.5" fails.
                    var isInteger = int.TryParse(firstValue, out _);
                    if (!isInteger)
                    {
                        return false;
                    }
                }
                if (isSum && !IsNLCompanyValid(jetFunctionToken, functionCell))
                {
                    return false;
                }
            }

            if (!IsNLFieldValid(jetFunctionToken, functionCell))
            {
                return false;
            }

            if (!IsNLTableValid(jetFunctionToken, functionCell))
            {
                return false;
            }

            if (!AreNLFilterFieldsValid(jetFunctionToken, functionCell))
            {
                return false;
            }

            if (!AreNLFiltersValid(jetFunctionToken, functionCell))
            {
                return false;
            }
            return true;
        }

        private static bool IsNLCompanyValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            // The company filter is found by either the "Company=" or the "0" field tag. Without a
            // company filter the Sum is accepted.
            var dataSourceName = GetNLSpecialFilter(token, new[] { "DataSource=" }, functionCell);
            var companyFilter = GetNLSpecialFilter(token, new[] { "Company=", "0" }, functionCell);
            return string.IsNullOrEmpty(companyFilter) || SpecifiesSingleCompany(dataSourceName, companyFilter);
        }

        /// <summary>
        /// Filter arguments come in field/value pairs from index 3 (3/4, 5/6, ...). The first pair
        /// whose field equals a tag, exactly or through JetTags.AreEqual, and whose value resolves
        /// to non-empty text wins. A matching field with an empty value is passed over and the scan
        /// continues. Example: arguments 3 and 4 being "Company=" and "Main" return "Main".
        /// </summary>
        private static string GetNLSpecialFilter(StaticJetFunctionToken token, string[] specialFilters, CellKey functionCell)
        {
            for (var i = 3; token.Arguments.Count > i; i += 2)
            {
                var argument = token.Arguments[i];
                if (argument != null)
                {
                    var argString = GetValue(argument, functionCell);
                    if (!string.IsNullOrEmpty(argString) && specialFilters.Any(sf => argString == sf || JetTags.AreEqual(argString, sf)))
                    {
                        argument = token.Arguments.Count > i + 1 ? token.Arguments[i + 1] : null;
                        argString = argument != null ? GetValue(argument, functionCell) : null;
                        if (!string.IsNullOrEmpty(argString))
                        {
                            return argString;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The table argument is index 1; it is rejected as an array constant or as text starting
        /// with "||", and passes when absent or empty.
        /// </summary>
        private static bool IsNLTableValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            if (token.Arguments.Count > 1)
            {
                var argument = token.Arguments[1];
                if (argument != null)
                {
                    if (argument.IsArray)
                    {
                        return false;
                    }
                    else
                    {
                        var argString = GetValue(argument, functionCell);
                        if (argString?.StartsWith("||") ?? false)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The field argument is index 2. Non-text literals give null from GetValue and therefore
        /// pass.
        /// </summary>
        private static bool IsNLFieldValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            if (token.Arguments.Count > 2)
            {
                var argument = token.Arguments[2];
                if (argument != null)
                {
                    var argString = GetValue(argument, functionCell);
                    if (argString?.StartsWith("=") ?? false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks every field of the field/value filter pairs (indexes 3, 5, 7, ...).
        /// </summary>
        private static bool AreNLFilterFieldsValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            for (var i = 3; token.Arguments.Count > i; i += 2)
            {
                var argument = token.Arguments[i];
                if (argument != null)
                {
                    var argString = GetValue(argument, functionCell);
                    if (argString?.StartsWith("=") ?? false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks every value of the filter pairs (indexes 4, 6, 8, ...).
        /// </summary>
        private static bool AreNLFiltersValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            for (var i = 4; token.Arguments.Count > i; i += 2)
            {
                var argument = token.Arguments[i];
                if (argument != null)
                {
                    var argString = GetValue(argument, functionCell);
                    if (argString?.StartsWith("||") == true || argString?.StartsWith("=") == true)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Budget calls are rejected. When a company filter is present it must match exactly one
        /// company of the chosen data source; without a filter the call passes.
        /// </summary>
        private static bool IsGLValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            if (IsJetBudgetFunction(token, functionCell))
            {
                return false;
            }

            var dataSourceName = GetGLDataSourceName(token, functionCell);
            if (TryGetGLCompanyFilter(token, dataSourceName, functionCell, out var companyFilter))
            {
                if (!SpecifiesSingleCompany(dataSourceName, companyFilter))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The name is taken from argument 12, or else argument 22, but only when it equals the
        /// Name of a configured data source (case-sensitive ==). Otherwise null is returned, which
        /// the callers below turn into the default source.
        /// </summary>
        private static string GetGLDataSourceName(StaticJetFunctionToken token, CellKey functionCell)
        {
            if (token.Arguments.Count > 12)
            {
                var argument = token.Arguments[12];
                if (argument != null)
                {
                    var argString = GetValue(argument, functionCell);
                    if (!string.IsNullOrEmpty(argString) && myDataSourceSettings.Any(ds => ds.Name == argString))
                    {
                        return argString;
                    }
                }
            }

            if (token.Arguments.Count > 22)
            {
                var argument = token.Arguments[22];
                if (argument != null)
                {
                    var argString = GetValue(argument, functionCell);
                    if (!string.IsNullOrEmpty(argString) && myDataSourceSettings.Any(ds => ds.Name == argString))
                    {
                        return argString;
                    }
                }
            }

            return null;
        }

        private static bool TryGetGLCompanyFilter(StaticJetFunctionToken token, string dataSourceName, CellKey functionCell, out string companyFilter)
        {
            companyFilter = null;
            // A null name falls back to the default data source's settings.
            var dataSourceInfo = myDataSourceSettings[dataSourceName ?? myDataSourceSettings.Default.Name];
            // The argument that carries the company filter depends on the source kind: index 11
            // for sources flagged IsNavDataSource or IsBusinessCentralDataSource, index 21 for all
            // others.
            var companyFilterArgIndex = dataSourceInfo.IsNavDataSource || dataSourceInfo.IsBusinessCentralDataSource ? 11 : 21;
            if (token.Arguments.Count > companyFilterArgIndex)
            {
                var arg = token.Arguments[companyFilterArgIndex];
                if (arg != null)
                {
                    var argString = GetValue(arg, functionCell);
                    if (!string.IsNullOrEmpty(argString))
                    {
                        companyFilter = argString;
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool SpecifiesSingleCompany(string dataSourceName, string companyFilter)
        {
            try
            {
                var dataSource = myDataSourceManager.OpenDataSource(dataSourceName ?? myDataSourceSettings.Default.Name, false);
                if (companyFilter.StartsWith("@@"))
                {
                    companyFilter = companyFilter.Substring(2, companyFilter.Length - 2);
                }
                return dataSource.GetCompanies().Contains(companyFilter);
            }
            catch (Exception x)
            {
                JetLogger.Instance.Log(x);
                return false;
            }
        }

        /// <summary>
        /// The first argument is compared with the budget tag through JetTags.AreEqual.
        /// </summary>
        private static bool IsJetBudgetFunction(StaticJetFunctionToken token, CellKey functionCell)
        {
            if (token.Arguments.Count > 0)
            {
                var argument = token.Arguments[0];
                if (argument != null)
                {
                    var argString = GetValue(argument, functionCell);
                    if (argString != null && JetTags.AreEqual(argString, "{0}Budget", "Jet"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// References resolve through the context and are turned into strings. Unresolved arguments
        /// give their literal only when it is text, so numbers and logicals give null and never
        /// match a tag or a prefix rule.
        /// </summary>
        private static string GetValue(FunctionArgument argument, CellKey functionCell)
        {
            if (TryGetResolvedValue(argument, functionCell, out var argValue))
            {
                return argValue?.ToString();
            }
            else
            {
                if (argument.Value is string argString)
                {
                    return argString;
                }
            }
            return null;
        }

        /// <summary>
        /// Consumes one argument starting at tokenIndex and adds it to the jet token. On success
        /// tokenIndex ends just past the following separator, or on the Stop token. Accepted forms
        /// are ranges or existing names, "@@" escapes, text, number and logical literals, empty
        /// arguments and ARRAY constants; anything else, such as a nested function, rejects the
        /// formula.
        /// </summary>
        private static bool TryParseArgument(FunctionTokenizer tokenizer, StaticJetFunctionToken jetFunctionToken, string sheetName, ref int tokenIndex)
        {
            var token = tokenizer[tokenIndex];
            FunctionArgument argument;
            if (token.Type == FunctionTokenType.Operand)
            {
                if (token.Subtype == FunctionTokenSubtype.Range && TryParseRangeToken(token, sheetName, out argument))
                {
                    jetFunctionToken.Arguments.Add(argument);
                }
                else if (token.Subtype == FunctionTokenSubtype.Text && token.Value == "@@")
                {
                    if (!TryParseSpecialCharacterEscapeToken(jetFunctionToken, tokenizer, sheetName, ref tokenIndex))
                    {
                        return false;
                    }
                }
                else if (TryParseLiteral(token, out var value))
                {
                    jetFunctionToken.Arguments.Add(new FunctionArgument(value));
                }
                else
                {
                    return false;
                }
            }
            else if (token.Type == FunctionTokenType.Argument && token.Subtype == FunctionTokenSubtype.Nothing)
            {
                // An empty argument is a separator where a value should be. Adding null and
                // stepping back lets the shared tail below re-read this separator and skip it; for
                // example, NL(,"x") records null and then parses "x".
                jetFunctionToken.Arguments.Add(null);
                tokenIndex--;
            }
            else if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start && token.Value == "ARRAY")
            {
                if (!TryParseArray(tokenizer, ref tokenIndex, out var array))
                {
                    return false;
                }
                jetFunctionToken.Arguments.Add(new FunctionArgument(array));
            }
            else
            {
                return false;
            }

            // After the argument comes either a separator, which is skipped, or the closing token
            // that ends the caller's loop.
            token = tokenizer[++tokenIndex];
            if (token.Type == FunctionTokenType.Argument && token.Subtype == FunctionTokenSubtype.Nothing)
            {
                tokenIndex++;
            }
            else if (token.Type != FunctionTokenType.Function && token.Subtype != FunctionTokenSubtype.Stop)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads consecutive ARRAYROW groups into one flat list. rowLength ends as the length of
        /// the last row read, and ConvertValuesToArray uses it to reshape the list.
        /// </summary>
        private static bool TryParseArray(FunctionTokenizer tokenizer, ref int tokenIndex, out Array array)
        {
            array = new object[0];

            var values = new List<object>();
            var token = tokenizer[++tokenIndex];
            int? rowLength = null;
            while (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start && token.Value == "ARRAYROW")
            {
                if (!TryParseArrayRow(tokenizer, values, ref tokenIndex, out rowLength))
                {
                    return false;
                }
                token = tokenizer[tokenIndex];
            }
            if (token.Type != FunctionTokenType.Function && token.Subtype != FunctionTokenSubtype.Stop)
            {
                return false;
            }

            array = ConvertValuesToArray(values, rowLength);
            return true;
        }

        /// <summary>
        /// Reshapes in row-major order: 6 values with rowLength 3 become a 2×3 object[,]; 3 values
        /// with rowLength 3 stay one-dimensional; no values or no row length give an empty array.
        /// rowCount uses integer division, so a trailing partial row is not copied into the
        /// two-dimensional form.
        /// </summary>
        private static Array ConvertValuesToArray(List<object> values, int? rowLength)
        {
            if (values.Count > 0 && rowLength.HasValue && rowLength.Value > 0)
            {
                var rowCount = values.Count / rowLength.Value;
                if (rowCount > 1)
                {
                    var model = new object[rowCount, rowLength.Value];
                    for (var r = 0; r < rowCount; r++)
                    {
                        for (var c = 0; c < rowLength.Value; c++)
                        {
                            model[r, c] = values[r * rowLength.Value + c];
                        }
                    }
                    return model;
                }
                else
                {
                    return values.ToArray();
                }
            }
            return new object[0];
        }

        /// <summary>
        /// Each row element must be a literal operand, and separators between elements are skipped.
        /// On return tokenIndex is past the row's Stop token and any separator after it.
        /// </summary>
        private static bool TryParseArrayRow(FunctionTokenizer tokenizer, List<object> values, ref int tokenIndex, out int? rowLength)
        {
            rowLength = 0;
            var token = tokenizer[++tokenIndex];
            while (token.Type != FunctionTokenType.Function || token.Subtype != FunctionTokenSubtype.Stop)
            {
                if (token.Type != FunctionTokenType.Operand || !TryParseLiteral(token, out var value))
                {
                    return false;
                }
                values.Add(value);
                rowLength = rowLength + 1;
                if (tokenIndex >= tokenizer.Count)
                {
                    return false;
                }
                token = tokenizer[++tokenIndex];
                if (token.Type == FunctionTokenType.Argument && token.Subtype == FunctionTokenSubtype.Nothing)
                {
                    token = tokenizer[++tokenIndex];
                }
            }
            token = tokenizer[++tokenIndex];
            if (token.Type == FunctionTokenType.Argument && token.Subtype == FunctionTokenSubtype.Nothing)
            {
                tokenIndex++;
            }
            return true;
        }

        /// <summary>
        /// Numbers use double.TryParse under the invariant culture; logicals need the text "True" or
        /// "False", any case.
        /// </summary>
        private static bool TryParseLiteral(FunctionToken token, out object value)
        {
            value = null;
            if (token.Subtype == FunctionTokenSubtype.Text)
            {
                value = token.Value;
            }
            else if (token.Subtype == FunctionTokenSubtype.Number && double.TryParse(token.Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var number))
            {
                value = number;
            }
            else if (token.Subtype == FunctionTokenSubtype.Logical && bool.TryParse(token.Value, out var logical))
            {
                value = logical;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A parseable address becomes a start reference, plus an end reference only when it spans
        /// more than one cell. It uses the address's own sheet, or else the formula's sheet. Other
        /// text is treated as a defined name: the argument is still built, but success depends on
        /// NameExists for that name on the formula's sheet.
        /// </summary>
        private static bool TryParseRangeToken(FunctionToken token, string functionSheetName, out FunctionArgument argument)
        {
            if (ExcelReference.ParseString(token.Value, out var sheetName, out var location, out var _))
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheetName = functionSheetName;
                }
                ArgumentReference startReference = new ArgumentReference(CellKey.Create(sheetName, location.Start.Y, location.Start.X));
                ArgumentReference endReference = null;
                if (location.End != location.Start)
                {
                    endReference = new ArgumentReference(CellKey.Create(sheetName, location.End.Y, location.End.X));
                }
                argument = new FunctionArgument(startReference, endReference);
                return true;
            }

            argument = new FunctionArgument(new ArgumentReference(token.Value, CellKey.Create(functionSheetName, 1, 1)), null);
            return StaticBatchExecutionContext.Current.NameExists(token.Value, functionSheetName);
        }

        /// <summary>
        /// Accepts two forms of a "@@" text operand. Followed by a math operator and a range, the
        /// range becomes the argument with AreSpecialCharactersEscaped set, and tokenIndex ends on
        /// the range so the caller's next step reaches the separator. Standing alone before a
        /// separator or Stop, it becomes the literal "@@" and tokenIndex stays put.
        /// </summary>
        private static bool TryParseSpecialCharacterEscapeToken(StaticJetFunctionToken jetFunctionToken, FunctionTokenizer tokenizer, string functionSheetName, ref int tokenIndex)
        {
            var nextToken = tokenizer[tokenIndex + 1];
            if (nextToken.Type == FunctionTokenType.OperatorInfix && nextToken.Subtype == FunctionTokenSubtype.Math)
            {
                nextToken = tokenizer[++tokenIndex + 1];
                if (nextToken.Type == FunctionTokenType.Operand && nextToken.Subtype == FunctionTokenSubtype.Range && TryParseRangeToken(nextToken, functionSheetName, out var argument))
                {
                    nextToken = tokenizer[++tokenIndex + 1];
                    argument.StartReference.AreSpecialCharactersEscaped = true;
                    jetFunctionToken.Arguments.Add(argument);
                }
                else
                {
                    return false;
                }
            }
            else if ((nextToken.Type == FunctionTokenType.Argument && nextToken.Subtype == FunctionTokenSubtype.Nothing) ||
                     (nextToken.Type == FunctionTokenType.Function && nextToken.Subtype == FunctionTokenSubtype.Stop))
            {
                jetFunctionToken.Arguments.Add(new FunctionArgument("@@"));
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Negative values go through InsertNegativeQueryResult so that the sign before the marker
        /// is merged with the value's own. Other values replace every occurrence of the marker
        /// through StringBuilder.Replace.
        /// </summary>
        public void InsertQueryResult(object value, int index)
        {
            var replacementPattern = string.Format("{{{0}}}", index);
            var valueString = GetResultString(value);
            if (valueString.StartsWith("-"))
            {
                InsertNegativeQueryResult(replacementPattern, valueString);
            }
            else
            {
                ReplacementFormula.Replace(replacementPattern, valueString);
            }
            InsertedResultCount++;
        }

        public string GetResultFormula()
        {
            return ReplacementFormula.ToString();
        }

        /// <summary>
        /// Formats a result as formula text. Null becomes a quoted empty string. Text is quoted
        /// unless it equals the Excel error value, which stays bare. Dates go through DateUtility
        /// and are quoted, and Guids are quoted. Other values use the invariant culture, so 1.5 is
        /// written with a dot.
        /// </summary>
        private string GetResultString(object resultValue)
        {
            if (resultValue == null)
            {
                resultValue = string.Empty.Quote("\"");
            }
            else if (resultValue is string stringValue)
            {
                if (stringValue != ReplicationBatchExecutionManager.ExcelValueError)
                {
                    resultValue = stringValue.Quote("\"");
                }
                else
                {
                    return stringValue;
                }
            }
            else if (resultValue is DateTime dateValue)
            {
                resultValue = DateUtility.DateTimeToString(dateValue, null).Quote("\"");
            }
            else if (resultValue is System.Collections.IEnumerable enumerable)
            {
                // This branch is checked after string so that text is not split into characters.
                // Each element is formatted recursively and joined inside braces; for example, the
                // numbers 1 and 2 give {1,2}. A two-dimensional array enumerates all its elements,
                // so it is written as one flat list.
                var sb = new StringBuilder();
                sb.Append("{");
                foreach (var value in enumerable)
                {
                    // A length above 1 means something already follows the opening brace, so a
                    // comma is needed.
                    if (sb.Length > 1)
                    {
                        sb.Append(",");
                    }
                    sb.Append(GetResultString(value));
                }
                sb.Append("}");
                return sb.ToString();
            }
            else if (resultValue is Guid)
            {
                resultValue = Convert.ToString(resultValue).Quote("\"");
            }
            return Convert.ToString(resultValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Looks for the first character that is directly followed by the marker. A preceding '-'
        /// becomes '+' and a preceding '+' becomes '-', each dropping the value's own minus, so
        /// "=10-{0}" with -5 becomes "=10+5". Any other preceding character keeps the value as
        /// "-5".
        /// </summary>
        private void InsertNegativeQueryResult(string replacementPattern, string valueString)
        {
            for (var i = 0; i < ReplacementFormula.Length; i++)
            {
                if (IsReplacementIndex(i + 1, replacementPattern))
                {
                    if (ReplacementFormula[i] == '-')
                    {
                        ReplacementFormula[i] = '+';
                        valueString = valueString.Substring(1);
                    }
                    else if (ReplacementFormula[i] == '+')
                    {
                        ReplacementFormula[i] = '-';
                        valueString = valueString.Substring(1);
                    }
                    ReplacementFormula.Remove(i + 1, replacementPattern.Length);
                    ReplacementFormula.Insert(i + 1, valueString);
                    break;
                }
            }
        }

        /// <summary>
        /// Matches the pattern starting at index and returns false if the builder ends before the
        /// whole pattern is seen.
        /// </summary>
        private bool IsReplacementIndex(int index, string replacementPattern)
        {
            for (var i = 0; i < replacementPattern.Length; i++)
            {
                if (ReplacementFormula.Length <= index + i)
                {
                    return false;
                }
                if (ReplacementFormula[index + i] != replacementPattern[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Order-sensitive comparison of the original text, the replacement builder (through
        /// StringBuilder.Equals) and each pair of jet tokens.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var that = (StaticFunctionToken)obj;
            if (this.OriginalFormula != that.OriginalFormula)
            {
                return false;
            }
            if (!this.ReplacementFormula.Equals(that.ReplacementFormula))
            {
                return false;
            }
            if (this.JetFormulas.Count != that.JetFormulas.Count)
            {
                return false;
            }
            for (var i = 0; i < this.JetFormulas.Count; i++)
            {
                if (!this.JetFormulas[i].Equals(that.JetFormulas[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sums the hashes of the parts. The sum ignores jet token order, which stays consistent
        /// with Equals, since equal tokens hold equal lists.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = this.OriginalFormula.GetHashCode() + this.ReplacementFormula.ToString().GetHashCode();
            foreach (var jetFormula in JetFormulas)
            {
                hash += jetFormula.GetHashCode();
            }
            return hash;
        }

        #endregion
    }
}
