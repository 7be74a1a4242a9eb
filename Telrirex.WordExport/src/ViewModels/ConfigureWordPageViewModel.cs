/*
 * Base for the export pages; it stores the shared export settings and passes the page name twice
 * to the base page.
 */
using System.Reflection;
using TalbeTia.UI.ViewModels;
using GartaDex;

namespace Telrirex.WordExport.ViewModels {
    [Obfuscation(Exclude = true)]
    internal partial class ConfigureWordPageViewModel : PageViewModel {
        /// <summary>
        /// The settings are set once in the constructor and only read by subclasses.
        /// </summary>
        protected DataExportSettings ExportSettings { get; private set; }

        public ConfigureWordPageViewModel(string name, string toolTip, string subHeader,
            DataExportSettings settings) : base(name, toolTip, name, subHeader) {
            ExportSettings = settings;
        }
    }
}
