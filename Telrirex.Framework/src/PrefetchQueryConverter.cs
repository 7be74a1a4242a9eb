/*
 * Decides whether a data function in a row-replicated cell can be served from prefetched queries.
 * The constructor copies each sheet's row replicator spans; only functions in those rows are
 * considered. The cell's formula is tokenized, and every call with the same name is checked so
 * that its literal arguments match the evaluated function's arguments. Arguments built from
 * relative references are then replaced with fixed placeholder values, or the call is rejected
 * when that position may not vary. A new function object is built for each accepted call, and the
 * QueryInfo of those objects becomes the cacheable queries.
 */
using Telrirex.Data.Shared;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Replication;
using Telrirex.Functions;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Framework
{
    internal class PrefetchQueryConverter 
    {
        /// <summary>
        /// Maps each sheet name to (first row, row count) pairs, one per row replicator.
        /// </summary>
        Dictionary<string, List<Tuple<int, int>>> ReplicatorRegions { get; }

        IJetNamedRangeCollection NamedRanges { get; }

        public PrefetchQueryConverter(Dictionary<string, List<RowReplicator>> replicators, IJetNamedRangeCollection namedRanges)
        {
            NamedRanges = namedRanges;
            ReplicatorRegions = new Dictionary<string, List<Tuple<int, int>>>();
            foreach (var kvp in replicators)
            {
                var rows = new List<Tuple<int, int>>();
                foreach (var repl in kvp.Value)
                {
                    rows.Add(new Tuple<int, int>(repl.Cell.Row, repl.Info.Region));
                }
                ReplicatorRegions.Add(kvp.Key, rows);
            }
        }

        public bool TryConvert(JetFunction function, JetRange functionCell, out IQuery[] cacheableQueries)
        {
            // Starting with an empty array means a false result still yields a non-null output.
            cacheableQueries = Array.Empty<IQuery>();

            if (function.FunctionType == FunctionTypes.DataQuery
                || function.FunctionType == FunctionTypes.Experimental
                || function.FunctionType == FunctionTypes.DataVerity)
            {
                // Only these four function classes are converted; any other type falls through to
                // false.
                if (function is NLFunction || function is NavGLFunction || function is GpGLFunction || function is NFFunction)
                {
                    if (IsCellInReplicatedRegion(functionCell))
                    {
                        if (TryConvert(function, functionCell, out List<JetFunction> functions))
                        {
                            var queries = functions.Select(f => f.QueryInfo).ToArray();
                            cacheableQueries = queries;
                        }
                    }
                }
            }

            // A formula with no matching calls produces an empty list, so this also returns false.
            return cacheableQueries.Length > 0;
        }

        bool IsCellInReplicatedRegion(JetRange functionCell)
        {
            using (var sheet = functionCell.Parent)
            {
                // The dictionary indexer throws KeyNotFoundException when the sheet had no entry
                // in the constructor's input.
                foreach (var tuple in ReplicatorRegions[sheet.Name])
                {
                    // The span is half-open: start row 10 with region 3 covers rows 10, 11 and 12.
                    if (functionCell.Row >= tuple.Item1 && functionCell.Row < tuple.Item1 + tuple.Item2)
                        return true;
                }
            }

            return false;
        }

        bool TryConvert(JetFunction function, JetRange functionCell, out List<JetFunction> cacheableFunctions)
        {
            cacheableFunctions = new List<JetFunction>();
            // Any exception while tokenizing or parsing, including an argument index past the end
            // of the argument array, turns into a false result.
            try
            {
                var tokenizer = FunctionTokenizer.GetTokenizer(functionCell.FormulaString);
                var candidateFunctionStartIndexes = GetCandidateFunctionStartIndexes(tokenizer, function.Name);

                ParseFunctions(tokenizer, candidateFunctionStartIndexes, function, out cacheableFunctions);
                foreach (var cacheableFunction in cacheableFunctions)
                {
                    // Every parsed call must share the evaluated function's data source and
                    // company, otherwise the whole conversion is rejected.
                    if (!cacheableFunction.DataSourceName.IsEquivalentTo(function.DataSourceName))
                    {
                        return false;
                    }
                    if (!cacheableFunction.CompanyName.IsEquivalentTo(function.CompanyName))
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        List<int> GetCandidateFunctionStartIndexes(FunctionTokenizer tokenizer, string functionName)
        {
            var result = new List<int>();
            for (int i = 0; i < tokenizer.Count; i++)
            {
                FunctionToken token = tokenizer[i];
                // Only function start tokens whose name matches are collected, so calls to other
                // functions in the formula are ignored.
                if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start && token.Value.IsEquivalentTo(functionName))
                {
                    result.Add(i);
                }
            }

            return result;
        }

        void ParseFunctions(FunctionTokenizer tokenizer, List<int> candidateFunctionStartIndexes, JetFunction function, out List<JetFunction> cacheableFunctions)
        {
            cacheableFunctions = new List<JetFunction>();
            // Build a list of possible parse arguments for NL functions with relative references
            foreach (int startIndex in candidateFunctionStartIndexes)
            {
                // The arguments are fetched for each candidate because TryParseFunction writes
                // placeholder values into the array it receives.
                var arguments = function.GetArgs();

                if (TryParseFunction(tokenizer, startIndex, function, arguments))
                {
                    JetFunction newFunction;
                    if (function is NavGLFunction)
                    {
                        newFunction = new NavGLFunction(arguments);
                    }
                    else if (function is GpGLFunction)
                    {
                        newFunction = new GpGLFunction(arguments);
                    }
                    else if (function is NFFunction)
                    {
                        newFunction = new NFFunction(arguments);
                    }
                    else
                    {
                        // Functions that are none of the three checked types are rebuilt as
                        // NLFunction.
                        newFunction = new NLFunction(arguments);
                    }

                    cacheableFunctions.Add(newFunction);
                }
            } 
        }

        bool TryParseFunction(FunctionTokenizer tokenizer, int tokenIndex, JetFunction function, object[] arguments)
        {
            // Any literal argument that differs from the evaluated value rules this call out
            // before any placeholders are written.
            if (!ValidateFunction(tokenizer, tokenIndex, arguments))
            {
                return false;
            }

            // Arguments are counted by separator tokens, so the first argument has index 0.
            int argumentIndex = 0;

            // Move to the next token
            var token = tokenizer[++tokenIndex];
            // Nested calls are consumed through their own stop token by AdvancePastSubfunction, so
            // the stop token that ends this loop belongs to the candidate function itself.
            while (token.Type != FunctionTokenType.Function || token.Subtype != FunctionTokenSubtype.Stop)
            {
                if (token.Type == FunctionTokenType.Argument)
                {
                    // Got to the next argument
                    argumentIndex++;
                }
                else if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start)
                {
                    // Each sub function evaluates an overall value
                    AdvancePastSubfunction(tokenizer, ref tokenIndex, out var foundRelativeRange);
                    if (foundRelativeRange)
                    {
                        // if this sub function has a relative reference, set is as relative
                        if (!TrySetRelativeReference(function, arguments, argumentIndex))
                            return false;
                    }
                }
                else if (token.Type == FunctionTokenType.Operand
                        && token.Subtype == FunctionTokenSubtype.Range
                        && IsRelativeRange(token.Value))
                {
                    // set it as relative reference, just in case we can cache this function
                    if (!TrySetRelativeReference(function, arguments, argumentIndex))
                        return false;
                }

                // Move to the next token
                token = tokenizer[++tokenIndex];
            }
            return true;
        }

        /// <summary>
        /// Relative and ColumnAbsolute both count as relative, so such a reference can differ
        /// between replicated rows.
        /// </summary>
        bool IsRelativeRange(string range)
        {
            if (ExcelReference.ParseString(range, out _, out _, out var addressMode))
            {
              
                return addressMode == AddressMode.Relative || addressMode == AddressMode.ColumnAbsolute;
            }

            if (NamedRanges.Contains(range))
            {
                using (var namedRange = NamedRanges[range])
                {
                    return namedRange.AddressMode == AddressMode.Relative || namedRange.AddressMode == AddressMode.ColumnAbsolute;
                }
            }

            // Text that parses neither as an address nor as a known named range is treated as
            // relative.
            return true;
        }

        bool TrySetRelativeReference(JetFunction function, object[] arguments, int argumentIndex)
        {
            if (function is NLFunction)
            {
                // NL accepts relative values only at even indexes from 4 upward, such as 4 or 6;
                // index 3 or 5 rejects the call.
                if (argumentIndex < 4 || argumentIndex % 2 != 0)
                {
                    return false;
                }
                arguments[argumentIndex] = "∛";
            }
            else if (function is NavGLFunction)
            {
                if (argumentIndex == 0 || argumentIndex == 4 || argumentIndex == 11 || argumentIndex == 22 || argumentIndex == 12)
                {
                    return false;
                }
                // Index 13 is cleared to an empty string instead of receiving the placeholder.
                arguments[argumentIndex] = argumentIndex == 13 ? string.Empty :  "∛";
            }
            else if (function is GpGLFunction)
            {
                if (argumentIndex == 0 || argumentIndex == 1 || argumentIndex == 21 || argumentIndex == 22 || argumentIndex == 17)
                {
                    return false;
                }
                // Indexes 3 and 4 get the fixed strings 0000 and 9999, and every other allowed
                // index gets the placeholder.
                if (argumentIndex == 3)
                {
                    arguments[argumentIndex] = "0000";
                }
                else if (argumentIndex == 4)
                {
                    arguments[argumentIndex] = "9999";
                }
                else
                {
                    arguments[argumentIndex] = "∛";
                }
            }
            else if (function is NFFunction)
            {
                // NF rejects index 1 and even indexes from 2 upward; index 0 is allowed but left
                // unchanged, and odd indexes from 3 get the placeholder.
                if (argumentIndex == 1 || argumentIndex >= 2 && argumentIndex % 2 == 0)
                {
                    return false;
                }
                if(argumentIndex != 0)
                    arguments[argumentIndex] = "∛";
            }

            return true;
        }

        void AdvancePastSubfunction(FunctionTokenizer tokenizer, ref int tokenIndex, out bool containsRelativeReference)
        {
            containsRelativeReference = false;
            // On return tokenIndex points at the sub function's stop token, so the caller's next
            // increment moves past it.
            var token = tokenizer[++tokenIndex];
            while (token.Type != FunctionTokenType.Function || token.Subtype != FunctionTokenSubtype.Stop)
            {
                if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start)
                {
                    AdvancePastSubfunction(tokenizer, ref tokenIndex, out var subContainsRelativeReference);
                    // A relative reference anywhere in a deeper call marks the whole outer sub
                    // function as relative.
                    containsRelativeReference |= subContainsRelativeReference;
                }
                else if (token.Type == FunctionTokenType.Operand && token.Subtype == FunctionTokenSubtype.Range && IsRelativeRange(token.Value))
                {
                    containsRelativeReference = true;
                }

                token = tokenizer[++tokenIndex];
            }
        }

        bool ValidateFunction(FunctionTokenizer tokenizer, int tokenIndex, object[] arguments)
        {
            int argumentIndex = 0;
            // Move to the next token
            var token = tokenizer[++tokenIndex];
            while (token.Type != FunctionTokenType.Function || token.Subtype != FunctionTokenSubtype.Stop)
            {
                if (token.Type == FunctionTokenType.Argument)
                {
                    // Got to the next argument
                    argumentIndex++;
                }
                else if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start)
                {
                    // Sub functions in function parameters are not validated, so skip past them
                    AdvancePastSubfunction(tokenizer, ref tokenIndex, out _);
                }
                else if (token.Type == FunctionTokenType.Operand && tokenizer[tokenIndex + 1].Type == FunctionTokenType.Argument)
                {
                    if (token.Subtype == FunctionTokenSubtype.Text || token.Subtype == FunctionTokenSubtype.Number)
                    {
                        // Verify that the function value matches what the cached function value has
                        if (!AreEquivalent(token.Value, arguments[argumentIndex]))
                        {
                            return false;
                        }
                    }
                }

                // Move to the next token
                token = tokenizer[++tokenIndex];
            }

            return true;
        }

        bool AreEquivalent(string functionValue, object argumentValue)
        {
            // The typed comparisons below are tried first, and when parsing fails the code falls
            // through to the string comparison at the end.
            if (argumentValue is bool boolValue)
            {
                if (bool.TryParse(functionValue, out bool convertedValue))
                {
                    return convertedValue == boolValue;
                }
            }

            if (argumentValue is DateTime dateTimeValue)
            {
                if (DateTime.TryParse(functionValue, out DateTime convertedValue))
                {
                    return convertedValue.Equals(dateTimeValue);
                }
                
            }
            if (argumentValue is double || argumentValue is float || argumentValue is int || argumentValue is decimal)
            { 
                if (double.TryParse(functionValue, out double convertedValue))
                {
                    // Numbers are compared as doubles, so the text 5 equals an int argument of 5.
                    return convertedValue == Convert.ToDouble(argumentValue);
                }
            }

            // This is the fallback for all other types: the argument is converted to text and
            // compared with IsEquivalentTo.
            return functionValue.IsEquivalentTo(Convert.ToString(argumentValue));
        }
    }
}
