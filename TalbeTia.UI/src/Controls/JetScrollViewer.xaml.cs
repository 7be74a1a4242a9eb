/*
 * Scrolls a viewer to its end whenever items are added to a nested ItemsControl flagged with the
 * ScrollToItem attached property. On Loaded, the viewer walks its visual subtree, and each flagged
 * ItemsControl found gets its ItemContainerGenerator.ItemsChanged hooked to ScrollToEnd.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TalbeTia.UI.Controls
{
    [Obfuscation(Exclude = true)]
    public class JetScrollViewer : ScrollViewer
    {
		#region ScrollToItem AP
		/// <summary>
		/// No metadata is given, so an unset flag reads as false and the control is skipped.
		/// </summary>
		public static readonly DependencyProperty ScrollToItemProperty = DependencyProperty.RegisterAttached("ScrollToItem", typeof(bool), typeof(JetScrollViewer));

        public static bool GetScrollToItem(DependencyObject dependencyObject)
		{
			return (bool)dependencyObject.GetValue(ScrollToItemProperty);
		}

        public static void SetScrollToItem(DependencyObject dependencyObject, bool value)
		{
			dependencyObject.SetValue(ScrollToItemProperty, value);
		}
        #endregion

        public JetScrollViewer()
		{
            // Waiting for Loaded means the template and nested items controls exist in the visual
            // tree before the walk.
            Loaded += JetScrollViewer_Loaded;
		}

        private void JetScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ImplementAttachedProperties(this);
        }

        private void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
		{
            // Only additions scroll; removals, moves and resets leave the position alone.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
                ScrollToEnd();
			}
		}

        private void ImplementAttachedProperties(DependencyObject visual)
		{
            // Depth-first recursion covers every descendant, including those inside a flagged
            // ItemsControl.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(visual, i);

                var ctrl = child as ItemsControl;
                if (ctrl != null)
                {
                    if ((bool)ctrl.GetValue(ScrollToItemProperty))
                        ctrl.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
                }

                ImplementAttachedProperties(child);
            }
		}
    }
}
