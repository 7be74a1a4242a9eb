/*
 * Code-behind for a grid that edits a field's value captions (pairs of value and caption), plus
 * two WPF validation rules. Keystrokes are filtered in PreviewTextInput, and the column is
 * identified by its header text: the value column accepts only text that parses as an int, and the
 * caption column rejects the characters in ValueCaptionValidator.InvalidCharacters. When a cell
 * edit ends, the text is written into the field's current value caption. It is then checked for
 * being empty and for duplicating another caption's value or caption, which marks the current
 * caption Invalid. ValueCaptionRowValidator checks a whole row for empty parts, and
 * ValueCaptionValidator checks one caption string.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telrirex.CaptionEditor.ViewModels;
using GartaDex.Resources;

#pragma warning disable 1591

namespace Telrirex.CaptionEditor.Views
{
    internal partial class ValueCaptionEditorControl
    {
        public ValueCaptionEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The input is stored in the model before validation, so rejected text is kept too.
        /// Example: with values "1" and "2", editing the second to "1" sets Invalid and IsValid
        /// false. Invalid is only ever set to true here, never cleared.
        /// </summary>
        private void ValidateValue(FieldCaptionViewModel fieldViewModel, string input,
            SettableValidator validator)
        {
            fieldViewModel.CurrentValueCaption.Value = input;
            if (string.IsNullOrEmpty(input))
            {
                validator.IsValid = false;
                validator.Message = StringResources.EnterPositiveIntegerMessage;
                return;
            }

            var isValid = true;
            foreach (var valueCaption in fieldViewModel.ValueCaptions)
            {
                if ((valueCaption == fieldViewModel.CurrentValueCaption) || (input != valueCaption.Value))
                {
                    continue;
                }

                fieldViewModel.CurrentValueCaption.Invalid = true;
                isValid = false;
                break;
            }

            validator.IsValid = isValid;
            validator.Message = string.Format(StringResources.UniqueValueCaptionValueMessage, input);
        }

        /// <summary>
        /// Works like ValidateValue but compares Caption and uses the control's own
        /// CaptionValidator. The string comparison is case-sensitive, so "Red" and "red" count as
        /// distinct.
        /// </summary>
        private void ValidateCaption(FieldCaptionViewModel fieldViewModel, string input)
        {
            fieldViewModel.CurrentValueCaption.Caption = input;
            if (string.IsNullOrEmpty(input))
            {
                CaptionValidator.IsValid = false;
                CaptionValidator.Message = StringResources.EnterValueCaptionMessage;
                return;
            }

            var isValid = true;
            foreach (var valueCaption in fieldViewModel.ValueCaptions)
            {
                if ((valueCaption == fieldViewModel.CurrentValueCaption) || (input != valueCaption.Caption))
                {
                    continue;
                }

                fieldViewModel.CurrentValueCaption.Invalid = true;
                isValid = false;
                break;
            }

            CaptionValidator.IsValid = isValid;
            CaptionValidator.Message = string.Format(StringResources.UniqueValueCaptionCaptionMessage, input);
        }

        /// <summary>
        /// The text of each input event is checked on its own. In the value column, int.TryParse
        /// rejects anything non-numeric, so a typed "-" or "." is blocked while digits pass.
        /// </summary>
        private void ValueCaptionEditorGrid_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int result;

            if ((sender as DataGrid)?.CurrentCell.Column.Header.ToString() == StringResources.ValueColumnCaption)
            {
                if (!int.TryParse(e.Text, out result))
                {
                    e.Handled = true;
                }
            }
            else if ((sender as DataGrid)?.CurrentCell.Column.Header.ToString() ==
                     StringResources.CaptionColumnCaption)
            {
                // The multi-character ".." entry can only match when the typed text itself has two
                // dots; otherwise it is caught only by ValueCaptionValidator on the whole caption.
                foreach (var invalidCharacter in ValueCaptionValidator.InvalidCharacters)
                {
                    if (e.Text.Contains(invalidCharacter))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// In the value column the editor is a ContentPresenter whose template holds the ComboBox
        /// and validator, looked up by name. In the caption column the editor is a plain TextBox.
        /// </summary>
        private void ValueCaptionEditorGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            FieldCaptionViewModel viewModel;
            if (((viewModel = DataContext as FieldCaptionViewModel) != null) &&
                (e.Column == ValueIdColumn))
            {
                if (e.EditingElement is ContentPresenter contentPresenter)
                {
                    var template = contentPresenter.ContentTemplate;

                    var validator = template.FindName("ValueValidator", contentPresenter) as SettableValidator;
                    if (template.FindName("ValueComboBox", contentPresenter) is ComboBox comboBox)
                    {
                        var text = comboBox.Text;
                        ValidateValue(viewModel, text, validator);
                    }
                }
            }
            else if (((viewModel = DataContext as FieldCaptionViewModel) != null) &&
                     (e.Column == CaptionIdColumn))
            {
                if (e.EditingElement is TextBox editingElement)
                {
                    var text = editingElement.Text;
                    ValidateCaption(viewModel, text);
                }
            }
        }
    }

    [Obfuscation(Exclude = true)]
    internal class ValueCaptionRowValidator : ValidationRule
    {
        /// <summary>
        /// Only the first item of the binding group (the row's ValueCaptionViewModel) is checked.
        /// The value is checked first, so a row with both parts empty reports the value message.
        /// Any other item passes.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var bindingGroup = value as BindingGroup;

            if (bindingGroup?.Items[0] is ValueCaptionViewModel captionViewModel)
            {
                if (string.IsNullOrEmpty(captionViewModel.Value))
                {
                    return new ValidationResult(false,
                        StringResources.EnterPositiveIntegerMessage);
                }

                if (string.IsNullOrEmpty(captionViewModel.Caption))
                {
                    return new ValidationResult(false,
                        StringResources.EnterValueCaptionMessage);
                }
            }

            return new ValidationResult(true, string.Empty);
        }
    }

    [Obfuscation(Exclude = true)]
    internal class ValueCaptionValidator : ValidationRule
    {
        /// <summary>
        /// The PreviewTextInput filter uses this list too, so changing it affects both typing and
        /// whole-caption validation.
        /// </summary>
        public static readonly string[] InvalidCharacters =
        {
            "|",
            "&",
            "<",
            ">",
            "=",
            "..",
            "\'",
            "*",
            "?",
            "@",
            "\xFF1F",
            "(",
            ")",
            "\""
        };

        /// <summary>
        ///     Validate the value caption.
        /// </summary>
        /// <param name="value">The object to validate.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>The ValidationResult for caption validation.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // Anything that isn't a non-empty string fails. Otherwise the first listed entry
                // found is reported, e.g. "A|B" reports "|". Exceptions become a failed result
                // instead of being thrown.
                if (!(value is string valueString) || string.IsNullOrEmpty(valueString))
                {
                    return new ValidationResult(false,
                        StringResources.EnterValueCaptionMessage);
                }

                foreach (var invalidCharacter in InvalidCharacters)
                {
                    if (valueString.Contains(invalidCharacter))
                    {
                        return new ValidationResult(false,
                            string.Format(StringResources.ValueCaptionValidationInvalidCharacter,
                                invalidCharacter));
                    }
                }
            }
            catch (Exception exception)
            {
                return new ValidationResult(false,
                    exception.GetErrorMessage(false));
            }

            return new ValidationResult(true, null);
        }
    }
}
