/*
 * Builds a report's table tree: the user picks a table from a filterable list, which becomes the
 * primary table or a link table under the table selected in the tree. A new link table gets
 * default join links from foreign keys or relations found between the two schema tables, and is
 * then selected in the tree. The tree selection is mirrored into SelectedTable and the
 * ReportViewModel, and decides whether another table may be added. Removing a table asks for
 * confirmation and also drops the report fields of that table and of every table chained below it.
 */
using System.Reflection;
using TalbeTia.UI;
using TalbeTia.UI.Controls;
using TalbeTia.UI.Extensions;
using TalbeTia.UI.Windows;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;
using Telrirex.TableUI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telrirex.TableUI.Views
{
    using Data = Telrirex.Data;
    using FieldInfo = Telrirex.Data.FieldInfo;

    [Obfuscation(Exclude = true)]
    public partial class TableSelectionControl : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty SelectedTableProperty = DependencyProperty.Register("SelectedTable", typeof(ReportTableViewModel), typeof(UserControl), new PropertyMetadata());
        internal ReportTableViewModel SelectedTable
        {
            get { return (ReportTableViewModel)GetValue(SelectedTableProperty); }
            set { SetValue(SelectedTableProperty, value); }
        }
        #endregion


        #region Constructor

        public TableSelectionControl()
        {
            InitializeComponent();
            // Hands the filter control callbacks so it can filter and exact-match list items with
            // this control's rules.
            TableListFilterControl.FilterMatches = FilterMatches;
            TableListFilterControl.GetExactMatch = GetExactMatch;
        }
        #endregion


        #region UserControl Events

        /// <summary>
        /// With the add menu open, a click on AddTableButton only unchecks it; handling the event
        /// stops the button's own click from toggling it back open.
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AddTableMenu.IsOpen && this.ChildElementContainsPoint(AddTableButton, e.GetPosition(this)))
            {
                AddTableButton.IsChecked = false;
                e.Handled = true;
            }
        }

        private void TableTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetSelectedTable();
            SetAddTableButtonEnabled();
        }
        private void TableTree_GotFocus(object sender, RoutedEventArgs e)
        {
            SetSelectedTable();
        }
        #endregion


        #region UI Events

        /// <summary>
        /// A null e marks a programmatic call from Enter or the filter control's item selection; a
        /// real double click counts only when it lands inside a list item. With no primary table
        /// the picked table becomes the primary; otherwise it is linked under the tree's selected
        /// table, and if nothing is selected nothing is added. A link table holds one LinkTable, so
        /// chains grow one table at a time, while a non-link table collects several in LinkTables.
        /// </summary>
        private void TableListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e == null || IsListViewItem(e.OriginalSource as DependencyObject))
            {
                AddTableMenu.IsOpen = false;
                var selectedTable = GetSelectedTable();
                var viewModel = DataContext as ReportViewModel;
                if (viewModel != null)
                {
                    var selectedItem = this.TableListView.SelectedItem as TableInfo;
                    if (selectedItem != null)
                    {
                        var dataSourceSchema = viewModel.DataSource.Schema;

                        if (viewModel.PrimaryTable == null)
                        {
                            var reportTable = new ReportTableViewModel(dataSourceSchema, selectedItem, viewModel.IsReportField, viewModel.DisplayFavorites);
                            viewModel.PrimaryTable = reportTable;
                        }
                        else if (selectedTable != null)
                        {
                            var linkTable = new ReportLinkTableViewModel(dataSourceSchema, selectedItem, selectedTable, viewModel.IsReportField, viewModel.DisplayFavorites);
                            AddDefaultLink(linkTable, selectedTable);

                            if (selectedTable.IsLinkTable)
                                ((ReportLinkTableViewModel)selectedTable).LinkTable = linkTable;
                            else
                                selectedTable.LinkTables.Add(linkTable);

                            SelectTable(linkTable);
                        }

                        SetAddTableButtonEnabled();
                        // Clearing the list selection means a later Enter adds nothing until
                        // another table is picked.
                        TableListView.SelectedItem = null;
                    }
                }
            }
        }

        /// <summary>
        /// A table with a parent is a link table: its fields and those of tables chained below it
        /// are removed before it is detached. With no parent the primary table goes, and all report
        /// fields with it.
        /// </summary>
        private void RemoveTableButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedTable = GetSelectedTable();

            var message = string.Format(StringResources.TableBuilderConfirmTableRemovalMessage, selectedTable.DisplayName);
            var window = this.FindParent<Window>();
            if (JetMessageBoxNoHeader.Show(message, window, JetDialogIcon.Question, title: StringResources.RemoveReportTableCaption, buttons: JetDialogButtons.OKCancel) == JetDialogResult.OK)
            {
                var linkTable = selectedTable as ReportLinkTableViewModel;
                var parentTable = GetSelectedTableParent();
                var viewModel = (ReportViewModel)DataContext;

                if (parentTable != null)
                {
                    RemoveReportFields(viewModel, linkTable);

                    if (parentTable.IsLinkTable)
                        ((ReportLinkTableViewModel)parentTable).LinkTable = null;
                    else if (parentTable.LinkTables.Contains(linkTable))
                        parentTable.LinkTables.Remove(linkTable);
                }
                else
                {
                    viewModel.ReportFields.Clear();
                    viewModel.PrimaryTable = null;
                }
            }
        }


        /// <summary>
        /// Walks the LinkTable chain from the given table down, removing each table's fields. The
        /// matches are copied into a list first, since ReportFields cannot change while it is being
        /// enumerated.
        /// </summary>
        private void RemoveReportFields(ReportViewModel report, ReportLinkTableViewModel table)
        {
            while (table != null)
            {
                var fieldsToRemove = new List<ReportFieldViewModel>(report.ReportFields.OfType<ReportFieldViewModel>().Where(fieldToRemove => fieldToRemove.Table.Equals(table)));
                fieldsToRemove.ForEach(field => report.ReportFields.Remove(field));
                table = table.LinkTable;
            }
        }

        private void TableListFilterControl_ItemSelected(object sender, ItemRoutedEventArgs e)
        {
            TableListView_MouseDoubleClick(this, null);
        }

        #endregion


        #region Keyboard Event Handlers

        private void AddTableMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                AddTableMenu.IsOpen = false;
                e.Handled = true;
            }
        }

        private void TableSelectionControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && DataContext is ReportViewModel)
            {
                TableListView_MouseDoubleClick(this, null);
                TableListFilterControl.FilterValue = string.Empty;
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Returns the tree's selected item as a table view model, or null when nothing or
        /// something else is selected; the tree is located by name with FindName.
        /// </summary>
        private ReportTableViewModel GetSelectedTable()
        {
            ReportTableViewModel selectedTable = null;

            var control = (FindName("TableTree") as TreeView);
            if (control != null)
            {
                selectedTable = control.SelectedItem as ReportTableViewModel;

                var reportTable = control.SelectedItem as ReportLinkTableViewModel;
                if (reportTable != null)
                    return reportTable;
            }

            return selectedTable;
        }

        /// <summary>
        /// Null when the selection is a non-link table or nothing.
        /// </summary>
        private ReportTableViewModel GetSelectedTableParent()
        {
            return ((TreeView)FindName("TableTree"))?.SelectedItem is ReportLinkTableViewModel linkTable ? linkTable.ParentTable : null;
        }

        /// <summary>
        /// Clears the selected field, so field-level state never refers to a table other than the
        /// selected one.
        /// </summary>
        private void SetSelectedTable()
        {
            var viewModel = (ReportViewModel)DataContext;
            SelectedTable = TableTree.SelectedItem as ReportTableViewModel;
            viewModel.SelectedItem = SelectedTable;
            viewModel.SelectedField = null;
        }

        /// <summary>
        /// A top-level item, or no realized container, keeps the button enabled; a nested item
        /// enables it only when it has no child items. For example, in a chain Customer, then
        /// Order, then Line, only Line can take a further table, matching the single LinkTable
        /// slot.
        /// </summary>
        private void SetAddTableButtonEnabled()
        {
            var item = GetTreeViewItem(TableTree, TableTree.SelectedItem);
            if (item != null)
            {
                if (!ParentIsTreeViewItem(item))
                    AddTableButton.IsEnabled = true;
                else
                    AddTableButton.IsEnabled = item.Items.Count == 0;
            }
            else
                AddTableButton.IsEnabled = true;
        }

        /// <summary>
        /// Searches depth first through realized containers only; items whose containers are not
        /// generated, such as collapsed branches, are skipped, so the result can be null for an
        /// item that exists.
        /// </summary>
        private TreeViewItem GetTreeViewItem(ItemsControl control, object item)
        {
            var treeItem = control.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (treeItem != null)
                return treeItem;

            foreach (var subItem in control.Items)
            {
                var itemsControl = control.ItemContainerGenerator.ContainerFromItem(subItem) as TreeViewItem;
                if (itemsControl == null)
                    continue;
                var foundItem = GetTreeViewItem(itemsControl, item);
                if (foundItem != null)
                    return foundItem;
            }

            return null;
        }

        /// <summary>
        /// Climbs the visual tree to the first TreeViewItem or TreeView; finding a TreeViewItem
        /// means the item is nested.
        /// </summary>
        private bool ParentIsTreeViewItem(TreeViewItem item)
        {
            var parent = VisualTreeHelper.GetParent(item);
            while (parent != null && !(parent is TreeViewItem) && !(parent is TreeView))
                parent = VisualTreeHelper.GetParent(parent);

            return parent is TreeViewItem;
        }

        /// <summary>
        /// Runs under a wait cursor and leaves without links when either table has no schema table.
        /// Universal reports read foreign keys, others read relations; each field pair found
        /// becomes one link, except with deprecated relations, where only the first pair is used.
        /// Any exception goes to ErrorHandler, leaving the link table with whatever links were
        /// already added.
        /// </summary>
        private void AddDefaultLink(ReportLinkTableViewModel linkTableViewModel, ReportTableViewModel parentTableViewModel)
        {
            using (new WpfWaitCursor())
            {
                try
                {
                    if (parentTableViewModel.DataSourceTable == null || linkTableViewModel.DataSourceTable == null)
                        return;

                    var viewModel = DataContext as ReportViewModel;
                    if (viewModel != null)
                    {
                        var linkTable = linkTableViewModel.DataSourceTable;
                        var parentTable = parentTableViewModel.DataSourceTable;


                        // A parent or link table that is not a NavTableInfo reaches the relation
                        // lookup as null, which fails inside its try block and gives false.
                        if ((viewModel.IsUniversal && TryGetRelatedAdoFieldNames(parentTable, linkTable, out var relatedFields))
                            || (!viewModel.IsUniversal && TryGetRelatedNavFieldNames(parentTable as NavTableInfo, linkTable as NavTableInfo, out relatedFields)))
                        {
                            // Table sometimes have more than 1 valid relation. This only seems to be in cases 
                            // where the relation also conatined a deprecated entry. We want to default to
                            // the first deprecated relation to not break existing queries/exports.
                            if ((parentTable is NavTableInfo parentNavTable && parentNavTable.ContainsDeprecatedTableRelations)
                                || (parentTable is NavTableInfo navTable && navTable.ContainsDeprecatedTableRelations))
                            {
                                var deprecatedRelation = relatedFields.FirstOrDefault();
                                if (parentTable.Fields.TryGetSchemaObject(deprecatedRelation.Key, out FieldInfo primaryField)
                                    && linkTable.Fields.TryGetSchemaObject(deprecatedRelation.Value, out FieldInfo linkField))
                                {
                                    AddLinkToTable(linkTableViewModel, parentTableViewModel, linkField, primaryField);
                                }
                            }
                            // Otherwise we just default to the first relation that exists.
                            else
                            {
                                foreach (var relatedField in relatedFields)
                                {
                                    if (parentTable.Fields.TryGetSchemaObject(relatedField.Key, out FieldInfo primaryField)
                                        && linkTable.Fields.TryGetSchemaObject(relatedField.Value, out FieldInfo linkField))
                                    {
                                        AddLinkToTable(linkTableViewModel, parentTableViewModel, linkField, primaryField);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorHandler.Handle(e);
                }
            }
        }

        /// <summary>
        /// The primary lookup gets the field on the link table and the link lookup the field on the
        /// parent table; the new link is appended to the link table's filter items.
        /// </summary>
        private void AddLinkToTable(ReportLinkTableViewModel linkTable, ReportTableViewModel parentTable, FieldInfo linkField, FieldInfo field)
        {
            var link = new LinkViewModel(linkTable.LinkFields, parentTable.LinkFields);
            link.PrimaryFieldLookup.SelectedObject = new ReportFieldViewModel(linkTable, linkField, null);
            link.LinkFieldLookup.SelectedObject = new ReportFieldViewModel(parentTable, field, null);
            linkTable.Links.FilterItems.Add(link);
        }

        /// <summary>
        /// Looks for a foreign key on the base table pointing at the link table, and failing that
        /// one on the link table pointing back. Pairs are swapped in the second case, so Key always
        /// names a base-table field and Value a link-table field. Example: Orders has a key to
        /// Customers from CustomerId to Id; with Customers as base the key is found on Orders and
        /// swapped to (Id, CustomerId). Exceptions are swallowed and give false with a null list.
        /// </summary>
        private bool TryGetRelatedAdoFieldNames(TableInfo baseTable, TableInfo linkTable, out List<KeyValuePair<string, string>> relatedFields)
        {
            relatedFields = null;

            try
            {
                var swapFields = false;
                var tableRelation = baseTable.ForeignKeys.FirstOrDefault(l => l.ForeignTableId == linkTable.Name);
                if (tableRelation == null)
                {
                    tableRelation = linkTable.ForeignKeys.FirstOrDefault(l => l.ForeignTableId == baseTable.Name);
                    swapFields = true;
                }

                if (tableRelation != null)
                {
                    relatedFields = new List<KeyValuePair<string, string>>();

                    foreach (var fieldLink in tableRelation.FieldLinks)
                    {
                        var pair = swapFields
                            ? new KeyValuePair<string, string>(fieldLink.ForeignFieldId, fieldLink.FieldId)
                            : new KeyValuePair<string, string>(fieldLink.FieldId, fieldLink.ForeignFieldId);
                        relatedFields.Add(pair);
                    }

                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Same search and swap as the foreign-key version, but a relation matches a table by name
        /// or by its number as text, so table 18 matches a relation named "18".
        /// </summary>
        private bool TryGetRelatedNavFieldNames(NavTableInfo baseTable, NavTableInfo linkTable, out List<KeyValuePair<string, string>> relatedFields)
        {
            relatedFields = null;

            try
            {
                var swapFields = false;
                var tableRelation = baseTable.Relations.FirstOrDefault(r => r.Name == linkTable.Name || r.Name == linkTable.Number.ToString());
                if (tableRelation == null)
                {
                    tableRelation = linkTable.Relations.FirstOrDefault(r => r.Name == baseTable.Name || r.Name == baseTable.Number.ToString());
                    swapFields = true;
                }

                if (tableRelation != null)
                {
                    relatedFields = new List<KeyValuePair<string, string>>();

                    foreach (var fieldRelation in tableRelation.FieldRelations)
                    {
                        var pair = swapFields
                            ? new KeyValuePair<string, string>(fieldRelation.RelatedField, fieldRelation.Field)
                            : new KeyValuePair<string, string>(fieldRelation.Field, fieldRelation.RelatedField);
                        relatedFields.Add(pair);
                    }

                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Selecting the container raises SelectedItemChanged, which updates SelectedTable, the
        /// view model and the add button.
        /// </summary>
        private void SelectTable(ReportLinkTableViewModel linkTable)
        {
            var item = GetTreeViewItem(linkTable);
            item.IsSelected = true;
        }

        /// <summary>
        /// For a link table, recurses up through ParentTable to the root container, then looks for
        /// the table among the parent container's children. A root whose children were never
        /// generated is fully expanded first so those containers exist; the logging reports the
        /// generator status around that step.
        /// </summary>
        private TreeViewItem GetTreeViewItem(ReportTableViewModel table)
        {
            if (!table.IsLinkTable)
            {
                var retrievedItem = TableTree.ItemContainerGenerator.ContainerFromItem(table) as TreeViewItem;

                if (retrievedItem.ItemContainerGenerator.Status == GeneratorStatus.NotStarted)
                {
                    retrievedItem.ItemContainerGenerator.StatusChanged += (sender, e) => 
                        JetLogger.Instance.Log(() => $"Status Changed to: {((ItemContainerGenerator) sender).Status}");

                    JetLogger.Instance.Log(() => $"Generator status: {retrievedItem.ItemContainerGenerator.Status}");
                    JetLogger.Instance.Log(() => "Expanding subtree.");

                    retrievedItem.ExpandSubtree();

                    JetLogger.Instance.Log(() => $"Generator status: {retrievedItem.ItemContainerGenerator.Status}");
                }

                return retrievedItem;
            }
            else
            {
                var linkTable = (ReportLinkTableViewModel)table;
                var parentContainer = GetTreeViewItem(linkTable.ParentTable);

                return parentContainer.ItemContainerGenerator.ContainerFromItem(table) as TreeViewItem;
            }
        }
        #endregion


        // Filter Related

        #region Filter
        private bool FilterMatches(object item)
        {
            // Items that are not TableInfo always pass; otherwise a case-insensitive substring
            // test, so an empty filter matches every table.
            var tableInfo = item as TableInfo;
            return tableInfo == null
                || tableInfo.DisplayName.ToUpper().Contains(TableListFilterControl.FilterValue.ToUpper());
        }
        
        /// <summary>
        /// Returns the first table whose display name equals the filter text ignoring case, or null
        /// when none does.
        /// </summary>
        private object GetExactMatch()
        {
            return TableListView.Items.Cast<TableInfo>()
                                      .Where(item => item.DisplayName.ToUpper() == TableListFilterControl.FilterValue.ToUpper())
                                      .FirstOrDefault();
        }
        #endregion


        /// <summary>
        /// Climbs from the clicked element; reaching the ListView or the top of the tree without
        /// passing a ListViewItem gives false, so double clicks on empty space or the scrollbar add
        /// nothing.
        /// </summary>
        private bool IsListViewItem(DependencyObject obj)
        {
            if (obj == null || obj.GetType() == typeof(ListView))
                return false;

            if (obj is ListViewItem)
                return true;

            return IsListViewItem(VisualTreeHelper.GetParent(obj));
        }
    }
}
