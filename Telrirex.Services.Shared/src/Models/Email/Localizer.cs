/*
 * Formats dates and amounts for e-mail text in a given culture. Times are shifted by an optional
 * offset in minutes, and when no offset is set they are labelled UTC instead.
 */
using System;
using System.Globalization;

namespace Telrirex.Services.Shared.Models.Email
{
	internal class Localizer
    {
        /// <summary>
        /// These patterns fix month/day/year order in every culture; the culture supplies only the
        /// separators and the AM/PM text.
        /// </summary>
        private const string DateFormat12Hour = "MM/dd/yyyy h:mm tt";
        private const string DateUtcFormat12Hour = "MM/dd/yyyy h:mm tt \"UTC\"";
        private const string DateFormat24Hour = "MM/dd/yyyy H:mm";
        private const string DateUtcFormat24Hour = "MM/dd/yyyy H:mm \"UTC\"";

        private CultureInfo Culture { get; set; }
        private int? TimezoneOffset { get; set; }

        public Localizer( CultureInfo culture, int? timezoneOffset )
        {
            Culture = culture ?? throw new ArgumentNullException( nameof(culture) );
            TimezoneOffset = timezoneOffset;
        }

        public string ConvertToString( DateTime dateTime )
        {
            string converted;

            // A culture whose AM/PM designator formats as empty gets the 24-hour pattern; en-US
            // prints AM or PM and so keeps 12-hour.
            bool is24HourFormat = string.IsNullOrEmpty(dateTime.ToString("tt", Culture));

            if(TimezoneOffset != null)
            {
                string format = is24HourFormat ? DateFormat24Hour : DateFormat12Hour;
                // The offset is added as minutes and the UTC label is dropped, so 14:30 with
                // offset -300 prints as 9:30 AM in en-US.
                converted = dateTime.AddMinutes( TimezoneOffset.Value ).ToString(format, Culture);
            }
            else
            {
                string format = is24HourFormat ? DateUtcFormat24Hour : DateUtcFormat12Hour;

                converted = dateTime.ToString( format, Culture);
            }

            return converted;
        }

        public string ConvertToString( DateTime date, DateTime time )
        {
            // Takes the calendar date of the first argument and the time of day of the second.
            DateTime dateTime = date.Date.Add( time.TimeOfDay );
            
            return ConvertToString( dateTime );
        }

        public string ConvertToString( decimal number )
        {
            // "N" adds group separators and the culture's default number of decimal digits, so
            // 1234.5 in en-US gives 1,234.50.
            return number.ToString( "N", Culture );
        }

        public string ConvertToString( decimal? number )
        {
            if(number != null)
            {
                return ConvertToString( number.Value );
            }

            return string.Empty;
        }
    }
}
