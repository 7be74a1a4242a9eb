/*
 * Binds radio buttons to a NavDrilldownType, with each button carrying an enum member name as its
 * parameter.
 */
using Telrirex.Data.Shared.Nav;
using System;
using System.Reflection;
using System.Windows.Data;

namespace Telrirex.DataSourceSettings.Converters
{
    [Obfuscation(Exclude = true)]
    internal class NavRtcDrilldownConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The button is checked when the value's name equals the parameter, compared
            // case-sensitively.
            return ((NavDrilldownType)value).ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            NavDrilldownType type;
            if (value is bool && (bool)value == true && Enum.TryParse((string)parameter, out type))
            {
                return type;
            }
            // Only a newly checked button writes its parsed type back. Unchecking, or a name that
            // does not parse, returns Binding.DoNothing, so the source keeps its value.
            return Binding.DoNothing;
        }
    }
}
