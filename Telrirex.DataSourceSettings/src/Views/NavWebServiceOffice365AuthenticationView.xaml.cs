/*
 * Code-behind for the Office 365 sign-in panel: log-in is forwarded to the view model, and log-out
 * clears the stored identity.
 */
#pragma warning disable 1591
using System.Windows;
using System.Windows.Controls;
using Telrirex.Data.Shared.Nav;
using Telrirex.DataSourceSettings.ViewModels;
using System;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// This is the view for the NavWebServiceAuthenticationTypeViewModel
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal partial class NavWebServiceOffice365AuthenticationView : UserControl
    {
        private NavWebServiceAuthenticationTypeViewModel ViewModel
        {
            get
            {
                // Dispatcher.Invoke reads DataContext on the UI thread, so the getter works from
                // any thread; a DataContext of another type throws on the cast.
                return Dispatcher.Invoke(() => (NavWebServiceAuthenticationTypeViewModel) this.DataContext);
            }
        }

        public NavWebServiceOffice365AuthenticationView()
        {
            this.InitializeComponent();
        }

        private async void LogInButton_Click(object sender, RoutedEventArgs e)
        {
            await this.ViewModel.LoginDynamics365();
        }

        private void LogOutButton_Click(object sender, RoutedEventArgs e)
        {
            // Log-out resets the status first, then clears the user id, Microsoft 365 account id
            // and user name.
            this.ViewModel.SetLoggedInStatus(false, true);
            ((NavDataSourceInfoBase) this.ViewModel.Info).UserId.Value = null;
            this.ViewModel.Info.Microsoft365UserAccountId.Value = null;
            this.ViewModel.UserName.Value = null;
        }
    }
}
