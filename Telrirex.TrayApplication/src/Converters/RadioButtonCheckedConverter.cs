/*
 * Maps a bound value to a radio button's checked state by equality with the converter parameter,
 * and writes the parameter back only when the button becomes checked.
 */
using System;
using System.Windows.Data;

namespace Telrirex.TrayApplication.Converters
{
    public class RadioButtonCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null || !value.Equals(true) ? Binding.DoNothing : parameter;
        }
    }
}
