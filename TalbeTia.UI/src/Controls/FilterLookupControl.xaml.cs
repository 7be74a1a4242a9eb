/*
 * Code-behind for a lookup popup attached to a filter value text box, showing either a value list
 * or a calendar depending on the bound view model. Opening and closing the popup sets
 * IsLookupInProgress on the hosting window's view model. F6 opens the lookup and Escape closes it.
 * Enter, Return or a double-click all end in SelectValue, which closes the popup and returns focus
 * to the text box. FilterMatches and GetExactMatch expose case-insensitive matching against
 * FilterValue as delegates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalbeTia.UI.Extensions;
using TalbeTia.UI.ViewModels;

namespace TalbeTia.UI.Controls {
    /// <summary>
    /// Interaction logic for FilterLookupControl.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
	public partial class FilterLookupControl : UserControl
	{
		public Predicate<object> FilterMatches
		{
			get { return FilterMatchesMethod; }
		}

		public string FilterValue { get; set; }

		public Func<object> GetExactMatch
		{
			get { return GetExactMatchMethod; }
		}

		public FilterLookupControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Runs in the preview phase, so it sees the click before the toggle button does.
		/// </summary>
		private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			//Close the lookup if the user clicks the toggle button (so it doesn't just open again)
			if (LookupPopup.IsOpen && this.ChildElementContainsPoint(LookupToggleButton, e.GetPosition(this)))
			{
				LookupToggleButton.IsChecked = false;
				e.Handled = true;
			}
		}

		private void LookupPopup_Opened(object sender, EventArgs e)
		{
            SetLookupIsOpen(true);

            var viewModel = DataContext as IFilterValueLookupViewModel;

            // The template is chosen each time the popup opens, so it follows the current
            // DataContext rather than the one present at load.
            FilterContent.ContentTemplate = FilterContent.ContentTemplateSelector.SelectTemplate(DataContext, FilterContent);

            var calendar = FilterContent.FindVisualChildren<Calendar>().FirstOrDefault();
            // Only date fields move focus to the calendar, so its keys reach
            // Calendar_PreviewKeyDown straight away.
            if (viewModel.IsDateField && calendar != null)
            {
                calendar.Focus();
            }
		}

		void FilterValuesTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F6)
			{
				// Checking the toggle button is how the lookup opens from the keyboard.
				LookupToggleButton.IsChecked = true;
			}
		}

		void ValuesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			SelectValue();
		}

		void ValuesListFilterControl_ItemSelected(object sender, ItemRoutedEventArgs e)
		{
			SelectValue();
		}

		void ValuesListView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			var viewModel = DataContext as IFilterValueLookupViewModel;
			// Return selects only in list mode; date fields select through Calendar_PreviewKeyDown
			// instead.
			if (!viewModel.IsDateField
				&& e.Key == Key.Return)
			{
				SelectValue();
			}
		}

		void LookupPopup_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				LookupPopup.IsOpen = false;
				e.Handled = true;
			}
		}

		void Calendar_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				LookupPopup.IsOpen = false;
				e.Handled = true;
			}
			else if (e.Key == Key.Enter
				|| e.Key == Key.Return)
			{
				SelectValue();
			}
		}

		void CalendarDayButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			SelectValue();
		}

		private void LookupPopup_Closed(object sender, EventArgs e)
		{
            SetLookupIsOpen(false);
		}

		/// <summary>
		/// Returns the first list item equal to FilterValue ignoring case; for example "abc"
		/// matches "ABC". Returns null when there is no list view, such as in calendar mode, when
		/// FilterValue is null, or when nothing matches.
		/// </summary>
		private object GetExactMatchMethod()
		{
			var listView = FilterContent.FindVisualChildren<ListView>().FirstOrDefault();

			if (listView != null && FilterValue != null)
			{
				var items = listView.Items.Cast<string>();
				return items.Where(item => item.ToUpper() == FilterValue.ToUpper()).FirstOrDefault();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Non-string items and a null FilterValue always pass. Otherwise this is a
		/// case-insensitive substring test: "app" matches "Pineapple", and an empty FilterValue
		/// matches every string.
		/// </summary>
		private bool FilterMatchesMethod(object item)
		{
            if (!(item is string itemText))
            {
                return true;
            }

			if (FilterValue == null)
			{
				return true;
			}

			return itemText.ToUpper().Contains(FilterValue.ToUpper());
		}

		private void SelectValue()
		{
			// Closing the popup raises LookupPopup_Closed, which clears the window's lookup flag.
			LookupPopup.IsOpen = false;

			this.FilterValuesTextBox.Focus();
			// The caret goes to the end so further typing appends to the chosen value.
			this.FilterValuesTextBox.CaretIndex = FilterValuesTextBox.Text.Length;
		}

		private void SetLookupIsOpen(bool isOpen)
		{
			// Does nothing when there is no parent window or its DataContext is not an
			// ILookupViewModel.
			var window = this.FindParent<Window>();

			if (window != null)
			{
				var viewModel = window.DataContext as ILookupViewModel;
				if (viewModel != null)
				{
					viewModel.IsLookupInProgress = isOpen;
				}
			}
		}
	}
}
