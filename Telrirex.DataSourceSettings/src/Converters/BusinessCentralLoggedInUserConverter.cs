/*
 * Turns a bound user name into display text for a one-way binding, and shows a localized
 * not-logged-in caption instead of a blank name.
 */
using System;
using System.Reflection;
using System.Windows.Data;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.Converters
{
    [Obfuscation(Exclude = true)]
    public class BusinessCentralLoggedInUserConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-string values, null, empty and whitespace-only names all fall through to the
            // caption.
            if (value is string userName && !string.IsNullOrWhiteSpace(userName))
            {
                return userName;
            }
            return StringResources.NotLoggedInCaption;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
