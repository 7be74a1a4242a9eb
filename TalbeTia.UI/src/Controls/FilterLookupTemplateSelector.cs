/*
 * Picks the lookup popup's template by resource key from the container's scope. Date-field view
 * models get the calendar template and anything else gets the item template. Returns null for a
 * container that is not a FrameworkElement or a key that resolves to no DataTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using TalbeTia.UI.ViewModels;

namespace TalbeTia.UI.Controls {
    [System.Reflection.Obfuscation(Exclude = true)]
	public class FilterLookupTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var element = container as FrameworkElement;

			if (element != null)
			{
				var viewModel = item as IFilterValueLookupViewModel;
				if (viewModel != null && viewModel.IsDateField)
				{
					return element.TryFindResource("CalendarLookupTemplate") as DataTemplate;
				}
				else
				{
					return element.TryFindResource("ItemLookupTemplate") as DataTemplate;
				}
			}

			return null;
		}
	}
}
