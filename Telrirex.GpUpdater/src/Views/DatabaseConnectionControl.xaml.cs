/*
 * Code-behind that forwards combo box drop-downs and password edits to the GpConnectionViewModel
 * in DataContext, which each handler casts to without checking.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telrirex.GpUpdater.ViewModels;

namespace Telrirex.GpUpdater.Views
{
    /// <summary>
    /// Interaction logic for DatabaseConnectionControl.xaml
    /// </summary>
    public partial class DatabaseConnectionControl : UserControl
    {
        public DatabaseConnectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The database and company lists are reloaded each time their drop-down opens, so they
        /// show the server's state at that moment.
        /// </summary>
        private void DynamicsDatabasesComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            var viewModel = (GpConnectionViewModel)DataContext;
            viewModel.UpdateAvailableDatabasesList();
        }

        private void CompaniesComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            var viewModel = (GpConnectionViewModel)DataContext;
            viewModel.UpdateCompanyList();
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so it is copied
        /// to the view model on every change and restored from it when the box loads.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = (GpConnectionViewModel)DataContext;
            var passwordBox = (PasswordBox)sender;
            viewModel.Password = passwordBox.Password;
        }

        private void PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (GpConnectionViewModel)DataContext;
            var passwordBox = (PasswordBox)sender;
            passwordBox.Password = viewModel.Password;
        }
    }
}
