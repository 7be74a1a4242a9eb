/*
 * Decides whether a cell formula can be evaluated statically by pulling out its NL and GL calls
 * and rewriting the text so their results can be pasted back in. TryParse walks the tokenizer
 * output and parses each NL or GL call's arguments into a StaticJetFunctionToken. It checks them
 * with the NL or GL validators and replaces the call's text with a numbered placeholder such as
 * {0}. An NF or NP call, a replicated cell or an argument shape it cannot handle makes the whole
 * formula non-static. After queries run, InsertQueryResult formats each result as formula text and
 * substitutes it for its placeholder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Telrirex.Data.Shared;
using Telrirex.Framework;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// tokenizes the function string.  If an unknown jet function or a non jet function is encountered 
    /// then the cell function is treated as a non static jet function.
    /// </summary>
    internal class StaticFunctionToken
    {
        #region Fields
        /// <summary>
        /// Copy of the formula text with each NL or GL call replaced by its placeholder. It is set
        /// only when TryParse succeeds and is then filled in by InsertQueryResult.
        /// </summary>
        private StringBuilder ReplacementFormula { get; set; }

        private Collection<StaticJetFunctionToken> myJetFormulas;

        /// <summary>
        /// Counts InsertQueryResult calls, not distinct indexes, so inserting the same index twice
        /// also counts twice toward NeedsResults.
        /// </summary>
        private int InsertedResultCount { get; set; }
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets the original formula.
        /// </summary>
        public string OriginalFormula { get; } 

        /// <summary>
        /// Gets the nl formulas.
        /// </summary>
        public Collection<StaticJetFunctionToken> JetFormulas { get { return myJetFormulas ?? (myJetFormulas = new Collection<StaticJetFunctionToken>()); } }

        /// <summary>
        /// True while fewer results have been inserted than there are parsed calls. For example,
        /// with two calls it stays true until the second insertion.
        /// </summary>
        public bool NeedsResults
        {
            get { return InsertedResultCount < JetFormulas.Count; }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Private, so instances are built only inside TryParse.
        /// </summary>
        private StaticFunctionToken(string originalFormula)
        {
            OriginalFormula = originalFormula;
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Creates a new instance of the <see cref="StaticFunctionToken"/> class if the passed in formula 
        /// is a valid static formula.  A static formula is one that does not depend on any other 
        /// dynamics functions.  This also means that these don't have to be recalculated once they've been 
        /// run previously.
        /// 
        /// A Static formula does not double NL values
        /// A Static formula does not calculate across companies
        /// A Static formula does not use any timestamped values
        /// A static formula does not use date macros
        /// 
        /// When the <c>token</c> is created all the jet function definitions in the formula string are 
        /// replaced with a positional indicator (eg {0}).  This ensures that when the queries are executed 
        /// their results can be inserted into the correct location.  (This also needs to handle that a function 
        /// can reference multiple nl formulas and each nl formula does not need to be run so it tokenizes reach
        /// <see cref="StaticFunctionToken.JetFormulas"/> one independently so that only the references that are missing 
        /// data are run).
        /// <para>
        ///     A Static Jet formula is defined as:
        ///     =SUM(FILTER(NL("Account","3000", "Col2")), NL("Account","3001", "Col2")) where both NL functions are identified independently and the SUM (non Jet function)
        ///     would require a persisted state to run.
        /// </para><para>
        ///     = NF* will never be a static function and will always have to be calculated in a 
        /// dynamic state.  This is because the NF overrides the passed sheets filter values.
        /// </para>
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static bool TryParse(CellFormula formula, out StaticFunctionToken token)
        {
            if (formula == null)
            {
                throw new ArgumentNullException("formula");
            }

            token = null;

            // Cells that the context reports as replicated are never static, so they are rejected
            // before any parsing.
            if (StaticBatchExecutionContext.Current.IsReplicated(formula.Key))
            {
                return false;
            }

            StringBuilder replacementString = new StringBuilder(formula.Formula);
            int jetFormulaCounter = 0;
            int prevTokenOffset = 0;
            // Created before the loop so parsed calls can be added as they are found. The early
            // false returns below leave token set to a partly filled instance, so only the return
            // value says whether it is usable.
            token = new StaticFunctionToken(formula.Formula);
            for (int propertyIndex = 0; propertyIndex < formula.Tokenizer.Count; ++propertyIndex)
            {
                FunctionToken functionToken = formula.Tokenizer[propertyIndex];

                if (functionToken.Type == FunctionTokenType.Function && functionToken.Subtype == FunctionTokenSubtype.Start)
                {
                    // Names are compared upper-cased, so nl( and NL( are handled alike.
                    string upperName = functionToken.Value.ToUpper();

                    if (upperName == "NF" || upperName == "NP")
                    {
                        //NF is never a "Static" function
                        return false;
                    }

                    if (upperName == "NL" || upperName == "GL")
                    {
                        StaticJetFunctionToken jetFormula = new StaticJetFunctionToken(upperName, jetFormulaCounter);
                        // Tokenizer positions refer to the original text. Subtracting
                        // prevTokenOffset, the amount the buffer has already shrunk, maps them
                        // into replacementString. The fixed 2 matches the two-character names NL
                        // and GL.
                        int functionStart = functionToken.Position - 2 - prevTokenOffset;

                        //increment to start processing the tokens
                        ++propertyIndex;
                        // Consumes argument tokens up to the call's own Stop token.
                        // TryParseArgument moves propertyIndex itself, so on exit the index points
                        // at that Stop. Any nested function other than ARRAY makes
                        // TryParseArgument fail, so such formulas are not static.
                        while (propertyIndex < formula.Tokenizer.Count && (formula.Tokenizer[propertyIndex].Type != FunctionTokenType.Function || formula.Tokenizer[propertyIndex].Subtype != FunctionTokenSubtype.Stop))
                        {
                            //we've determined this is an NL function so process it 
                            //current index will change inside the call if it points to an array token
                            if (!TryParseArgument(formula.Tokenizer, jetFormula, formula.Key.SheetName, ref propertyIndex))
                            {
                                return false;
                            }
                        }

                        // Validation runs only after all arguments are parsed, because the checks
                        // read arguments by position.
                        if (upperName == "NL" && !IsNLValid(jetFormula, formula.Key))
                        {
                            return false;
                        }

                        if (upperName == "GL" && !IsGLValid(jetFormula, formula.Key))
                        {
                            return false;
                        }

                        // Computes the length in buffer coordinates, using the offset from before
                        // this call. Example: a call spanning 20 characters becomes the
                        // 3-character "{0}", so prevTokenOffset grows by 17 and later calls map 17
                        // characters further left.
                        int functionLength = formula.Tokenizer[propertyIndex].Position - prevTokenOffset - functionStart;
                        string replacement = string.Format(CultureInfo.InvariantCulture, "{{{0}}}", jetFormulaCounter);
                        prevTokenOffset += functionLength - replacement.Length;

                        replacementString.Remove(functionStart, functionLength);
                        replacementString.Insert(functionStart, replacement);
                        token.JetFormulas.Add(jetFormula);
                        ++jetFormulaCounter;
                    }
                }
            }

            // A formula with no NL or GL call is not static, and ReplacementFormula is assigned
            // only on success.
            if (token.JetFormulas.Count > 0)
            {
                token.ReplacementFormula = replacementString;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves an argument that refers to a defined name, a single cell or a range through the
        /// current context. Literal and null arguments return false with a null value. It is shared
        /// by the validators here and by StaticJetFunctionToken when that type builds its function.
        /// </summary>
        public static bool TryGetResolvedValue(FunctionArgument argument, CellKey functionCell, out object value)
        {
            if (argument?.StartReference != null)
            {
                if (argument.StartReference.Name != null)
                {
                    return StaticBatchExecutionContext.Current.TryGetNameValue(argument.StartReference.Name, functionCell, out value);
                }

                // A range whose end equals its start is read as a single cell value.
                if (argument.EndReference == null || argument.EndReference.Equals(argument.StartReference))
                {
                    value = StaticBatchExecutionContext.Current.GetCellValue(argument.StartReference.Cell);
                    return true;
                }

                value = StaticBatchExecutionContext.Current.GetCellValues(argument.StartReference.Cell, argument.EndReference.Cell);
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// An NL call stays static only if it has arguments, its operation is a literal First,
        /// Last, Sum or whole number, and a Sum targets at most one company. In addition, the table
        /// must not be an array, and neither the table nor any filter value may start with "||".
        /// </summary>
        private static bool IsNLValid(StaticJetFunctionToken jetFunctionToken, CellKey functionCell)
        {
            if (jetFunctionToken.Arguments.Count == 0)
            {
                return false;
            }

            FunctionArgument opArg = jetFunctionToken.Arguments[(int)NLFunction.Index.Operation];
            string op = null;
            if (opArg != null)
            {
                // An operation read from a cell could change between runs, so any reference here
                // makes the call non-static.
                if (opArg.StartReference != null)
                {
                    return false;
                }

                // Only text or number literals pass. A number leaves op null, so the operation
                // checks below are skipped for it.
                op = opArg.Value as string;
                if (!(opArg.Value is double) && op == null)
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(op))
            {
                bool isSum = JetTags.AreEqual(op, JetOperationType.Operation.Sum.ToString());

                // Accepts First, Last or Sum matched through JetTags.AreEqual, and also
                // whole-number text such as "3".
                if (!JetTags.AreEqual(op, JetOperationType.Operation.First.ToString())
                    && !JetTags.AreEqual(op, JetOperationType.Operation.Last.ToString())
                    && !isSum
                    && !int.TryParse(op, out int _))
                {
                    return false;
                }

                if (isSum && !IsNLCompanyValid(jetFunctionToken, functionCell))
                {
                    return false;
                }
            }

            if (!IsNLTableValid(jetFunctionToken, functionCell))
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
            // A Sum with no company filter passes. With a company filter, it passes only when that
            // filter names a single company the data source knows.
            string dsName = GetNLSpecialFilter(token, new string[] { "DataSource=" }, functionCell);
            string company = GetNLSpecialFilter(token, new string[] { "Company=", "0" }, functionCell);

            //If we don't specify a company identifier, then the formula is not valid
            return string.IsNullOrEmpty(company) || SpecifiesSingleCompany(dsName, company);
        }

        private static string GetNLSpecialFilter(StaticJetFunctionToken token, string[] specialFilters, CellKey functionCell)
        {
            // Filters come in name/value pairs starting at FirstColFilter, with the name at argPos
            // and its value at argPos + 1.
            for (int argPos = (int)NLFunction.Index.FirstColFilter; token.Arguments.Count > argPos; argPos += 2)
            {
                FunctionArgument argument = token.Arguments[argPos];
                if (argument == null)
                {
                    continue;
                }

                string argString = GetValue(argument, functionCell);
                // Names match either exactly or through JetTags.AreEqual. Null arguments, other
                // names, missing values and empty values are skipped, so the first non-empty match
                // wins and null means none was found.
                if (string.IsNullOrEmpty(argString) || !specialFilters.Any(sf => argString == sf || JetTags.AreEqual(argString, sf)))
                {
                    continue;
                }

                if (token.Arguments.Count <= argPos + 1 || token.Arguments[argPos + 1] == null)
                {
                    continue;
                }

                argument = token.Arguments[argPos + 1];
                argString = GetValue(argument, functionCell);

                if (!string.IsNullOrEmpty(argString))
                {
                    return argString;
                }
            }

            return null;
        }

        private static bool IsNLTableValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            if (token.Arguments.Count > (int)NLFunction.Index.Table)
            {
                FunctionArgument tableArgument = token.Arguments[(int)NLFunction.Index.Table];
                if (tableArgument != null)
                { 
                    // A table given as an array, or a table text starting with "||", cannot be
                    // cached statically.
                    if (tableArgument.IsArray)
                    {return false;}

                    string tableArgumentString = GetValue(tableArgument, functionCell);
                    if (tableArgumentString?.StartsWith("||") == true)
                    {return false;}
                }
            }

            return true;
        }

        private static bool AreNLFiltersValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            // Starts at FirstColFilter + 1 so that only filter values, not filter names, are
            // tested.
            for (int argPos = (int)NLFunction.Index.FirstColFilter + 1; token.Arguments.Count > argPos; argPos += 2)
            {
                FunctionArgument argument = token.Arguments[argPos];
                if (argument != null)
                {
                    string argString = GetValue(argument, functionCell);
                    if (!string.IsNullOrEmpty(argString) && argString.StartsWith("||"))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool IsGLValid(StaticJetFunctionToken token, CellKey functionCell)
        {
            if (IsJetBudgetFunction(token, functionCell))
            {
                return false;
            }

            // Null means no recognized data source was given, and the company checks then fall
            // back to the default data source.
            string dataSourceName = GetGLDataSourceName(token, functionCell);

            //This is a sanity check for invalid company specification between NL and GL.

            string companyFilter;
            // A call without a company filter passes. With a filter, the filter must name a single
            // known company.
            return !TryGetGLCompanyFilter(token, dataSourceName, functionCell, out companyFilter) || SpecifiesSingleCompany(dataSourceName, companyFilter);
        }

        private static string GetGLDataSourceName(StaticJetFunctionToken token, CellKey functionCell)
        {
            // Argument positions 12 and 22 are checked in that order. A value counts only if it
            // exactly matches, case-sensitively, a configured data source name.
            if (token.Arguments.Count > 12)
            {
                FunctionArgument argument = token.Arguments[12];
                if (argument != null)
                {
                    string argString = GetValue(argument, functionCell);
                    if (!string.IsNullOrEmpty(argString) && JetDataSourceSettings.DataSources.Any(ds => ds.Name == argString))
                    {
                        return argString;
                    }
                }
            }

            if (token.Arguments.Count > 22)
            {
                FunctionArgument argument = token.Arguments[22];
                if (argument != null)
                {
                    string argString = GetValue(argument, functionCell);
                    if (!string.IsNullOrEmpty(argString) && JetDataSourceSettings.DataSources.Any(ds => ds.Name == argString))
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
            // A null data source name falls back to the default data source.
            DataSourceInfo dataSource = JetDataSourceSettings.DataSources[dataSourceName ?? JetDataSourceSettings.DataSources.Default.Name];
            // The company filter is read from argument 11 when IsNavDataSource or
            // IsBusinessCentralDataSource is set, and from argument 21 otherwise.
            int companyFilterIndex = dataSource.IsNavDataSource || dataSource.IsBusinessCentralDataSource
                ? 11
                : 21;
            if (token.Arguments.Count > companyFilterIndex)
            {
                FunctionArgument argument = token.Arguments[companyFilterIndex];
                if (argument != null)
                {
                    string argString = GetValue(argument, functionCell);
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
                IJetDataSource dataSource = DataSourceManager.Instance.OpenDataSource(dataSourceName ?? JetDataSourceSettings.DataSources.Default.Name);
                // A leading "@@" is stripped before the lookup, so "@@X" is checked as "X".
                if (companyFilter.StartsWith("@@"))
                {
                    companyFilter = companyFilter.Substring(2, companyFilter.Length - 2);
                }

                // Only a filter found as an entry in the data source's GetCompanies result passes.
                return dataSource.GetCompanies().Contains(companyFilter);
            }
            catch (Exception ex)
            {
                // Any failure, such as the data source not opening, is logged and makes the
                // formula non-static instead of propagating.
                JetLogger.Instance.Log(ex);
                return false;
            }
        }

        private static bool IsJetBudgetFunction(StaticJetFunctionToken token, CellKey functionCell)
        {
            if (token.Arguments.Count > 0)
            {
                FunctionArgument arg0 = token.Arguments[0];
                if (arg0 != null)
                {
                    string argString = GetValue(arg0, functionCell);
                    // The first argument is tested with JetTags.AreEqual against "{0}Budget" and
                    // "Jet". A match marks a budget call, which IsGLValid never treats as static.
                    if (argString != null && JetTags.AreEqual(argString, "{0}Budget", "Jet"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static string GetValue(FunctionArgument argument, CellKey functionCell)
        {
            object ret;
            // References resolve through TryGetResolvedValue; otherwise only text literals are
            // returned. A number literal therefore yields null and is treated by the validators
            // like an empty argument.
            if (TryGetResolvedValue(argument, functionCell, out ret))
            {
                return ret?.ToString();
            }

            return argument.Value as string;
        }

        /// <summary>
        /// Parses one argument starting at tokenIndex and leaves tokenIndex on the next argument's
        /// first token or on the call's Stop. Example for NL("a",,"b"): "a" is added and its
        /// separator consumed, the second separator adds null, then "b" is added and the index
        /// stays on Stop. The resulting arguments are "a", null, "b".
        /// </summary>
        private static bool TryParseArgument(FunctionTokenizer tokenizer, StaticJetFunctionToken jetFunctionToken, string sheetName, ref int tokenIndex)
        {
            FunctionToken functionToken = tokenizer[tokenIndex];

            if (functionToken.Type == FunctionTokenType.Operand)
            {
                FunctionArgument argument;
                // A Range operand is tried as a reference first. If that fails, the literal check
                // below rejects it, because Range is not a literal subtype.
                if (functionToken.Subtype == FunctionTokenSubtype.Range && TryParseRangeToken(functionToken, sheetName, tokenIndex, out argument))
                {
                    jetFunctionToken.Arguments.Add(argument);
                }
                else if (functionToken.Subtype == FunctionTokenSubtype.Text && functionToken.Value == "@@")
                {
                    if (!TryParseSpecialCharacterEscapeToken(jetFunctionToken, tokenizer, sheetName, ref tokenIndex))
                    {
                        return false;
                    }
                }
                else if (TryParseLiteral(functionToken, out object value))
                {
                    jetFunctionToken.Arguments.Add(new FunctionArgument(value));
                }
                else
                {
                    return false;
                }
            }
            else if (functionToken.Type == FunctionTokenType.Argument && functionToken.Subtype == FunctionTokenSubtype.Nil)
            {
                //its a nil funciton argument => meaning ",,".
                jetFunctionToken.Arguments.Add(null);
                // Steps back so the shared advance below lands on this same separator and consumes
                // it, which adds exactly one null per empty slot.
                tokenIndex--;
            }
            else if (functionToken.Type == FunctionTokenType.Function && functionToken.Subtype == FunctionTokenSubtype.Start && functionToken.Value == "ARRAY")
            {
                // ARRAY is the only nested function accepted here, and the whole parsed array
                // becomes one argument value.
                if (!TryParseArray(tokenizer, ref tokenIndex, out Array array))
                {
                    return false;
                }
                jetFunctionToken.Arguments.Add(new FunctionArgument(array));
            }
            else
            {
                return false;
            }

            // Moves past the argument's last token. A following separator is consumed, while a
            // Stop stays current so the caller's loop ends on it.
            functionToken = tokenizer[++tokenIndex];

            //a valid function can have an argument separator or it can just Stop.
            if (functionToken.Type == FunctionTokenType.Argument && functionToken.Subtype == FunctionTokenSubtype.Nil)
            {
                ++tokenIndex;
            }
            else if (functionToken.Type != FunctionTokenType.Function && functionToken.Subtype != FunctionTokenSubtype.Stop)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Enters on the ARRAY start token and reads ARRAYROW rows until the ARRAY Stop. It leaves
        /// tokenIndex on that Stop, which TryParseArgument then steps past.
        /// </summary>
        private static bool TryParseArray(FunctionTokenizer tokenizer, ref int tokenIndex, out Array array)
        {
            array = new object[0];
            List<object> values = new List<object>();
            FunctionToken functionToken = tokenizer[++tokenIndex];
            // Holds the length of the last row read, which ConvertValuesToArray uses as the column
            // count.
            int? rowLength = null;
            while (functionToken.Type == FunctionTokenType.Function &&
                functionToken.Subtype == FunctionTokenSubtype.Start && functionToken.Value == "ARRAYROW")
            {
                if (!TryParseArrayRow(tokenizer, values, ref tokenIndex, out rowLength))
                {
                    return false;
                }

                functionToken = tokenizer[tokenIndex];
            }

            if (functionToken.Type != FunctionTokenType.Function && functionToken.Subtype != FunctionTokenSubtype.Stop)
            {
                return false;
            }

            array = ConvertValuesToArray(values, rowLength);
            return true;
        }

        private static Array ConvertValuesToArray(List<object> values, int? rowLength)
        {
            if (values.Count > 0 && rowLength.HasValue && rowLength.Value > 0)
            {
                // Uses integer division. With five values and a last row of length 2, rowCount is
                // 2 and only the first four values are copied.
                int rowCount = values.Count / rowLength.Value;
                // Example: {1,2;3,4} gives values 1,2,3,4 with rowLength 2, which becomes a 2×2
                // object[,]. A single row {1,2,3} gives rowCount 1 and stays a one-dimensional
                // object[3].
                if (rowCount > 1)
                {
                    object[,] arr = new object[rowCount, rowLength.Value];
                    for (int row = 0; row < rowCount; row++)
                    {
                        for (int col = 0; col < rowLength.Value; col++)
                        {
                            arr[row, col] = values[row * rowLength.Value + col];
                        }
                    }
                    return arr;
                }
                return values.ToArray();
            }

            // No values, or no positive row length, yields an empty one-dimensional array.
            return new object[0];
        }

        private static bool TryParseArrayRow(FunctionTokenizer tokenizer, List<object> values, ref int tokenIndex, out int? rowLength)
        {
            // Reads literal operands up to the row's Stop and skips separators between items.
            // References and nested functions in a row make it fail.
            rowLength = 0;
            FunctionToken token = tokenizer[++tokenIndex];
            while (token.Type != FunctionTokenType.Function || token.Subtype != FunctionTokenSubtype.Stop)
            {
                if (token.Type != FunctionTokenType.Operand || !TryParseLiteral(token, out object value))
                {
                    return false;
                }

                values.Add(value);
                rowLength++;

                if (tokenIndex >= tokenizer.Count)
                {
                    return false;
                }

                token = tokenizer[++tokenIndex];

                if (token.Type == FunctionTokenType.Argument && token.Subtype == FunctionTokenSubtype.Nil)
                {
                    token = tokenizer[++tokenIndex];
                }
            }

            // Steps past the row's Stop, then over a separator if another row follows.
            token = tokenizer[++tokenIndex];
            if (token.Type == FunctionTokenType.Argument && token.Subtype == FunctionTokenSubtype.Nil)
            {
                tokenIndex++;
            }

            return true;
        }

        /// <summary>
        /// Only text, number and logical literals are accepted. double.TryParse here uses the
        /// invariant culture; bool.TryParse accepts "TRUE" and "FALSE" in any case.
        /// </summary>
        private static bool TryParseLiteral(FunctionToken token, out object value)
        {
            value = null;
            if (token.Subtype == FunctionTokenSubtype.Text)
            {
                value = token.Value;
            }
            else if (token.Subtype == FunctionTokenSubtype.Number && double.TryParse(token.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double parsedDouble))
            {
                value = parsedDouble;
            }
            else if (token.Subtype == FunctionTokenSubtype.Logical && bool.TryParse(token.Value, out bool parsedBool))
            {
                value = parsedBool;
            }
            else
            {
                return false;
            }

            return true;
        }

        private static bool TryParseRangeToken(FunctionToken token, string functionSheetName, int tokenIndex, out FunctionArgument argument)
        {
            // Sheet-qualified references keep their sheet, and unqualified ones use the function's
            // own sheet.
            if (ExcelReference.ParseString(token.Value, out var quotedSheetName, out Location location, out var addressMode))
            {
                string sheetName = quotedSheetName;
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheetName = functionSheetName;
                }

                // CellKey.Create takes the row from Y and the column from X of the parsed
                // location.
                ArgumentReference startRef = new ArgumentReference(CellKey.Create(sheetName, location.Start.Y, location.Start.X));
                ArgumentReference endRef = null;
                // A single-cell reference leaves endRef null, which TryGetResolvedValue reads as a
                // single value.
                if (location.End != location.Start)
                {
                    endRef = new ArgumentReference(CellKey.Create(sheetName, location.End.Y, location.End.X));
                }

                argument = new FunctionArgument(startRef, endRef);
                return true;
            }

            // Text that is not a cell reference is taken as a defined name anchored at row 1,
            // column 1 of the function's sheet. It parses only if the context knows that name.
            argument = new FunctionArgument(new ArgumentReference(token.Value, CellKey.Create(functionSheetName, 1, 1)), null);
            return StaticBatchExecutionContext.Current.NameExists(token.Value, functionSheetName);
        }

        private static bool TryParseSpecialCharacterEscapeToken(StaticJetFunctionToken jetFunctionToken, FunctionTokenizer tokenizer, string functionSheetName, ref int tokenIndex)
        {
            // For "@@" followed by the range-token marker, the Range operand after it is parsed
            // and flagged AreSpecialCharactersEscaped, and tokenIndex ends on that operand.
            // StaticJetFunctionToken.GetArgumentValue later puts "@@" before the resolved value's
            // text.
            FunctionToken nextToken = tokenizer[tokenIndex + 1];
            if (nextToken.Type == FunctionTokenType.RangeToken && nextToken.Subtype == FunctionTokenSubtype.RangeToken)
            {
                nextToken = tokenizer[++tokenIndex + 1];
                FunctionArgument argument;
                if (nextToken.Type == FunctionTokenType.Operand &&
                    nextToken.Subtype == FunctionTokenSubtype.Range &&
                    TryParseRangeToken(nextToken, functionSheetName, tokenIndex, out argument))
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
            else if (nextToken.Type == FunctionTokenType.Argument && nextToken.Subtype == FunctionTokenSubtype.Nil ||
                nextToken.Type == FunctionTokenType.Function && nextToken.Subtype == FunctionTokenSubtype.Stop)
            {
                // A bare "@@" followed by a separator or Stop is kept as the literal text "@@".
                jetFunctionToken.Arguments.Add(new FunctionArgument("@@"));
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the function with position id's in the replacement string with the query results.  
        /// This is the reason the JetFormulas need to be run in ordinal order.
        /// </summary>
        /// <param name="value">The value.</param>
        public void InsertQueryResult(object value, int index)
        {
            // Builds "{n}", for example "{2}" for index 2, which is the same placeholder TryParse
            // wrote.
            string replacementPattern = string.Format(CultureInfo.InvariantCulture, "{{{0}}}", index);
            string valueString = GetResultString(value);

            // Negative results go through InsertNegativeQueryResult so a sign directly before the
            // placeholder can be merged. Other results replace every occurrence of the
            // placeholder.
            if (valueString.StartsWith("-"))
            {
                InsertNegativeQueryResult(replacementPattern, valueString);
            }
            else
            {
                ReplacementFormula.Replace(replacementPattern, valueString);
            }

            // Incremented even when the placeholder was not found in the buffer.
            InsertedResultCount++;
        }

        /// <summary>
        /// Meaningful only after a successful TryParse, since ReplacementFormula is unset before
        /// that.
        /// </summary>
        public string GetResultFormula()
        {
            return ReplacementFormula.ToString();
        }

        private string GetResultString(object resultValue)
        {
            // Null becomes a quoted empty string, which the final Convert.ToString returns
            // unchanged.
            if (resultValue == null)
            {
                resultValue = string.Empty.Quote();
            }
            else
            {
                switch (resultValue)
                {
                    case string str:
                        // The "#VALUE!" string is left unquoted so the formula text carries the
                        // error itself rather than a string; other strings are quoted.
                        if (str == "#VALUE!")
                        {
                            return str;
                        }
                        else
                        {
                            return str.Quote();
                        }
                    case DateTime date:
                        return DateUtility.DateTimeToString(date).Quote();
                    // This branch is checked after string, so strings never reach it. Other
                    // sequences become "{a,b}" with each element formatted recursively, so 1 and 2
                    // give {1,2}.
                    case System.Collections.IEnumerable array:
                        StringBuilder buffer = new StringBuilder();
                        buffer.Append("{");
                        foreach (object element in array)
                        {
                            if (buffer.Length > 1)
                            {
                                buffer.Append(",");
                            }
                            buffer.Append(GetResultString(element));
                        }
                        buffer.Append("}");
                        return buffer.ToString();
                    case Guid guid:
                        return Convert.ToString(resultValue).Quote();
                    case Exception e:
                        return "#VALUE!";
                    default:
                        break;
                }
            }

            // Remaining values such as doubles use the invariant culture, so 1234.5 becomes
            // "1234.5" whatever the user's locale.
            return Convert.ToString(resultValue, CultureInfo.InvariantCulture);
        }

        private void InsertNegativeQueryResult(string replacementPattern, string valueString)
        {
            // Only the first occurrence of the placeholder is replaced. The search starts after
            // buffer position 0, because the character before the match is inspected.
            for (int charIndex = 0; charIndex < ReplacementFormula.Length; charIndex++)
            {
                if (IsReplacementIndex(charIndex + 1, replacementPattern))
                {
                    //shift number left indicates a minus sign.  If the index has 
                    //a minus sign to the left then we remove it otherwise 
                    //we insert a minus sign.
                    if (ReplacementFormula[charIndex] == '-')
                    {
                        // Example: "=A1-{0}" with -5 becomes "=A1+5", and "=A1+{0}" becomes
                        // "=A1-5". "=2*{0}" keeps the value's sign and becomes "=2*-5".
                        ReplacementFormula[charIndex] = '+';
                        valueString = valueString.Substring(1);
                    }
                    else if (ReplacementFormula[charIndex] == '+')
                    {
                        ReplacementFormula[charIndex] = '-';
                        valueString = valueString.Substring(1);
                    }

                    ReplacementFormula.Remove(charIndex + 1, replacementPattern.Length);
                    ReplacementFormula.Insert(charIndex + 1, valueString);
                    break;
                }
            }
        }

        /// <summary>
        /// True when the pattern appears exactly at index. Running past the end of the buffer
        /// counts as no match.
        /// </summary>
        private bool IsReplacementIndex(int index, string replacementPattern)
        {
            for (int i = 0; i < replacementPattern.Length; i++)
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
        #endregion Methods

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Compares the original text, the current replacement text and the parsed calls in
            // order. Because ReplacementFormula changes as results are inserted, equality and the
            // hash below change with it.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            StaticFunctionToken otherToken = (StaticFunctionToken)obj;
            if (OriginalFormula != otherToken.OriginalFormula)
            {
                return false;
            }

            if (!ReplacementFormula.Equals(otherToken.ReplacementFormula))
            {
                return false;
            }

            if (JetFormulas.Count != otherToken.JetFormulas.Count)
            {
                return false;
            }

            for (int i = 0; i < JetFormulas.Count; i++)
            {
                if (!JetFormulas[i].Equals(otherToken.JetFormulas[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Summing makes the hash ignore the order of JetFormulas, while Equals compares them
            // in order, so equal tokens still hash alike.
            int result = OriginalFormula.GetHashCode() + ReplacementFormula.ToString().GetHashCode();
            foreach (StaticJetFunctionToken nlToken in JetFormulas)
            {
                result += nlToken.GetHashCode();
            }

            return result;
        }
    }
}
