/*
 * Gathers ribbon items into a named group with a three-state IsVisible: true when all items are
 * shown, false when all are hidden, and null when they are mixed. The group listens to each item's
 * PropertyChanged to recompute this state. Setting IsVisible pushes the choice down to the
 * editable items, detaching the handler for each one so the loop does not recompute the state
 * midway.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using GartaDex;

namespace Telrirex.Settings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class RibbonItemGroupViewModel : ViewModelBase
	{
		private bool? myIsVisible;

		#region Properties
		public string Name { get; private set; }

		public bool? IsVisible
		{
			get
			{
				return myIsVisible;
			}
			set
			{
				UpdateIsVisible(value);
			}
		}

		public IEnumerable<RibbonItemViewModel> RibbonItems { get; private set; }

		public bool IsVisibilityEditable { get; }
		#endregion Properties

		public RibbonItemGroupViewModel(string name, IEnumerable<RibbonItemViewModel> ribbonItems)
		{
			Name = name;
			RibbonItems = ribbonItems;

			foreach (var i in RibbonItems)
			{
				i.PropertyChanged += RibbonItemPropertyChanged;

				// Computed once here: the group is editable if any item is, and later changes to
				// an item's IsVisibilityEditable do not update it.
				IsVisibilityEditable = (IsVisibilityEditable || i.IsVisibilityEditable);
			}

			myIsVisible = GetInitialGroupVisibility();
		}

		#region Methods
		public void RestoreDefaultItemVisibility()
		{
			foreach (var ribbonItem in RibbonItems)
			{
				ribbonItem.IsVisible = ribbonItem.IsShownByDefault;
			}
		}

		public bool IsDefaultItemVisibilityState()
		{
			return RibbonItems.All(ri => ri.IsShownByDefault && ri.IsVisible || !ri.IsShownByDefault && !ri.IsVisible);
		}

		private void RibbonItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(RibbonItemViewModel.IsVisible))
			{
				if (RibbonItems.All(ri => ri.IsVisible))
				{
					SetGroupVisibility(true);
				}
				else if(RibbonItems.All(ri => !ri.IsVisible))
				{
					SetGroupVisibility(false);
				}
				else
				{
					SetGroupVisibility(null);
				}
			}
		}

		private void SetGroupVisibility(bool? isVisible)
		{
			myIsVisible = isVisible;

			OnPropertyChanged(nameof(IsVisible));
		}
		#endregion Methods

		private void UpdateIsVisible(bool? value)
		{
			if (value != myIsVisible)
			{
				// From the mixed state, a request for false becomes true when the only shown items
				// are locked ones and every editable item is already hidden, so the click turns
				// the editable items on rather than repeating their hidden state.
				myIsVisible = (!myIsVisible.HasValue && value == false && RibbonItems.Any(ri => !ri.IsVisibilityEditable) &&
					RibbonItems.Where(ri => !ri.IsVisibilityEditable).All(ri => ri.IsVisible) &&
					RibbonItems.Where(ri => ri.IsVisibilityEditable).All(ri => !ri.IsVisible)) ? true : value;
				UpdateRibbonItemsVisibility(myIsVisible);
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		private void UpdateRibbonItemsVisibility(bool? isVisible)
		{
			foreach (var ribbonItem in RibbonItems.Where(ribbonItem => ribbonItem.IsVisibilityEditable))
			{
				ribbonItem.PropertyChanged -= RibbonItemPropertyChanged;
				// A null value hides the editable items; locked items keep their visibility, so
				// the group state stays as assigned even if a locked item disagrees with it.
				ribbonItem.IsVisible = isVisible.HasValue && isVisible.Value;
				ribbonItem.PropertyChanged += RibbonItemPropertyChanged;
			}
		}

		private bool? GetInitialGroupVisibility()
		{
			if (RibbonItems.All(ri => ri.IsVisible))
			{
				return true;
			}
			
			// A hidden DesktopVisibility item makes the initial state false even if other items
			// are shown; an empty group reads as true.
			return RibbonItems.Any(ri => (ri.RibbonItem == TalbeTia.RibbonItems.DesktopVisibility) && !ri.IsVisible) ? (bool?)false : RibbonItems.All(ri => !ri.IsVisible) ? (bool?)false : null;
		}
	}
}
