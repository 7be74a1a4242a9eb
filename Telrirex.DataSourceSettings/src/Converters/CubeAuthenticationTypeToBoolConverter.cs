/*
 * Maps the cube authentication type to a bool for a two-way binding, where true means anything
 * other than WindowsCurrentUser. An optional string parameter inverts the result.
 */
using Telrirex.Data.Shared.Cubes;
using System;
using System.Reflection;
using System.Windows.Data;

namespace Telrirex.DataSourceSettings.Converters
{
    [Obfuscation(Exclude = true)]
    internal class CubeAuthenticationTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool invert = false;
            if (parameter != null)
            {
                // The parameter must be the text "True" or "False", in any case. Any other text
                // makes Boolean.Parse throw.
                invert = Boolean.Parse((string)parameter);
            }

            bool b = ((CubeAuthenticationType)value) != CubeAuthenticationType.WindowsCurrentUser;
            return invert ? (!b) : b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool invert = false;
            if (parameter != null)
            {
                invert = Boolean.Parse((string)parameter);
            }
            // Example: value true with no parameter gives true ^ false = true, so the result is
            // WindowsOtherUser. A null value always maps back to WindowsCurrentUser.
            return ((value == null) || !(((bool)value) ^ invert)) ? CubeAuthenticationType.WindowsCurrentUser : CubeAuthenticationType.WindowsOtherUser;
        }

    }
}
