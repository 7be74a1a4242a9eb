/*
 * Compiles a text filter into a string predicate once, in the constructor, with a
 * recursive-descent parser over a shared FilterTokenizer; Matches then only invokes the stored
 * delegate. ParseTerm handles '|', ParseFactor handles '&', ParseParens handles grouping and
 * ParseCompare handles operators, ranges and bare literals, so '&' binds tighter and "A|B&C" means
 * A or (B and C). Each parse method starts at the current token and leaves the tokenizer on the
 * first token it did not consume. Equality against a name in the totaling dictionary expands into
 * a nested filter built from that entry's expression.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Telrirex.Data.Shared;
using GartaDex;


namespace Telrirex.Services.Budgeting
{
    /// <summary>
    /// Обработка условия фильтрации данных запроса бюджета
    /// </summary>
    internal class BudgetQueryFilter
    {
        /// <summary>
        /// Токенизатор условия
        /// </summary>
        private FilterTokenizer Tokenizer { get; set; }
        /// <summary>
        /// Условие фильтрации
        /// </summary>
        private Func<string, Boolean> FilterCondition { get; set; }
        /// <summary>
        /// Словарь итоговых значений
        /// </summary>
        private Dictionary<String, String> TotalingValues { get; set; }
        /// <summary>
        /// Признак регистронезависимого сравнения
        /// </summary>
        private Boolean IsComparisonCaseInsensitive { get; set; }
        /// <summary>
        /// Символы, которые используются в выражениях в качестве символов замещения
        /// </summary>
        private static char WildcardFilter = Convert.ToChar("*");
        private static char WildcardFilterSingleMatch = Convert.ToChar("?");

        /// <summary>
        /// A null or empty filter is rejected before tokenizing, and a null totaling dictionary
        /// becomes empty so equality lookups need no null check; malformed filters throw
        /// InvalidFilterException here rather than in Matches.
        /// </summary>
        public BudgetQueryFilter(String filter, Dictionary<String, String> totalingValues = null, Boolean isComparisonCaseInsensitive = false)
        {
            if (String.IsNullOrEmpty(filter))
            {
                throw new ArgumentNullException(nameof(filter));
            }
            this.Tokenizer = new FilterTokenizer(filter);
            this.TotalingValues = totalingValues ?? new Dictionary<string, string>();
            this.IsComparisonCaseInsensitive = isComparisonCaseInsensitive;
            this.FilterCondition = this.GetFilterCondition();
        }

        /// <summary>
        /// Null is rejected here; an empty string still reaches the compiled condition.
        /// </summary>
        public Boolean Matches(String value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            return this.FilterCondition(value);
        }

        private Func<String, Boolean> GetFilterCondition()
        {
            // Loads the first token, since every parse method expects the current token to be in
            // place already.
            this.Tokenizer.MoveNext();
            return this.ParseTerm();
        }

        /// <summary>
        /// Parses one or more '&amp;'-groups separated by '|' and ORs them; a single operand is
        /// still wrapped in the OR delegate.
        /// </summary>
        private Func<String, Boolean> ParseTerm()
        {
            var operands = new List<Func<String, Boolean>>();

            operands.Add(this.ParseFactor());
            while (this.Tokenizer.CurrentTokenIs("|"))
            {
                this.Tokenizer.MoveNext();
                operands.Add(this.ParseFactor());
            }


            return this.GetOrSubcondition(operands.ToArray());
        }

        /// <summary>
        /// Each operand is a parenthesised group or a comparison, and all of them must match.
        /// </summary>
        private Func<String, Boolean> ParseFactor()
        {
            var operands = new List<Func<String, Boolean>>();

            operands.Add(this.ParseParens());
            while (this.Tokenizer.CurrentTokenIs("&"))
            {
                this.Tokenizer.MoveNext();
                operands.Add(this.ParseParens());
            }

            return this.GetAndSubcondition(operands.ToArray());
        }

        private Func<String, Boolean> ParseParens()
        {
            if (this.Tokenizer.CurrentTokenIs("("))
            {
                this.Tokenizer.MoveNext();
                var condition = this.ParseTerm();
                // After the inner expression the closing ')' must be current, otherwise the whole
                // filter is rejected.
                if (!this.Tokenizer.CurrentTokenIs(")"))
                {
                    throw new InvalidFilterException(this.Tokenizer.Filter);
                }
                this.Tokenizer.MoveNext();
                return condition;
            }
            return this.ParseCompare();
        }

        private Func<String, Boolean> ParseCompare()
        {
            // Operator form such as ">=100": the operator token must be followed by a literal,
            // which becomes the right side of the comparison.
            if (this.Tokenizer.CurrentTokenIs(FilterTokenType.Compare))
            {
                var comparison = this.Tokenizer.Token.Value;

                this.Tokenizer.MoveNext();
                if (!this.Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                {
                    throw new InvalidFilterException(this.Tokenizer.Filter);
                }

                var literal = this.ParseLiteral();

                return this.GetComparisonSubcondition(comparison, literal);
            }
            if (this.Tokenizer.CurrentTokenIs(FilterTokenType.Range))
            {
                return this.ParseRange();
            }
            if (!this.Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
            {
                throw new InvalidFilterException(this.Tokenizer.Filter);
            }
            // A bare literal needs one token of look-ahead: if a range token follows, it starts a
            // range; otherwise the tokenizer steps back so ParseLiteral rereads it as the right
            // side of an implicit equality.
            this.Tokenizer.MoveNext();
            if (this.Tokenizer.CurrentTokenIs(FilterTokenType.Range))
            {
                return this.ParseRange();
            }

            this.Tokenizer.MovePrevious();

            var defaultLiteral = this.ParseLiteral();

            return this.GetComparisonSubcondition("=", defaultLiteral);
        }

        /// <summary>
        /// Steps back to the start literal, reads it, then moves past the range token; with a
        /// literal after it the result is start &lt;= v &lt;= end, otherwise only v &gt;= start.
        /// With bounds 100 and 199, "150" passes and "200" fails.
        /// </summary>
        private Func<String, Boolean> ParseRange()
        {
            this.Tokenizer.MovePrevious();

            var startLiteral = this.ParseLiteral();

            this.Tokenizer.MoveNext();
            if (this.Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
            {
                var endLiteral = this.ParseLiteral();

                return this.GetAndSubcondition(this.GetGreaterThanOrEqualSubcondition(startLiteral), this.GetLessThanOrEqualSubcondition(endLiteral));
            }

            return this.GetGreaterThanOrEqualSubcondition(startLiteral);
        }

        /// <summary>
        /// A "@@" prefix turns off wildcards and leaves the rest untouched; otherwise a leading "@"
        /// or the constructor flag makes comparison case-insensitive, and a fully quoted value
        /// loses its quotes and wildcard meaning and has doubled quotes collapsed, so "'O''Neil*'"
        /// compares literally with O'Neil*.
        /// </summary>
        private FilterLiteral ParseLiteral()
        {
            var caseInsensitive = false;
            var ignoreSpecialCharacters = false;
            var value = this.Tokenizer.Token.Value;

            if (value.StartsWith("@@"))
            {
                ignoreSpecialCharacters = true;
                value = value.Substring(2);
            }
            else
            {
                if (value.StartsWith("@") || this.IsComparisonCaseInsensitive)
                {
                    caseInsensitive = true;
                    value = value.StartsWith("@") ? value.Substring(1) : value;
                }
                if (value.StartsWith("'") && value.EndsWith("'"))
                {
                    // A lone quote both starts and ends with a quote, so stripping it would ask
                    // Substring for a negative length; it is rejected instead.
                    if (value == "'")
                    {
                        throw new InvalidFilterException(this.Tokenizer.Filter);
                    }
                    ignoreSpecialCharacters = true;
                    value = value.Substring(1, value.Length - 2);
                    value = value.Replace("''", "'");
                }
            }

            // Consumes the literal so the caller sees the next token.
            this.Tokenizer.MoveNext();

            return new FilterLiteral(value, caseInsensitive, ignoreSpecialCharacters);
        }

        /// <summary>
        /// Returns true at the first matching operand and false if none match.
        /// </summary>
        private Func<String, Boolean> GetOrSubcondition(params Func<String, Boolean>[] operands)
        {
            return v =>
                {
                    foreach (var operand in operands)
                    {
                        if (operand(v))
                        {
                            return true;
                        }
                    }
                    return false;
                };
        }

        /// <summary>
        /// Returns false at the first failing subcondition and true if all pass.
        /// </summary>
        private Func<String, Boolean> GetAndSubcondition(params Func<String, Boolean>[] subconditions)
        {
            return (v) =>
                {
                    foreach (var subcondition in subconditions)
                    {
                        if (!subcondition(v))
                        {
                            return false;
                        }
                    }
                    return true;
                };
        }

        /// <summary>
        /// Any operator text not listed falls through to equality.
        /// </summary>
        private Func<String, Boolean> GetComparisonSubcondition(String comparison, FilterLiteral literal)
        {
            switch (comparison)
            {
                case "<>":
                    return this.GetNotEqualsSubcondition(literal);
                case ">":
                    return this.GetGreaterThanSubcondition(literal);
                case ">=":
                    return this.GetGreaterThanOrEqualSubcondition(literal);
                case "<":
                    return this.GetLessThanSubcondition(literal);
                case "<=":
                    return this.GetLessThanOrEqualSubcondition(literal);
                case "=":
                default:
                    return this.GetEqualsSubcondition(literal);
            }
        }

        /// <summary>
        /// The nested filter is built at once with the current key removed, so each nesting level
        /// has one key fewer and expansion depth is bounded by the dictionary size; with entry A =
        /// "B|C", filtering "A" accepts C or whatever B's own expression accepts.
        /// </summary>
        private Func<String, Boolean> GetEqualsSubcondition(FilterLiteral literal)
        {
            if (this.TotalingValues.ContainsKey(literal.Value))
            {
                var totalingValues = this.TotalingValues.Where(v => v.Key != literal.Value).ToDictionary(v => v.Key, v => v.Value);
                var filter = new BudgetQueryFilter(this.TotalingValues[literal.Value], totalingValues);

                return (v) => filter.Matches(v);
            }
            return (v) => this.MatchesString(literal, v);
        }

        private Func<String, Boolean> GetNotEqualsSubcondition(FilterLiteral literal)
        {
            return (v) => !this.MatchesString(literal, v);
        }

        private Func<String, Boolean> GetGreaterThanSubcondition(FilterLiteral literal)
        {
            return (v) => this.MatchesInequality(literal, v, (o1, o2) => o1 > o2);
        }

        private Func<String, Boolean> GetGreaterThanOrEqualSubcondition(FilterLiteral literal)
        {
            return (v) => this.MatchesInequality(literal, v, (o1, o2) => o1 >= o2);
        }

        private Func<String, Boolean> GetLessThanSubcondition(FilterLiteral literal)
        {
            return (v) => this.MatchesInequality(literal, v, (o1, o2) => o1 < o2);
        }

        private Func<String, Boolean> GetLessThanOrEqualSubcondition(FilterLiteral literal)
        {
            return (v) => this.MatchesInequality(literal, v, (o1, o2) => o1 <= o2);
        }

        /// <summary>
        /// Compares as integers when both sides parse as Int32, else tests the sign of
        /// String.Compare against zero; so "9" &lt; "10" holds numerically, while "A9" &lt; "A10"
        /// is false because the strings first differ at '9' versus '1'.
        /// </summary>
        private bool MatchesInequality(FilterLiteral literal, String value, Func<Int32, Int32, Boolean> operation)
        {
            Int32 operand1, operand2;

            if (Int32.TryParse(value, out operand1) && Int32.TryParse(literal.Value, out operand2))
            {
                return operation(operand1, operand2);
            }

            return operation(String.Compare(value, literal.Value, literal.CaseInsensitive), 0);
        }

        /// <summary>
        /// A value with '*' or '?' becomes an anchored regular expression, '*' standing for any run
        /// and '?' for one character, so "40*" matches "4000" and "40" but not "140"; otherwise the
        /// strings must compare equal under the literal's case setting.
        /// </summary>
        private Boolean MatchesString(FilterLiteral filter, String value)
        {
            if (!filter.IgnoreSpecialCharacters && this.ContainsWildcardCharacter(filter.Value))
            {
                var regex = new System.Text.RegularExpressions.Regex(("^" + filter.Value + "$").Replace("*", ".*").Replace('?', '.'));

                return regex.IsMatch(value);
            }
            return String.Compare(value, filter.Value, filter.CaseInsensitive) == 0;
        }

        private Boolean ContainsWildcardCharacter(String filter)
        {
            return filter.Any(c => c == WildcardFilter || c == WildcardFilterSingleMatch);
        }

        /// <summary>
        /// Carries a literal's text with the flags ParseLiteral derived from its prefixes and
        /// quoting.
        /// </summary>
        private struct FilterLiteral
        {
            public String Value { get; set; }
            public Boolean CaseInsensitive { get; set; }
            public Boolean IgnoreSpecialCharacters { get; set; }


            public FilterLiteral(String value, Boolean caseInsensitive, Boolean ignoreSpecialCharacters)
            {
                this.Value = value;
                this.CaseInsensitive = caseInsensitive;
                this.IgnoreSpecialCharacters = ignoreSpecialCharacters;
            }
        }
    }
}
