/*
 * Converts formulas between a localised Excel form and the invariant form. Construction loads
 * international function data from an embedded resource and builds from it the localised
 * function-name and structured-reference lookups for the given language code. Convert returns text
 * unchanged when it carries a local tag or when conversion is off; otherwise it tokenizes with the
 * configured literals and name lookup and rebuilds the formula through GetFormula.
 * TryConvertNpFormulaToInvariant runs Convert first, then rewrites structured table references to
 * invariant specifiers and adds FunctionPrefix to the names listed in PrefixedFunctions.
 */
using GartaDex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using StringResources = GartaDex.Resources.StringResources;

namespace Telrirex.Functions
{
    internal class FunctionConverter
    {
        public const string FunctionPrefix = "_xlfn.";
        public const string ExcelOnlineFunctionPrefix = "_xldudf_";

        /// <summary>
        /// Matched case-insensitively against function-start tokens in
        /// TryConvertNpFormulaToInvariant.
        /// </summary>
        private static readonly string[] PrefixedFunctions =
        {
            "ACOT", "ACOTH", "AGGREGATE", "ARABIC", "BASE", "BETA.DIST", "BETA.INV", "BINOM.DIST",
            "BINOM.DIST.RANGE", "BINOM.INV", "BITAND", "BITLSHIFT", "BITOR", "BITRSHIFT", "BITXOR",
            "CEILING.MATH", "CEILING.PRECISE", "CHISQ.DIST", "CHISQ.DIST.RT", "CHISQ.INV", "CHISQ.INV.RT",
            "CHISQ.TEST", "COMBINA", "CONCAT", "CONFIDENCE.NORM", "CONFIDENCE.T", "COT", "COTH", "COVARIANCE.P",
            "COVARIANCE.S", "CSC", "CSCH", "DAYS", "DECIMAL", "ECMA.CEILING", "ERF.PRECISE", "ERFC.PRECISE",
            "EXPON.DIST", "F.DIST", "F.DIST.RT", "F.INV", "F.INV.RT", "F.TEST", "FILTERXML", "FLOOR.MATH",
            "FLOOR.PRECISE", "FORECAST.ETS", "FORECAST.ETS.CONFINT", "FORECAST.ETS.SEASONALITY", "FORECAST.ETS.STAT",
            "FORECAST.LINEAR", "FORMULATEXT", "GAMMA", "GAMMA.DIST", "GAMMA.INV", "GAMMALN.PRECISE", "GAUSS",
            "HYPGEOM.DIST", "IFNA", "IFS", "IMCOSH", "IMCOT", "IMCSC", "IMCSCH", "IMSEC", "IMSECH", "IMSINH",
            "IMTAN", "ISFORMULA", "ISO.CEILING", "ISOWEEKNUM", "LOGNORM.DIST", "LOGNORM.INV", "MAXIFS",
            "MINIFS", "MODE.MULT", "MODE.SNGL", "MUNIT", "NEGBINOM.DIST", "NETWORKDAYS.INTL", "NORM.DIST",
            "NORM.INV", "NORM.S.DIST", "NORM.S.INV", "NUMBERVALUE", "PDURATION", "PERCENTILE.EXC",
            "PERCENTILE.INC", "PERCENTRANK.EXC", "PERCENTRANK.INC", "PERMUTATIONA", "PHI", "POISSON.DIST",
            "QUARTILE.EXC", "QUARTILE.INC", "QUERYSTRING", "RANK.AVG", "RANK.EQ", "RRI", "SEC", "SECH",
            "SHEET", "SHEETS", "SKEW.P", "STDEV.P", "STDEV.S", "SWITCH", "T.DIST", "T.DIST.2T", "T.DIST.RT",
            "T.INV", "T.INV.2T", "T.TEST", "TEXTJOIN", "UNICHAR", "UNICODE", "VAR.P", "VAR.S", "WEBSERVICE",
            "WEIBULL.DIST", "WORKDAY.INTL", "XOR", "Z.TEST"
        };

        /// <summary>
        /// Filled on first use by TrueValue and FalseValue.
        /// </summary>
        private string? myTrueValue;
        private string? myFalseValue;

        // ReSharper disable once InconsistentNaming
        public FunctionLiterals Literals { get; set; }

        public Queue<FunctionLiterals?> ParsingFallbackLiterals
        {
            get { return InternationalExcelFunctionInfo.GetParsingFallbackLiterals(); }
        }

        private bool ShouldConvert { get; }

        private LargeDictionary<string, string> FunctionNameLookupDictionary { get; }

        private Dictionary<string, string> StructuredReferenceLookupDictionary { get; }

        private InternationalExcelFunctionInfo InternationalExcelFunctionInfo { get; }

        /// <summary>
        /// When ShouldConvert is false this stays "TRUE"; otherwise it becomes the lookup key whose
        /// value matches TRUE.
        /// </summary>
        private string? TrueValue => myTrueValue = myTrueValue ?? LoadBooleanValue("TRUE");

