using System.Globalization;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// One caption language: the culture name that is stored and the name that is shown.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class CultureViewModel
    {
        public CultureInfo Culture { get; private set; }
        public string Name => Culture.Name;
        public string DisplayName => Culture.DisplayName;

        public CultureViewModel(CultureInfo culture)
        {
            Culture = culture;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
