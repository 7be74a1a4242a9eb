/*
 * Shows a FilterLookupViewModel's values in a list, passes the current selection to the view model
 * as row positions, and closes with a true dialog result on OK or on a double-click while
 * something is selected.
 */
namespace TalbeTia.UI.Views
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TalbeTia.UI.ViewModels;
    using TalbeTia.UI.Windows;

    /// <summary>
    /// Picks a filter from a list of values; ShowDialog returns true on OK and the view model's
    /// Value holds the filter.
    /// </summary>
    public partial class FilterLookupWindow : JetWindow
    {
        private FilterLookupViewModel ViewModel => (FilterLookupViewModel)this.DataContext;

        public FilterLookupWindow(FilterLookupViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        private void ValuesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each selected item becomes its index in ValuesList.Items, so selecting the first and
            // third rows passes 0 and 2 to SelectRows.
            this.ViewModel.SelectRows(this.ValuesList.SelectedItems.Cast<object>().Select(item => this.ValuesList.Items.IndexOf(item)));
        }

        private void ValuesList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with nothing selected leaves the window open.
            if (this.ValuesList.SelectedItems.Count > 0)
            {
                this.DialogResult = true;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
