/*
 * Turns a NAV-style filter expression for one field into a normalized filter string, and reports
 * whether that filter also matches blank values. Parse builds a FilterKey from the field metadata,
 * filter text, culture LCID and Parsed flag, and computes the result in a lambda handed to
 * ParsedFilters.TryAdd. Inside the lambda, closing-date-exclusion and calc prefixes are stripped
 * first. A recursive descent then runs, from ParseTerm (or) to ParseFactor (and) to ParseParens to
 * ParseCompare to ParseLiteral, which dispatches on field type. Culture, CurrentFilter, the
 * upper-limit fields and the shared Tokenizer are instance state reset at the start of each parse,
 * so one parse must finish before another starts on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Holds per-instance parse state plus static, lazily built prefix tables shared by every
    /// instance.
    /// </summary>
    internal class NavFilterParser
    {
        /// <summary>
        /// Text emitted for a true boolean literal by ParseBooleanLiteral; BooleanFalse is the text
        /// for false.
        /// </summary>
        private const string BooleanTrue = "1";
        private const string BooleanFalse = "0";
        /// <summary>
        /// Used by IsQuoted, Quote and Unquote for every quoted literal, and by the all-quote
        /// checks in ParseQuotedLiteral.
        /// </summary>
        private const char QuoteCharacter = '\'';
        /// <summary>
        /// This default prefix is accepted alongside any custom ClosingDatePrefix in
        /// ParseClosingDatePrefix and ExcludeClosingDates, and it is the prefix emitted when
        /// parsing under the invariant culture.
        /// </summary>
        private const string ClosingDatePrefixDefault = "C";
        /// <summary>
        /// Comma-separated captions read by FindOptionIndex, so the entry at index 0 means false
        /// and the entry at index 1 means true; TryParseBooleanOption always searches this default
        /// after the custom string.
        /// </summary>
        private const string BooleanOptionStringDefault = "No,Yes";
        /// <summary>
        /// Exposed through DateFormulaUnitString; in this class the value is only stored, and
        /// setting it clears the parsed-result dictionary.
        /// </summary>
        private const string DateFormulaUnitStringDefault = "C,D,WD,W,M,Q,Y";

        /// <summary>
        /// Static and therefore shared by all parser instances; built on first access under
        /// DatePrefixesLock and never rebuilt afterwards.
        /// </summary>
        private static LocalizedStringCollection myDatePrefixes;
        private static LocalizedStringCollection myNumberPrefixes;
        private string myClosingDatePrefix;
        private string myBooleanOptionString;
        private string myDateFormulaUnitString;
        /// <summary>
        /// Parsed results keyed by FilterKey; every setter that changes how literals are
        /// interpreted clears it.
        /// </summary>
        private LargeDictionary<FilterKey, Tuple<string, bool>> myParsedFilters;

        /// <summary>
        /// Lazily fills the collection from FilterConstants.DatePrefixLiterals, adding one entry
        /// per culture/text pair, on the first read.
        /// </summary>
        private static LocalizedStringCollection DatePrefixes
        {
            get
            {
                // The lock makes sure only one thread builds the collection, so a concurrent first
                // read cannot see it half filled.
                lock(DatePrefixesLock)
                {
                    if(myDatePrefixes == null)
                    {
                        myDatePrefixes = new LocalizedStringCollection();
                        foreach(Tuple<CultureInfo, string> datePrefixLiteral in FilterConstants.DatePrefixLiterals)
                        {
                            myDatePrefixes.Add(datePrefixLiteral.Item1, datePrefixLiteral.Item2);
                        }
                    }

                    return myDatePrefixes;
                }
            }
        }

        /// <summary>
        /// Same lazy, locked construction as DatePrefixes, but filled from
        /// FilterConstants.NumberPrefixLiterals.
        /// </summary>
        private static LocalizedStringCollection NumberPrefixes
        {
            get
            {
                lock (NumberPrefixesLock)
                {
                    if (myNumberPrefixes == null)
                    {
                        myNumberPrefixes = new LocalizedStringCollection();
                        foreach (Tuple<CultureInfo, string> numberPrefixLiteral in FilterConstants.NumberPrefixLiterals)
                        {
                            myNumberPrefixes.Add(numberPrefixLiteral.Item1, numberPrefixLiteral.Item2);
                        }
                    }

                    return myNumberPrefixes;
                }
            }
        }

        /// <summary>
        /// Assigned in the static constructor, so both lock objects exist before any prefix
        /// property can be read.
        /// </summary>
        private static object DatePrefixesLock { get; set; }

        private static object NumberPrefixesLock { get; set; }

        /// <summary>
        /// The value is stored upper-cased; a null or empty value is ignored by the setter, and the
        /// getter then falls back to the default.
        /// </summary>
        public string ClosingDatePrefix
        {
            get
            {
                if (string.IsNullOrEmpty(myClosingDatePrefix))
                {
                    return ClosingDatePrefixDefault;
                }

                return myClosingDatePrefix;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    myClosingDatePrefix = value.ToUpper();
                    // Cached results embed the prefix (through ParseClosingDatePrefix and
                    // ExcludeClosingDates), so they are discarded when the prefix changes.
                    ParsedFilters.Clear();
                }
            }
        }

        /// <summary>
        /// Raises ExcludeClosingDatesFilterRequested on every read and returns whatever the
        /// handlers put into the event args; ParseExcludeClosingDatePrefix may read it twice, which
        /// raises the event twice.
        /// </summary>
        public string ExcludeClosingDatesFilter
        {
            get
            {
                ExcludeClosingDatesFilterRequestedEventArgs args = new ExcludeClosingDatesFilterRequestedEventArgs();
                OnExcludeClosingDatesFilterRequested(args);
                return args.ExcludeClosingDatesFilter;
            }
        }

        /// <summary>
        /// Unlike ClosingDatePrefix, the setter accepts null or empty; the getter then returns the
        /// default "No,Yes" captions.
        /// </summary>
        public string BooleanOptionString
        {
            get
            {
                if (string.IsNullOrEmpty(myBooleanOptionString))
                {
                    return BooleanOptionStringDefault;
                }

                return myBooleanOptionString;
            }

            // Boolean literals resolved through option captions depend on this string, so cached
            // results are cleared.
            set
            {
                myBooleanOptionString = value;
                ParsedFilters.Clear();
            }
        }

        public string DateFormulaUnitString
        {
            get
            {
                if (string.IsNullOrEmpty(myDateFormulaUnitString))
                {
                    return DateFormulaUnitStringDefault;
                }

                return myDateFormulaUnitString;
            }

            set
            {
                myDateFormulaUnitString = value;
                ParsedFilters.Clear();
            }
        }

        /// <summary>
        /// Assigned at the start of each parse; literal parsers read the field metadata from it and
        /// use its Value in every InvalidFilterException.
        /// </summary>
        protected NavFilterInfo<string> CurrentFilter { get; private set; }

        /// <summary>
        /// Set only for the duration of the parse lambda and reset to null afterwards, so
        /// GetCulture returns null outside a parse.
        /// </summary>
        protected CultureInfo Culture { get; set; }

        /// <summary>
        /// Copied from the filter at parse start; when true, ParseFilter replaces the output with a
        /// range up to the highest upper bound found.
        /// </summary>
        private bool UpperLimitRequired { get; set; }

        /// <summary>
        /// Holds the typed value of the highest upper bound seen (DateTime, int, long, decimal or
        /// bool), which the typed SetUpperLimit overloads cast back; the string overload updates
        /// only UpperLimitFilter.
        /// </summary>
        private object UpperLimit { get; set; }

        /// <summary>
        /// Text of the highest upper bound, as emitted by the literal parser; ParseFilter appends
        /// it after the range separator.
        /// </summary>
        private string UpperLimitFilter { get; set; }

        /// <summary>
        /// One tokenizer per instance; ParseFilter assigns its Filter, and the Parse* methods move
        /// it forward and back.
        /// </summary>
        private FilterTokenizer Tokenizer { get; } = new FilterTokenizer();

        /// <summary>
        /// Created on first use, so the constructor's property setters can clear it before it
        /// exists.
        /// </summary>
        private LargeDictionary<FilterKey, Tuple<string, bool>> ParsedFilters
        {
            get
            {
                return myParsedFilters ?? (myParsedFilters = new LargeDictionary<FilterKey, Tuple<string, bool>>());
            }
        }

        /// <summary>
        /// Settable by callers; nothing in this class reads it.
        /// </summary>
        public bool IsParsingVirtualField { get; set; }

        public event EventHandler<ExcludeClosingDatesFilterRequestedEventArgs> ExcludeClosingDatesFilterRequested;

        /// <summary>
        /// Null or empty arguments are replaced by the defaults, then assigned through the property
        /// setters, which also upper-case the closing prefix and clear the cache.
        /// </summary>
        public NavFilterParser(string closingDatePrefix = null, string booleanOptionString = null, string dateFormulaUnitString = null)
        {
            if (string.IsNullOrEmpty(closingDatePrefix))
            {
                closingDatePrefix = ClosingDatePrefixDefault;
            }

            if (string.IsNullOrEmpty(booleanOptionString))
            {
                booleanOptionString = BooleanOptionStringDefault;
            }

            if (string.IsNullOrEmpty(dateFormulaUnitString))
            {
                dateFormulaUnitString = DateFormulaUnitStringDefault;
            }

            ClosingDatePrefix = closingDatePrefix;
            BooleanOptionString = booleanOptionString;
            DateFormulaUnitString = dateFormulaUnitString;
        }

        /// <summary>
        /// Creates the two lock objects used by the lazily built static prefix collections.
        /// </summary>
        static NavFilterParser()
        {
            DatePrefixesLock = new object();
            NumberPrefixesLock = new object();
        }

        public static bool HasDatePrefix(string filter)
        {
            string datePrefix;
            return HasDatePrefix(filter, out datePrefix);
        }

        /// <summary>
        /// Outputs the matched localized date prefix text, whose length ParseCalcFilterPrefixes
        /// uses to strip it.
        /// </summary>
        public static bool HasDatePrefix(string filter, out string datePrefix)
        {
            return HasLocalizedPrefix(filter, DatePrefixes, out datePrefix);
        }

        public static bool HasNumberPrefix(string filter)
        {
            string numberPrefix;
            return HasNumberPrefix(filter, out numberPrefix);
        }

        public static bool HasNumberPrefix(string filter, out string numberPrefix)
        {
            return HasLocalizedPrefix(filter, NumberPrefixes, out numberPrefix);
        }

        /// <summary>
        /// Tries a culture-aware parse with the given cultures first; only if that fails does it
        /// try the literal as a serial date number.
        /// </summary>
        public static bool TryParseDateLiteral(string literal, out DateTime date, params CultureInfo[] cultures)
        {
            bool isDateTime = DateUtility.TryParseDate(literal, out date, cultures);

            if(!isDateTime)
            {
                isDateTime = DateUtility.TryParseSerialDate(literal, out date);
            }

            return isDateTime;
        }

        /// <summary>
        /// A null field or an unknown option both give -1, which returns false with index 0; a
        /// found index is narrowed to ushort.
        /// </summary>
        public static bool TryFindOptionIndex(string option, NavFieldInfo optionField, out ushort index)
        {
            int optionIdx = optionField?.GetOptionIndex(option) ?? -1;

            index = 0;
            if (optionIdx >= 0)
            {
                index = (ushort) optionIdx;
                return true;
            }

            return false;
        }

        public string Parse(NavFilterInfo<string> filter, CultureInfo culture = null)
        {
            bool matchesBlank;
            return Parse(filter, out matchesBlank, culture);
        }

        /// <summary>
        /// A null filter throws; a null culture falls back to the current OS culture. The returned
        /// flag tells whether the parsed filter also selects blank values.
        /// </summary>
        public string Parse(NavFilterInfo<string> filter, out bool matchesBlank, CultureInfo culture = null)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            culture = culture ?? EnvironmentUtility.CurrentOSCulture;

            // The key holds every input the parse result depends on, including the culture LCID
            // and the Parsed flag, so the same text parsed under another culture gets its own
            // entry.
            FilterKey key = new FilterKey(filter.Field.Type,
                                          filter.Field.Class,
                                          filter.Field.Length,
                                          filter.Field.OptionString,
                                          filter.Field.OptionStringCaption,
                                          filter.UpperLimitRequired,
                                          filter.IsTimeFilter,
                                          filter.Value,
                                          culture.LCID,
                                          filter.Parsed);

            Tuple<string, bool> result = ParsedFilters.TryAdd(key, () =>
            {
                // All per-parse state is reset here, before any literal parser reads it; leftover
                // UpperLimit values from an earlier parse would otherwise distort the new upper
                // bound.
                Culture = culture;
                CurrentFilter = filter;
                UpperLimitRequired = filter.UpperLimitRequired;
                UpperLimit = null;
                UpperLimitFilter = null;

                string literal = filter.Value;

                // Closing-date exclusion is only recognised for Date fields; other field types
                // keep the text as is.
                if (filter.Field.Type == NavFieldType.Date)
                {
                    literal = ParseExcludeClosingDatePrefix(literal);
                }

                // Number and date calc prefixes are removed before tokenizing, so they never reach
                // the literal parsers.
                literal = ParseCalcFilterPrefixes(literal);

                bool matchesBlankParsed;
                // filter.Parsed is passed down and ends up as the isUtcDate/isUtcTime argument of
                // the Date, DateTime and Time literal parsers.
                string parsed = ParseFilter(literal, out matchesBlankParsed, filter.Parsed);

                Culture = null;

                return new Tuple<string, bool>(parsed, matchesBlankParsed);
            });

            // Marks the filter as parsed only when parsing under the invariant culture; the flag
            // is never cleared here. Because Parsed is part of FilterKey, a later parse of the
            // same filter looks up a different key.
            filter.Parsed |= culture == CultureInfo.InvariantCulture;
            matchesBlank = result.Item2;
            return result.Item1;
        }

        /// <summary>
        /// Accepts either the current or the default prefix, ignoring case. It returns the default
        /// prefix under the invariant culture and the configured prefix otherwise. With prefix "C",
        /// the ref argument "C01/31/20" becomes "01/31/20" and "C" is returned; a bare "C" returns
        /// "C" but is left unchanged.
        /// </summary>
        public string ParseClosingDatePrefix(ref string date)
        {
            if (date == null)
            {
                throw new ArgumentNullException(nameof(date));
            }

            string closePrefix = string.Empty;
            if (date.StartsWith(ClosingDatePrefix, StringComparison.CurrentCultureIgnoreCase)
                || date.StartsWith(ClosingDatePrefixDefault, StringComparison.CurrentCultureIgnoreCase))
            {
                closePrefix = Culture == CultureInfo.InvariantCulture ? ClosingDatePrefixDefault : ClosingDatePrefix;

                // The prefix is stripped only when something follows it, so a literal made of the
                // prefix alone keeps its text.
                if(date.Length > closePrefix.Length)
                {
                    date = date.Substring(closePrefix.Length);
                }
            }

            return closePrefix;
        }

        public virtual CultureInfo GetCulture()
        {
            return Culture;
        }

        /// <summary>
        /// Raises the event synchronously, so any handler's value is in the args when
        /// ExcludeClosingDatesFilter reads it.
        /// </summary>
        protected virtual void OnExcludeClosingDatesFilterRequested(ExcludeClosingDatesFilterRequestedEventArgs e)
        {
            ExcludeClosingDatesFilterRequested?.Invoke(this, e);
        }

        /// <summary>
        /// A leading special-character escape is stripped and the rest is quoted. The length check
        /// then counts characters without the case-insensitive escape, or, for quoted text, the
        /// length left after unquoting. A literal longer than the field length throws; for example
        /// "abcd" against a field of length 3 fails with 4 &gt; 3.
        /// </summary>
        protected virtual string ParseTextLiteral(string literal, bool setUpperLimit)
        {
            ParseSpecialCharacterEscape(ref literal);
            int literalLength = ParseCaseInsensitiveEscape(ref literal);

            if (IsQuoted(ref literal))
            {
                // ParseQuotedLiteral also validates the quote layout and throws on an unbalanced
                // one.
                literalLength = ParseQuotedLiteral(ref literal);
            }
            
            if (literalLength > CurrentFilter.Field.Length)
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }

            if (setUpperLimit)
            {
                SetUpperLimit(literal);
            }

            return literal;
        }

        /// <summary>
        /// Applies the text rules, but with the upper limit off. This lets the bound be recorded
        /// after the case-insensitive escape has been removed from the code value.
        /// </summary>
        protected virtual string ParseCodeLiteral(string literal, bool setUpperLimit)
        {
            literal = ParseTextLiteral(literal, false);

            if (literal.StartsWith(FilterConstants.CaseInsensitiveEscape))
            {
                literal = literal.Substring(FilterConstants.CaseInsensitiveEscape.Length);
            }

            if (setUpperLimit)
            {
                SetUpperLimit(literal);
            }

            return literal;
        }
        /// <summary>
        /// Duration, DateFormula and RecordID literals get only the special-character escape and
        /// the optional upper limit; derived parsers can override them.
        /// </summary>
        protected virtual string ParseDurationLiteral(string literal, bool setUpperLimit)
        {
            return ParseLiteralDefault(literal, setUpperLimit);
        }
        protected virtual string ParseDateFormulaLiteral(string literal, bool setUpperLimit)
        {
            return ParseLiteralDefault(literal, setUpperLimit);
        }

        protected virtual string ParseRecordIDLiteral(string literal, bool setUpperLimit)
        {
            return ParseLiteralDefault(literal, setUpperLimit);
        }

        /// <summary>
        /// Identity hook, called by the DateTime and Time parsers with the parsed flag as
        /// isUtcDateTime; overrides can shift the value before it is formatted.
        /// </summary>
        protected virtual DateTime TransformDateTime(DateTime dateTime, bool isUtcDateTime, NavFieldType navFieldType)
        {
            return dateTime;
        }

        /// <summary>
        /// Checks are tried in order: the JetTags "True"/"False" comparison, bool.TryParse, an
        /// integer (any non-zero value is true), and then the boolean option captions. With the
        /// default captions, "Yes" resolves to index 1 and so true, and "5" is true; anything else
        /// throws.
        /// </summary>
        protected bool ParseBooleanValue(string literal)
        {
            if (JetTags.AreEqual(literal, "True"))
            {
                return true;
            }

            if (JetTags.AreEqual(literal, "False"))
            {
                return false;
            }

            bool booleanTrue;
            if (!bool.TryParse(literal, out booleanTrue))
            {
                int parsedLiteral;
                if (int.TryParse(literal, out parsedLiteral) || TryParseBooleanOption(literal, out parsedLiteral))
                {
                    return parsedLiteral != 0;
                }

                throw new InvalidFilterException(CurrentFilter.Value);
            }

            return booleanTrue;
        }

        /// <summary>
        /// Each option string is split on FilterConstants.OptionSeparators and searched in turn.
        /// The first match returns its position within that string, not a running index across
        /// strings. An empty option matches the first entry that is blank or whitespace. For
        /// example, "Yes" against "No,Yes" returns 1.
        /// </summary>
        protected int FindOptionIndex(string option, params string[] optionStrings)
        {
            for (int optIdx = 0; optIdx < optionStrings.Length; ++optIdx)
            {
                string[] options = optionStrings[optIdx].Split(FilterConstants.OptionSeparators);

                for (int i = 0; i < options.Length; ++i)
                {

                    if (options[i].IsEquivalentTo(option))
                    {
                        return i;
                    }

                    if (option.Length == 0 && options[i].Trim().Length == 0)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Keeps the culture-wise greatest string seen so far; for example, "B" followed by "A"
        /// leaves "B". UpperLimit is not touched.
        /// </summary>
        protected void SetUpperLimit(string literal)
        {
            if (UpperLimitFilter == null || string.Compare(literal, UpperLimitFilter, Culture, CompareOptions.None) > 0)
            {
                UpperLimitFilter = literal;
            }
        }

        /// <summary>
        /// Returns the first localized prefix whose text starts the filter, compared
        /// case-insensitively in that prefix's own culture; a null filter returns false with a null
        /// prefix.
        /// </summary>
        private static bool HasLocalizedPrefix(string filter, IEnumerable<LocalizedString> localizedPrefixes, out string prefix)
        {
            prefix = null;
            if (filter == null)
            {
                return false;
            }

            LocalizedString localizedPrefix = localizedPrefixes.FirstOrDefault(l => filter.StartsWith(l.Value, true, l.Culture));
            if (localizedPrefix != null)
            {
                prefix = localizedPrefix.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the filter begins with a closing-date exclusion tag, the remainder is wrapped in
        /// parentheses and ANDed with the event-supplied filter. If the event supplies nothing,
        /// only the remainder is kept. A filter made of the tag alone is replaced entirely by the
        /// event-supplied filter.
        /// </summary>
        private string ParseExcludeClosingDatePrefix(string filter)
        {
            string closingDateExcludeTag;
            if (ExcludeClosingDates(filter, out closingDateExcludeTag))
            {
                if (filter.Length > closingDateExcludeTag.Length)
                {
                    filter = filter.Substring(closingDateExcludeTag.Length);
                    if (!string.IsNullOrEmpty(ExcludeClosingDatesFilter))
                    {
                        filter = $"({filter})&{ExcludeClosingDatesFilter}";
                    }
                }
                else
                {
                    filter = ExcludeClosingDatesFilter;
                }
            }

            return filter;
        }

        /// <summary>
        /// At most one number prefix and then one date prefix are removed, in that order; a number
        /// prefix appearing after a date prefix stays in the text.
        /// </summary>
        private string ParseCalcFilterPrefixes(string filter)
        {
            string numberPrefix;
            if (HasNumberPrefix(filter, out numberPrefix))
            {
                filter = filter.Substring(numberPrefix.Length);
            }

            string datePrefix;
            if (HasDatePrefix(filter, out datePrefix))
            {
                filter = filter.Substring(datePrefix.Length);
            }

            return filter;
        }

        /// <summary>
        /// A wildcard filter yields an empty string that matches blank. After parsing, any
        /// unconsumed token means trailing text, which throws. An empty filter produces no tokens
        /// and an empty result that matches blank.
        /// </summary>
        private string ParseFilter(string filter, out bool matchesBlank, bool filterParsed)
        {
            matchesBlank = true;

            if (filter.IsWildcardFilter())
            {
                return string.Empty;
            }

            StringBuilder parsedFilter = new StringBuilder();
            Tokenizer.Filter = filter;

            if (Tokenizer.MoveNext())
            {
                ParseTerm(parsedFilter, out matchesBlank, filterParsed);
            }

            if (Tokenizer.HasToken)
            {
                throw new InvalidFilterException(filter);
            }

            NavFieldType fieldType = CurrentFilter.Field.Type;
            // When an upper limit is required, the whole parsed expression is replaced by the
            // range separator followed by the highest upper bound text. Binary and BLOB fields are
            // exempt because their parser never records a bound. A filter that supplied no bound
            // throws UpperLimitRequiredException.
            if (UpperLimitRequired && fieldType != NavFieldType.Binary && fieldType != NavFieldType.BLOB)
            {
                if (UpperLimitFilter == null)
                {
                    throw new UpperLimitRequiredException(CurrentFilter.Field.Name);
                }

                parsedFilter.Clear();
                parsedFilter.Append(FilterConstants.RangeSeparator);
                parsedFilter.Append(UpperLimitFilter);
            }

            return parsedFilter.ToString();
        }

        /// <summary>
        /// OR binds loosest. The blank flag is ORed across the alternatives, so one alternative
        /// that matches blank makes the whole term match blank.
        /// </summary>
        private void ParseTerm(StringBuilder filter, out bool matchesBlank, bool filterParsed)
        {
            ParseFactor(filter, out matchesBlank, filterParsed);

            while (Tokenizer.CurrentTokenIs(FilterTags.OrToken))
            {
                Tokenizer.MoveNext();
                filter.Append(FilterTags.OrToken);
                bool parsedLiteralMatchesBlank;
                ParseFactor(filter, out parsedLiteralMatchesBlank, filterParsed);
                matchesBlank = matchesBlank || parsedLiteralMatchesBlank;
            }
        }

        /// <summary>
        /// AND binds tighter than OR. The blank flag is ANDed, so every operand must match blank.
        /// </summary>
        private void ParseFactor(StringBuilder filter, out bool matchesBlank, bool filterParsed)
        {
            ParseParens(filter, out matchesBlank, filterParsed);

            while (Tokenizer.CurrentTokenIs(FilterTags.AndToken))
            {
                Tokenizer.MoveNext();
                filter.Append(FilterTags.AndToken);
                bool parsedLiteralMatchesBlank;
                ParseParens(filter, out parsedLiteralMatchesBlank, filterParsed);
                matchesBlank = matchesBlank && parsedLiteralMatchesBlank;
            }
        }

        /// <summary>
        /// A parenthesised group re-enters ParseTerm; a missing closing parenthesis throws with the
        /// original filter text.
        /// </summary>
        private void ParseParens(StringBuilder filter, out bool matchesBlank, bool filterParsed)
        {
            if (Tokenizer.CurrentTokenIs(FilterTags.LeftParenthesis))
            {
                Tokenizer.MoveNext();
                filter.Append(FilterTags.LeftParenthesis);
                ParseTerm(filter, out matchesBlank, filterParsed);

                if (!Tokenizer.CurrentTokenIs(FilterTags.RightParenthesis))
                {
                    throw new InvalidFilterException(CurrentFilter.Value);
                }

                filter.Append(FilterTags.RightParenthesis);
                Tokenizer.MoveNext();
            }
            else
            {
                ParseCompare(filter, out matchesBlank, filterParsed);
            }
        }

        /// <summary>
        /// Handles three shapes: an operator (comparison or leading range) followed by a literal, a
        /// "start..end" range, and a plain literal. Any other token throws.
        /// </summary>
        private void ParseCompare(StringBuilder filter, out bool matchesBlank, bool filterParsed)
        {
            if (Tokenizer.CurrentTokenIs(FilterTokenType.Compare) || Tokenizer.CurrentTokenIs(FilterTokenType.Range))
            {
                string compareTag = Tokenizer.Token.Value;
                filter.Append(compareTag);
                Tokenizer.MoveNext();

                if (!Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                {
                    throw new InvalidFilterException(CurrentFilter.Value);
                }

                // Only operators that bound from above can contribute to the upper limit:
                // less-than, less-or-equal, and a leading range such as "..X".
                bool setUpperLimit = UpperLimitRequired
                                     && (compareTag == FilterTags.LessThanToken
                                         || compareTag == FilterTags.LessThanEqualsToken
                                         || compareTag == FilterTags.RangeToken);

                bool parsedLiteralMatchesBlank;
                ParseLiteral(filter, setUpperLimit, out parsedLiteralMatchesBlank, filterParsed);
                matchesBlank = ComparisonMatchesBlank(compareTag, parsedLiteralMatchesBlank);
            }
            else if (Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
            {
                // A one-token lookahead decides between a range and a plain literal; MovePrevious
                // steps back so ParseLiteral reads the literal token.
                Tokenizer.MoveNext();

                if (Tokenizer.CurrentTokenIs(FilterTokenType.Range))
                {
                    Tokenizer.MovePrevious();
                    ParseLiteral(filter, false, out matchesBlank, filterParsed);

                    // startValue holds the whole buffer up to and including the start literal, so
                    // the time rewrite below keeps anything emitted earlier in the expression.
                    string startValue = filter.ToString();

                    filter.Append(FilterTags.RangeToken);
                    Tokenizer.MoveNext();

                    // The end literal is optional, which allows open-ended ranges like "X.."; only
                    // the end literal may set the upper limit.
                    if (Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                    {
                        bool parsedOtherLiteralMatchesBlank;
                        ParseLiteral(filter, UpperLimitRequired, out parsedOtherLiteralMatchesBlank, filterParsed);
                    }

                    // If Time Field Type, check to see if the "start" is in fact greater than the "end" (possible user error).
                    // If Start is greater than End, then this is a combination filter, such as: 15:00:00..|..06:00:00
                    // Combination filter builds differently (if there is a "select" asked for) so recreate the query string accordingly.
                    if (CurrentFilter.Field.Type == NavFieldType.Time)
                    {
                        // endValue is the text after the last range separator. For an open-ended
                        // range it is empty, so no rewrite happens.
                        string endValue = filter.ToString().Substring(filter.ToString().LastIndexOf(FilterConstants.RangeSeparator) + FilterConstants.RangeSeparator.Length);
                        if (endValue.Length > 0 && CompareStartEndTimes(startValue, endValue))
                        {
                            filter.Clear();
                            filter.Append(startValue);
                            filter.Append(FilterTags.RangeToken + FilterTags.OrToken + FilterTags.RangeToken);
                            filter.Append(endValue);
                        }
                    }
                }
                else
                {
                    Tokenizer.MovePrevious();
                    ParseLiteral(filter, UpperLimitRequired, out matchesBlank, filterParsed);
                }
            }
            else
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }
        }

        /// <summary>
        /// Returns true only when the start parses to a later time than the end. A literal that
        /// fails DateTime.TryParse compares as DateTime.MinValue. If either literal is longer than
        /// 11 characters and both contain a colon, false is returned without parsing.
        /// </summary>
        private bool CompareStartEndTimes(string literal1, string literal2)
        {
            if ((literal1.Length > 11 || literal2.Length > 11) && literal1.Contains(":") && literal2.Contains(":"))
            {
                return false;
            }

            DateTime start;
            DateTime.TryParse(literal1, out start);
            DateTime end;
            DateTime.TryParse(literal2, out end);
            if (start.CompareTo(end) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the current token, appends the result and advances the tokenizer. The literal
        /// matches blank only if its parsed form equals FilterConstants.BlankFilter. FlowFilter
        /// fields reject any wildcard or case-insensitive token with InvalidFlowFilterException.
        /// </summary>
        private void ParseLiteral(StringBuilder filter, bool setUpperLimit, out bool matchesBlank, bool filterParsed)
        {
            string parsed = ParseLiteral(Tokenizer.Token.Value, setUpperLimit, filterParsed);
            matchesBlank = parsed == FilterConstants.BlankFilter;

            if (CurrentFilter.Field.Class == NavFieldClass.FlowFilter)
            {
                if (CurrentFilter.ContainsWildcard || parsed.Contains(FilterTags.CaseInsensitiveToken))
                {
                    throw new InvalidFlowFilterException(CurrentFilter.Value);
                }
            }

            filter.Append(parsed);

            Tokenizer.MoveNext();
        }

        /// <summary>
        /// The literal is trimmed first, so surrounding spaces never count toward the text length
        /// check or break numeric parsing.
        /// </summary>
        private string ParseLiteral(string literal, bool setUpperLimit, bool filterParsed)
        {
            literal = literal.Trim();

            switch (CurrentFilter.Field.Type)
            {
                case NavFieldType.OemCode:
                case NavFieldType.Code:
                    return ParseCodeLiteral(literal, setUpperLimit);
                case NavFieldType.OemText:
                case NavFieldType.Text:
                    return ParseTextLiteral(literal, setUpperLimit);
                case NavFieldType.Date:
                    return ParseDateLiteral(literal, setUpperLimit, filterParsed);
                case NavFieldType.DateTime:
                    return ParseDateTimeLiteral(literal, setUpperLimit, filterParsed, CurrentFilter.Field.Type);
                case NavFieldType.Boolean:
                    return ParseBooleanLiteral(literal, setUpperLimit);
                case NavFieldType.Integer:
                    return ParseIntegerLiteral(literal, setUpperLimit);
                case NavFieldType.Option:
                    return ParseOptionLiteral(literal, setUpperLimit);
                case NavFieldType.Decimal:
                    return ParseDecimalLiteral(literal, setUpperLimit);
                case NavFieldType.BigInteger:
                    return ParseBigIntegerLiteral(literal, setUpperLimit);
                case NavFieldType.Binary:
                case NavFieldType.BLOB:
                    return ParseBinaryLiteral(literal);
                case NavFieldType.Duration:
                    return ParseDurationLiteral(literal, setUpperLimit);
                case NavFieldType.DateFormula:
                    return ParseDateFormulaLiteral(literal, setUpperLimit);
                case NavFieldType.Time:
                    return ParseTimeLiteral(literal, setUpperLimit, filterParsed, CurrentFilter.Field.Type);
                case NavFieldType.RecordID:
                    return ParseRecordIDLiteral(literal, setUpperLimit);
                default:
                    return ParseLiteralDefault(literal, setUpperLimit);
            }
        }

        /// <summary>
        /// Only the special-character escape is applied, with the default quoting; the value itself
        /// is not validated.
        /// </summary>
        private string ParseLiteralDefault(string literal, bool setUpperLimit)
        {
            ParseSpecialCharacterEscape(ref literal);

            if (setUpperLimit)
            {
                SetUpperLimit(literal);
            }

            return literal;
        }

        /// <summary>
        /// Binary and BLOB fields accept only an empty or wildcard literal; any other value throws.
        /// A quoted input is re-quoted on output.
        /// </summary>
        private string ParseBinaryLiteral(string literal)
        {
            bool quoted = false;

            ParseSpecialCharacterEscape(ref literal);
            if (IsQuoted(ref literal))
            {
                literal = literal.Unquote(QuoteCharacter);
                quoted = true;
            }

            if (literal != string.Empty && !literal.IsWildcardFilter())
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }

            if (quoted)
            {
                literal = literal.Quote(QuoteCharacter);
            }

            return literal;
        }

        /// <summary>
        /// The escape is stripped without quoting. An empty quoted literal is returned as is. When
        /// isUtcDate is set, the literal is first parsed with the invariant culture and rewritten
        /// in the OS short date pattern. It is then normalized by DateUtility, trimmed of date
        /// separators at both ends, and given back its closing prefix.
        /// </summary>
        private string ParseDateLiteral(string literal, bool setUpperLimit, bool isUtcDate)
        {
            ParseSpecialCharacterEscape(ref literal, false);
            if (IsQuoted(ref literal))
            {
                if (Equals(literal, "''"))
                {
                    return literal;
                }

                literal = literal.Unquote(QuoteCharacter);
            }

            // needed to get closeDatePrefix out of literal for parseTimeZone date conversion.
            string closePrefix = ParseClosingDatePrefix(ref literal);

            // Convert literal to US format MM/DD/YY for utc/time zone conversion.
            if (isUtcDate)
            {
                DateTime result;
                if (!DateTime.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    throw new InvalidFilterException(CurrentFilter.Value);
                }

                literal = result.ToString(EnvironmentUtility.CurrentOSCulture.DateTimeFormat.ShortDatePattern, EnvironmentUtility.CurrentOSCulture);
            }

            DateTime dateTime;
            if (TryParseDateLiteral(DateUtility.FormatDate(literal), out dateTime, Culture))
            {
                string trimmedDateFilter = DateUtility.DateToString(dateTime, Culture).Trim(Culture.DateTimeFormat.DateSeparator.ToCharArray());
                // put time zone char(s) back in the literal if needed
                string dateFilter = closePrefix + trimmedDateFilter;
                if(setUpperLimit)
                {
                    SetUpperLimit(dateTime, dateFilter);
                }

                return dateFilter;
            }

            throw new InvalidFilterException(CurrentFilter.Value);
        }

        /// <summary>
        /// No quote handling happens here. A literal that cannot be parsed as a date is returned
        /// unchanged instead of throwing, except in the isUtcDate branch, where a failed invariant
        /// parse throws.
        /// </summary>
        private string ParseDateTimeLiteral(string literal, bool setUpperLimit, bool isUtcDate, NavFieldType navFieldType)
        {
            DateTime dateTime;
            ParseSpecialCharacterEscape(ref literal, false);

            // Convert DetaiTime literal to U.S. format "mm/dd/yy HH:mm:ss.ss" for utc/time zone conversion.
            if (isUtcDate)
            {
                if (!DateTime.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                {
                    throw new InvalidFilterException(CurrentFilter.Value);
                }
                literal = dateTime.ToString(EnvironmentUtility.CurrentOSCulture.DateTimeFormat.FullDateTimePattern, EnvironmentUtility.CurrentOSCulture);
            }

            if (TryParseDateLiteral(literal, out dateTime, Culture))
            {
                dateTime = TransformDateTime(dateTime, isUtcDate, navFieldType);
                var dateTimeFilter = DateUtility.DateTimeToString(dateTime, Culture);
                if(setUpperLimit)
                {
                    SetUpperLimit(dateTime, dateTimeFilter);
                }

                return dateTimeFilter;
            }

            //DateTime filter may incude a wildcard i.e. 10/10/16..*
            return literal;
        }

        /// <summary>
        /// The literal is normalized to "1" or "0"; an unquoted or quoted form is accepted, and
        /// anything ParseBooleanValue rejects throws.
        /// </summary>
        private string ParseBooleanLiteral(string literal, bool setUpperLimit)
        {
            ParseSpecialCharacterEscape(ref literal, false);
            if (IsQuoted(ref literal))
            {
                literal = literal.Unquote(QuoteCharacter);
            }

            bool boolValue = ParseBooleanValue(literal);
            string parsedLiteral = boolValue ? BooleanTrue : BooleanFalse;

            // The first value seen is always recorded, after which only a true value overwrites
            // it, so true is the higher bound: "false" then "true" leaves UpperLimit true and
            // UpperLimitFilter "1".
            if (setUpperLimit && (UpperLimit == null | boolValue))
            {
                UpperLimit = boolValue;
                UpperLimitFilter = parsedLiteral;
            }

            return parsedLiteral;
        }

        /// <summary>
        /// The literal is validated with int.TryParse, but the original text is returned after
        /// unquoting and escape removal, not a reformatted number.
        /// </summary>
        private string ParseIntegerLiteral(string literal, bool setUpperLimit)
        {
            ParseSpecialCharacterEscape(ref literal, false);
            if (IsQuoted(ref literal))
            {
                literal = literal.Unquote(QuoteCharacter);
            }

            int parsedLiteral;
            if (!int.TryParse(literal, out parsedLiteral))
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }

            if (setUpperLimit)
            {
                SetUpperLimit(parsedLiteral, literal);
            }

            return literal;
        }

        /// <summary>
        /// A numeric literal is returned as is, without checking that the index exists in the
        /// option string. Any other literal is unquoted and looked up by caption; the index is
        /// returned as text, and an unknown caption throws.
        /// </summary>
        private string ParseOptionLiteral(string literal, bool setUpperLimit)
        {
            int optionIdx;
            ParseSpecialCharacterEscape(ref literal, false);
            if (int.TryParse(literal, out optionIdx))
            {
                if (setUpperLimit)
                {
                    SetUpperLimit(optionIdx, literal);
                }

                return literal;
            }

            if (IsQuoted(ref literal))
            {
                literal = literal.Unquote(QuoteCharacter);
            }

            optionIdx = CurrentFilter.Field?.GetOptionIndex(literal) ?? -1;

            if (optionIdx >= 0)
            {
                if (setUpperLimit)
                {
                    SetUpperLimit(optionIdx, optionIdx.ToString());
                }

                return optionIdx.ToString();
            }

            throw new InvalidFilterException(CurrentFilter.Value);
        }

        /// <summary>
        /// Parses with the OS culture and NumberStyles.Any, enforces the FilterConstants decimal
        /// bounds, and re-emits the value in the parse Culture. For example, if the OS culture uses
        /// a comma decimal separator and Culture is invariant, "1,5" becomes "1.5".
        /// </summary>
        private string ParseDecimalLiteral(string literal, bool setUpperLimit)
        {
            decimal parsedLiteral;

            ParseSpecialCharacterEscape(ref literal, false);
            if (IsQuoted(ref literal))
            {
                literal = literal.Unquote(QuoteCharacter);
            }
            
            if (!decimal.TryParse(literal, NumberStyles.Any, EnvironmentUtility.CurrentOSCulture, out parsedLiteral))
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }

            if (parsedLiteral < FilterConstants.MinDecimal || parsedLiteral > FilterConstants.MaxDecimal)
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }

            string literalStr = parsedLiteral.ToString(Culture);
            if (setUpperLimit)
            { 
                if (UpperLimit == null || parsedLiteral > (decimal)UpperLimit)
                {
                    UpperLimit = parsedLiteral;
                    UpperLimitFilter = literalStr;
                }
            }

            return literalStr;
        }

        /// <summary>
        /// Same shape as the integer parser but with long, and the typed upper limit compares long
        /// values.
        /// </summary>
        private string ParseBigIntegerLiteral(string literal, bool setUpperLimit)
        {
            ParseSpecialCharacterEscape(ref literal, false);
            if (IsQuoted(ref literal))
            {
                literal = literal.Unquote(QuoteCharacter);
            }

            long parsedLiteral;
            if (!long.TryParse(literal, out parsedLiteral))
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }

            if (setUpperLimit)
            {
                if (UpperLimit == null || parsedLiteral > (long)UpperLimit)
                {
                    UpperLimit = parsedLiteral;
                    UpperLimitFilter = literal;
                }
            }

            return literal;
        }

        /// <summary>
        /// The escape is stripped with quoting, and an empty quoted literal is returned as is. A
        /// parsed time goes through TransformDateTime and is formatted by DateUtility.TimeToString;
        /// the result is re-quoted if the input was quoted. Unparseable text throws.
        /// </summary>
        private string ParseTimeLiteral(string literal, bool setUpperLimit, bool isUtcTime, NavFieldType navFieldType)
        {
            DateTime dateTime;
            bool isQuoted = false;

            ParseSpecialCharacterEscape(ref literal);

            if (IsQuoted(ref literal))
            {
                isQuoted = true;
                if (Equals(literal, "''"))
                {
                    return literal;
                }
                literal = literal.Unquote(QuoteCharacter);
            }

            if (TryParseDateLiteral(literal, out dateTime, Culture))
            {
                dateTime = TransformDateTime(dateTime, isUtcTime, navFieldType);
                literal = DateUtility.TimeToString(dateTime, Culture);
                if(setUpperLimit)
                {
                    SetUpperLimit(dateTime, literal);
                }

                if (isQuoted)
                {
                    literal = literal.Quote(QuoteCharacter);
                    return literal;
                }
            }
            else
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }

            return literal;
        }

        /// <summary>
        /// Looks in the custom captions first and then in the default "No,Yes"; any index at or
        /// above 0 counts as found.
        /// </summary>
        private bool TryParseBooleanOption(string literal, out int result)
        {
            result = FindOptionIndex(literal, BooleanOptionString, BooleanOptionStringDefault);
            
            return result >= 0;
        }

        /// <summary>
        /// When the literal starts with the special-character escape and has more text after it,
        /// the escape is removed and the rest is quoted if requested. A literal made only of the
        /// escape becomes an empty quoted literal.
        /// </summary>
        private void ParseSpecialCharacterEscape(ref string literal, bool quote = true)
        {
            if (!literal.StartsWith(FilterConstants.SpecialCharacterEscape))
            {
                return;
            }

            if (literal.Length > FilterConstants.SpecialCharacterEscape.Length)
            {
                literal = literal.Substring(FilterConstants.SpecialCharacterEscape.Length);
                if (quote)
                {
                    literal = literal.Quote(QuoteCharacter);
                }

                return;
            }

            literal = "''";
        }

        /// <summary>
        /// The literal is not modified, even though it is passed by ref. The method only returns
        /// the length that the text length check should use, which excludes the escape.
        /// </summary>
        private int ParseCaseInsensitiveEscape(ref string literal)
        {
            if (!literal.StartsWith(FilterConstants.CaseInsensitiveEscape))
            {
                return literal.Length;
            }

            return literal.Length - FilterConstants.CaseInsensitiveEscape.Length;
        }

        /// <summary>
        /// Parses for all unescaped Quote characters. This can be the start or end
        /// of a filter (or the entire filter) but it should not be at the start of 
        /// the unquoted literal.
        /// </summary>
        private int ParseQuotedLiteral(ref string literal)
        {
            // unescapedNumberOfQuotes counts the quotes before the first non-quote character.
            // literalIndex ends up as the number of trailing quotes. quoteEncountered becomes true
            // once any non-quote character is seen.
            int unescapedNumberOfQuotes = 0;
            int literalIndex = 0;
            bool quoteEncountered = false;
            bool inLiteral = false;

            if (!IsQuoted(ref literal))
            {
                return literal.Length;
            }

            if(literal == "''")
            {
                return literal.Unquote(QuoteCharacter).Length;
            }

            foreach (char cha in literal.ToCharArray())
            {
                if (cha != QuoteCharacter)
                {
                    inLiteral = true;
                    quoteEncountered = true;
                    literalIndex = 0;
                }
                else
                {
                    ++literalIndex;
                }

                if (!inLiteral)
                {
                    ++unescapedNumberOfQuotes;
                }
            }

            // Text containing other characters is rejected when its leading or trailing quote run
            // is even. A literal made only of quotes is rejected when its length is odd. For
            // example, "'abc'" (1 and 1) passes, "''abc'" (leading 2) throws, and "'''" (3 quotes
            // only) throws.
            if ((unescapedNumberOfQuotes % 2 == 0 || literalIndex % 2 == 0) && quoteEncountered
                || literal.Length % 2 != 0 && !quoteEncountered)
            {
                throw new InvalidFilterException(CurrentFilter.Value);
            }

            return literal.Unquote(QuoteCharacter).Length;
        }

        /// <summary>
        /// A literal that starts with a quote but does not end with one gets a closing quote
        /// appended, so callers can always unquote it. A lone quote counts as both start and end
        /// and is left unchanged.
        /// </summary>
        private bool IsQuoted(ref string literal)
        {
            string quote = QuoteCharacter.ToString();
            if (literal.StartsWith(quote))
            {
                if (!literal.EndsWith(quote))
                {
                    literal += quote;       //only entered word or phrase is quote-prefixed
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Excludes certain closing dates from a filter
        /// </summary>
        /// <param name="filter">The filter to process</param>
        /// <param name="tag">An output argument indicating which string was found within the filter.</param>
        /// <returns>true if <paramref name="filter"/> starts with a closing date exclusion tag, false otherwise.</returns>
        private bool ExcludeClosingDates(string filter, out string tag)
        {
            // Four tags are tried in order: configured prefix with the AND token (prefix match),
            // configured prefix alone (whole match), then the same two with the default prefix. A
            // null third format argument formats as empty. On no match, the tag is empty.
            tag = string.Format("{0}{1}{2}", FilterTags.NotEqualsToken, ClosingDatePrefix, FilterTags.AndToken);
            if (filter.StartsWith(tag, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            tag = string.Format("{0}{1}{2}", FilterTags.NotEqualsToken, ClosingDatePrefix, null);
            if (filter.IsEquivalentTo(tag))
            {
                return true;
            }

            tag = string.Format("{0}{1}{2}", FilterTags.NotEqualsToken, ClosingDatePrefixDefault, FilterTags.AndToken);
            if (filter.StartsWith(tag, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            tag = string.Format("{0}{1}{2}", FilterTags.NotEqualsToken, ClosingDatePrefixDefault, null);
            if (filter.IsEquivalentTo(tag))
            {
                return true;
            }

            tag = string.Empty;
            return false;
        }

        /// <summary>
        /// A bare range operator always matches blank, and not-equals inverts the literal's flag.
        /// Any other operator matches blank only when it contains the equals separator and the
        /// literal is blank, so "&lt;=" on a blank literal matches blank and "&lt;" does not.
        /// </summary>
        private bool ComparisonMatchesBlank(string compareToken, bool literalMatchesBlank)
        {
            if (compareToken == FilterConstants.RangeSeparator)
            {
                return true;
            }

            if (compareToken == FilterTags.NotEqualsToken)
            {
                return !literalMatchesBlank;
            }

            return literalMatchesBlank && compareToken.Contains(FilterConstants.EqualsSeparator);
        }

        /// <summary>
        /// Keeps the latest DateTime seen together with the text it was emitted as.
        /// </summary>
        private void SetUpperLimit(DateTime literal, string literalFilter)
        {
            if (UpperLimit == null || DateTime.Compare(literal, (DateTime)UpperLimit) > 0)
            {
                UpperLimit = literal;
                UpperLimitFilter = literalFilter;
            }
        }

        /// <summary>
        /// Keeps the largest int seen and its text. It is used by the integer parser and, for index
        /// values, by the option parser.
        /// </summary>
        private void SetUpperLimit(int literal, string literalFilter)
        {
            if (UpperLimit == null || literal > (int)UpperLimit)
            {
                UpperLimit = literal;
                UpperLimitFilter = literalFilter;
            }
        }

        /// <summary>
        /// True when the literal equals any localized string's value, ignoring case in that entry's
        /// culture.
        /// </summary>
        private bool IsLocalizedString(string literal, IEnumerable<LocalizedString> localizedStrings)
        {
            return localizedStrings.Any(localizedString => string.Compare(literal, localizedString.Value, true, localizedString.Culture) == 0);
        }

        /// <summary>
        /// Value key for ParsedFilters. Null strings are stored as empty, so Equals and GetHashCode
        /// can call methods on them without a null check.
        /// </summary>
        private class FilterKey
        {
            private NavFieldType FieldType { get; }

            private NavFieldClass FieldClass { get; }
 
            private int Length { get; }

            private string OptionString { get; }

            private string OptionStringCaption { get; }

            private bool UpperLimitRequred { get; }

            private bool IsTimeFilter { get; }

            private string FilterValue { get; }

            private int Lcid { get; }

            private bool Parsed { get; }

            public FilterKey(NavFieldType fieldType,
                             NavFieldClass fieldClass,
                             int length,
                             string optionString,
                             string optionStringCaption,
                             bool upperLimitRequired,
                             bool isTimeFilter,
                             string filterValue,
                             int lcid,
                             bool parsed)
            {
                FieldType = fieldType;
                FieldClass = fieldClass;
                Length = length;
                OptionString = optionString ?? string.Empty;
                OptionStringCaption = optionStringCaption ?? string.Empty;
                UpperLimitRequred = upperLimitRequired;
                IsTimeFilter = isTimeFilter;
                FilterValue = filterValue ?? string.Empty;
                Lcid = lcid;
                Parsed = parsed;
            }

            /// <summary>
            /// Keys of different runtime types never match; otherwise all ten components must be
            /// equal, with strings compared ordinally via string.Equals.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                FilterKey other = (FilterKey) obj;

                if (FieldType != other.FieldType)
                {
                    return false;
                }

                if (FieldClass != other.FieldClass)
                {
                    return false;
                }

                if (Length != other.Length)
                {
                    return false;
                }

                if (!OptionString.Equals(other.OptionString))
                {
                    return false;
                }

                if (!OptionStringCaption.Equals(other.OptionStringCaption))
                {
                    return false;
                }

                if (UpperLimitRequred != other.UpperLimitRequred)
                {
                    return false;
                }

                if (IsTimeFilter != other.IsTimeFilter)
                {
                    return false;
                }

                if (!FilterValue.Equals(other.FilterValue))
                {
                    return false;
                }

                if (Lcid != other.Lcid)
                {
                    return false;
                }

                if (Parsed != other.Parsed)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Combines components by adding their hash codes and raw integers; keys that compare
            /// equal under Equals always produce the same sum.
            /// </summary>
            public override int GetHashCode()
            {
                return FilterValue.GetHashCode() +
                       FieldClass.GetHashCode() +
                       Length +
                       OptionString.GetHashCode() +
                       OptionStringCaption.GetHashCode() +
                       UpperLimitRequred.GetHashCode() +
                       IsTimeFilter.GetHashCode() +
                       Lcid +
                       Parsed.GetHashCode();
            }
        }
    }
}
