/*
 * Code-behind for a WPF window, owned by Excel's window, that lets the user browse the tables and
 * fields of a chosen data source and schema set, mark favorites, open a details pane, drill into a
 * table, and drag tables or fields out as a text payload. Mouse handlers on the schema lists
 * record the clicked table or field and the press point. A move beyond a small threshold starts a
 * drag, which builds the payload with DropStringBuilder. Changes on the shared BrowserViewModel
 * drive the busy cursor, lock the table list during the first field load and clear field
 * selections. Closing is turned into hiding, so one instance lives on and keeps its state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Telrirex.Browser.TopHat.ViewModels;
using TalbeTia;
using TalbeTia.UI.Controls;
using TalbeTia.UI.Windows;
using Telrirex.Framework;
using Telrirex.Telemetry.Models;
using TalbeTia.UI.Extensions;
using Telrirex.Services.Shared.Models;
using GartaDex;
using Point = System.Windows.Point;

namespace Telrirex.Browser.TopHat.Views
{
    [Obfuscation(Exclude = true)]
    internal partial class BrowserWindow
    {
        /// <summary>
        /// Width added to the window when the details pane opens and taken off when it closes, so
        /// alternating toggles return the window to its starting width.
        /// </summary>
        private const double DetailsPaneExpansionSize = 150;
        /// <summary>
        /// MaxWidth the details column is held to while the pane is collapsed.
        /// </summary>
        private const double DetailsColumnCollapsedSize = 32;
        /// <summary>
        /// Backing field for DrilldownCommand, filled on first read so later reads return the same
        /// Command.
        /// </summary>
        private Command myDrilldownCommand;
        private Command myToggleDetailsCommand;

        /// <summary>
        /// Built on first access with CanDrilldown as its can-execute check.
        /// </summary>
        public Command DrilldownCommand =>
            myDrilldownCommand ?? (myDrilldownCommand = new Command(Drilldown, CanDrilldown));

        public Command ToggleDetailsCommand =>
            myToggleDetailsCommand ?? (myToggleDetailsCommand = new Command(ToggleDetails));

        /// <summary>
        /// Unlike the drilldown and details commands, a new Command is made on every read. It is
        /// enabled only while SelectedTable is set.
        /// </summary>
        public Command ToggleTableFavoriteCommand => new Command(ToggleTableFavorite, TableIsClicked);

        public Command ToggleFieldFavoriteCommand => new Command(ToggleFieldFavorite, FieldIsClicked);

        /// <summary>
        /// Set by a left or right click on a table, or from the view model's CurrentTable, and set
        /// to null by a left click on a field. Drag code uses null to choose a field drag over a
        /// table drag.
        /// </summary>
        public TableViewModel SelectedTable { get; private set; }

        /// <summary>
        /// Set by left or right clicks on a field. No code here clears it.
        /// </summary>
        public FieldViewModel SelectedField { get; private set; }

        private BrowserViewModel ViewModel { get; set; }

        /// <summary>
        /// Press position in the list's coordinates, taken on left or right button down. Mouse move
        /// measures drag distance from it and looks up the pressed item with it.
        /// </summary>
        private Point MouseStartPoint { get; set; }

        private bool IsCtrlPressed { get; set; }

        /// <summary>
        /// Set for the span of the blocking DoDragDrop call so moves during that span start no
        /// second drag.
        /// </summary>
        private bool MouseIsDragging { get; set; }

        /// <summary>
        /// A single drag window, made on first drag and reused, with its content swapped each time.
        /// </summary>
        private TelrirexDragWindow DragAdorner { get; set; }

        /// <summary>
        /// True from Loaded until IsLoadingFields first becomes false. The table list stays
        /// disabled while it is true.
        /// </summary>
        private bool InitialLoad { get; set; }

        public BrowserWindow()
        {
            InitializeComponent();
            // The same view model instance serves both the XAML bindings and this code-behind.
            DataContext = ViewModel = new BrowserViewModel();
            ViewModel.PropertyChanged += BrowserViewModel_PropertyChanged;
            Loaded += BrowserWindow_Loaded;
            Closing += BrowserWindow_Closing;
            IsVisibleChanged += BrowserWindow_IsVisibleChanged;

            var handle = new WindowInteropHelper(this);
            // Making Excel's window the owner keeps this window above Excel and ties its
            // minimizing to Excel's.
            handle.Owner = ExcelContext.Instance.Handle;

            PreviewKeyDown += BrowserWindow_PreviewKeyDown;
        }

        /// <summary>
        /// Starts a drag of the selected table. The payload is built only for actions that allow
        /// table drops.
        /// </summary>
        private void DoTableDragDrop(SchemaObjectSelectionList schemaList)
        {
            var dropResultType = ViewModel.CurrentAction.Action;
            try
            {
                // These four actions refuse table drags. The drag still runs, but with an empty
                // payload and no allowed effect, so the cursor shows that nothing can be dropped.
                if (dropResultType == ActionTypes.QueryBuilder
                    || dropResultType == ActionTypes.DimensionQuery
                    || dropResultType == ActionTypes.MultidimensionalTopQuery
                    || dropResultType == ActionTypes.DrilldownSelected)
                {
                    ExcelAddInTelemetryManager.Instance.Log(new DragDropEvent("Browser_DoTableDragDrop", false,
                        ViewModel.CurrentAction.Name, ViewModel.CurrentDropResultType.Name), false);
                    TelrirexLogger.Instance.Log(() => string.Format("Drag and drop not allowed, {0}, {1}, {2}, {3}",
                        ViewModel.CurrentAction.Name,
                        ViewModel.CurrentDropResultType.Name, ViewModel.CurrentSchemaSet, ViewModel.CurrentDataSource));
                    DragDrop.DoDragDrop(schemaList, string.Empty, DragDropEffects.None);
                    return;
                }

                // The adorner is shown before DoDragDrop because that call blocks until the drop
                // ends.
                AddDragAdorner(schemaList.DragItemVisual);
                // Cloud connectors get the table's Name and other sources its DropCaption. No
                // field list is passed, since the whole table is dragged, and the drop result type
                // is always Default rather than the current one.
                var dropString = ViewModel.CurrentDataSource.IsCloudConnector
                    ? DropStringBuilder.Build(
                        dropResultType, DropResultTypes.Default, SelectedTable.Name, null,
                        ViewModel.CurrentDataSource.Name, ViewModel.CurrentSchemaSet.Name)
                    : DropStringBuilder.Build(
                        dropResultType, DropResultTypes.Default, SelectedTable.DropCaption, null,
                        ViewModel.CurrentDataSource.Name, ViewModel.CurrentSchemaSet.Name);
                ExcelAddInTelemetryManager.Instance.Log(new DragDropEvent("Browser_DoTableDragDrop", true,
                    ViewModel.CurrentAction.Name, ViewModel.CurrentDropResultType.Name), false);
                TelrirexLogger.Instance.Log(() => string.Format("{0}, {1}, {2}, {3}, {4}", dropString,
                    ViewModel.CurrentAction.Name,
                    ViewModel.CurrentDropResultType.Name, ViewModel.CurrentSchemaSet, ViewModel.CurrentDataSource));
                DragDrop.DoDragDrop(schemaList, dropString, DragDropEffects.Move);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the calling mouse-move handler still
                // resets MouseIsDragging.
                TelrirexLogger.Instance.Log(ex);
            }
        }

        /// <summary>
        /// Starts a drag of the selected fields when the view model allows it, else runs an empty
        /// drag that shows no allowed effect.
        /// </summary>
        private void DoFieldsDragDrop(SchemaObjectSelectionList schemaList)
        {
            try
            {
                // Cast throws InvalidCastException when enumerated if any selected item is not a
                // FieldViewModel, and the catch below logs it.
                var selectedItems = schemaList.SelectedItems.Cast<FieldViewModel>();
                if (ViewModel.FieldDragDropAllowed(selectedItems))
                {
                    AddDragAdorner(schemaList.DragItemVisual);
                    // Only leaf fields go into the payload. Selecting a parent with children plus
                    // a leaf A yields just A's DropCaption.
                    IEnumerable<string> fieldNames = selectedItems.Where(field => !field.HasChildren)
                        .Select(field => field.DropCaption);
                    // A ListQuery action is sent as QueryBuilder. Any other action passes through
                    // unchanged.
                    var dropResultType = ViewModel.CurrentAction.Action == ActionTypes.ListQuery
                        ? ActionTypes.QueryBuilder
                        : ViewModel.CurrentAction.Action;

                    string dropString;
                    if (ViewModel.CurrentDataSource.IsCloudConnector)
                    {
                        // For cloud connectors the leaf list is rebuilt from Name instead of
                        // DropCaption, and the table is also passed by Name.
                        fieldNames = selectedItems.Where(field => !field.HasChildren)
                            .Select(field => field.Name);
                        dropString = DropStringBuilder.Build(
                            dropResultType, ViewModel.CurrentDropResultType.DropResultType, ViewModel.CurrentTable.Name,
                            fieldNames.ToArray(), ViewModel.CurrentDataSource.Name, ViewModel.CurrentSchemaSet.Name);
                    }
                    else
                    {
                        dropString = DropStringBuilder.Build(
                            dropResultType,
                            ViewModel.CurrentDropResultType.DropResultType, ViewModel.CurrentTable.DropCaption,
                            fieldNames.ToArray(), ViewModel.CurrentDataSource.Name, ViewModel.CurrentSchemaSet.Name);
                    }

                    ExcelAddInTelemetryManager.Instance.Log(new DragDropEvent("Browser_DoFieldDragDrop", true,
                        ViewModel.CurrentAction.Name, ViewModel.CurrentDropResultType.Name), false);
                    TelrirexLogger.Instance.Log(() => string.Format("{0}, {1}, {2}, {3}, {4}", dropString,
                        ViewModel.CurrentAction.Name,
                        ViewModel.CurrentDropResultType.Name, ViewModel.CurrentSchemaSet, ViewModel.CurrentDataSource));
                    DragDrop.DoDragDrop(schemaList, dropString, DragDropEffects.Move);
                    return;
                }

                ExcelAddInTelemetryManager.Instance.Log(new DragDropEvent("Browser_DoFieldDragDrop", false,
                        ViewModel.CurrentAction.Name, ViewModel.CurrentDropResultType.Name),
                    false);
                TelrirexLogger.Instance.Log(() => string.Format("Drag and drop not allowed, {0}, {1}, {2}, {3}",
                    ViewModel.CurrentAction.Name,
                    ViewModel.CurrentDropResultType.Name, ViewModel.CurrentSchemaSet, ViewModel.CurrentDataSource));
                DragDrop.DoDragDrop(schemaList, string.Empty, DragDropEffects.None);
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
        }

        /// <summary>
        /// After the view model's ToggleDetails, DetailsOpen decides the layout. Opening a 600-wide
        /// window makes it 750 and loads details for a field or a table per FieldSelected. Closing
        /// takes it back to 600 and caps the column at 32.
        /// </summary>
        private void ToggleDetails()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_ToggleDetails", false), false);
            TelrirexLogger.Instance.Log();
            ViewModel.ToggleDetails(ViewModel.FieldSelected);

            if (ViewModel.DetailsOpen)
            {
                DetailsPaneBorder.Visibility = Visibility.Visible;
                // An unbounded MaxWidth lets the column take up the added window width.
                DetailsColumn.MaxWidth = double.PositiveInfinity;
                Width += DetailsPaneExpansionSize;
                ViewModel.LoadDetails(ViewModel.FieldSelected);
            }
            else
            {
                DetailsPaneBorder.Visibility = Visibility.Collapsed;
                DetailsColumn.MaxWidth = DetailsColumnCollapsedSize;
                Width -= DetailsPaneExpansionSize;
            }
        }

        private void ToggleTableFavorite()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_ToggleTableFavorite", false), false);
            TelrirexLogger.Instance.Log();
            // Reachable through the command only while SelectedTable is non-null, per
            // TableIsClicked.
            SelectedTable.IsFavorite = !SelectedTable.IsFavorite;
        }

        private void ToggleFieldFavorite()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_ToggleFieldFavorite", false), false);
            TelrirexLogger.Instance.Log();
            // Reachable through the command only while SelectedField is non-null, per
            // FieldIsClicked.
            SelectedField.IsFavorite = !SelectedField.IsFavorite;
        }

        private bool TableIsClicked(object obj)
        {
            return SelectedTable != null;
        }

        private bool FieldIsClicked(object obj)
        {
            return SelectedField != null;
        }

        /// <summary>
        /// Drilldown needs a view model, a current or clicked table, no field selection, a data
        /// source that is not a cube and no connection error.
        /// </summary>
        private bool CanDrilldown(object obj)
        {
            return ViewModel != null
                   && (ViewModel.CurrentTable != null || SelectedTable != null) && !ViewModel.FieldSelected
                   && !ViewModel.CurrentDataSource.IsCube && !ViewModel.IsDataSourceConnectionError;
        }

        /// <summary>
        /// Drills into the clicked table, or into the view model's CurrentTable when no table is
        /// clicked, as after a field click set SelectedTable to null.
        /// </summary>
        private async void Drilldown()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_Drilldown", false), false);
            TelrirexLogger.Instance.Log();
            if (SelectedTable == null)
            {
                await ViewModel.DrilldownAsync(ViewModel.CurrentTable.Name);
                return;
            }

            await ViewModel.DrilldownAsync(SelectedTable.Name);
        }

        /// <summary>
        /// Shows the drag visual in a borderless window that stays off the taskbar and is placed
        /// manually.
        /// </summary>
        private void AddDragAdorner(FrameworkElement dragAdorner)
        {
            if (DragAdorner == null)
            {
                DragAdorner = new TelrirexDragWindow
                {
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.Manual
                };
            }

            DragAdorner.Content = dragAdorner;
            DragAdorner.WindowStyle = WindowStyle.None;
            DragAdorner.Show();
        }

        #region TelrirexWindow Events

        private void BrowserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Default configuration is applied first. InitialLoad then arms the one-time lock of
            // the table list during the first field load.
            ViewModel.SetDefaultConfiguration();
            InitialLoad = true;
        }

        private void BrowserWindow_Closing(object sender, CancelEventArgs e)
        {
            // Hiding and cancelling keeps this instance and its state for the next show. Escape's
            // Close also ends here.
            Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Reacts to view model property changes that need direct control updates.
        /// </summary>
        private void BrowserViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BrowserViewModel.IsBusy))
            {
                // OverrideCursor is application-wide, so the wait cursor shows over every window
                // while busy. Null restores normal cursors.
                Mouse.OverrideCursor = ViewModel.IsBusy
                    ? Cursors.Wait
                    : null;
            }
            else if (e.PropertyName == nameof(BrowserViewModel.IsLoadingFields))
            {
                // Only the first field load after Loaded disables the table list. Later loads
                // leave it enabled.
                if (InitialLoad)
                {
                    if (ViewModel.IsLoadingFields)
                    {
                        TableList.IsEnabled = false;
                    }
                    else
                    {
                        TableList.IsEnabled = true;
                        // Focus goes to the table list once the first load finishes, then the
                        // one-time lock is disarmed.
                        Keyboard.Focus(TableList);
                        InitialLoad = false;
                    }
                }
            }
            else if (e.PropertyName == nameof(BrowserViewModel.CurrentTable))
            {
                // A null CurrentTable is ignored, so SelectedTable keeps its last value.
                if (ViewModel.CurrentTable != null)
                {
                    SelectedTable = ViewModel.CurrentTable;
                    FieldList.ClearSelection();
                }
            }
            else if (e.PropertyName == nameof(BrowserViewModel.CurrentDataSource) ||
                     e.PropertyName == nameof(BrowserViewModel.CurrentSchemaSet))
            {
                // A new data source or schema set clears the field selection, since those fields
                // belong to the old schema.
                FieldList.ClearSelection();
            }
        }

        #endregion TelrirexWindow Events

        #region DataSource Selection

        /// <summary>
        /// Telemetry is logged for every press. Only a TextBlock sender marks the source as chosen
        /// by the user, which stops the defaults below from being reapplied.
        /// </summary>
        private void SchemaSource_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_SchemaSourceSelected", false),
                false);
            if (sender is TextBlock textBlock)
            {
                ViewModel.SchemaSourceSelected = true;
            }
        }

        /// <summary>
        /// Each time the window becomes visible, until the user picks a source, the default data
        /// source is chosen by name. Its schema set is the default company's if the source supports
        /// companies, else the first one. If no source matches, CurrentDataSource becomes null and
        /// the schema set is left as is.
        /// </summary>
        private void BrowserWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && ViewModel != null && !ViewModel.SchemaSourceSelected)
            {
                // Select default data source and schema set when shown
                ViewModel.CurrentDataSource = ViewModel.DataSources.FirstOrDefault(ds =>
                    ds.Name == TelrirexDataSourceSettings.DataSources.Default.Name);
                if (ViewModel.CurrentDataSource != null)
                {
                    ViewModel.CurrentSchemaSet = ViewModel.CurrentDataSource.SupportsCompanies
                        ? ViewModel.SchemaSets.FirstOrDefault(s =>
                            s.Name == TelrirexDataSourceSettings.DataSources.Default.DefaultCompany)
                        : ViewModel.SchemaSets.FirstOrDefault();
                }
            }
        }

        #endregion DataSource Selection

        #region SchemaObjectList Events

        private void SchemaObjectSelectionList_PreviewMouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {
            TelrirexLogger.Instance.Log();
            if (sender is SchemaObjectSelectionList list)
            {
                // Stored for the drag-distance check in PreviewMouseMove.
                MouseStartPoint = e.GetPosition(list);

                // Clicks outside any tree item change only the stored press point.
                var item = list.GetElementContainingPoint<TreeViewItem>(MouseStartPoint);
                if (item != null)
                {
                    if (item.DataContext is TableViewModel tableViewModel)
                    {
                        ExcelAddInTelemetryManager.Instance.Log(
                            new ClickEvent("Browser_TableLeftClickSelected", false), false);
                        SelectedTable = tableViewModel;
                        // A table click clears FieldSelected but keeps SelectedField.
                        ViewModel.FieldSelected = false;
                        if (ViewModel.DetailsOpen)
                        {
                            ViewModel.Details = SelectedTable.Details;
                            // The argument tells LoadDetails the details are for a table (false)
                            // or a field (true).
                            ViewModel.LoadDetails(false);
                        }
                    }
                    else if (item.DataContext is FieldViewModel fieldViewModel)
                    {
                        ExcelAddInTelemetryManager.Instance.Log(
                            new ClickEvent("Browser_FieldLeftClickSelected", false), false);
                        ViewModel.FieldSelected = true;
                        SelectedField = fieldViewModel;
                        // Clearing SelectedTable makes the next drag a field drag and makes
                        // Drilldown use CurrentTable.
                        SelectedTable = null;
                        if (ViewModel.DetailsOpen)
                        {
                            ViewModel.Details = SelectedField.Details;
                            ViewModel.LoadDetails(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Right click finds the item by hit-testing and ContainerFromElement. A table click clears
        /// FieldSelected. A field click only sets SelectedField and leaves FieldSelected and
        /// SelectedTable as they were.
        /// </summary>
        private void SchemaObjectSelectionList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TelrirexLogger.Instance.Log();
            if (sender is SchemaObjectSelectionList list)
            {
                MouseStartPoint = e.GetPosition(list);
                var element = list.InputHitTest(e.GetPosition(list)) as FrameworkElement;
                FrameworkElement item = list.ContainerFromElement(element) as FrameworkElement;
                if (item != null)
                {
                    if (item.DataContext is TableViewModel)
                    {
                        ExcelAddInTelemetryManager.Instance.Log(
                            new ClickEvent("Browser_TableRightClickSelected", false),
                            false);
                        ViewModel.FieldSelected = false;
                        SelectedTable = item.DataContext as TableViewModel;
                    }
                    else if (item.DataContext is FieldViewModel)
                    {
                        ExcelAddInTelemetryManager.Instance.Log(
                            new ClickEvent("Browser_FieldRightClickSelected", false),
                            false);
                        SelectedField = item.DataContext as FieldViewModel;
                    }
                }
            }
        }

        /// <summary>
        /// A drag starts while the left button is held once the pointer moves farther than the
        /// system horizontal drag distance or more than 2 units vertically. From (10,10), a move to
        /// (10,13) starts one.
        /// </summary>
        private void SchemaObjectSelectionList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !MouseIsDragging)
            {
                var list = sender as SchemaObjectSelectionList;
                // The item is looked up at the press point, not the current one, so a drag only
                // starts when the press landed on an item.
                var item = list.GetElementContainingPoint<TreeViewItem>(MouseStartPoint);

                if (list != null && item != null)
                {
                    var position = e.GetPosition(list);
                    if (Math.Abs(position.X - MouseStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(position.Y - MouseStartPoint.Y) > 2)
                    {
                        MouseIsDragging = true;

                        // A selected table wins over a field selection. With neither, no drag runs
                        // and the flag is simply reset.
                        if (SelectedTable != null)
                        {
                            DoTableDragDrop(list);
                        }
                        else if (ViewModel.FieldSelected)
                        {
                            DoFieldsDragDrop(list);
                        }

                        // Reached after the blocking drag returns or a drag method has logged an
                        // exception.
                        MouseIsDragging = false;
                    }
                }
            }
        }

        /// <summary>
        /// The filter and favorites handlers from here on only log telemetry.
        /// </summary>
        private void SchemaObjectSelectionList_TablesSearchStringFiltered(object sender, RoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_Tables_SearchStringFiltered", false),
                false);
        }

        private void SchemaObjectSelectionList_FieldsSearchStringFiltered(object sender, RoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_Fields_SearchStringFiltered", false),
                false);
        }

        private void SchemaObjectSelectionList_TablesFavoritesFiltered(object sender, RoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_Tables_FavoritesFiltered", false),
                false);
        }

        private void SchemaObjectSelectionList_FieldsFavoritesFiltered(object sender, RoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_Fields_FavoritesFiltered", false),
                false);
        }

        private void SchemaObjectSelectionList_TablesFavoritesUnfiltered(object sender, RoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_Tables_FavoritesUnfiltered", false),
                false);
        }

        private void SchemaObjectSelectionList_FieldsFavoritesUnfiltered(object sender, RoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_Fields_FavoritesUnfiltered", false),
                false);
        }

        #endregion SchemaObjectList Events

        private void CurrentDropResultType_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event name carries the current drop result type's name as a suffix.
            ExcelAddInTelemetryManager.Instance.Log(
                new ClickEvent(
                    "Browser_CurrentDropResultType_" +
                    ViewModel.CurrentDropResultType.Name, false), false);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Records that the user closed the selection message.
            ViewModel.ClosedSelectionMessage = true;
        }

        /// <summary>
        /// Items with an empty Children collection count as leaves and those with entries as
        /// parents. Two leaves and one parent give ChildNodeSelected true, ParentNodeSelected true
        /// and SelectedFieldCount 2.
        /// </summary>
        private void SchemaObjectSelectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is SchemaObjectSelectionList list)
            {
                ViewModel.ChildNodeSelected = list.SelectedItems.Any(i => i?.Children != null && i.Children.Count == 0);
                ViewModel.ParentNodeSelected = list.SelectedItems.Any(i => i?.Children != null && i.Children.Count > 0);
                ViewModel.SelectedFieldCount = list.SelectedItems.Count(i => i?.Children.Count == 0);
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as ScrollViewer).ScrollToVerticalOffset((sender as ScrollViewer).VerticalOffset + (e.Delta * -1));
            // Delta is positive when the wheel turns away from the user, so subtracting it scrolls
            // up. Marking it handled stops default wheel scrolling from also applying.
            e.Handled = true;
        }

        private void BrowserWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Close goes through the Closing handler, which hides the window instead.
                Close();
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // FieldSelected decides whether a field's or the table's display name goes to the
            // clipboard.
            if (ViewModel.FieldSelected)
            {
                ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_CopyFieldName",
                    false), false);
                Clipboard.SetText(SelectedField.DisplayName);
            }
            else
            {
                ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Browser_CopyTableName",
                    false), false);
                Clipboard.SetText(SelectedTable.DisplayName);
            }
        }
    }
}
