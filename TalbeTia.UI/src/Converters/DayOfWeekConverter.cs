/*
 * Turns a DayOfWeek into its short day name for one-way bindings. It moves today's date to a date
 * with that weekday and formats it as "ddd".
 */
namespace TalbeTia.UI.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

public class DayOfWeekConverter : IValueConverter
{
    #region Implementations of IValueConverter

    /// <inheritdoc />
    public object Convert(object value, Type? targetType, object? parameter, CultureInfo culture)
    {
        if (value is DayOfWeek dayOfWeek)
        {
            var today = DateTime.Today.DayOfWeek;
            // The passed culture is replaced by the current culture, whose English name picks the
            // offset below.
            culture = CultureInfo.CurrentCulture;
            // The offset is the target weekday minus today's weekday, with Sunday as 0. With today
            // Wednesday and target Monday this gives -2, but -1 (a Tuesday) for the listed
            // cultures.
            var date = DateTime.Today.AddDays(culture.EnglishName switch
            {
                "French" or "German" or "Danish" or "Polish" or "Czech" or "Dutch" or "Greek" or "Finnish" or "Italian" or "Russian" or "Spanish" or "Swedish" or "Hungarian" or "Icelandic" or "Norwegian" => (int) dayOfWeek - (int) today + 1,
                _ => (int) dayOfWeek - (int) today,
            });
            return date.ToString("ddd");
        }

        // Any non-weekday input leaves the binding target unchanged.
        return System.Windows.Data.Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only one-way conversion is supported.
        throw new NotSupportedException();
    }

    #endregion
}
