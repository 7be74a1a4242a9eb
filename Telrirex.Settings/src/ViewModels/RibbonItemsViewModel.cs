/*
 * Builds the page's ribbon groups from RibbonInfo.Groups, turning each item into a view model
 * whose visibility is read from JetSettings. The functions and run expansions become
 * RibbonExpansionItemsViewModel entries that hold their own child lists. Those children are not
 * part of the group's RibbonItems, so group toggling, RestoreDefaults and IsDefaultState reach
 * only the expansion entry itself. RestoreDefaults and IsDefaultState fan out to each group's
 * matching method.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using TalbeTia;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class RibbonItemsViewModel : PageViewModel
	{
		/// <summary>
		/// Builds every group's view models, reading their visibility from the saved settings
		/// at construction.
		/// </summary>
		public RibbonItemsViewModel() : base(StringResources.RibbonItemsApplicationSettingsHeader, StringResources.RibbonItemsApplicationSettingsCaption)
		{
			// Read once per construction, so a change to the data sources shows only after Refresh
			// rebuilds the page.
			var supportsPublish = JetDataSourceSettings.DataSources.ContainsPublishSupportedDataSources;

			var ribbonItemGroups = new List<RibbonItemGroupViewModel>();

			foreach (var ribbonGroup in RibbonInfo.Groups)
			{
				if (ribbonGroup.Name == StringResources.AccountCaption) // Hide the "Account" tab
				{
					continue;
				}

				var ribbonItems = new List<RibbonItemViewModel>();

				foreach (var ribbonItemInfo in ribbonGroup.Items)
				{
					if (ribbonItemInfo.RibbonItem == RibbonItems.FunctionsExpansion)
					{
						ribbonItems.Add(new RibbonExpansionItemsViewModel(ribbonItemInfo, GetFunctionItems(ribbonItemInfo.IsShownByDefault)));
					}
					else if (ribbonItemInfo.RibbonItem == RibbonItems.RunExpansion)
					{
						ribbonItems.Add(new RibbonExpansionItemsViewModel(ribbonItemInfo, GetRunItems(ribbonItemInfo.IsShownByDefault)));
					}
					else if ((ribbonItemInfo.RibbonItem != RibbonItems.PublishExpansion) || supportsPublish)
					{
						var isVisible = GetVisibility(ribbonItemInfo.RibbonItem);
						var isVisibilityEditable = RibbonInfo.IsVisibilityEditable(ribbonItemInfo.RibbonItem);
						ribbonItems.Add(new RibbonItemViewModel(ribbonItemInfo.RibbonItem, ribbonItemInfo.Name, isVisible, ribbonItemInfo.IsShownByDefault, isVisibilityEditable));
					}
				}

				ribbonItemGroups.Add(new RibbonItemGroupViewModel(ribbonGroup.Name, ribbonItems));
			}

			RibbonItemGroups = ribbonItemGroups;
		}

		#region Properties
		public IEnumerable<RibbonItemGroupViewModel> RibbonItemGroups { get; private set; }
		#endregion  Properties

		#region Methods
		public void RestoreDefaults()
		{
			foreach (var group in RibbonItemGroups)
			{
				group.RestoreDefaultItemVisibility();
			}
		}

		public bool IsDefaultState()
		{
			return RibbonItemGroups.All(ribbonGroup => ribbonGroup.IsDefaultItemVisibilityState());
		}
		#endregion Methods

		private bool GetVisibility(RibbonItems item)
		{
			// DesktopVisibility reads as visible only when JetSettings.Instance.Platform is true
			// as well as the saved setting; every other item uses the saved setting alone.
			return (item != RibbonItems.DesktopVisibility) ? JetSettings.Instance.IsRibbonItemVisible(item)
				: (JetSettings.Instance.Platform && JetSettings.Instance.IsRibbonItemVisible(item));
		}

		private IEnumerable<RibbonItemViewModel> GetFunctionItems(bool isShownByDefault)
		{
			// Each child takes the parent's isShownByDefault rather than a value of its own.
			var ribbonItems = new List<RibbonItemViewModel>() { new JfxExpansionViewModel() };
			// NL, NF and NP read as hidden when IsTrialActiveOrNotExpress is false; because a new
			// item that starts hidden makes no settings call, the saved setting is left as it was.
			// GL depends on the saved setting only.
			var isVisible = ProductManager.Instance.IsTrialActiveOrNotExpress && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNL);
			ribbonItems.Add(new RibbonItemViewModel(RibbonItems.JfxNL, "NL", isVisible, isShownByDefault, RibbonInfo.IsVisibilityEditable(RibbonItems.JfxNL)));
			isVisible = ProductManager.Instance.IsTrialActiveOrNotExpress && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNF);
			ribbonItems.Add(new RibbonItemViewModel(RibbonItems.JfxNF, "NF", isVisible, isShownByDefault, RibbonInfo.IsVisibilityEditable(RibbonItems.JfxNF)));
			isVisible = ProductManager.Instance.IsTrialActiveOrNotExpress && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxNP);
			ribbonItems.Add(new RibbonItemViewModel(RibbonItems.JfxNP, "NP", isVisible, isShownByDefault, RibbonInfo.IsVisibilityEditable(RibbonItems.JfxNP)));
			isVisible = JetSettings.Instance.IsRibbonItemVisible(RibbonItems.JfxGL);
			ribbonItems.Add(new RibbonItemViewModel(RibbonItems.JfxGL, "GL", isVisible, isShownByDefault, RibbonInfo.IsVisibilityEditable(RibbonItems.JfxGL)));

			return ribbonItems;
		}

		private IEnumerable<RibbonItemViewModel> GetRunItems(bool isShownByDefault)
		{
			// The RunExpansionViewModel entry, which switches the run button layout, is listed
			// before the three run commands.
			var ribbonItems = new List<RibbonItemViewModel>() { new RunExpansionViewModel() };
			var isVisible = JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Run);
			ribbonItems.Add(new RibbonItemViewModel(RibbonItems.Run, StringResources.RunCaption, isVisible, isShownByDefault, RibbonInfo.IsVisibilityEditable(RibbonItems.Run)));
			isVisible = JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunFromCache);
			ribbonItems.Add(new RibbonItemViewModel(RibbonItems.RunFromCache, StringResources.RunFromCacheCaption, isVisible, isShownByDefault, RibbonInfo.IsVisibilityEditable(RibbonItems.RunFromCache)));
			isVisible = JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunInBackground);
			ribbonItems.Add(new RibbonItemViewModel(RibbonItems.RunInBackground, StringResources.RunInBackgroundCaption, isVisible, isShownByDefault, RibbonInfo.IsVisibilityEditable(RibbonItems.RunInBackground)));

			return ribbonItems;
		}

		/// <summary>
		/// Rebuilds the groups and items from the settings, so an import shows on this page.
		/// </summary>
		public override void Refresh()
		{
			// Builds a whole new page and keeps only its groups; constructing them calls
			// ShowRibbonItem again for every item read as visible, and raising the change makes
			// bindings switch to the new collection.
			RibbonItemGroups = new RibbonItemsViewModel().RibbonItemGroups;
			OnPropertyChanged(nameof(RibbonItemGroups));
		}
	}
}
