/*
 * Picks a page's ribbon template by looking up a resource named by the page's RibbonTemplateName,
 * and uses default selection for other items or containers.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using TalbeTia.UI.ViewModels;

namespace Telrirex.Configuration.Console.Selectors
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RibbonSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            var pageViewModelBase = item as PageViewModel;
            if (element != null && pageViewModelBase != null)
                return element.TryFindResource(pageViewModelBase.RibbonTemplateName) as DataTemplate;
            return base.SelectTemplate(item, container);
        }
    }
}
