using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Telrirex.AI.Utils
{
    /// <summary>
    /// Rewrites ISO date ranges into the current culture's short date form.
    /// </summary>
    internal class DateRangeLocalizer
    {
        // Matches:  YYYY-MM-DD..YYYY-MM-DD
        private static readonly Regex RangeRegex =
            new Regex(@"(?<start>\d{4}-\d{2}-\d{2})\.\.(?<end>\d{4}-\d{2}-\d{2})",
                      RegexOptions.Compiled);

        /// <summary>
        /// Returns true if the expression is of the form YYYY-MM-DD..YYYY-MM-DD.
        /// </summary>
        public static bool IsDateRange(string expr)
        {
            // Unanchored match, so true also when the range is only part of a longer expression.
            return expr != null && RangeRegex.IsMatch(expr);
        }

        /// <summary>
        /// Replaces every ISO‑date range (“YYYY-MM-DD..YYYY-MM-DD”) in the input
        /// with the user’s current culture’s short‑date strings (“d..d”).
        /// </summary>
        /// <param name="expression">
        /// A formula or text fragment that may contain ISO date ranges.
        /// </param>
        /// <returns>
        /// The same fragment, but with every ISO pair replaced by two short dates
        /// separated by “..”, using the current Excel/OS culture.
        /// </returns>
        public static string Localize(string expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression), "Expression cannot be null.");

            // Capture the culture on the calling thread (Excel’s UI thread)
            CultureInfo localCulture = CultureInfo.CurrentCulture;

            // MatchEvaluator replacement function
            MatchEvaluator evaluator = m =>
            {
                // Parse the ISO start and end dates
                DateTime start = DateTime.ParseExact(
                                     m.Groups["start"].Value,
                                     "yyyy-MM-dd",
                                     CultureInfo.InvariantCulture,
                                     DateTimeStyles.None);

                // Digits that form no real date, such as 2024-13-40, match the pattern but make
                // ParseExact throw a FormatException.
                DateTime end = DateTime.ParseExact(
                                     m.Groups["end"].Value,
                                     "yyyy-MM-dd",
                                     CultureInfo.InvariantCulture,
                                     DateTimeStyles.None);

                // For 2024-01-31 the "d" format gives 1/31/2024 under en-US and 31.01.2024 under
                // de-DE.
                string localStart = start.ToString("d", localCulture);
                string localEnd = end.ToString("d", localCulture);

                return $"{localStart}..{localEnd}";
            };

            // Perform the replacements and return the result
            return RangeRegex.Replace(expression, evaluator);
        }
    }
}
