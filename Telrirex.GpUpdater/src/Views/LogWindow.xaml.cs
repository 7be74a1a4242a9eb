/*
 * Code-behind for the log viewer, which shows a LogViewModel in a tree and pushes the selected
 * node back to the model. For each tree item it stretches the first header column to fill the
 * width not used by the indentation, the time column, a margin and the vertical scrollbar.
 * Resizing is repeated on window load, window resize, scrollbar visibility changes and each item
 * load, because containers and widths only exist after layout. FindChild walks the visual tree to
 * locate the scrollbar and the header grids.
 */
using Telrirex.GpUpdater.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Telrirex.GpUpdater.Views
{
    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    internal partial class LogWindow : Window
    {
        private ScrollBar myVerticalScrollBar;
        private ScrollBar VerticalScrollBar
        {
            get
            {
                // The scrollbar lives inside the TreeView's template. It can only be found after
                // the template is applied, and it is cached after the first successful lookup.
                if (myVerticalScrollBar == null)
                {
                    ScrollViewer scrollViewer = FindChild<ScrollViewer>(LogTreeView);
                    myVerticalScrollBar = FindChild<ScrollBar>(scrollViewer);
                }

                return myVerticalScrollBar;
            }
        }

        public LogWindow(LogViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }

        private void ResizeAllItems()
        {
            foreach (var item in LogTreeView.Items)
            {
                // ContainerFromItem returns null for items whose containers have not been
                // generated yet. Those are skipped here and handled later when TreeViewItem_Loaded
                // fires.
                if (LogTreeView.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeViewItem)
                {
                    ResizeItem(treeViewItem, 0);
                }
            }
        }

        private void ResizeItem(TreeViewItem item, double leftPadding)
        {
            Grid ItemGrid = VisualTreeHelper.GetChild(item, 0) as Grid;
            // Each nesting level adds its own first-column width, so deeper items get a narrower
            // header.
            leftPadding += ItemGrid.ColumnDefinitions[0].ActualWidth;
            Grid HeaderGrid = FindChild<Grid>(ItemGrid);
            double timeColumnWidth = HeaderGrid.ColumnDefinitions[1].ActualWidth;

            // For example, with a tree width of 600, indentation of 20, a time column of 120 and a
            // scrollbar of 17, the header column becomes 600 - 20 - 120 - 5 - 17 = 438. A child
            // indented a further 20 gets 418.
            double newWidth = (LogTreeView.ActualWidth - leftPadding) - timeColumnWidth - 5;
            newWidth -= VerticalScrollBar.ActualWidth;
            if (newWidth < 0)
            {
                // Clamped at zero because GridLength rejects negative widths, which can occur when
                // the window is very narrow.
                newWidth = 0;
            }

            HeaderGrid.ColumnDefinitions[0].Width = new GridLength(newWidth);
            foreach (var subItem in item.Items)
            {
                if (item.ItemContainerGenerator.ContainerFromItem(subItem) is TreeViewItem treeViewItem)
                {
                    ResizeItem(treeViewItem, leftPadding);
                }
            }
        }

        /// <summary>
        /// Performs a depth-first search that returns the first descendant of type T in child
        /// order. It returns null for a null root or when no match exists.
        /// </summary>
        private T FindChild<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            if (dependencyObject == null)
            {
                return null;
            }

            T VisualChild = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, i);

                VisualChild = child as T;
                if (VisualChild != null)
                {
                    break;
                }
                else
                {
                    VisualChild = FindChild<T>(child);
                    if (VisualChild != null)
                    {
                        break;
                    }
                }
            }
            return VisualChild;
        }

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed here rather than in the constructor because the scrollbar only exists
            // once the template has loaded.
            VerticalScrollBar.IsVisibleChanged += VerticalScrollBar_IsVisibleChanged;
            ResizeAllItems();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeAllItems();
        }

        private void VerticalScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing or hiding the scrollbar changes the room available to the columns, so all
            // widths are recomputed.
            ResizeAllItems();
        }

        private void LogTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.DataContext is LogViewModel logViewModel)
            {
                // The selected node is cast to LogItem, so the tree's items are expected to be
                // LogItem instances.
                logViewModel.CurrentItem = (LogItem)e.NewValue;
            }
        }

        private void TreeViewItem_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeAllItems();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
