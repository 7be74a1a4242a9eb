using System.Reflection;
using Telrirex.Services.Shared.Models;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// One schema object display format with its caption, as the display pages list them.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DisplayFormatViewModel
    {
        public SchemaObjectDisplayFormat DisplayFormat { get; private set; }
        public string DisplayName { get; private set; }

        public DisplayFormatViewModel(SchemaObjectDisplayFormat displayFormat, string displayName)
        {
            DisplayFormat = displayFormat;
            DisplayName = displayName;
        }

        public override string ToString()
        {
            return DisplayName ?? base.ToString();
        }
    }
}
