/*
 * Parses formula text into Function objects, each holding a name and an argument list. The public
 * Parse overloads and ParseFormula tokenize the text with FunctionTokenizer, find a function start
 * and hand the shared token enumerator to ParseFunction, which splits the call into arguments.
 * Every helper advances that same enumerator and leaves it on a known token, so the order of calls
 * matters. Arguments come back as strings, with embedded calls and arrays rebuilt as text using
 * the literals. The exception is an argument that begins with ARRAY, which becomes a string[,].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telrirex.Functions
{
    internal class FunctionParser
    {
        #region Static

        public static Function Parse(string function)
        {
            return Parse(function, new FunctionLiterals());
        }

        /// <summary>
        /// The text must be exactly one call. It returns null when the first token is not a
        /// function start, and it throws when any token follows the call's closing token.
        /// </summary>
        public static Function Parse(string function, FunctionLiterals literals)
        {
            var arguments = new List<Object>();

            var functionTokenizer = new FunctionTokenizer(function, literals, true);
            var tokens = functionTokenizer.GetEnumerator();

            if (!tokens.MoveNext() || !BeginsFunction(tokens.Current))
            {
                return null;
            }
            var name = tokens.Current?.Value;
            ParseFunction(tokens, arguments, literals);
            if (tokens.MoveNext())
            {
                throw new ArgumentException(
                    string.Format("The function cannot be parsed, unexpected token {0} was encountered.",
                        tokens.Current.Value));
            }
            return new Function(name, arguments.ToArray());
        }

        public static Function Parse(string function, out int startIndex, out int endIndex,
            params string[] functionNames)
        {
            return Parse(function, out startIndex, out endIndex, new FunctionLiterals(), functionNames);
        }

        /// <summary>
        /// Finds the first call whose upper-cased name is in functionNames. Contains is
        /// case-sensitive, so the names must be passed in upper case. When no call matches, it
        /// returns null and both indexes stay 0.
        /// </summary>
        public static Function Parse(string function, out int startIndex, out int endIndex, FunctionLiterals literals,
            params string[] functionNames)
        {
            var targetEvaluationFunctionName = string.Empty;

            var arguments = new List<Object>();
            var targetFunctionNames = new List<string>(functionNames);

            var functionTokenizer = new FunctionTokenizer(function, literals, true);
            var tokens = functionTokenizer.GetEnumerator();
            startIndex = endIndex = 0;

            while (tokens.MoveNext())
            {
                if (BeginsFunction(tokens.Current) && targetFunctionNames.Contains(tokens.Current.Value.ToUpper()))
                {
                    targetEvaluationFunctionName = tokens.Current.Value;

                    // The start is the token's Position minus the name's length; endIndex below is
                    // the Position of the call's stop token, where ParseFunction leaves the
                    // enumerator.
                    startIndex = (tokens.Current.Position - tokens.Current.Value.Length);

                    ParseFunction(tokens, arguments, literals);

                    endIndex = tokens.Current.Position;
                    break;
                }
            }

            return endIndex != 0 ? new Function(targetEvaluationFunctionName, arguments.ToArray()) : null;
        }

        /// <summary>
        /// Collects each call that is not nested inside another, in order, because ParseFunction
        /// consumes a call through its stop, including any calls in its arguments. Example:
        /// "SUM(1,MAX(2,3))+AVG(4)" gives SUM with "1" and "MAX(2,3)", then AVG with "4".
        /// </summary>
        public static List<Function> ParseFormula(string formula)
        {
            if (formula == null)
            {
                throw new ArgumentNullException("formula");
            }

            var literals = new FunctionLiterals();
            var functionTokenizer = new FunctionTokenizer(formula, literals, true);
            var tokens = functionTokenizer.GetEnumerator();
            var functions = new List<Function>();

            while (tokens.MoveNext())
            {
                if (BeginsFunction(tokens.Current))
                {
                    var name = tokens.Current?.Value;
                    var args = new List<Object>();

                    ParseFunction(tokens, args, literals);
                    functions.Add(new Function(name, args.ToArray()));
                }
            }
            return functions;
        }

        #endregion

        #region Private Static

        /// <summary>
        /// Entered on the call's start token and left on its stop token. Each pass steps past the
        /// start or an argument separator and reads one argument, which ends on the next separator
        /// or the stop. Example: SUM(1,2) yields "1" and "2"; an empty call such as NOW() yields
        /// one empty-string argument.
        /// </summary>
        private static void ParseFunction(
            IEnumerator<FunctionToken> tokens,
            List<Object> args,
            FunctionLiterals literals)
        {
            while (!EndsFunction(tokens.Current))
            {
                MoveNext(tokens);
                args.Add(ParseArg(tokens, literals));
            }
        }

        /// <summary>
        /// Builds one argument recursively, one token per call, until a separator or a function
        /// stop is current; that token is left unconsumed for the caller. An embedded call is
        /// rebuilt as text and followed by the rest of the argument, so "A(1)+2" stays whole.
        /// </summary>
        private static Object ParseArg(
            IEnumerator<FunctionToken> tokens,
            FunctionLiterals literals)
        {
            var arg = new StringBuilder();
            if (BeginsFunction(tokens.Current))
            {
                if (tokens.Current?.Value == "ARRAY")
                {
                    // An ARRAY becomes a string[,] only when it is the first token of the
                    // argument; ParseArray returns with the enumerator past the array's stop.
                    return ParseArray(tokens);
                }
                else
                {
                    ParseEmbeddedFunction(tokens, arg, literals);
                    arg.Append(ParseArg(tokens, literals).ToString());
                }
            }
            else if (!EndsArgument(tokens.Current))
            {
                    arg.Append(GetText(tokens.Current));
                    MoveNext(tokens);
                    arg.Append(ParseArg(tokens, literals).ToString());
            }
            return arg.ToString();
        }

        /// <summary>
        /// Writes the name, then the arguments separated by ListSeparatorLocal, then the closing
        /// parenthesis. It moves past the call's stop, so the caller continues with the token after
        /// the call. The removal drops the trailing separator, which assumes the separator is one
        /// character. For F() the loop still runs once with an empty argument, so the result is
        /// "F()".
        /// </summary>
        private static void ParseEmbeddedFunction(IEnumerator<FunctionToken> tokens,
            StringBuilder arg,
            FunctionLiterals literals)
        {
            arg.Append(tokens.Current?.Value);
            arg.Append(FunctionLiterals.FunctionStart);
            while (!EndsFunction(tokens.Current))
            {
                MoveNext(tokens);
                ParseEmbeddedFunctionArg(tokens, arg, literals);
                arg.Append(literals.ListSeparatorLocal);
            }
            arg.Remove(arg.Length - 1, 1);
            arg.Append(FunctionLiterals.FunctionEnd);

            MoveNext(tokens);
        }

        /// <summary>
        /// An argument that starts with a call is parsed and then continued recursively. Otherwise,
        /// text and any embedded calls are appended token by token until a separator or the stop,
        /// so the argument keeps its order.
        /// </summary>
        private static void ParseEmbeddedFunctionArg(IEnumerator<FunctionToken> tokens, StringBuilder arg, FunctionLiterals literals)
        {
            if (!TryParseEmbeddedFunction(tokens, arg, literals))
            {
                while (!EndsArgument(tokens.Current))
                {
                    if (!TryParseEmbeddedFunction(tokens, arg, literals))
                    {
                        arg.Append(GetText(tokens.Current));
                        MoveNext(tokens);
                    }
                }
            }
            else
            {
                ParseEmbeddedFunctionArg(tokens, arg, literals);
            }
        }

        private static bool TryParseEmbeddedFunction(IEnumerator<FunctionToken> tokens, StringBuilder arg, FunctionLiterals literals)
        {
            if (BeginsFunction(tokens.Current))
            {
                if (tokens.Current?.Value == "ARRAY")
                {
                    ParseEmbeddedFunctionArray(tokens, arg, literals);
                }
                else
                {
                    ParseEmbeddedFunction(tokens, arg, literals);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the array inside LeftBraceLocal and RightBraceLocal, with RowSeparatorLocal
        /// between rows, and moves past the array's stop. The removal drops the trailing row
        /// separator, which assumes that separator is one character.
        /// </summary>
        private static void ParseEmbeddedFunctionArray(IEnumerator<FunctionToken> tokens, StringBuilder arg, FunctionLiterals literals)
        {
            arg.Append(literals.LeftBraceLocal);
            while (!EndsFunction(tokens.Current))
            {
                MoveNext(tokens);
                ParseEmbeddedFunctionArrayRow(tokens, arg, literals);
                arg.Append(literals.RowSeparatorLocal);
            }
            arg.Remove(arg.Length - 1, 1);
            arg.Append(literals.RightBraceLocal);
            MoveNext(tokens);
        }

        /// <summary>
        /// Each pass moves past the row's start or a separator and appends one entry, either a
        /// nested array or raw token values, followed by ColumnSeparatorLocal. After the loop, the
        /// last separator is removed and the enumerator moves past the row's stop.
        /// </summary>
        private static void ParseEmbeddedFunctionArrayRow(IEnumerator<FunctionToken> tokens, StringBuilder arg, FunctionLiterals literals)
        {
            while (!EndsFunction(tokens.Current))
            {
                MoveNext(tokens);
                if (tokens.Current.Value == "ARRAY")
                {
                    ParseEmbeddedFunctionArray(tokens, arg, literals);
                }
                else
                {
                    while (!EndsArgument(tokens.Current))
                    {
                        arg.Append(tokens.Current.Value);
                        MoveNext(tokens);
                    }
                }
                arg.Append(literals.ColumnSeparatorLocal);
            }
            arg.Remove(arg.Length - 1, 1);
            MoveNext(tokens);
        }

        private static string[,] ParseArray(IEnumerator<FunctionToken> tokens)
        {
            var rows = new List<List<string>>();
            while (!EndsFunction(tokens.Current))
            {
                MoveNext(tokens);
                rows.Add(ParseArrayRow(tokens));
            }
            MoveNext(tokens);

            // The column count comes from the first row: later rows must have at least that many
            // entries, and extra entries are dropped. rows has at least one entry, because the
            // loop starts on the ARRAY start, which is not a stop.
            var result = new string[rows.Count, rows[0].Count];
            for (var i = 0; i < result.GetLength(0); i++)
            {
                for (var j = 0; j < result.GetLength(1); j++)
                {
                    result[i, j] = rows[i][j];
                }
            }
            return result;
        }

        /// <summary>
        /// Each entry joins the token values up to a separator or the row's stop, and the
        /// enumerator ends past that stop.
        /// </summary>
        private static List<string> ParseArrayRow(IEnumerator<FunctionToken> tokens)
        {
            var row = new List<string>();
            while (!EndsFunction(tokens.Current))
            {
                MoveNext(tokens);
                var col = new StringBuilder();
                while (!EndsArgument(tokens.Current))
                {
                    col.Append(tokens.Current?.Value);
                    MoveNext(tokens);
                }
                row.Add(col.ToString());
            }
            MoveNext(tokens);
            return row;
        }

        private static bool BeginsFunction(FunctionToken token)
        {
            return token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start;
        }

        private static bool EndsFunction(FunctionToken token)
        {
            return token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Stop;
        }

        private static bool EndsArgument(FunctionToken token)
        {
            // Only argument separators and function stops end an argument. The close of a
            // subexpression stays part of the argument.
            return token.Type == FunctionTokenType.Argument || EndsFunction(token);
        }

        private static string GetText(FunctionToken token)
        {
            // Subexpression tokens carry no text, so their parentheses are written here.
            return token.Type != FunctionTokenType.Subexpression ? token.Value
                : token.Subtype == FunctionTokenSubtype.Start ? FunctionLiterals.FunctionStart : FunctionLiterals.FunctionEnd;
        }

        /// <summary>
        /// Running out of tokens inside a call means the text is incomplete, so this throws instead
        /// of returning a partial result.
        /// </summary>
        private static void MoveNext(IEnumerator<FunctionToken> tokens)
        {
            if (!tokens.MoveNext())
            {
                throw new ArgumentException("The function cannot be parsed.");
            }
        }

        #endregion

    }
}
