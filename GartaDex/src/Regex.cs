/*
 * Wrapper around the framework Regex that attaches a fixed match timeout to every instance and
 * static call. A pattern that backtracks too long throws RegexMatchTimeoutException instead of
 * running unbounded. Instance methods reuse one underlying Regex built in the constructor. The
 * static methods either pass the timeout to the framework's static methods or build a new Regex on
 * each call.
 */
using System;
using System.Text.RegularExpressions;


namespace GartaDex
{
    /// <summary>
    /// A helper class for Regular Expressions, has all of the same features
    /// as the .NET version with added timeout.
    /// </summary>
    public class Regex
    {
        /// <summary>
        /// Built once in the constructor and shared by every instance method.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex myObj;
        /// <summary>
        /// The timeout in milliseconds, converted with TimeSpan.FromMilliseconds wherever a Regex
        /// is built or a static match runs.
        /// </summary>
        private const int TIMEOUT = 100;

        /// <summary>
        /// An invalid pattern throws ArgumentException here, at construction, rather than at the
        /// first match.
        /// </summary>
        public Regex(string pattern) => this.myObj = new System.Text.RegularExpressions.Regex(pattern, RegexOptions.None, TimeSpan.FromMilliseconds(TIMEOUT));

        public Regex(string pattern, RegexOptions options) => this.myObj = new System.Text.RegularExpressions.Regex(pattern, options, TimeSpan.FromMilliseconds(TIMEOUT));

        public string Replace(string input, string replacement) => myObj.Replace(input, replacement);

        public Match Match(string input) => myObj.Match(input);

        public bool IsMatch(string input) => myObj.IsMatch(input);

        /// <summary>
        /// MatchCollection is filled lazily, so a timeout may surface when the collection is
        /// enumerated rather than at this call.
        /// </summary>
        public MatchCollection Matches(string input) => myObj.Matches(input);

        public static Match Match(string input, string pattern) => System.Text.RegularExpressions.Regex.Match(input, pattern, RegexOptions.None, TimeSpan.FromMilliseconds(TIMEOUT));

        public static Match Match(string input, string pattern, RegexOptions options) => System.Text.RegularExpressions.Regex.Match(input, pattern, options, TimeSpan.FromMilliseconds(TIMEOUT));

        public static bool IsMatch(string input, string pattern) => System.Text.RegularExpressions.Regex.IsMatch(input, pattern, RegexOptions.None, TimeSpan.FromMilliseconds(TIMEOUT));

        public static bool IsMatch(string input, string pattern, RegexOptions options) => System.Text.RegularExpressions.Regex.IsMatch(input, pattern, options, TimeSpan.FromMilliseconds(TIMEOUT));

        /// <summary>
        /// Builds a fresh Regex per call, so the pattern is parsed again every time.
        /// </summary>
        public static string Replace(string input, string pattern, string replacement, RegexOptions options) => new System.Text.RegularExpressions.Regex(pattern, options, TimeSpan.FromMilliseconds(TIMEOUT)).Replace(input, replacement);

        public static string Replace(string input, string pattern, string replacement) => new System.Text.RegularExpressions.Regex(pattern, RegexOptions.None, TimeSpan.FromMilliseconds(TIMEOUT)).Replace(input, replacement);

        /// <summary>
        /// Count limits replacements from the start of the input: with pattern "a", replacement "b"
        /// and count 2, "aaa" becomes "bba"; a count of -1 replaces all.
        /// </summary>
        public static string Replace(string input, string pattern, string replacement, int count) => new System.Text.RegularExpressions.Regex(pattern, RegexOptions.None, TimeSpan.FromMilliseconds(TIMEOUT)).Replace(input, replacement, count);

        public static MatchCollection Matches(string input, string pattern) => System.Text.RegularExpressions.Regex.Matches(input, pattern, RegexOptions.None, TimeSpan.FromMilliseconds(TIMEOUT));

        public static MatchCollection Matches(string input, string pattern, RegexOptions options) => System.Text.RegularExpressions.Regex.Matches(input, pattern, options, TimeSpan.FromMilliseconds(TIMEOUT));
    }
}
