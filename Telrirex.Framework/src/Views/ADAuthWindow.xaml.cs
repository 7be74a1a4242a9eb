/*
 * Sign-in dialog for a target application. Its view model starts from the current Windows domain
 * and user name. The sign-in command is enabled only while the view model can authenticate, and a
 * successful sign-in closes the dialog with a true result.
 */
using Telrirex.Framework.ViewModels;
using Telrirex.Services.Shared;
using GartaDex;
using System;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.Framework.Views
{
    [Obfuscation(Exclude = true)]
    internal partial class ADAuthenticationWindow
    {
        /// <summary>
        /// Null if the DataContext is replaced with an object of another type.
        /// </summary>
        private ADAuthenticationWindowViewModel ViewModel => DataContext as ADAuthenticationWindowViewModel;

        /// <summary>
        /// Each read builds a new Command.
        /// </summary>
        public Command SignInCommand => new Command(SignInExecuted, (input) => { return ViewModel.CanAuthenticate; });

        public ADAuthenticationWindow(string targetApplication, IDataSourceService dataSourceService)
        {
            InitializeComponent();
            DataContext = new ADAuthenticationWindowViewModel(targetApplication, Environment.UserDomainName + "\\" + Environment.UserName, dataSourceService);
        }

        private void SignInExecuted()
        {
            // When sign-in fails, the dialog stays open.
            if (ViewModel.SignIn())
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
