/*
 * One-way binding converter that formats values with the standard short date pattern "d"; null
 * passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Telrirex.Drilldown.Views
{
    internal class DateValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return value;
            }

            return string.Format("{0:d}", value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported.
            throw new NotImplementedException();
        }

        #endregion
    }
}
