namespace TalbeTia.UI.Converters;

using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;

/// <summary>
/// Conversion from bool to data grid selection mode
/// </summary>
[Obfuscation(Exclude = true)]
public class BoolToSelectionModeConverter : IValueConverter
{
    #region IValueConverter implementation

    /// <summary>
    /// Converts bool value to data grid selection mode
    /// </summary>
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture
    )
    {
        // Anything other than a true bool, including null, gives Single, so only true allows
        // multi-row selection.
        return value is bool boolParam && boolParam
            ? DataGridSelectionMode.Extended
            : DataGridSelectionMode.Single;
    }

    /// <summary>
    /// Converts data grid selection mode to bool value
    /// </summary>
    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture
    )
    {
        // Only Extended maps back to true; Single, Multiple or a non-mode value give false.
        return value is DataGridSelectionMode mode && mode == DataGridSelectionMode.Extended;
    }

    #endregion
}
