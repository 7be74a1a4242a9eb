/*
 * Two cell template selectors that choose a DataTemplate by resource key from the cell's resource
 * lookup chain. Both fall back to the base selector when the container is not a FrameworkElement
 * or the item is null.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using GartaDex;

namespace Telrirex.Jfx.TemplateSelectors
{
	[Obfuscation(Exclude = true)]
	internal class RemoveCellTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if(container is FrameworkElement element && item != null)
			{
				// this covers the indeterminate row at the end, which lacks any data
				if(item.GetType().Name == "NamedObject")
					return element.FindResource("NewRowDataTemplate") as DataTemplate;

				// FindResource throws if the key cannot be found, and the as cast yields null when
				// the resource is not a DataTemplate.
				return element.FindResource("RemoveButtonDataTemplate") as DataTemplate;
			}

			return base.SelectTemplate(item, container);
		}
	}

	[Obfuscation(Exclude = true)]
	internal class LookupCellTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (container is FrameworkElement element && item != null)
			{
				// this covers the indeterminate row at the end, which lacks any data
				if (item.GetType().Name == "NamedObject")
					return new DataTemplate();

				// The full template is used only when both flags are false; either flag selects
				// the Express variant.
				if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
					return element.FindResource("LookupFormulaColumnTemplate") as DataTemplate;
				else
					return element.FindResource("LookupFormulaColumnTemplateExpress") as DataTemplate;
			}

			return base.SelectTemplate(item, container);
		}
	}

}
