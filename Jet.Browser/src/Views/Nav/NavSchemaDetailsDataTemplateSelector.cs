/*
 * Chooses the details template for a navigation item by its view-model type: tables, fields, and
 * all other items each get their own resource key. FindResource searches the container's element
 * tree and application resources, and throws if a key is not found.
 */
namespace Telrirex.Browser.Views.Nav
{
	using System.Windows;
	using System.Windows.Controls;

	internal class NavSchemaDetailsDataTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (container is FrameworkElement element
				&& item != null)
			{
				if (item is Telrirex.Browser.ViewModels.Nav.NavTableViewModel)
				{
					return element.FindResource("TableDetailsDataTemplate") as DataTemplate;
				}
				else if(item is Telrirex.Browser.ViewModels.Nav.NavFieldViewModel)
				{
					return element.FindResource("FieldDetailsDataTemplate") as DataTemplate;
				}
				else
				{
					return element.FindResource("OtherDataTemplate") as DataTemplate;
				}
			}
			// Reached when the container is not a FrameworkElement or the item is null; no
			// template is chosen here.
			return null;
		}
	}
}
