using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telrirex.Functions;

namespace PririNor.Extensions
{
    internal static class FormulaTokenExtensions
    {
        /// <summary>
        /// The formula text of the tokens, with a leading "=" and text quoted. With
        /// stripEndFunctionArgumentSeparators, separators right before a function's closing
        /// parenthesis are dropped ("NL(a,b,)" gives "NL(a,b)").
        /// </summary>
        public static string GetFormula(this IEnumerable<FunctionToken> tokens, bool stripEndFunctionArgumentSeparators = false)
        {
            List<FunctionToken> list = tokens.ToList();
            if (stripEndFunctionArgumentSeparators)
            {
                list = list.Where((token, i) => !(token.Type == FunctionTokenType.Argument
                    && Enumerable.Range(i + 1, list.Count - i - 1).Select(j => list[j]).FirstOrDefault(t => t.Type != FunctionTokenType.Whitespace) is FunctionToken next
                    && next.Type == FunctionTokenType.Function && next.Subtype == FunctionTokenSubtype.Stop)).ToList();
            }

            return FunctionConverter.GetFormula(list, true);
        }

        /// <summary>
        /// The formula text of the tokens, with each optimized function call (keyed by the
        /// position of its name token) replaced by the id of the converted function that holds
        /// its result.
        /// </summary>
        public static string BuildFormula(this IEnumerable<FunctionToken> tokens, Dictionary<int, int> optimizedIds)
        {
            var result = new List<FunctionToken>();
            List<FunctionToken> list = tokens.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                FunctionToken token = list[i];
                if (optimizedIds != null && token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start
                    && optimizedIds.TryGetValue(token.Position, out int id))
                {
                    // Skip the call through its matching stop.
                    for (int depth = 0; i < list.Count; i++)
                    {
                        if (list[i].Type == FunctionTokenType.Function)
                            depth += list[i].Subtype == FunctionTokenSubtype.Start ? 1 : list[i].Subtype == FunctionTokenSubtype.Stop ? -1 : 0;
                        if (depth == 0)
                            break;
                    }

                    result.Add(new FunctionToken(id.ToString(CultureInfo.InvariantCulture), FunctionTokenType.Operand, FunctionTokenSubtype.Number, token.Position));
                    continue;
                }

                result.Add(token);
            }

            return FunctionConverter.GetFormula(result, true);
        }
    }
}
