/*
 * Defines the string tokens of a filter syntax: wildcards and escapes, delimiters, quoting, link
 * and prefetch markers, range and equality separators, and the bounds for decimal values. Date and
 * number prefixes are localized. Each nested class pairs a CultureInfo with that culture's prefix
 * text, and the two arrays at the end gather those pairs into one list per kind. Every member is
 * either a compile-time constant or a static readonly field built once when the class first
 * initializes.
 */
using System;
using System.Globalization;

namespace GartaDex
{
    internal static class FilterConstants
    {
        public const string WildcardFilter = "*";
        /// <summary>
        /// Is SpecialCharacterEscape followed by WildcardFilter, so a change to either of those has
        /// to be mirrored here by hand.
        /// </summary>
        public const string EscapedWildcardFilter = "@@*";
        /// <summary>
        /// The wildcard wrapped in single quotes, the same quote character that BlankFilter doubles
        /// up.
        /// </summary>
        public const string QuotedWildcardFilter = "'*'";
        public const string WildcardFilterSingleMatch = "?";
        /// <summary>
        /// This two-character escape starts with CaseInsensitiveEscape, so a scan that tests for a
        /// single '@' first will also match the start of '@@'.
        /// </summary>
        public const string SpecialCharacterEscape = "@@";
        public const string CaseInsensitiveEscape = "@";

        /// <summary>
        /// Holds the same value as WildcardFilter, but the two are separate constants and can drift
        /// apart.
        /// </summary>
        public const string SelectAllIdentifier = "*";

        public const string FilterPrefix = "||";

        public const string Delimiter = ",";
        public const string DelimiterFrom = "FROM";
        /// <summary>
        /// A dot, the word dbo in double quotes, and another dot.
        /// </summary>
        public const string DelimiterDbo = ".\"dbo\".";
        /// <summary>
        /// Holds one double-quote character, the same quote that surrounds dbo in DelimiterDbo.
        /// </summary>
        public const string DelimiterSlash = "\"";
        public const string DelimiterDollar = "$";

        /// <summary>
        /// Is a ∞ character followed by FilterPrefix.
        /// </summary>
        public const string LinkPrefix = "∞||";

        public const string BlankFilter = "''";

        /// <summary>
        /// Equal to the En and EnUS entries of DatePrefixes, just as NumberPrefix equals
        /// NumberPrefixes.En.
        /// </summary>
        public const string DatePrefix = "Date&";
        public const string NumberPrefix = "Number&";

        /// <summary>
        /// A single non-ASCII character, so it differs from every ASCII token above.
        /// </summary>
        public const string PrefetchRelativeFilter = "∛";

        /// <summary>
        /// Two characters long, so splitting on it needs a string separator rather than a char like
        /// OptionSeparators.
        /// </summary>
        public const string RangeSeparator = "..";
        public const string EqualsSeparator = "=";
        /// <summary>
        /// The same comma as Delimiter, stored as a char array, the parameter shape String.Split
        /// takes.
        /// </summary>
        public static readonly char[] OptionSeparators = { ',' };

        /// <summary>
        /// The range of a NAV Decimal.
        /// </summary>
        public const decimal MinDecimal = -999999999999999.99m;
        /// <summary>
        /// Symmetric bounds with 15 integer digits and two fractional digits, well inside the range
        /// of System.Decimal, so both literals are exact.
        /// </summary>
        public const decimal MaxDecimal = 999999999999999.99m;


