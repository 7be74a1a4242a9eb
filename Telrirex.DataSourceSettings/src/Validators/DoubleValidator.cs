/*
 * Checks that an edited cell holds text that parses as a double, and returns a localized message
 * when it does not.
 */
using GartaDex.Resources;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Validators
{
    /// <summary>
    /// Validation rule for data grid cells that must contain a number.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class DoubleValidator : ValidationRule
    {
        public DoubleValidator()
        {
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                // A null value gets its own prompt, separate from the message shown for text that
                // does not parse.
                if (value == null)
                {
                    return new ValidationResult(false, StringResources.EnterNumberMessage);
                }

                double number;
                // TryParse uses the current culture's number format. An empty string fails here,
                // and the message repeats value.ToString().
                if (!double.TryParse(value.ToString(), out number))
                {
                    return new ValidationResult(false, string.Format(StringResources.InvalidNumberMessage, value.ToString()));
                }
            }
            catch (Exception errorException)
            {
                // Any exception becomes a failed result carrying its message instead of escaping
                // the binding.
                return new ValidationResult(false, errorException.GetErrorMessage());
            }
            return new ValidationResult(true, null);
        }
    }
}
