/*
 * Presents the run button layout as a CollapsedMenu flag: true maps to SplitButton and false to
 * LargeButtons in JetSettings.Instance.RunRibbon, and any other stored mode reads as false.
 */
using System.Reflection;

using TalbeTia;

namespace Telrirex.Settings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class RunExpansionViewModel : ExpansionViewModel
	{
		public override bool CollapsedMenu
		{
			get
			{
				return JetSettings.Instance.RunRibbon == RibbonButtonMode.SplitButton;
			}
			set
			{
				var mode = value ? RibbonButtonMode.SplitButton : RibbonButtonMode.LargeButtons;

				if (JetSettings.Instance.RunRibbon != mode)
				{
					JetSettings.Instance.RunRibbon = mode;
					OnPropertyChanged(nameof(CollapsedMenu));
				}
			}
		}

		public RunExpansionViewModel() : base(RibbonItems.RunExpansion)
		{
		}
	}
}