        private string? FalseValue => myFalseValue = myFalseValue ?? LoadBooleanValue("FALSE");

        public FunctionConverter(bool shouldConvert, FunctionLiterals literals, int? functionLanguageCode)
        {
            ShouldConvert = shouldConvert;
            Literals = literals;

            // Loading must come first, because both lookups are read from the loaded data.
            InternationalExcelFunctionInfo = LoadInternationalExcelFunctionInfo();
            FunctionNameLookupDictionary = InternationalExcelFunctionInfo.GetFunctionNames(functionLanguageCode);
            StructuredReferenceLookupDictionary = InternationalExcelFunctionInfo.GetStructuredReferenceSpecifiers(functionLanguageCode);
        }

        /// <summary>
        /// Get an Excel formula from a list of tokens
        /// </summary>
        /// <param name="tokens">List of tokens</param>
        /// <param name="quoteText">Flag indicating whether to quote text</param>
        /// <returns>Excel formula</returns>
        public static string GetFormula(IEnumerable<FunctionToken>? tokens, bool quoteText)
        {
            if (tokens == null)
            {
                throw new ArgumentNullException(nameof(tokens));
            }

            var formula = new StringBuilder("=");

            // The enumerator yields text pieces that are appended after the leading "=", and
            // quoteText is passed straight through.
            foreach (string token in FunctionEnumerator.Enumerate(tokens, quoteText))
            {
                formula.Append(token);
            }

            return formula.ToString();
        }

        /// <summary>
        /// Convert a function to its normalized form
        /// </summary>
        /// <param name="function">Function</param>
        /// <returns>Normalized function</returns>
        /// <remarks>
        /// If the passed function contains a local Telrirex Reports function, it will be fully quoted (i.e. not
        ///    including any broken up references). So there is no reason to pass a function that contains a local
        ///    function to this method
        /// </remarks>
        public string Convert(string function)
        {
            if (string.IsNullOrEmpty(function))
            {
                return string.Empty;
            }

            // RemoveLocalTag takes the text by ref and may change it; when it returns true, that
            // possibly modified text is returned without tokenizing.
            if (TelrirexFunction.RemoveLocalTag(ref function) || !ShouldConvert)
            {
                return function;
            }

            // Normalises the text so that "SUM(A1)" and "=SUM(A1)" are tokenized as the same
            // input.
            if (!function.StartsWith("="))
            {
                function = "=" + function;
            }

            try
            {
                var tokens = new FunctionTokenizer(
                    function,
                    Literals,
                    new FunctionLiterals(),
                    true, 
                    true,
                    TrueValue!,
                    FalseValue!,
                    FunctionNameLookupDictionary);

                return GetFormula(tokens, false);
            }
            catch (ArgumentException ex)
            {
                // The function cannot be tokenized
                TelrirexLogger.Instance.Log(ex);
                // Only ArgumentException from tokenizing is translated; it is logged and then
                // wrapped with the offending formula text.
                throw new BelroTiaException(string.Format(StringResources.InvalidExcelFormulaMessage, function), ex);
            }
        }

        public bool TryConvertNpFormulaToInvariant(string formula, string? tableName, out string convertedFormula)
        {
            // Preset to the caller's input, so a false return hands back the unchanged formula. An
            // exception thrown by Convert is not caught here.
            convertedFormula = formula;

            formula = Convert(formula);
            var tokens = new FunctionTokenizer(
                formula,
                Literals,
                new FunctionLiterals(),
                true,
                false,
                TrueValue!,
                FalseValue!,
                FunctionNameLookupDictionary);

            foreach (var token in tokens)
            {
                // The pattern matches any value that ends in "]" (the leading "[" sits inside a
                // character class that already admits any character), so both "[Col]" and
                // "Table1[Col]" are treated as structured references.
                if (token.Type == FunctionTokenType.Operand && token.Subtype == FunctionTokenSubtype.Range &&
                    Regex.IsMatch(token.Value, @"^[[\s\S]*\]$"))
                {
                    if (TryConvertStructuredReferenceToInvariant(token.Value, tableName, out var convertedToken))
                    {
                        token.Value = convertedToken;
                    }
                    else
                    {
                        // One reference that cannot be converted aborts the whole conversion.
                        return false;
                    }
                }

                if (token.Type == FunctionTokenType.Function &&
                    token.Subtype == FunctionTokenSubtype.Start &&
                    PrefixedFunctions.Contains(token.Value, StringComparer.InvariantCultureIgnoreCase))
                {
                    // Example: a start token "stdev.s" matches the list case-insensitively and
                    // becomes "_xlfn.stdev.s".
                    token.Value = FunctionPrefix + token.Value;
                }
            }

            // The formula is rebuilt from the tokens as modified in place by the loop above.
            convertedFormula = GetFormula(tokens, false);
            return true;
        }