        /// <summary>
        /// Prefix texts are not unique per culture: cs, de, nl and sv share Datum&amp;, da and no
        /// share Dato&amp;, en and fr share Date&amp;, and it and pt share Data&amp;. Matching on
        /// the text alone therefore cannot identify the culture.
        /// </summary>
        public static class DatePrefixes
        {
            /// <summary>
            /// Each CultureInfo is created during static initialization, so a culture name the
            /// runtime does not recognise makes the constructor throw at that point and fails the
            /// whole class.
            /// </summary>
            public static readonly Tuple<CultureInfo, string> Cs = new Tuple<CultureInfo, string>(new CultureInfo("cs"), "Datum&");
            public static readonly Tuple<CultureInfo, string> Da = new Tuple<CultureInfo, string>(new CultureInfo("da"), "Dato&");
            public static readonly Tuple<CultureInfo, string> De = new Tuple<CultureInfo, string>(new CultureInfo("de"), "Datum&");
            public static readonly Tuple<CultureInfo, string> El = new Tuple<CultureInfo, string>(new CultureInfo("el"), "Ημερομηνία&");
            public static readonly Tuple<CultureInfo, string> En = new Tuple<CultureInfo, string>(new CultureInfo("en"), "Date&");
            public static readonly Tuple<CultureInfo, string> EnUS = new Tuple<CultureInfo, string>(new CultureInfo("en-US"), "Date&");
            public static readonly Tuple<CultureInfo, string> Es = new Tuple<CultureInfo, string>(new CultureInfo("es"), "Fecha&");
            public static readonly Tuple<CultureInfo, string> Fi = new Tuple<CultureInfo, string>(new CultureInfo("fi"), "Päivämäärä&");
            public static readonly Tuple<CultureInfo, string> Fr = new Tuple<CultureInfo, string>(new CultureInfo("fr"), "Date&");
            public static readonly Tuple<CultureInfo, string> Hu = new Tuple<CultureInfo, string>(new CultureInfo("hu"), "Dátum&");
            public static readonly Tuple<CultureInfo, string> Is = new Tuple<CultureInfo, string>(new CultureInfo("is"), "Dagsetning&");
            public static readonly Tuple<CultureInfo, string> It = new Tuple<CultureInfo, string>(new CultureInfo("it"), "Data&");
            /// <summary>
            /// Unlike the other prefixes, the Japanese one puts the ampersand in parentheses after
            /// a space, so it does not end with '&amp;'.
            /// </summary>
            public static readonly Tuple<CultureInfo, string> Ja = new Tuple<CultureInfo, string>(new CultureInfo("ja"), "日付 (&)");
            public static readonly Tuple<CultureInfo, string> Nl = new Tuple<CultureInfo, string>(new CultureInfo("nl"), "Datum&");
            public static readonly Tuple<CultureInfo, string> No = new Tuple<CultureInfo, string>(new CultureInfo("no"), "Dato&");
            public static readonly Tuple<CultureInfo, string> Pl = new Tuple<CultureInfo, string>(new CultureInfo("pl"), "Daty&");
            public static readonly Tuple<CultureInfo, string> Pt = new Tuple<CultureInfo, string>(new CultureInfo("pt"), "Data&");
            public static readonly Tuple<CultureInfo, string> Ru = new Tuple<CultureInfo, string>(new CultureInfo("ru"), "Дата&");
            public static readonly Tuple<CultureInfo, string> Sv = new Tuple<CultureInfo, string>(new CultureInfo("sv"), "Datum&");
        }

