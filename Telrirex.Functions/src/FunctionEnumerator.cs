/*
 * Turns a sequence of function tokens back into formula text, one string per token. Enumerate
 * checks the arguments and drives a private FunctionEnumerator, whose MoveNext reads a token and
 * lets SetCurrent map it to text. ARRAY and ARRAYROW calls become braces, with the row calls
 * themselves dropped, tracked by two flags that SetCurrent and ProcessFunction share. When a
 * function name is listed for evaluation, ProcessFunction consumes its whole call, rebuilds it as
 * a formula string, passes that to the evaluate delegate and yields the converted result in its
 * place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GartaDex;

namespace Telrirex.Functions
{
    /// <summary>
    /// Only Enumerate builds instances, since the constructor is private; Current holds the text
    /// for the last token read.
    /// </summary>
    internal class FunctionEnumerator : IEnumerator<string>
    {

        private FunctionEnumerator(IEnumerable<FunctionToken> tokens,
            bool quoteText,
            IEnumerable<string> functionsToEvaluate = null,
            Func<string, Object> evaluate = null)
        {
            TokenEnumerator = tokens.GetEnumerator();
            QuoteText = quoteText;
            if (functionsToEvaluate != null)
            {
                // The set compares with the current culture ignoring case, so "sum" and "SUM"
                // select the same function and duplicates collapse.
                FunctionsToProcess.AddRange(functionsToEvaluate);
            }
            EvaluationDelegate = evaluate;
        }

        #region Properties

        public string Current { get; private set; }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        private IEnumerator<FunctionToken> TokenEnumerator
        {
            get;
        }

        private HashSet<String> FunctionsToProcess { get; } =
            new HashSet<String>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Each flag records only whether an array or row is open, not a nesting depth; SetCurrent
        /// sets it on the ARRAY or ARRAYROW start and clears it on the matching stop.
        /// </summary>
        private bool IsProcessingArray { get; set; }

        private bool IsProcessingArrayRow { get; set; }

        private bool QuoteText { get; }

        private Func<string, object> EvaluationDelegate
        {
            get;
        }

        #endregion

        #region Methods

        public static IEnumerable<string> Enumerate(IEnumerable<FunctionToken> tokens, bool quoteText)
        {
            return Enumerate(tokens, quoteText, null, null);
        }

        public static IEnumerable<string> Enumerate(IEnumerable<FunctionToken> tokens,
            bool quoteText,
            IEnumerable<string> functionsToEvaluate,
            Func<string, object> evaluate)
        {
            // Because this is an iterator method, these checks run on the first MoveNext of the
            // returned sequence, not when Enumerate is called.
            if (tokens == null)
            {
                throw new ArgumentNullException("tokens");
            }
            // The name list and the delegate must be given together or both left null; with both
            // null, no function is evaluated.
            if (functionsToEvaluate == null && evaluate != null)
            {
                throw new ArgumentNullException("functionsToEvaluate");
            }
            if (functionsToEvaluate != null && evaluate == null)
            {
                throw new ArgumentNullException("evaluate");
            }
            var functionEnumerator = new FunctionEnumerator(tokens, quoteText, functionsToEvaluate, evaluate);
            while (functionEnumerator.MoveNext())
            {
                yield return functionEnumerator.Current;
            }
        }

        #region IEnumerator<string>

        /// <summary>
        /// This function moves the enumeration to next token and applies the necessary processing.
        /// </summary>
        public bool MoveNext()
        {
            if (TokenEnumerator.MoveNext())
            {
                return SetCurrent();
            }
            else
            {
                Current = null;
                return false;
            }
        }

        public void Reset()
        {
            Current = null;
            // With an enumerator from a C# iterator method, Reset throws NotSupportedException.
            TokenEnumerator.Reset();
            IsProcessingArray = false;
            IsProcessingArrayRow = false;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
        }
        #endregion

        /// <summary>
        /// This function returns the current value in a form that is expected for the use.
        /// </summary>
        private bool SetCurrent()
        {
            // Returns true whenever a token was consumed. The ARRAYROW start and the row stop
            // produce no text and instead return the result of reading the following token, so row
            // boundaries never appear in the output.
            var currentToken = TokenEnumerator.Current;
            if (currentToken.Type == FunctionTokenType.Function)
            {
                if (currentToken.Subtype == FunctionTokenSubtype.Start)
                {
                    // These name checks are exact and case-sensitive, unlike the lookup in
                    // FunctionsToProcess.
                    if (currentToken.Value == "ARRAY")
                    {
                        Current = "{";
                        IsProcessingArray = true;
                    }
                    else if (currentToken.Value == "ARRAYROW")
                    {
                        IsProcessingArrayRow = true;
                        return MoveNext();
                    }
                    else
                    {
                        // ProcessFunction reads ahead to the listed call's closing token, so the
                        // next MoveNext continues after the whole call.
                        Current = FunctionsToProcess.Contains(currentToken.Value) ? ProcessFunction() : currentToken.Value + "(";
                    }
                }
                else if (currentToken.Subtype == FunctionTokenSubtype.Stop)
                {
                    // The row check comes first because a row sits inside an array: the row's stop
                    // clears only the row flag, and the array's own stop, read while no row is
                    // open, yields the brace.
                    if (IsProcessingArrayRow)
                    {
                        IsProcessingArrayRow = false;
                        return MoveNext();
                    }
                    else if (IsProcessingArray)
                    {
                        Current = "}";
                        IsProcessingArray = false;
                    }
                    else
                    {
                        Current = ")";
                    }
                }
            }
            else if (currentToken.Subtype == FunctionTokenSubtype.Text && QuoteText)
            {
                Current = currentToken.Value.Quote("\"");
            }
            else if (currentToken.Type == FunctionTokenType.Subexpression && currentToken.Subtype == FunctionTokenSubtype.Start)
            {
                Current = "(";
            }
            else if (currentToken.Type == FunctionTokenType.Subexpression && currentToken.Subtype == FunctionTokenSubtype.Stop)
            {
                Current = ")";
            }
            else
            {
                Current = currentToken.Value;
            }
            return true;
        }

        /// <summary>
        /// startStopCounter counts the listed call itself as 1, and the loop stops when the
        /// parentheses balance. Example with tokens SUM( ARRAY( ARRAYROW( 1 ) ) ): ARRAY raises the
        /// count to 2, and the ARRAYROW start is not counted. The row stop triggers the array's
        /// close inside SetCurrent, which brings the count back to 1. SUM's stop then takes it to
        /// 0, giving "=SUM({1})".
        /// </summary>
        private string ProcessFunction()
        {
            var startStopCounter = 1;
            var processedFunction = new StringBuilder("=" + TokenEnumerator.Current.Value + "(");
            while (startStopCounter > 0 && TokenEnumerator.MoveNext())
            {
                var closesArrayRow = false;
                // Listed functions are not counted, because SetCurrent evaluates them through a
                // nested ProcessFunction that consumes their start and stop together.
                if (TokenEnumerator.Current.Type == FunctionTokenType.Function &&
                    !FunctionsToProcess.Contains(TokenEnumerator.Current.Value))
                {
                    if (TokenEnumerator.Current.Subtype == FunctionTokenSubtype.Start)
                    {
                        if (TokenEnumerator.Current.Value != "ARRAYROW")
                        {
                            startStopCounter++;
                        }
                    }
                    else if (TokenEnumerator.Current.Subtype == FunctionTokenSubtype.Stop)
                    {
                        // A stop read while a row is open closes the row, which the count never
                        // opened, so nothing is subtracted.
                        closesArrayRow = IsProcessingArrayRow;
                        if (!closesArrayRow)
                        {
                            startStopCounter--;
                        }
                    }
                }
                SetCurrent();
                // SetCurrent handles a row close by reading on; if the next token was the array's
                // stop, the array flag is now clear, and this step balances the ARRAY start
                // counted earlier.
                if (closesArrayRow && !IsProcessingArray)
                {
                    startStopCounter--;
                }
                processedFunction.Append(Current);
            }
            return ConvertProcessedValue(EvaluationDelegate(processedFunction.ToString()));
        }

        /// <summary>
        /// A DateTime becomes its OLE Automation date number and a string is quoted. Anything else
        /// goes through Convert.ToString with ResourceUtility.EnglishUSCulture, so a null result
        /// becomes an empty string.
        /// </summary>
        private string ConvertProcessedValue(object value)
        {
            if (value is DateTime)
            {
                value = ((DateTime)value).ToOADate();
            }
            else if (value is string)
            {
                return (value as string).Quote("\"");
            }
            return System.Convert.ToString(value, GartaDex.Resources.ResourceUtility.EnglishUSCulture);
        }

        #endregion
    }
}
