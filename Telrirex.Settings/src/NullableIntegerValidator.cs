using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using GartaDex.Resources;

namespace Telrirex.Settings
{
    /// <summary>
    /// Property Row ValidationRule template selector to validate value is null or Greater than Zero.
    /// </summary>
    [Obfuscation(Exclude = true)]
    class NullableIntegerValidator : ValidationRule
    {
        #region ValidationRule Overrides
        /// <summary>
        /// Performs validation checks on a specific value.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
        /// </returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any exception while converting the value becomes a failed result carrying its
            // message, so a bad input never escapes the binding.
            try
            {
                //NOTE:  it will be null if there are no values in the PropertyMultiColumnComboBox
                if (value == null)
                {
                    // A null value counts as valid, so an empty selection passes.
                    return new ValidationResult(true, null);
                }
                else
                {
                    // HACK:  MVVM is screwing up the round trip value
                    int valueAsInt;
                    // The value is parsed from its string form, so a boxed int and text both work;
                    // zero, negatives, non-numbers and values outside the int range all fail.
                    if (!(int.TryParse(value.ToString(), out valueAsInt) && valueAsInt > 0))
                    {
                        return new ValidationResult(false, String.Format(StringResources.InvalidPositiveIntegerMessage, value.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                return new ValidationResult(false, ex.GetErrorMessage(false));
            }
            return new ValidationResult(true, null);
        }
        #endregion
    }
}
