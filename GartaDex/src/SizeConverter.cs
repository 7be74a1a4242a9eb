/*
 * Adds the number given as the converter parameter to a bound double, for one-way WPF bindings;
 * converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace GartaDex
{
    public class SizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of 100 with parameter "20" gives 120.
            return ((double)value) + System.Convert.ToDouble(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
