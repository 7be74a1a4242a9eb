/*
 * Picks a cell template by asking the grid's drilldown view model about the cell's column. Tests
 * run in order date, numeric, integer, boolean, and the first match wins. Cells without a
 * GridDrilldownViewModelBase data context, or columns matching none of the tests, get the base
 * selector's template.
 */
using System.Windows;
using System.Windows.Controls;
using Telrirex.Drilldown.ViewModels;
using Xceed.Wpf.DataGrid;

namespace Telrirex.Drilldown.Views
{
    public class CellFormatTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var cell = container as DataCell;

            if (cell != null)
            {
                // The view model comes from the DataContext of the grid control that owns the
                // cell's column.
                var viewModel = cell.ParentColumn.DataGridControl.DataContext as GridDrilldownViewModelBase;

                if (viewModel != null)
                {
                    if (viewModel.IsDateColumn(cell.FieldName))
                    {
                        // FindResource throws if no resource with this key is in scope.
                        return cell.FindResource("DateCellTemplate") as DataTemplate;
                    }
                    else if (viewModel.IsNumericColumn(cell.FieldName))
                    {
                        return cell.FindResource("NumericCellTemplate") as DataTemplate;
                    }
                    else if (viewModel.IsIntegerColumn(cell.FieldName))
                    {
                        return cell.FindResource("IntegerCellTemplate") as DataTemplate;
                    }
                    else if (viewModel.IsBooleanColumn(cell.FieldName))
                    {
                        return cell.FindResource("BooleanCellTemplate") as DataTemplate;
                    }
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
