/*
 * Maps FilterOperator values to localized captions and back. Between has its own caption, and
 * every other operator shows the equals caption.
 */
namespace TalbeTia.UI.Converters;

using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using GartaDex.Resources;
using ViewModels;

[Obfuscation(Exclude = true)]
internal class OperatorEnumConverter : IValueConverter
{
    #region Implementations of IValueConverter

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The direct cast throws on null or on any value that is not a FilterOperator.
        var operatorValue = (FilterOperator) value;
        if (operatorValue == FilterOperator.Between)
            return StringResources.BetweenCaption;
        return StringResources.EqualsCaption;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Non-strings and any text other than the between caption convert back to Equals.
        var stringValue = value as string;
        if (stringValue == StringResources.BetweenCaption)
            return FilterOperator.Between;
        return FilterOperator.Equals;
    }

    #endregion
}
