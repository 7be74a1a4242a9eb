/*
 * Holds one ribbon item's display state and writes each visibility change straight to JetSettings
 * through ShowRibbonItem or HideRibbonItem.
 */
using System.Reflection;

using TalbeTia;
using GartaDex;

namespace Telrirex.Settings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class RibbonItemViewModel : ViewModelBase
	{
		private bool myIsVisible;
		private bool myIsVisibilityEditable;

		public string Name { get; private set; }

		public virtual bool IsVisible
		{
			get
			{
				return myIsVisible;
			}
			set
			{
				if (myIsVisible != value)
				{
					myIsVisible = value;

					if (myIsVisible)
					{
						JetSettings.Instance.ShowRibbonItem(RibbonItem);
					}
					else
					{
						JetSettings.Instance.HideRibbonItem(RibbonItem);
					}

					OnPropertyChanged(nameof(IsVisible));
				}
			}
		}

		public bool IsShownByDefault { get; private set; }

		public bool IsVisibilityEditable
		{
			get
			{
				return myIsVisibilityEditable;
			}
			set
			{
				if (myIsVisibilityEditable != value)
				{
					myIsVisibilityEditable = value;
					OnPropertyChanged(nameof(IsVisibilityEditable));
				}
			}
		}

		public RibbonItems RibbonItem { get; }

		public RibbonItemViewModel(RibbonItems ribbonItem, string name, bool isVisible, bool isShownByDefault, bool isVisibilityEditable = true)
		{
			RibbonItem = ribbonItem;
			Name = name;
			// Goes through the setter after RibbonItem is set: since the field starts false,
			// passing true calls ShowRibbonItem during construction, while false makes no settings
			// call. The setter is virtual, so a subclass override runs here before its own
			// constructor body.
			IsVisible = isVisible;
			IsShownByDefault = isShownByDefault;
			IsVisibilityEditable = isVisibilityEditable;
		}
	}
}