        /// <summary>
        /// Texts are shared here as well: da, de, nl, no and sv all use Nummer&amp;, fi and it use
        /// Numero&amp;, and es and pt use Número&amp;.
        /// </summary>
        public static class NumberPrefixes
        {
            public static readonly Tuple<CultureInfo, string> Cs = new Tuple<CultureInfo, string>(new CultureInfo("cs"), "Číslo&");
            public static readonly Tuple<CultureInfo, string> Da = new Tuple<CultureInfo, string>(new CultureInfo("da"), "Nummer&");
            public static readonly Tuple<CultureInfo, string> De = new Tuple<CultureInfo, string>(new CultureInfo("de"), "Nummer&");
            public static readonly Tuple<CultureInfo, string> El = new Tuple<CultureInfo, string>(new CultureInfo("el"), "Αριθμός&");
            public static readonly Tuple<CultureInfo, string> En = new Tuple<CultureInfo, string>(new CultureInfo("en"), "Number&");
            public static readonly Tuple<CultureInfo, string> EnUS = new Tuple<CultureInfo, string>(new CultureInfo("en-US"), "Number&");
            public static readonly Tuple<CultureInfo, string> Es = new Tuple<CultureInfo, string>(new CultureInfo("es"), "Número&");
            public static readonly Tuple<CultureInfo, string> Fi = new Tuple<CultureInfo, string>(new CultureInfo("fi"), "Numero&");
            public static readonly Tuple<CultureInfo, string> Fr = new Tuple<CultureInfo, string>(new CultureInfo("fr"), "Nombre&");
            public static readonly Tuple<CultureInfo, string> Hu = new Tuple<CultureInfo, string>(new CultureInfo("hu"), "Szám&");
            public static readonly Tuple<CultureInfo, string> Is = new Tuple<CultureInfo, string>(new CultureInfo("is"), "Tala&");
            public static readonly Tuple<CultureInfo, string> It = new Tuple<CultureInfo, string>(new CultureInfo("it"), "Numero&");
            /// <summary>
            /// Uses the same parenthesized form as the Japanese date prefix.
            /// </summary>
            public static readonly Tuple<CultureInfo, string> Ja = new Tuple<CultureInfo, string>(new CultureInfo("ja"), "数字 (&)");
            public static readonly Tuple<CultureInfo, string> Nl = new Tuple<CultureInfo, string>(new CultureInfo("nl"), "Nummer&");
            public static readonly Tuple<CultureInfo, string> No = new Tuple<CultureInfo, string>(new CultureInfo("no"), "Nummer&");
            public static readonly Tuple<CultureInfo, string> Pl = new Tuple<CultureInfo, string>(new CultureInfo("pl"), "Numer&");
            public static readonly Tuple<CultureInfo, string> Pt = new Tuple<CultureInfo, string>(new CultureInfo("pt"), "Número&");
            public static readonly Tuple<CultureInfo, string> Ru = new Tuple<CultureInfo, string>(new CultureInfo("ru"), "Номер&");
            public static readonly Tuple<CultureInfo, string> Sv = new Tuple<CultureInfo, string>(new CultureInfo("sv"), "Nummer&");
        }

        /// <summary>
        /// Eighteen entries in alphabetical order, one per language-only culture. EnUS has a field
        /// but no entry, and its text equals En's.
        /// </summary>
        public static readonly Tuple<CultureInfo, string>[] DatePrefixLiterals = new System.Tuple<System.Globalization.CultureInfo, string>[]
        {
            FilterConstants.DatePrefixes.Cs,
            FilterConstants.DatePrefixes.Da,
            FilterConstants.DatePrefixes.De,
            FilterConstants.DatePrefixes.El,
            FilterConstants.DatePrefixes.En,
            FilterConstants.DatePrefixes.Es,
            FilterConstants.DatePrefixes.Fi,
            FilterConstants.DatePrefixes.Fr,
            FilterConstants.DatePrefixes.Hu,
            FilterConstants.DatePrefixes.Is,
            FilterConstants.DatePrefixes.It,
            FilterConstants.DatePrefixes.Ja,
            FilterConstants.DatePrefixes.Nl,
            FilterConstants.DatePrefixes.No,
            FilterConstants.DatePrefixes.Pl,
            FilterConstants.DatePrefixes.Pt,
            FilterConstants.DatePrefixes.Ru,
            FilterConstants.DatePrefixes.Sv
        };

        /// <summary>
        /// Lists the same cultures in the same order as DatePrefixLiterals, so index i names one
        /// culture in both arrays.
        /// </summary>
        public static readonly Tuple<CultureInfo, string>[] NumberPrefixLiterals = new System.Tuple<System.Globalization.CultureInfo, string>[]
        {
            FilterConstants.NumberPrefixes.Cs,
            FilterConstants.NumberPrefixes.Da,
            FilterConstants.NumberPrefixes.De,
            FilterConstants.NumberPrefixes.El,
            FilterConstants.NumberPrefixes.En,
            FilterConstants.NumberPrefixes.Es,
            FilterConstants.NumberPrefixes.Fi,
            FilterConstants.NumberPrefixes.Fr,
            FilterConstants.NumberPrefixes.Hu,
            FilterConstants.NumberPrefixes.Is,
            FilterConstants.NumberPrefixes.It,
            FilterConstants.NumberPrefixes.Ja,
            FilterConstants.NumberPrefixes.Nl,
            FilterConstants.NumberPrefixes.No,
            FilterConstants.NumberPrefixes.Pl,
            FilterConstants.NumberPrefixes.Pt,
            FilterConstants.NumberPrefixes.Ru,
            FilterConstants.NumberPrefixes.Sv
        };
    }
}
