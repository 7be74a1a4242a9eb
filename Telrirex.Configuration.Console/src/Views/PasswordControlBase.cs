/*
 * Shared code-behind for password boxes. Password_Changed pushes the box's SecurePassword into an
 * IPasswordViewModel, found either on the DataContext or on a DataSourcesManagerViewModel's
 * current data source. The load and data-context handlers copy a SecureString DataContext into the
 * box as plain text.
 */
using System;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Telrirex.Configuration.Console.ViewModels;
using TalbeTia.UI.ViewModels;
using GartaDex;

namespace Telrirex.Configuration.Console.Views
{
    [Obfuscation(Exclude = true)]
    internal class PasswordControlBase : UserControl
    {
        protected void Password_Changed(object sender, RoutedEventArgs e)
        {
            var control = (PasswordBox) sender;
            var data = this.DataContext as IPasswordViewModel;
            // This fallback covers views whose DataContext is the manager rather than the data
            // source itself.
            if (data == null)
            {
                var manager = this.DataContext as DataSourcesManagerViewModel;
                if (manager != null)
                {
                    data = manager.CurrentDataSource as IPasswordViewModel;
                }
            }

            if (data != null)
            {
                // The handler is detached while the view model is written, so a DataContextChanged
                // raised meanwhile can't copy a password back into the box; finally reattaches it
                // even if the setter throws.
                control.DataContextChanged -= Password_DataContextChanged;
                try
                {
                    data.Password = control.SecurePassword;
                }
                finally
                {
                    control.DataContextChanged += Password_DataContextChanged;
                }
            }
        }

        protected void Password_Loaded(object sender, RoutedEventArgs e)
        {
            var control = (PasswordBox) sender;
            var securePassword = control.DataContext as SecureString;
            if (securePassword != null)
            {
                // This acts only when the DataContext is itself a SecureString; any other context
                // leaves the box unchanged.
                control.Password = securePassword.ConvertToUnsecureString();
            }
        }

        protected void Password_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unlike the other handlers, this uses "as", so a sender that is not a PasswordBox is
            // ignored.
            var control = sender as PasswordBox;
            if (control != null)
            {
                var securePassword = control.DataContext as SecureString;
                if (securePassword != null)
                {
                    control.Password = securePassword.ConvertToUnsecureString();
                }
            }
        }
    }
}
