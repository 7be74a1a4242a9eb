/*
 * Subtracts a numeric converter parameter from a double binding value, clamping the result at
 * zero. ConvertBack adds the parameter back.
 */
namespace TalbeTia.UI.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

internal class ValueSubtractionConverter : IValueConverter
{
    #region Implementations of IValueConverter

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only boxed doubles are handled; ints and strings fall through to the 0 below.
        if (value is double)
        {
            try
            {
                var number = System.Convert.ToDouble(value);
                var subtrahend = System.Convert.ToDouble(parameter);
                // A zero, negative or null parameter passes the value through. For example, 120
                // with parameter 30 gives 90, and with 150 gives 0.
                if (subtrahend > 0)
                {
                    var difference = number - subtrahend;
                    return difference > 0 ? difference : 0d;
                }

                return number;
            }
            catch
            {
                // ignored
            }
        }

        // This is a boxed int 0, not a double, returned for non-double input or an unconvertible
        // parameter.
        return 0;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is double)
        {
            try
            {
                var number = System.Convert.ToDouble(value);
                var subtrahend = System.Convert.ToDouble(parameter);
                // With parameter 30, 90 comes back as 120, and a clamped 0 comes back as 30.
                if (subtrahend > 0)
                    return number + subtrahend;
                return number;
            }
            catch
            {
                // ignored
            }
        }

        return 0;
    }

    #endregion
}
