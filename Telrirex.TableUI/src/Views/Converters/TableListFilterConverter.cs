namespace Telrirex.TableUI.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Data;
    using Data.Shared;
    using Shared.Resources;

    /// <summary>
    /// Converter for TableListFilter to strings.
    /// </summary>
    [Obfuscation(Exclude=true)]
    internal class TableListFilterConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value falls through to the combined caption, the same as any enum value other
            // than Tables or Views.
            if (value != null)
            {
                // A non-null value that is not a TableListFilter throws an InvalidCastException
                // here.
                TableListFilter filter = (TableListFilter)value;
                switch (filter)
                {
                    case TableListFilter.Tables:
                        return StringResources.TableBuilderTablesCaption;
                    case TableListFilter.Views:
                        return StringResources.TableBuilderViewsCaption;
                    default:
                        return StringResources.TableBuilderTablesAndViewsCaption;
                }
            }
            return StringResources.TableBuilderTablesAndViewsCaption;
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ReSharper disable SuspiciousTypeConversion.Global
            string stringValue = value as string;
            // ReSharper restore SuspiciousTypeConversion.Global
            if (stringValue != null)
            {
                // Matching is an exact, case-sensitive comparison with the current resource
                // captions, so it must use the same culture that Convert used.
                if (stringValue.Equals(StringResources.TableBuilderTablesCaption))
                {
                    return TableListFilter.Tables;
                }
                if (stringValue.Equals(StringResources.TableBuilderViewsCaption))
                {
                    return TableListFilter.Views;
                }
            }
            // Any unrecognised or non-string input maps to TablesAndViews, mirroring the default
            // branch in Convert.
            return TableListFilter.TablesAndViews;
        }
    }
}
