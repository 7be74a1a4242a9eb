using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using GartaDex.Resources;

namespace TalbeTia.UI.Validators
{
    /// <summary>
    /// Accepts text made only of digits that fits an Int32 (no sign, no spaces), such as an option
    /// value "0" or "12".
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PositiveIntegerValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return int.TryParse(value as string, NumberStyles.None, CultureInfo.InvariantCulture, out _)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, StringResources.EnterPositiveIntegerMessage);
        }
    }
}
