using System.Globalization;
using System.Reflection;
using System.Windows.Controls;

namespace Telrirex.CaptionEditor.Views
{
    /// <summary>
    /// A validation rule whose outcome the editor sets beforehand (after checking the row against
    /// the others); the binding then reports it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class SettableValidator : ValidationRule
    {
        public bool IsValid { get; set; } = true;

        public string Message { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return IsValid ? ValidationResult.ValidResult : new ValidationResult(false, Message);
        }
    }
}
