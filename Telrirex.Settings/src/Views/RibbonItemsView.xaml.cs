/*
 * Code-behind for the ribbon items panel; it wires the restore-defaults command to the
 * RibbonItemsViewModel in DataContext.
 */
using System.Reflection;
using System.Windows.Controls;
using System.Windows;
using Telrirex.Settings.ViewModels;
using System.Windows.Input;

namespace Telrirex.Settings.Views
{
    [Obfuscation(Exclude = true)]
    partial class RibbonItemsView : UserControl
    {

        public RibbonItemsView()
        {
            InitializeComponent();
        }

        private void RestoreDefaultRibbonItemsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled only when DataContext is a RibbonItemsViewModel that is not
            // in its default state; any other DataContext disables it.
            e.CanExecute = DataContext is RibbonItemsViewModel viewModel && !viewModel.IsDefaultState();
        }

        private void RestoreDefaultRibbonItemsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = DataContext as RibbonItemsViewModel;
            viewModel?.RestoreDefaults();
        }
    }
}
