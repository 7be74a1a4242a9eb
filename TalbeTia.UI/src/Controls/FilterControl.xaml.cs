/*
 * Code-behind for a filter control whose button opens a menu for picking equals or not-equals. The
 * chosen menu item's header text is compared with a localized caption, and the result is written
 * as the operator of the IFilterViewModel bound as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TalbeTia.UI.ViewModels;
using GartaDex.Resources;

namespace TalbeTia.UI.Controls
{
	/// <summary>
	/// Interaction logic for FilterControl.xaml
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public partial class FilterControl : UserControl
	{
	    public FilterControl()
		{
			this.InitializeComponent();
		}

        private void OperatorButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu is anchored to the first button that opens it, and later clicks keep that
            // target.
            if (OperatorMenu.PlacementTarget == null)
            {
                OperatorMenu.PlacementTarget = sender as Button;
            }

            OperatorMenu.IsOpen = true;
        }

        private void OperatorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as IFilterViewModel;
            if (viewModel != null)
            {
                var menuItem = sender as MenuItem;
                if (menuItem != null)
                {
                    var header = (string)menuItem.Header;
                    // Any header other than the equals caption maps to NotEquals.
                    viewModel.Operator = header == StringResources.EqualsCaption ? FilterOperator.Equals : FilterOperator.NotEquals;
                }
            }
        }
	}
}
