namespace Telrirex.Snippets.ViewModels
{
    using GartaDex.Resources;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Converter to bind the editing control to the focus and text change functions on the description text box
    /// </summary>
    class DescriptionTextBoxConverter : IMultiValueConverter
    {
        const int EditingControlVisibilityIndex = 0;
        const int DescriptionKeyboardFocusedIndex = 1;
        const int DescriptionTextIndex = 2;
        const int ListItemViewModelIndex = 3;

        /// <summary>
        /// Converter interface. Sets the text to Enter Snippet Description if the visibility is set to collapses,
        /// description has no keyboard focus, and the description text is empty
        /// </summary>
        /// <param name="values">Bound values</param>
        /// <param name="targetType">Type to convert to</param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Text value to show in the text box</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The text, font style and foreground bindings all share this converter; while the
            // editing control's visibility or the description is still unset, each gets null.
            if (values[EditingControlVisibilityIndex] != DependencyProperty.UnsetValue && values[DescriptionTextIndex] != DependencyProperty.UnsetValue)
            {
                Visibility visibility = (Visibility)values[EditingControlVisibilityIndex];
                bool ctlHasKeyboardFocus = (bool)values[DescriptionKeyboardFocusedIndex];
                string descriptionText = (string)values[DescriptionTextIndex];
                // Only the item's type is checked, so when nothing is selected the entry is null
                // and the placeholder branch is skipped.
                IListItemViewModel listItem = (IListItemViewModel)values[ListItemViewModelIndex];

                // The grey italic placeholder is shown only for a snippet that is not being
                // renamed, has no description and whose description box has no keyboard focus;
                // once the box is focused the real, empty text returns so typing does not begin
                // after the placeholder.
                if (listItem is SnippetViewModel && visibility == Visibility.Collapsed && !ctlHasKeyboardFocus && string.IsNullOrEmpty(descriptionText))
                {
                    if (targetType == typeof(string))
                    {
                        return StringResources.EnterDescriptionMessage;
                    }
                    else if (targetType == typeof(FontStyle))
                    {
                        return FontStyles.Italic;
                    }
                    else if (targetType == typeof(Brush))
                    {
                        return Brushes.Gray;
                    }
                }
                else
                {
                    if (targetType == typeof(string))
                    {
                        return descriptionText;
                    }
                    else if (targetType == typeof(FontStyle))
                    {
                        return FontStyles.Normal;
                    }
                    else if (targetType == typeof(Brush))
                    {
                        return Brushes.Black;
                    }
                }
            }

            // Also reached when the target type is none of string, FontStyle or Brush.
            return null;
        }

        /// <summary>
        /// Converter interface. Returns others as unchanged
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Array of unchanged values</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only the description value is written back, at the same index it was bound from; the
            // other three bindings are one-way and get Binding.DoNothing.
            if (targetTypes[DescriptionTextIndex] == typeof(string))
            {
                return [Binding.DoNothing, Binding.DoNothing, value, Binding.DoNothing];
            }
            else
            {
                return [Binding.DoNothing, Binding.DoNothing, Binding.DoNothing, Binding.DoNothing];
            }
        }
    }
}
