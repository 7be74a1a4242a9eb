/*
 * A DataGrid that applies its styles by resource key and makes header clicks cycle through
 * ascending, descending, then unsorted.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class JetDataGrid : DataGrid
    {
        #region Constructor
        public JetDataGrid() : base()
        {
            this.Sorting += JetDataGrid_Sorting;
            this.Style = this.TryFindResource("JetDataGridStyle") as Style;
            this.ColumnHeaderStyle = this.TryFindResource("JetDataGridColumnHeaderStyle") as Style;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// When the clicked column is already descending, the sort descriptions on the items'
        /// default view and every column's sort arrow are cleared. Marking the event handled stops
        /// the grid from switching back to ascending.
        /// </summary>
        private void JetDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
           if (e.Column.SortDirection == ListSortDirection.Descending)
           {
               if (sender is DataGrid dataGrid)
               {
                   CollectionViewSource.GetDefaultView(dataGrid.ItemsSource).SortDescriptions.Clear();

                   foreach (var column in dataGrid.Columns) 
                    {
                        column.SortDirection = null;
                    }

                   e.Handled = true;
               }
           }
        }
        #endregion
    }
}
