using System;
using GartaDex;

namespace Telrirex.Services.Shared.Models
{
    /// <summary>
    /// Date helpers of the schedule and licence models, built on GartaDex.DateUtility.
    /// </summary>
    internal static class DateTimeExtensions
    {
        /// <summary>
        /// Two missing dates are equal; a missing and a present date are not.
        /// </summary>
        public static bool CompareWithPrecision(this DateTime? first, DateTime? second, int fractionalDigits)
        {
            return first.HasValue && second.HasValue
                ? DateUtility.CompareWithPrecision(first.Value, second.Value, fractionalDigits)
                : first.HasValue == second.HasValue;
        }

        /// <summary>
        /// The first date on or after the given one that falls on the day of the week, at the same
        /// time of day; e.g. Friday 09:00 and Monday give the next Monday 09:00.
        /// </summary>
        public static DateTime GetNextWeekDay(this DateTime dateTime, DayOfWeek dayOfWeek)
        {
            return dateTime.AddDays(((int)dayOfWeek - (int)dateTime.DayOfWeek + 7) % 7);
        }
    }
}
