/*
 * Drives a group of radio buttons from one DataSourceType. Each button passes its own tag as the
 * converter parameter and is checked only when that tag names the current type.
 */
using GartaDex;
using System;
using System.Reflection;
using System.Windows.Data;

namespace Telrirex.DataSourceSettings.Converters
{
    [Obfuscation(Exclude = true)]
    internal class DataSourceTypeCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DataSourceType type = (DataSourceType)value;
            // Tags are compared with string Equals, so case matters, and an unknown or non-string
            // parameter gives false. The tag NavSqlMultitenant selects BusinessCentralSql.
            return ("CFront".Equals(parameter) && type == DataSourceType.Navision)
                || ("WebService".Equals(parameter) && type == DataSourceType.NavisionWebService)
                || ("NavSql".Equals(parameter) && type == DataSourceType.NavisionSql)
                || ("NavRemoteDataService".Equals(parameter) && type == DataSourceType.NavisionRemoteDataService)
                || ("NavSqlMultitenant".Equals(parameter) && type == DataSourceType.BusinessCentralSql)
                || ("GP".Equals(parameter) && type == DataSourceType.GreatPlains)
                || ("GpRemoteDataService".Equals(parameter) && type == DataSourceType.GreatPlainsRemoteDataService);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
