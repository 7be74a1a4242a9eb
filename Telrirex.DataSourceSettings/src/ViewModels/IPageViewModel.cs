using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// Members are read by name from bindings, so the names must stay as they are.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal interface IPageViewModel
    {
        /// <summary>
        /// The string to use as the page header.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gets the caption displayed in top-right corner of window.
        /// </summary>
        string Caption { get; }
    }
}
