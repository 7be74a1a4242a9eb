/*
 * Code-behind for the table list, which starts drag-and-drop of a table row, toggles a table's
 * favorite flag with Enter and copies its display name with the Copy command. A mouse-down records
 * the start point and the row's TableViewModel. A later mouse-move past the threshold uses them to
 * build a drop string from the bindable Action and the table's data source and company. Selection,
 * focus and visibility handlers keep the parent SchemaSetViewModel's CurrentSchemaObject and
 * scroll position in step with the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telrirex.Browser.ViewModels;
using Telrirex.Framework;

namespace Telrirex.Browser.Views
{
    /// <summary>
    /// Interaction logic for TableListControl.xaml
    /// </summary>
    internal partial class TableListControl
    {
        /// <summary>
        /// Set on every left mouse-down in ListView coordinates, and read by mouse-move to measure
        /// how far the pointer has travelled.
        /// </summary>
        private Point MouseStartPoint { get; set; }

        /// <summary>
        /// Set true just before the blocking DoDragDrop call and false after it, so mouse-moves
        /// during the drag do not start a second one.
        /// </summary>
        private bool MouseIsDragging { get; set; }

        /// <summary>
        /// The table under the pointer at mouse-down, or null when the press was not on a table
        /// row; no drag starts while it is null.
        /// </summary>
        private TableViewModel DraggedTable { get; set; }

        /// <summary>
        /// Defaults to the Rows action with a translated caption; this default instance is created
        /// once at registration and shared by every control that keeps the default.
        /// </summary>
        public static readonly DependencyProperty ActionProperty = DependencyProperty.Register(
            "Action",
            typeof(ActionTypeViewModel),
            typeof(TableListControl),
           new FrameworkPropertyMetadata(new ActionTypeViewModel(GartaDex.Resources.JetTags.Translate("Rows"), ActionTypes.Rows), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

        public ActionTypeViewModel Action
        {
            get { return GetValue(ActionProperty) as ActionTypeViewModel; }
            set
            {
                object oldValue = GetValue(ActionProperty);
                SetValue(ActionProperty, value);
                // Unlike the bool controls, this setter reads the old value before SetValue, so
                // the event args carry the real previous value.
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(ActionProperty, oldValue, value));
            }
        }
        
        public TableListControl()
        {
            InitializeComponent();
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var lv = sender as ListView;

            MouseStartPoint = e.GetPosition(lv);
            DraggedTable = null;

            if (lv != null)
            {
                // Hit-tests at the press point and maps the hit element to its containing
                // ListViewItem, so a press on a row's text or padding resolves to the same row.
                var item = lv.InputHitTest(e.GetPosition(lv));
                var row = lv.ContainerFromElement(item as DependencyObject) as ListViewItem;

                if (row != null && row.Content is TableViewModel)
                {
                    var table = row.Content as TableViewModel;

                    DraggedTable = table;

                    // With Ctrl held on a row that is already selected, marking the event handled
                    // keeps the ListView from deselecting it, so the press can start a drag
                    // without changing the selection.
                    if (IsCtrlPressed && lv.SelectedItems.Contains(table))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private void ListView_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && !MouseIsDragging)
            {
                var lv = sender as ListView;

                if (lv != null)
                {
                    // Presses that start within the scrollbar width plus 6 pixels of the right
                    // edge are ignored, so dragging the scrollbar does not start a table drag.
                    if (MouseStartPoint.X < lv.ActualWidth - (SystemParameters.VerticalScrollBarWidth + 6))
                    {
                        var currentMousePosition = e.GetPosition(lv);

                        // Horizontal movement uses the system drag threshold, but vertical
                        // movement uses a fixed 2 pixels; for example, from a start at (10,10) a
                        // move to (10,13) already starts a drag.
                        if (Math.Abs(currentMousePosition.X - MouseStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                            Math.Abs(currentMousePosition.Y - MouseStartPoint.Y) > 2)
                        {
                            MouseIsDragging = true;
                            if (DraggedTable != null)
                            {
                                DoTableDragDrop(sender as DependencyObject);
                            }
                            MouseIsDragging = false;
                        }
                    }
                }
            }
        }

        private void ListView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // With several rows selected, only SelectedItem, the first selected row, has its
            // IsFavorite flag toggled.
            if (e.Key == Key.Return)
            {
                var lv = sender as ListView;
                if (lv != null && lv.SelectedItem != null)
                {
                    TableViewModel table = lv.SelectedItem as TableViewModel;
                    if (table != null)
                        table.IsFavorite = !table.IsFavorite;
                }
            }
        }

        private void TablesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SchemaSetViewModel parentVM = this.DataContext as SchemaSetViewModel;
            // Only the first newly added item becomes current; a change that only removes items
            // leaves the current object as it was.
            if (parentVM != null && e.AddedItems.Count > 0)
            {
                parentVM.CurrentSchemaObject = e.AddedItems[0];
            }
        }

        private void UserControl_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            SchemaSetViewModel parentVM = this.DataContext as SchemaSetViewModel;
            if (parentVM != null)
            {
                // GotFocus bubbles up from child elements, so focus entering any part of the
                // control makes this list's selection the current object again, including null
                // when nothing is selected.
                parentVM.CurrentSchemaObject = this.TablesListView.SelectedItem;
            }
        }

        private void TableList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SchemaSetViewModel parentVM = this.DataContext as SchemaSetViewModel;
            if (parentVM != null)
            {
                // Scrolls only when the list becomes visible, bringing the parent's current table
                // back into view.
                if (this.IsVisible)
                {
                    this.TablesListView.ScrollIntoView(parentVM.CurrentTable);
                }
            }
        }

        private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is always enabled; Copy_Executed does nothing when no table is selected.
            e.CanExecute = true;
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TableViewModel model = TablesListView.SelectedItem as TableViewModel;
            if (model != null)
            {
                Clipboard.Clear();
                Clipboard.SetText(model.DisplayName);
            }
        }

        private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = sender as TableListControl;
            if (ctrl != null)
            {
                switch (e.Property.Name)
                {
                    case "Action":
                        ctrl.Action = e.NewValue as ActionTypeViewModel;
                        break;
                }
            }
        }

        private void DoTableDragDrop(DependencyObject source)
        {
            // The data source argument stays empty for the default data source, and the company
            // argument is blanked when it equals that data source's default company, so the drop
            // string carries only values that differ from the defaults.
            var ds = JetDataSourceSettings.DataSources[DraggedTable.DataSourceName];
            string dataSourceArgument = string.Empty;
            string companyArgument = DraggedTable.CompanyName;
            var action = Action.Action;

            if (ds.Name != JetDataSourceSettings.DataSources.Default.Name)
                dataSourceArgument = DraggedTable.DataSourceName;

            if (companyArgument == JetDataSourceSettings.DataSources[ds.Name].DefaultCompany)
                companyArgument = string.Empty;

            // Any ArgumentException raised while building the string or during the drag is caught,
            // and the drag ends with no effect.
            try
            {
                // The duplicate and mirror actions start a drag with an empty payload and no
                // allowed effects, so nothing can be dropped; every other action drags a drop
                // string with Move.
                switch (action)
                {
                    case ActionTypes.DuplicateDataSource:
                    case ActionTypes.DuplicateCompany:
                    case ActionTypes.MirrorJournalsAndSpecialDocs:
                        {
                            DragDrop.DoDragDrop(source, string.Empty, DragDropEffects.None);
                        }
                        break;
                    default:
                        {
                            string dragStr = string.Empty;
                            // Data sources that support companies pass the company argument to
                            // Build; the others use the overload without it.
                            if (ds.SupportsCompanies)
                            {
                                dragStr = DropStringBuilder.Build(action, DropResultTypes.Default, DraggedTable.DropCaption, null, dataSourceArgument, companyArgument, null);
                            }
                            else
                            {
                                dragStr = DropStringBuilder.Build(action, DropResultTypes.Default, DraggedTable.DropCaption, null, dataSourceArgument, null);
                            }
                            DragDrop.DoDragDrop(source, dragStr, DragDropEffects.Move);
                        }
                        break;
                }
            }
            catch (ArgumentException)
            {
            }
        }

        private bool IsCtrlPressed
        {
            get
            {
                // Either Ctrl key counts, and the state is read live from the keyboard rather than
                // from the mouse event.
                return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            }
        }

    }

}
