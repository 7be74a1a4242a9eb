/*
 * Picks what a two-value multi-binding gets from a ListView (first value) and a string (second
 * value). It returns the string when the string is non-empty and no item enumerated from the list
 * passes the list's Items.Filter predicate. Otherwise it returns the ListView itself, or null when
 * there are not exactly two values or the first is not a ListView.
 */
namespace Telrirex.Jfx.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows.Data;

    [Obfuscation(Exclude = true)]
    internal class FilterBuilderToFilterStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2)
            {
                var defaultValue = values[1] as string;
                var list = values[0] as ListView;
                if (list != null)
                {
                    // Example: with "abc" as the string and a filter that rejects every item,
                    // ItemsMatchFilter is false and "abc" is returned. With a null filter it is
                    // true and the list is returned.
                    if (!string.IsNullOrEmpty(defaultValue) && !this.ItemsMatchFilter(defaultValue, list))
                    {
                        return defaultValue;
                    }
                    return list;
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Treats an empty string, a null list or a missing filter as a match. Otherwise it returns
        /// true at the first item the predicate accepts, and false if none does or the list is
        /// empty.
        /// </summary>
        private bool ItemsMatchFilter(string filterValue, ListView list)
        {
            if (string.IsNullOrEmpty(filterValue) || list == null || list.Items.Filter == null)
            {
                return true;
            }

            foreach (var item in list.Items)
            {
                if (list.Items.Filter(item))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
