/*
 * Provides a WPF user control for user name, password and related credential fields, whose
 * visibility flags and captions are dependency properties that a host view can set or bind. Every
 * property is registered with the same static callback, which picks the changed property by its
 * registered name and assigns the new value through the matching CLR property. Each CLR setter
 * calls SetValue and then invokes OnPropertyChanged itself with an event argument it builds.
 * Boolean flags default to false, and the three captions default to texts from StringResources.
 */
using TalbeTia.UI.Views;
using Telrirex.Data.Shared;
using GartaDex.Resources;
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for UsernamePasswordView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    partial class UsernamePasswordView : UserControl
    {
        /// <summary>
        /// Registered with the same callback as every other property here; the callback writes the
        /// new value back through the CLR setter, so a change from a binding also raises
        /// OnPropertyChanged.
        /// </summary>
        public static DependencyProperty IsDomainVisibleProperty = DependencyProperty.Register("IsDomainVisible",
            typeof(bool),
            typeof(UsernamePasswordView),
            new PropertyMetadata(false, new PropertyChangedCallback(PropertyChangedCallBack)));
        public bool IsDomainVisible
        {
            get
            {
                return Convert.ToBoolean(GetValue(IsDomainVisibleProperty));
            }
            set
            {
                SetValue(IsDomainVisibleProperty, value);
                // The old value is taken as the negation of the new one, so listeners see a change
                // even when the value was already the same.
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsDomainVisibleProperty, !value, value));
            }
        }
        /// <summary>
        /// Same pattern as IsDomainVisible: a bool registered with a false default and the shared
        /// callback, and a setter that reports the negated value as the old one.
        /// </summary>
        public static DependencyProperty IsIisUserNameVisibleProperty = DependencyProperty.Register("IsIisUserNameVisible",
            typeof(bool),
            typeof(UsernamePasswordView),
            new PropertyMetadata(false, new PropertyChangedCallback(PropertyChangedCallBack)));
        public bool IsIisUserNameVisible
        {
            get
            {
                return Convert.ToBoolean(GetValue(IsIisUserNameVisibleProperty));
            }
            set
            {
                SetValue(IsIisUserNameVisibleProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsIisUserNameVisibleProperty, !value, value));
            }
        }
        public static DependencyProperty IsIisUserPasswordVisibleProperty = DependencyProperty.Register("IsIisUserPasswordVisible",
            typeof(bool),
            typeof(UsernamePasswordView),
            new PropertyMetadata(false, new PropertyChangedCallback(PropertyChangedCallBack)));
        public bool IsIisUserPasswordVisible
        {
            get
            {
                return Convert.ToBoolean(GetValue(IsIisUserPasswordVisibleProperty));
            }
            set
            {
                SetValue(IsIisUserPasswordVisibleProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsIisUserPasswordVisibleProperty, !value, value));
            }
        }
        public static DependencyProperty IsIisUserDomainVisibleProperty = DependencyProperty.Register("IsIisUserDomainVisible",
            typeof(bool),
            typeof(UsernamePasswordView),
            new PropertyMetadata(false, new PropertyChangedCallback(PropertyChangedCallBack)));
        public bool IsIisUserDomainVisible
        {
            get
            {
                return Convert.ToBoolean(GetValue(IsIisUserDomainVisibleProperty));
            }
            set
            {
                SetValue(IsIisUserDomainVisibleProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsIisUserDomainVisibleProperty, !value, value));
            }
        }

        /// <summary>
        /// Defaults to the user ID caption; a host view may bind a different caption for sources
        /// that name the user field otherwise.
        /// </summary>
        public static DependencyProperty UsernameCaptionProperty = DependencyProperty.Register("UsernameCaption",
            typeof(string),
            typeof(UsernamePasswordView),
            new PropertyMetadata(StringResources.UserIdPropertyCaption, new PropertyChangedCallback(PropertyChangedCallBack)));
        public string UsernameCaption
        {
            get
            {
                // Convert.ToString turns a null value into an empty string, so after a caption is
                // cleared to null this getter returns "" rather than null.
                return Convert.ToString(GetValue(UsernameCaptionProperty));
            }
            set
            {
                // Read before SetValue so the event carries the real previous caption, unlike the
                // boolean setters, which invert the new value.
                var oldValue = UsernameCaption;
                // Tracing a set from code with old caption A and new caption X: SetValue fires the
                // callback, which assigns X again; that nested SetValue changes nothing, and the
                // nested OnPropertyChanged reports old X and new X; control then returns here and
                // OnPropertyChanged reports old A and new X.
                SetValue(UsernameCaptionProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(UsernameCaptionProperty, oldValue, value));
            }
        }

        public static DependencyProperty PasswordCaptionProperty = DependencyProperty.Register("PasswordCaption",
            typeof(string),
            typeof(UsernamePasswordView),
            new PropertyMetadata(StringResources.PasswordPropertyCaption, new PropertyChangedCallback(PropertyChangedCallBack)));
        public string PasswordCaption
        {
            get
            {
                return Convert.ToString(GetValue(PasswordCaptionProperty));
            }
            set
            {
                var oldValue = PasswordCaption;
                SetValue(PasswordCaptionProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(PasswordCaptionProperty, oldValue, value));
            }
        }

        /// <summary>
        /// The default is the S2S tenant caption resource, so the tenant row shows that text until
        /// a host supplies another caption.
        /// </summary>
        public static DependencyProperty Dynamics365AuthenticationTenantCaptionProperty = DependencyProperty.Register("Dynamics365AuthenticationTenantCaption",
           typeof(string),
           typeof(UsernamePasswordView),
           new PropertyMetadata(StringResources.Dynamics365AuthenticationTenantS2SCaption, new PropertyChangedCallback(PropertyChangedCallBack)));
        public string Dynamics365AuthenticationTenantCaption
        {
            get
            {
                return Convert.ToString(GetValue(Dynamics365AuthenticationTenantCaptionProperty));
            }
            set
            {
                var oldValue = Dynamics365AuthenticationTenantCaption;
                // As with the other captions, the previous value is captured before SetValue so
                // the event carries the true old text.
                SetValue(Dynamics365AuthenticationTenantCaptionProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(Dynamics365AuthenticationTenantCaptionProperty, oldValue, value));
            }
        }

        /// <summary>
        /// Unlike the other property fields, this one is private, so outside code can reach the
        /// tenant row's visibility only through the CLR property or a binding by name.
        /// </summary>
        private static DependencyProperty IsDynamics365AuthenticationTenantVisibleProperty = DependencyProperty.Register("IsDynamics365AuthenticationTenantVisible",
        typeof(bool),
        typeof(UsernamePasswordView),
        new PropertyMetadata(false, new PropertyChangedCallback(PropertyChangedCallBack)));
        public bool IsDynamics365AuthenticationTenantVisible
        {
            get
            {
                return Convert.ToBoolean(GetValue(IsDynamics365AuthenticationTenantVisibleProperty));
            }
            set
            {
                SetValue(IsDynamics365AuthenticationTenantVisibleProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsDynamics365AuthenticationTenantVisibleProperty, !value, value));
            }
        }

        /// <summary>
        /// Dispatches on the registered property name and reassigns the value through the matching
        /// CLR setter. SetValue with an unchanged value raises no further callback, so this does
        /// not recurse.
        /// </summary>
        private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared, so it casts the sender back to this control; any
            // other sender is ignored.
            var view = sender as UsernamePasswordView;
            if (view != null)
            {
                // e.Property.Name is the first argument passed to Register, so a branch only
                // reaches its setter when its string equals that registered name exactly.
                if (e.Property.Name == "IsDomainVisible")
                {
                    // The (bool) unboxing relies on the property being registered with
                    // typeof(bool), which keeps a boxed bool in e.NewValue.
                    view.IsDomainVisible = (bool)e.NewValue;
                }
                else if (e.Property.Name == "UsernameCaption")
                {
                    // A caption cleared to null arrives here as null, and the cast passes it
                    // through unchanged to the setter.
                    view.UsernameCaption = (string)e.NewValue;
                }
                else if (e.Property.Name == "PasswordCaption")
                {
                    view.PasswordCaption = (string)e.NewValue;
                }
                else if (e.Property.Name == "IsIisUserNameVisibleProperty")
                {
                    view.IsIisUserNameVisible = (bool)e.NewValue;
                }
                else if (e.Property.Name == "IsIisUserPasswordVisibleProperty")
                {
                    view.IsIisUserPasswordVisible = (bool)e.NewValue;
                }
                else if (e.Property.Name == "IsIisUserDomainVisibleProperty")
                {
                    view.IsIisUserDomainVisible = (bool)e.NewValue;
                }
                else if (e.Property.Name == "Dynamics365AuthenticationTenantCaption")
                {
                    view.Dynamics365AuthenticationTenantCaption = (string)e.NewValue;
                }
                else if (e.Property.Name == "IsDynamics365AuthenticationTenantVisible")
                {
                    view.IsDynamics365AuthenticationTenantVisible = (bool)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Loads the XAML-defined controls; each property keeps its metadata default until a host
        /// sets or binds it.
        /// </summary>
        public UsernamePasswordView()
        {
            InitializeComponent();
        }
    }
}