        private InternationalExcelFunctionInfo LoadInternationalExcelFunctionInfo()
        {
            // The stream is disposed as soon as Load returns, so Load must read everything it
            // needs from it before returning.
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Telrirex.Functions.Resources.InternationalExcelInfo.txt")!)
            {
                return InternationalExcelFunctionInfo.Load(s);
            }
        }

        private string? LoadBooleanValue(string invariantValue)
        {
            if (!ShouldConvert)
            {
                return invariantValue;
            }

            // Searches the values for the invariant word and returns the matching key as the
            // localised text. When nothing matches, the default pair has a null Key and the
            // invariant word is used instead.
            return FunctionNameLookupDictionary.FirstOrDefault(fn => fn.Value.IsEquivalentTo(invariantValue)).Key ??
                   invariantValue;
        }

        private bool TryConvertStructuredReferenceToInvariant(string? formula, string? tablename, out string convertedFormula)
        {
            convertedFormula = formula!;

            // This has to go first - it can be either Column, @, Separator and the rest of the Reference OR @ by itself
            formula = Regex.Replace(formula!, @"\[(\s)?@(\s)?\[", "[[#THIS ROW],[");
            // Example: "[@]" becomes "[#THIS ROW]".
            formula = Regex.Replace(formula, @"\[(\s)?@(\s)?\]", "[#THIS ROW]");
            // Example: "[@Col]" becomes "[[#THIS ROW],Col]". Running this form before the two
            // above would break "[@[Col]]" and "[@]", because it also matches their prefixes.
            formula = Regex.Replace(formula, @"\[(\s)?@", "[[#THIS ROW],");

            // A "]" followed by the local list separator is rewritten to "],", unless an
            // apostrophe escapes the bracket. With ";" as the separator, "[#Data];[Col]" becomes
            // "[#Data],[Col]".
            formula = Regex.Replace(formula, $@"(?<!')\](\s)*?{Literals.ListSeparatorLocal}", "],");

            var result = new StringBuilder();

            // A reference that starts with "[" carries no table name, so the given name is placed
            // in front: "[Col]" with "Sales" becomes "Sales[Col]".
            var refersToTable = formula!.StartsWith("[");

            if (refersToTable)
            {
                result.Append(tablename);
            }

            var referenceTokens = new List<string>();

            // Look up each # specifier token
            //      Also keep track of the specifier tokens in the reference because we need them to calculate the range of the reference
            for (int i = 0; i < formula.Length; i++)
            {
                // A "#" that follows an apostrophe is copied literally. The Length check means a
                // "#" can start a specifier only after something has already been written to
                // result.
                if (result.Length > 0 && result[result.Length - 1] != '\'' && formula[i] == '#')
                {
                    var builder = new StringBuilder();
                    // Collects text from "#" up to, but not including, the next "]". The loop
                    // leaves i on that "]", and the outer increment then skips it, which is why
                    // "]" is appended explicitly further down.
                    for (; i < formula.Length - 1 && formula[i] != ']'; i++)
                    {
                        builder.Append(formula[i]);
                    }

                    var token = builder.ToString();
                    // Invariant specifiers are kept as written, localised ones are mapped to their
                    // invariant form, and anything else fails the conversion.
                    if (InternationalExcelFunctionInfo.ExcelStructuredReferenceSpecifierValues.Contains(token, StringComparer.OrdinalIgnoreCase))
                    {
                        // #Totals, throw it on and keep going
                        referenceTokens.Add(token);
                        result.Append(token);
                    }
                    else if (StructuredReferenceLookupDictionary.TryGetValue(token, out var specifier))
                    {
                        // Found a match in International Excel Info
                        referenceTokens.Add(specifier);
                        // Only the text written out is uppercased. The later Contains checks
                        // ignore case, so the stored specifier can keep its original casing.
                        result.Append(specifier.ToUpper());
                    }
                    else
                    {
                        return false;
                    }

                    result.Append(']');
                }
                else
                {
                    result.Append(formula[i]);
                }
            }

            // Assigned before the count checks, so the rewritten text is in the out value even
            // when the checks below return false.
            convertedFormula = result.ToString();

            // More than two specifiers in one reference are not supported
            if (referenceTokens.Count > 2)
            {
                // Three or more specifiers fail here. For exactly two, the check below accepts
                // only #Data paired with #Headers or #Totals: "[[#Data],[#Totals],[Col]]" passes,
                // "[[#Headers],[#Totals]]" fails, and zero or one specifier always passes.
                return false;
            }
            
            // #Data has a wild range and needs two tokens to define the range
            return referenceTokens.Count != 2 || (
                referenceTokens.Contains("#data", StringComparer.OrdinalIgnoreCase) &&
                (referenceTokens.Contains("#headers", StringComparer.OrdinalIgnoreCase) || referenceTokens.Contains("#totals", StringComparer.OrdinalIgnoreCase))
            );
        }
    }
}
