using System;
using System.Globalization;
using System.Linq;

namespace GartaDex
{
    /// <summary>
    /// The finest unit that CompareWithPrecision looks at.
    /// </summary>
    public enum DateTimePrecision
    {
        Days,
        Hours,
        Minutes,
        Seconds,
        Milliseconds
    }

    /// <summary>
    /// Date text in the given culture (the thread culture when null), Excel serial dates, date
    /// range filters ("start..end") and UTC conversions.
    /// </summary>
    public static class DateUtility
    {
        private const string RangeOperator = "..";

        /// <summary>
        /// Excel serial dates run from 1 (1900-01-01) to 2958465 (9999-12-31).
        /// </summary>
        private const double MaxSerialDate = 2958465.99999999;

        public static string DateToString(this DateTime date, CultureInfo culture = null)
        {
            return date.ToString("d", culture ?? CultureInfo.CurrentCulture);
        }

        public static string DateTimeToString(this DateTime dateTime, CultureInfo culture = null)
        {
            return dateTime.ToString("G", culture ?? CultureInfo.CurrentCulture);
        }

        public static string TimeToString(DateTime time, CultureInfo culture, string format = null)
        {
            return time.ToString(string.IsNullOrEmpty(format) ? "T" : format, culture ?? CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Tries each culture in turn; with none given, the thread culture.
        /// </summary>
        public static bool TryParseDate(string text, out DateTime date, params CultureInfo[] cultures)
        {
            date = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(text))
                return false;

            var candidates = cultures == null || cultures.Length == 0 ? new[] { CultureInfo.CurrentCulture } : cultures.Where(c => c != null).ToArray();
            foreach (var culture in candidates)
            {
                if (DateTime.TryParse(text.Trim(), culture, DateTimeStyles.AllowWhiteSpaces, out date))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads an Excel serial date such as "45292" (2024-01-01).
        /// </summary>
        public static bool TryParseSerialDate(string text, out DateTime date)
        {
            date = DateTime.MinValue;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var serial) || serial < 1 || serial > MaxSerialDate)
                return false;
            date = DateTime.FromOADate(serial);
            return true;
        }

        /// <summary>
        /// Reads a date stored culture-independently (round-trip or invariant text).
        /// </summary>
        public static bool TryParseStoredDate(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date);
        }

        /// <summary>
        /// Trims the text; other date text is left for TryParseDate.
        /// </summary>
        public static string FormatDate(string date)
        {
            return date?.Trim();
        }

        /// <summary>
        /// "start..end"; an empty side leaves the range open ("start.." or "..end"), and two
        /// empty sides give an empty filter.
        /// </summary>
        public static string BuildDateFilter(string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(startDate) && string.IsNullOrEmpty(endDate))
                return string.Empty;
            return (startDate ?? string.Empty) + RangeOperator + (endDate ?? string.Empty);
        }

        public static DateTime ConvertToUTC(DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        /// <summary>
        /// Converts a client's local time to UTC. The offset is the client's minutes ahead of UTC
        /// (DateTimeOffset.Offset); without one the time is taken as local to this machine.
        /// </summary>
        public static DateTime ConvertToUTC(int? clientTimeZoneOffset, DateTime clientTime)
        {
            if (clientTimeZoneOffset == null)
                return ConvertToUTC(clientTime);
            return DateTime.SpecifyKind(clientTime.AddMinutes(-clientTimeZoneOffset.Value), DateTimeKind.Utc);
        }

        /// <summary>
        /// The next full or half hour strictly after the time, with seconds dropped.
        /// </summary>
        public static DateTime ToNextHalfHourIncrement(DateTime dateTime)
        {
            var hour = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, dateTime.Kind);
            return dateTime < hour.AddMinutes(30) ? hour.AddMinutes(30) : hour.AddHours(1);
        }

        public static bool CompareWithPrecision(DateTime first, DateTime second, DateTimePrecision precision)
        {
            return Truncate(first, precision) == Truncate(second, precision);
        }

        /// <summary>
        /// Compares down to the given number of second fractional digits (3 = milliseconds).
        /// </summary>
        public static bool CompareWithPrecision(DateTime first, DateTime second, int fractionalDigits)
        {
            var ticks = TimeSpan.TicksPerSecond / (long)Math.Pow(10, Math.Max(0, Math.Min(7, fractionalDigits)));
            return first.Ticks / ticks == second.Ticks / ticks;
        }

        private static DateTime Truncate(DateTime value, DateTimePrecision precision)
        {
            switch (precision)
            {
                case DateTimePrecision.Days: return value.Date;
                case DateTimePrecision.Hours: return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerHour);
                case DateTimePrecision.Minutes: return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerMinute);
                case DateTimePrecision.Seconds: return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond);
                default: return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerMillisecond);
            }
        }
    }
}
