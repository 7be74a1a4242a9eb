using System.Reflection;
using TalbeTia;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The functions sub-menu's option (NL, NF, NP, GL folded into one split button), kept in
    /// JfxRibbon.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class JfxExpansionViewModel : ExpansionViewModel
    {
        public JfxExpansionViewModel() : base(RibbonItems.FunctionsExpansion)
        {
        }

        public override bool CollapsedMenu
        {
            get => JetSettings.Instance.JfxRibbon == RibbonButtonMode.SplitButton;
            set
            {
                var mode = value ? RibbonButtonMode.SplitButton : RibbonButtonMode.LargeButtons;
                if (JetSettings.Instance.JfxRibbon == mode)
                {
                    return;
                }
                JetSettings.Instance.JfxRibbon = mode;
                OnPropertyChanged(nameof(CollapsedMenu));
            }
        }
    }
}
