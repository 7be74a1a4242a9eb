using System;
using System.Collections.Generic;
using System.Globalization;
using GartaDex;

namespace PririNor.Engine
{
    /// <summary>
    /// The dates of a "||Dates" list: from start to end (both included) in steps of days, or of
    /// months when byMonth is true. The step defaults to 1 and may be negative to count down.
    /// </summary>
    internal class DateGenerator
    {
        private readonly string myStart, myEnd, myStep, myByMonth;
        private readonly Func<string, bool> myIsTrue, myIsFalse;

        public DateGenerator(string start, string end, string step, string byMonth, Func<string, bool> isTrue, Func<string, bool> isFalse)
        {
            myStart = start;
            myEnd = end;
            myStep = step;
            myByMonth = byMonth;
            myIsTrue = isTrue ?? throw new ArgumentNullException(nameof(isTrue));
            myIsFalse = isFalse ?? throw new ArgumentNullException(nameof(isFalse));
        }

        /// <summary>
        /// Null when a date is missing or unreadable, the step is not a whole number or zero, or
        /// byMonth is neither true, false nor empty.
        /// </summary>
        public IEnumerable<DateTime> Generate()
        {
            if (!TryParse(myStart, out DateTime start) || !TryParse(myEnd, out DateTime end))
                return null;

            int step = 1;
            if (!string.IsNullOrEmpty(myStep) && (!int.TryParse(myStep, NumberStyles.Integer, CultureInfo.CurrentCulture, out step) || step == 0))
                return null;

            bool byMonth = false;
            if (!string.IsNullOrEmpty(myByMonth))
            {
                if (myIsTrue(myByMonth))
                    byMonth = true;
                else if (!myIsFalse(myByMonth))
                    return null;
            }

            var dates = new List<DateTime>();
            for (int i = 0; ; i++)
            {
                DateTime date = byMonth ? start.AddMonths(i * step) : start.AddDays(i * step);
                if (step > 0 ? date > end : date < end)
                    break;
                dates.Add(date);
            }

            return dates;
        }

        private static bool TryParse(string text, out DateTime date)
        {
            date = DateTime.MinValue;
            text = text?.Unquote("\"");
            return !string.IsNullOrEmpty(text) && (DateUtility.TryParseDate(text, out date) || DateUtility.TryParseSerialDate(text, out date));
        }
    }
}
