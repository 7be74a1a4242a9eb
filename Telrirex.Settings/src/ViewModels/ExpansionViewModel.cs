using System.Reflection;
using TalbeTia;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// First child of a ribbon sub-menu: the sub-menu's own option, whether its buttons are
    /// folded into one split button. It starts hidden, so building it writes no ribbon setting.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal abstract class ExpansionViewModel : RibbonItemViewModel
    {
        protected ExpansionViewModel(RibbonItems ribbonItem)
            : base(ribbonItem, StringResources.ExpandedMenuCaption, false, false)
        {
        }

        public abstract bool CollapsedMenu { get; set; }
    }
}
