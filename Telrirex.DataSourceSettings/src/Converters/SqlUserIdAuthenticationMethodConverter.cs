/*
 * Two one-way converters that decide, from a SqlAuthenticationMethod, whether the user ID and
 * password fields apply.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Telrirex.DataSourceSettings.Converters
{
    public class SqlUserIdAuthenticationMethodConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The enum is compared by its numeric value. Any method other than zero, which is
            // NotSpecified in Microsoft.Data.SqlClient, enables the user ID.
            return (uint)(SqlAuthenticationMethod)value != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class SqlPasswordAuthenticationMethodConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SqlAuthenticationMethod navConnectionTypeSetting = (SqlAuthenticationMethod)value;
            // Only the three listed methods, which take a user name or client ID together with a
            // secret, enable the password field. Every other method returns false.
            return navConnectionTypeSetting == SqlAuthenticationMethod.ActiveDirectoryPassword || navConnectionTypeSetting == SqlAuthenticationMethod.SqlPassword || navConnectionTypeSetting == SqlAuthenticationMethod.ActiveDirectoryServicePrincipal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
