using System;
using System.Globalization;
using System.Windows.Data;

namespace Telrirex.Framework.ViewModels
{
    /// <summary>
    /// Converter to determine if a TableInfoViewModel is being returned, and return true if that's the case
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter"/>
    internal class CubeSelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null object that is not a TableInfoViewModel, as well as null, converts to
            // false.
            return value is TableInfoViewModel;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way; a two-way binding that writes back would throw here.
            throw new NotSupportedException();
        }
    }
}
