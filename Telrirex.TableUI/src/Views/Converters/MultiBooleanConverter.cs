namespace Telrirex.TableUI.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Data;

    /// <summary>
    /// Boolean operator for bindings
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class MultiBooleanConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert values to boolean
        /// </summary>
        /// <param name="values">The values to be converted</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">The converter parameter</param>
        /// <param name="culture">The culture</param>
        /// <returns>T if value convertable to true exists</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only actual bool values count; nulls, unset markers and other types are dropped by
            // OfType. With no bool among the values, or an empty array, the result is false, so
            // this works as a logical OR.
            return (from value in values.OfType<bool>() select System.Convert.ToBoolean(value)).ToList().Exists(value => value);
        }

        /// <summary>
        /// Convert back operation (not implemented)
        /// </summary>
        /// <param name="value">The value to be converted</param>
        /// <param name="targetTypes">The target types</param>
        /// <param name="parameter">The converter parameter</param>
        /// <param name="culture">The culture</param>
        /// <returns>Not implemented exception</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; a two-way binding through this converter throws
            // when the target changes.
            throw new NotImplementedException();
        }
    }
}
