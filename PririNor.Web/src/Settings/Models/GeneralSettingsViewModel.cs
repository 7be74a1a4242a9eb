/*
 * Settings view model that carries the report opening mode alongside the partial view name held by
 * the base.
 */
using System.Reflection;
using Telrirex.Services.Shared.Models;

namespace PririNor.Web.Areas.Settings.Models
{
    [Obfuscation(Exclude = true)]
    public class GeneralSettingsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Stays at the enum's default unless set after construction.
        /// </summary>
        public ReportOpenType ReportOpenType { get; set; }

        public GeneralSettingsViewModel() : base()
        {
        }

        public GeneralSettingsViewModel(string partialViewName)
            : base(partialViewName)
        {
        }
    }
}
