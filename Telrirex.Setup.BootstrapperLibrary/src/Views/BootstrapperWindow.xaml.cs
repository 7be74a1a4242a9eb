using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telrirex.Setup.BootstrapperLibrary.ViewModels;

namespace Telrirex.Setup.BootstrapperLibrary.Views
{
    /// <summary>
    /// The set-up wizard's window: the current page with the navigation buttons. Closing asks the
    /// view model whether setup may finish; once closed, the bootstrapper's UI thread stops.
    /// </summary>
    internal partial class BootstrapperWindow : Window
    {
        public BootstrapperWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext is BootstrapperViewModel viewModel && !viewModel.TryFinishSetup())
                e.Cancel = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            TelrirexBootstrapperApplication.Dispatcher.InvokeShutdown();
        }

        // The pages' password boxes: a password can't be bound, so each change is handed to the page.
        private void ClientApplicationSecret_Changed(object sender, RoutedEventArgs e) =>
            ((AadClientAppConfigurationViewModel)((PasswordBox)sender).DataContext).ClientApplicationSecret = ((PasswordBox)sender).Password;

        private void AdminPassword_Changed(object sender, RoutedEventArgs e) =>
            ((DefaultAdminUserViewModel)((PasswordBox)sender).DataContext).Password = ((PasswordBox)sender).Password;

        private void DatabasePassword_Changed(object sender, RoutedEventArgs e) =>
            ((DatabaseConfigurationViewModel)((PasswordBox)sender).DataContext).DatabasePassword = ((PasswordBox)sender).SecurePassword;

        private void Databases_DropDownOpened(object sender, EventArgs e) =>
            ((DatabaseConfigurationViewModel)((FrameworkElement)sender).DataContext).ReloadDatabases();

        private void JetHubUrl_LostFocus(object sender, RoutedEventArgs e) =>
            ((NetworkConnectionConfigurationViewModel)((FrameworkElement)sender).DataContext).JetHubEndpointLostFocusCommand.Execute(null);
    }
}
