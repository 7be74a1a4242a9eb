/*
 * Code-behind for the Dynamics 365 sign-in control. The log-in button awaits the bound view
 * model's LoginDynamics365, and the log-out button marks it logged out and clears its user name.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    using Telrirex.DataSourceSettings.ViewModels;

    [Obfuscation(Exclude = true)]
    internal partial class NavWebServiceDynamics365AuthenticationView : UserControl
    {
        /// <summary>
        /// Reads DataContext through Dispatcher.Invoke, so the getter also works when called off
        /// the UI thread.
        /// </summary>
        private NavWebServiceAuthenticationTypeViewModel ViewModel => this.Dispatcher.Invoke(() => (NavWebServiceAuthenticationTypeViewModel)this.DataContext);

        public NavWebServiceDynamics365AuthenticationView()
        {
            this.InitializeComponent();
        }

        private async void LogInButton_Click(object sender, RoutedEventArgs e)
        {
            await this.ViewModel.LoginDynamics365();
        }

        private void LogOutButton_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SetLoggedInStatus(false, true);
            this.ViewModel.UserName.Value = null;
        }
    }
}
