/*
 * Builds, in code alone, a horizontal row of buttons, one per item, each showing the item's Name
 * and running its Command. Drops are accepted on the control and on each button. OnDrop turns a
 * drop on a crumb into a bubbling BreadCrumbDrop event that carries that crumb's view model and
 * the dragged data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telrirex.Snippets.ViewModels;

namespace Telrirex.Snippets.Views
{
    /// <summary>
    /// The row of folder crumbs above the snippet list. Clicking a crumb runs its command; an item
    /// dropped on a crumb raises <see cref="BreadCrumbDrop"/>.
    /// </summary>
    internal class BreadCrumbControl : ItemsControl
    {
        public static readonly RoutedEvent BreadCrumbDropEvent = EventManager.RegisterRoutedEvent(
            "BreadCrumbDrop", RoutingStrategy.Bubble, typeof(BreadCrumbDropRoutedEventHandler), typeof(BreadCrumbControl));

        public event BreadCrumbDropRoutedEventHandler BreadCrumbDrop
        {
            add { AddHandler(BreadCrumbDropEvent, value); }
            remove { RemoveHandler(BreadCrumbDropEvent, value); }
        }

        public BreadCrumbControl()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);

            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            button.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            button.SetBinding(Button.CommandProperty, new Binding("Command"));
            // Letting the crumb button itself accept drops means the drop's source lies inside the
            // button, whose DataContext is its crumb.
            button.SetValue(AllowDropProperty, true);
            ItemTemplate = new DataTemplate { VisualTree = button };
            AllowDrop = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            // The element hit by the drop inherits its crumb's DataContext; a drop whose source
            // has no BreadCrumbViewModel as DataContext raises nothing.
            if ((e.OriginalSource as FrameworkElement)?.DataContext is BreadCrumbViewModel breadCrumb)
            {
                RaiseEvent(new BreadCrumbDropEventArgs(breadCrumb, e.Data, BreadCrumbDropEvent, this));
            }
        }
    }
}
