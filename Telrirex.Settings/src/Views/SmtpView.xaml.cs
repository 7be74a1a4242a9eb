/*
 * Code-behind for the SMTP settings view: login is forwarded asynchronously to the view model, and
 * logout resets the view model's logged-in state and clears the stored account ID.
 */
using TalbeTia;
using Telrirex.Settings.ViewModels;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.Settings.Views
{
    [Obfuscation(Exclude = true)]
    internal partial class SmtpView : UserControl
    {
        /// <summary>
        /// Reads DataContext through the Dispatcher so the getter also works when called off the UI
        /// thread.
        /// </summary>
        private SmtpViewModel ViewModel => Dispatcher.Invoke(() => (SmtpViewModel)DataContext);

        public SmtpView()
        {
            InitializeComponent();
        }

        private async void LogInButton_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.LoginDynamics365();
        }

        private void LogOutButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SetLoggedInStatus(isLoggedIn: false, shouldReset: true);
            JetSettings.Instance.M365AccountID = null;
        }
    }
}
