using Telrirex.Configuration.Console.ViewModels.Nav;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.Configuration.Console.Views
{
    [Obfuscation(Exclude = true)]
    internal partial class NavRtcAuthenticationControl : PasswordControlBase
    {
        /// <summary>
        /// All three flags default to false and stay that way until the hosting view sets or binds
        /// them.
        /// </summary>
        public static DependencyProperty IsMultitenantProperty =
            DependencyProperty.Register("IsMultitenant", typeof(bool), typeof(NavRtcAuthenticationControl),
                                        new PropertyMetadata(false));

        public static DependencyProperty IsUserRoleVisibleProperty =
            DependencyProperty.Register("IsUserRoleVisible", typeof(bool), typeof(NavRtcAuthenticationControl),
                                        new PropertyMetadata(false));

        public static DependencyProperty IsRemoteDataServiceDataSourceProperty =
            DependencyProperty.Register("IsRemoteDataServiceDataSource", typeof(bool), typeof(NavRtcAuthenticationControl),
                                        new PropertyMetadata(false));

        public NavRtcAuthenticationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings and styles call SetValue directly and skip this wrapper, so the equality check
        /// only applies to assignments made from code.
        /// </summary>
        public bool IsMultitenant
        {
            get
            {
                return (bool)GetValue(IsMultitenantProperty);
            }
            set
            {
                var oldValue = (bool)GetValue(IsMultitenantProperty);
                if (value != oldValue)
                {
                    SetValue(IsMultitenantProperty, value);
                }
            }
        }

        public bool IsUserRoleVisible
        {
            get
            {
                return (bool)GetValue(IsUserRoleVisibleProperty);
            }
            set
            {
                var oldValue = (bool)GetValue(IsUserRoleVisibleProperty);
                if (value != oldValue)
                {
                    SetValue(IsUserRoleVisibleProperty, value);
                }
            }
        }

        public bool IsRemoteDataServiceDataSource
        {
            get
            {
                return (bool)GetValue(IsRemoteDataServiceDataSourceProperty);
            }
            set
            {
                var oldValue = (bool)GetValue(IsRemoteDataServiceDataSourceProperty);
                if (value != oldValue)
                {
                    SetValue(IsRemoteDataServiceDataSourceProperty, value);
                }
            }
        }


        /// <summary>
        /// Stores the typed password as the multitenant password only when the DataContext is a
        /// NavSqlDataSourceViewModel. With any other context the change is dropped.
        /// </summary>
        private void MultitenantPassword_Changed(object sender, RoutedEventArgs e)
        {
            var pwdBox = (PasswordBox)sender;
            var multitenantdataSource = this.DataContext as NavSqlDataSourceViewModel;
            if (multitenantdataSource != null)
            {
                // When the data context changes, the PasswordBox's PasswordChanged event is fired, which
                //  then in turn re-assigns the password from the view model.  We don't want to do that.
                //  Therefore, we must temporarily remove the DataContextChanged event handler.
                pwdBox.DataContextChanged -= Password_DataContextChanged;
                // The finally re-attaches the DataContextChanged handler even when the view model
                // setter throws. Without it the handler would stay detached for the life of the
                // box.
                try
                {
                    multitenantdataSource.MultitenantPassword = pwdBox.SecurePassword;
                }
                finally
                {
                    pwdBox.DataContextChanged += Password_DataContextChanged;
                }
            }
        }

        /// <summary>
        /// Same detach, assign and re-attach pattern, writing NavPassword on a
        /// NavSqlDataSourceViewModel context.
        /// </summary>
        private void NavPassword_Changed(object sender, RoutedEventArgs e)
        {
            var pwdBox = (PasswordBox)sender;
            var multitenantdataSource = this.DataContext as NavSqlDataSourceViewModel;
            if (multitenantdataSource != null)
            {
                // When the data context changes, the PasswordBox's PasswordChanged event is fired, which
                //  then in turn re-assigns the password from the view model.  We don't want to do that.
                //  Therefore, we must temporarily remove the DataContextChanged event handler.
                pwdBox.DataContextChanged -= Password_DataContextChanged;
                try
                {
                    multitenantdataSource.NavPassword = pwdBox.SecurePassword;
                }
                finally
                {
                    pwdBox.DataContextChanged += Password_DataContextChanged;
                }
            }
        }

        /// <summary>
        /// Remote service variant that acts only when the DataContext is a
        /// NavRemoteServiceDataSourceViewModel, and writes its NavPassword.
        /// </summary>
        private void RemoteNavPassword_Changed(object sender, RoutedEventArgs e)
        {
            var pwdBox = (PasswordBox)sender;
            var remoteNavDataSource = this.DataContext as NavRemoteServiceDataSourceViewModel;
            if (remoteNavDataSource != null)
            {
                // When the data context changes, the PasswordBox's PasswordChanged event is fired, which
                //  then in turn re-assigns the password from the view model.  We don't want to do that.
                //  Therefore, we must temporarily remove the DataContextChanged event handler.
                pwdBox.DataContextChanged -= Password_DataContextChanged;
                try
                {
                    remoteNavDataSource.NavPassword = pwdBox.SecurePassword;
                }
                finally
                {
                    pwdBox.DataContextChanged += Password_DataContextChanged;
                }
            }
        }

        /// <summary>
        /// Writes IisUserPassword on a NavRemoteServiceDataSourceViewModel. Any other context
        /// leaves every password untouched.
        /// </summary>
        private void RemoteNavIisPassword_Changed(object sender, RoutedEventArgs e)
        {
            var pwdBox = (PasswordBox)sender;
            var remoteNavDataSource = this.DataContext as NavRemoteServiceDataSourceViewModel;
            if (remoteNavDataSource != null)
            {
                // When the data context changes, the PasswordBox's PasswordChanged event is fired, which
                //  then in turn re-assigns the password from the view model.  We don't want to do that.
                //  Therefore, we must temporarily remove the DataContextChanged event handler.
                pwdBox.DataContextChanged -= Password_DataContextChanged;
                try
                {
                    remoteNavDataSource.IisUserPassword = pwdBox.SecurePassword;
                }
                finally
                {
                    pwdBox.DataContextChanged += Password_DataContextChanged;
                }
            }
        }

    }
}
