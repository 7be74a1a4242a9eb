/*
 * Dialog for picking a domain from a tree. A tree selection updates the view model's
 * SelectedDomain. Change is enabled only when that domain's name differs from the current domain,
 * and the two commands close the window with DialogResult true or false for the caller to read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalbeTia.UI.Windows;
using Telrirex.Configuration.Console.ViewModels;
using GartaDex.DomainManagement;

namespace Telrirex.Configuration.Console.Views
{
    /// <summary>
    /// Логика взаимодействия для SelectDomainControl.xaml
    /// </summary>
    internal partial class SelectDomainControl : JetWindow
    {
        public SelectDomainViewModel ViewModel => (SelectDomainViewModel) DataContext;

        public SelectDomainControl(string currentDomain, ActiveDirectoryDomainTree domainTree)
        {
            InitializeComponent();
            DataContext = new SelectDomainViewModel(currentDomain, domainTree);
        }

        private void ChangeCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The comparison ignores case, so "CORP.local" against "corp.local" keeps Change
            // disabled.
            e.CanExecute = !ViewModel.SelectedDomain.Name.Equals(ViewModel.CurrentDomain,
                StringComparison.InvariantCultureIgnoreCase);
        }

        private void ChangeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // DialogResult is set before closing so the caller can tell Change from Close.
            DialogResult = true;
            Close();
        }

        private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The cast assumes every tree item is an ActiveDirectoryDomainTree.
            ViewModel.SelectedDomain = (ActiveDirectoryDomainTree) e.NewValue;
        }
    }
}
