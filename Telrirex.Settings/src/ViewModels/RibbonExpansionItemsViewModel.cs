/*
 * Represents a ribbon entry that owns child items and makes those children editable only while the
 * entry itself is shown.
 */
using System.Collections.Generic;
using System.Reflection;

using TalbeTia;

namespace Telrirex.Settings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class RibbonExpansionItemsViewModel : RibbonItemViewModel
	{
		public IEnumerable<RibbonItemViewModel> Items { get; }

		public override bool IsVisible
		{
			get
			{
				return base.IsVisible;
			}
			set
			{
				if (base.IsVisible != value)
				{
					base.IsVisible = value;

					ToggleChildrenEnabled();
					OnPropertyChanged(nameof(IsVisible));
				}
			}
		}

		public RibbonExpansionItemsViewModel(RibbonItemInfo item, IEnumerable<RibbonItemViewModel> items)
			: base(item.RibbonItem, item.Name, JetSettings.Instance.IsRibbonItemVisible(item.RibbonItem), item.IsShownByDefault, RibbonInfo.IsVisibilityEditable(item.RibbonItem))
		{
			Items = items;

			// The base constructor assigns IsVisible through this override while Items is still
			// null, so the children are adjusted here once Items is set.
			ToggleChildrenEnabled();
		}

		private void ToggleChildrenEnabled()
		{
			if (Items != null)
			{
				foreach (var i in Items)
				{
					// A child ExpansionViewModel stays editable whenever the parent is visible;
					// other children also need RibbonInfo to allow editing.
					i.IsVisibilityEditable = IsVisible && (i is ExpansionViewModel || RibbonInfo.IsVisibilityEditable(i.RibbonItem));
				}
			}
		}
	}
}
