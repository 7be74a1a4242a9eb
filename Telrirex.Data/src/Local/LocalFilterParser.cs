using System;
using System.Diagnostics.CodeAnalysis;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Local
{
    /// <summary>
    /// Defines a filter parser that tries to convert filters to ranges based on the grammar Filter := *, 
    /// literal | literal | literal..literal | (Filter) | Filter&Filter. This class compares tokenized filters to 
    /// determine which is larger. If there is no way to determine which filter value is larger, the parse fails
    /// </summary>
    internal class LocalFilterParser
    {
        #region Constants

        /// <summary>
        /// Wrapped around a literal that carried the special character escape, so the range filter
        /// keeps it as one quoted string.
        /// </summary>
        private const char QuoteCharacter = '\'';

        #endregion

        #region Properties

        /// <summary>
        /// Table and field are passed to the comparison delegate, which decides how two literals of
        /// this field compare.
        /// </summary>
        private string Table { get; set; }

        private string Field { get; set; }

        /// <summary>
        /// Holds the filter of the current TryParse call; the parser keeps per-call state, so one
        /// instance must not parse two filters at once.
        /// </summary>
        private string CurrentFilter { get; set; }

        private FilterTokenizer Tokenizer { get; set; }

        /// <summary>
        /// Returns false when two literals cannot be ordered, and that makes the whole parse fail.
        /// </summary>
        private TryCompareLiteralFiltersDelegate TryCompareLiteralFilter { get; set; }

        #endregion 

        #region Constructors

        /// <summary>
        /// The delegate is kept as given and called for every pair of literals that must be
        /// ordered.
        /// </summary>
        public LocalFilterParser(TryCompareLiteralFiltersDelegate tryCompareLiteralFilter)
        {
            TryCompareLiteralFilter = tryCompareLiteralFilter;
            Tokenizer = new FilterTokenizer();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Tries to parse a filter into a range
        /// </summary>
        /// <param name="table">The filter's table</param>
        /// <param name="field">The filter's field</param>
        /// <param name="filter">The filter to parse</param>
        /// <param name="rangeFilter">The new range filter</param>
        /// <returns>True if the filter was successfully parsed to a range; otherwise, false</returns>
        /// <exception cref="ArgumentNullException">Thrown when table or field is null or empty, or filter is null.</exception>
        public bool TryParse(string table, string field, string filter, out string rangeFilter)
        {
            if (String.IsNullOrEmpty(table))
            {
                throw new ArgumentNullException("table");
            }

            if (String.IsNullOrEmpty(field))
            {
                throw new ArgumentNullException("field");
            }

            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // The message is built in a lambda, so the concatenation only runs if the logger
            // evaluates it.
            JetLogger.Instance.Log(() => "Trying to parse filter " + filter + " from table " + table + " and field " + field);

            Table = table;
            Field = field;
            CurrentFilter = filter;
            // Set before parsing so the out value is defined on every return path, including the
            // catch.
            rangeFilter = String.Empty;

            // Any exception from the tokenizer or the comparison delegate counts as a failed parse
            // rather than reaching the caller.
            try
            {
                string min, max;
                // A null min or max means that side is open; both null means the whole filter
                // matches everything.
                if (ParseFilter(out min, out max))
                {
                    var resultFilter = GetRangeFilter(min, max);
                    rangeFilter = resultFilter;
                    JetLogger.Instance.Log(() => "Successfully parsed filter to " + resultFilter);
                    return true;
                }
            }
            catch (Exception e)
            {
                JetLogger.Instance.Log(e);
                return false;
            }

            JetLogger.Instance.Log(() => "Could not parse filter.");
            return false;
        }

        /// <summary>
        /// Parses the filter into a range filter.
        /// Filter := Filter & Filter | Filter | Filter | ( Filter ) | * | literal | literal..literal | <literal | 
        /// <=literal | >literal | >=literal
        /// </summary>
        /// <returns>True if the filter is successfully parsed into a range; otherwise, false</returns>
        private bool ParseFilter(out string min, out string max)
        {
            // Null on both sides is the wildcard result, returned at once for a wildcard filter.
            min = max = null;

            if (CurrentFilter.IsWildcardFilter())
            {
                return true;
            }

            Tokenizer.Filter = CurrentFilter;

            // An empty token stream leaves min and max null, so the filter becomes the wildcard.
            if (Tokenizer.MoveNext())
            {
                if (!ParseTerm(out min, out max))
                {
                    return false;
                }
            }

            // Leftover tokens, such as an unmatched right parenthesis, mean the grammar did not
            // consume the filter and the parse fails.
            return !Tokenizer.HasToken;
        }

        /// <summary>
        /// Parses a term of the filter.
        /// Term := Factor | Factor | Factor
        /// </summary>
        /// <returns>True if the term was successfully parsed; otherwise, false</returns>
        private bool ParseTerm(out string min, out string max)
        {
            if (!ParseFactor(out min, out max))
            {
                return false;
            }

            while (Tokenizer.CurrentTokenIs(FilterTokenizer.OrToken))
            {
                Tokenizer.MoveNext();

                string factorMin, factorMax;
                if (!ParseFactor(out factorMin, out factorMax))
                {
                    return false;
                }

                // An OR widens the range: the smaller min and the larger max are kept. For
                // 1..5|3..9 the result is 1..9.
                if (!TryCompareTermLiterals(min, factorMin, true, out min))
                {
                    return false;
                }

                // If either side of the OR is open, TryCompareTermLiterals keeps that bound open,
                // since the union has no limit there.
                if (!TryCompareTermLiterals(max, factorMax, false, out max))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses a factor of the filter.
        /// Factor := Parens | Parens & Parens
        /// </summary>
        /// <returns>True if the factor is successfully parsed; otherwise, false</returns>
        private bool ParseFactor(out string min, out string max)
        {
            if (!ParseParens(out min, out max))
            {
                return false;
            }

            while (Tokenizer.CurrentTokenIs(FilterTokenizer.AndToken))
            {
                Tokenizer.MoveNext();

                string parensMin, parensMax;
                if (!ParseParens(out parensMin, out parensMax))
                {
                    return false;
                }

                // An AND narrows the range: the larger min and the smaller max are kept. For >2&<8
                // the result is 2..8.
                if (!TryCompareFactorLiterals(min, parensMin, false, out min))
                {
                    return false;
                }

                // An open bound on one side of the AND takes the other side's bound, because the
                // intersection keeps the stricter limit.
                if (!TryCompareFactorLiterals(max, parensMax, true, out max))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses an opening and closing parenthesis
        /// Parens := (Term) | Compare
        /// </summary>
        /// <returns>True if the parenthesis are successfully parsed; otherwise, false</returns>
        private bool ParseParens(out string min, out string max)
        {
            if (Tokenizer.CurrentTokenIs(FilterTokenizer.LeftParenthesisToken))
            {
                Tokenizer.MoveNext();

                if (!ParseTerm(out min, out max))
                {
                    return false;
                }

                // A missing closing parenthesis makes the parse fail rather than be guessed.
                if (!Tokenizer.CurrentTokenIs(FilterTokenizer.RightParenthesisToken))
                {
                    return false;
                }

                Tokenizer.MoveNext();
            }
            else if (!ParseCompare(out min, out max))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses a comparison filter.
        /// Compare := Operator Literal | Literal Operator Literal .. Operator Literal | Literal ..
        /// Literal .. Operator Literal"
        /// </summary>
        /// <returns>True if the comparison filter is successfully parsed; otherwise, false</returns>
        private bool ParseCompare(out string min, out string max)
        {
            max = null;
            min = null;

            // A leading range token is handled like "<": "..5" only sets max.
            if (Tokenizer.CurrentTokenIs(FilterTokenType.Operator) || Tokenizer.CurrentTokenIs(FilterTokenType.Range))
            {
                var op = Tokenizer.Token.Value;
                Tokenizer.MoveNext();

                if (!Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                {
                    return false;
                }

                var literal = ParseLiteral();

                // Strict and inclusive operators give the same bound, so "<5" and "<=5" both
                // become max 5 and the range may be wider than the filter. That is acceptable only
                // because a range that is too wide still returns every wanted row.
                if (op == "<" || op == "<=" || op == "..")
                {
                    max = literal;
                }

                if (op == ">" || op == ">=")
                {
                    min = literal;
                }
            }
            else
            {
                if (!Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                {
                    return false;
                }

                // One token of lookahead tells a plain literal from the start of a
                // literal..literal range.
                Tokenizer.MoveNext();

                if (Tokenizer.CurrentTokenIs(FilterTokenType.Range))
                {
                    // Moves back so ParseLiteral reads the literal that was skipped over, then
                    // steps past the range token.
                    Tokenizer.MovePrevious();
                    min = ParseLiteral();
                    Tokenizer.MoveNext();

                    // A range with nothing after it, as in "5..", leaves max null, which is an
                    // open upper bound.
                    if (Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                    {
                        max = ParseLiteral();
                    }
                }
                else
                {
                    Tokenizer.MovePrevious();
                    // A single value is a range from that value to itself, such as 7 giving min =
                    // max = 7.
                    min = max = ParseLiteral();
                }
            }

            return true;
        }

        /// <summary>
        /// Parses a literal filter
        /// </summary>
        /// <returns>The parsed literal</returns>
        private string ParseLiteral()
        {
            // Surrounding whitespace is trimmed so it does not take part in comparison or output.
            var literal = Tokenizer.Token.Value.Trim();
            literal = ParseSpecialCharacterEscape(literal);
            Tokenizer.MoveNext();
            return literal;
        }

        /// <summary>
        /// Tries to compare two literal filters and select the bigger or smallest filter using the minimum and maximum criteria
        /// </summary>
        /// <param name="literal1">The first literal filter</param>
        /// <param name="literal2">The second literal filter</param>
        /// <param name="reverse">Whether to select the minimum or maximum filter</param>
        /// <param name="literal">The selected literal filter</param>
        private bool TryCompareFactorLiterals(string literal1, string literal2, bool reverse, out string literal)
        {
            // For an AND, a null bound is open and loses to any real bound, so the non-null bound
            // is kept.
            if (literal1 == null && literal2 == null)
            {
                literal = null;
                return true;
            }

            if (literal1 != null && literal2 == null)
            {
                literal = literal1;
                return true;
            }

            if (literal1 == null && literal2 != null)
            {
                literal = literal2;
                return true;
            }

            return TryCompareLiterals(literal1, literal2, reverse, out literal);
        }

        /// <summary>
        /// Tries to compare two literal filters and select the bigger or smallest filter using the minimum and maximum criteria
        /// </summary>
        /// <param name="literal1">The first literal filter</param>
        /// <param name="literal2">The second literal filter</param>
        /// <param name="reverse">Whether to select the minimum or maximum filter</param>
        /// <param name="literal">The selected literal filter</param>
        private bool TryCompareTermLiterals(string literal1, string literal2, bool reverse, out string literal)
        {
            // For an OR, an open bound on either side stays open in the union.
            if (literal1 == null || literal2 == null)
            {
                literal = null;
                return true;
            }

            return TryCompareLiterals(literal1, literal2, reverse, out literal);
        }

        /// <summary>
        /// Compares two literal filters using the specified comparison function
        /// </summary>
        /// <param name="literal1">The first literal filter</param>
        /// <param name="literal2">The second literal filter</param>
        /// <param name="reverse">Whether to select the minimum or maximum filter</param>
        /// <param name="literal">The smaller or larger literal filter</param>
        /// <returns>True if the filters are the same type and can be compared; otherwise, false</returns>
        private bool TryCompareLiterals(string literal1, string literal2, bool reverse, out string literal)
        {
            literal = null;

            int compareResult;
            if (!TryCompareLiteralFilter(Table, Field, literal1, literal2, out compareResult))
            {
                return false;
            }

            // With reverse true the smaller literal is kept (for a min in an OR, or a max in an AND). With
            // it false the larger one is kept. Equal literals give literal2.
            literal = !reverse && compareResult > 0 || reverse && compareResult < 0 ? literal1 : literal2;
            return true;
        }

        /// <summary>
        /// Parses the special character filter escape @@. Removes the escape, and quotes the literal if it is 
        /// a string
        /// </summary>
        /// <param name="literal">The literal filter to parse</param>
        /// <returns>The parsed literal filter</returns>
        private string ParseSpecialCharacterEscape(string literal)
        {
            if (literal.StartsWith(FilterTokenizer.SpecialCharactersEscapeToken))
            {
                // Drops the escape prefix, then quotes what is left so its special characters are
                // read as text.
                literal = literal.Substring(FilterTokenizer.SpecialCharactersEscapeToken.Length, literal.Length - FilterTokenizer.SpecialCharactersEscapeToken.Length);
                literal = literal.Quote(QuoteCharacter.ToString());
            }

            return literal;
        }

        /// <summary>
        /// Gets the range filter from the minimum and maximum filters
        /// </summary>
        /// <param name="min">The minimum filter</param>
        /// <param name="max">The maximum filter</param>
        /// <returns>The minimum and maximum filters joined with the range token</returns>
        private string GetRangeFilter(string min, string max)
        {
            // No bounds on either side means no restriction, so the result is the wildcard.
            if (max == null && min == null)
            {
                return FilterTokenizer.WildcardToken;
            }
            else if (max == null)
            {
                // An empty side of the range token makes an open range, such as min 5 giving
                // "5..".
                max = String.Empty;
            }
            else if (min == null)
            {
                min = String.Empty;
            }

            // Equal bounds collapse to one value, so 7 rather than 7..7. This is a string
            // reference comparison, and it holds when both sides came from the same literal.
            return min != max ? new[] { min, max }.Join(FilterTokenizer.RangeToken) : max;
        }

        #endregion
    }
}
