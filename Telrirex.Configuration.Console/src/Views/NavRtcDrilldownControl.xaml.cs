/*
 * Registers two boolean dependency properties on this user control, both defaulting to true, and
 * wraps each in a CLR property whose setter writes only when the value changes.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.Configuration.Console.Views
{
    [Obfuscation(Exclude = true)]
    internal partial class NavRtcDrilldownControl : UserControl
    {
        /// <summary>
        /// Registered under the name "AreRtcPropertiesVisible"; the string must match the wrapper
        /// property's name for XAML and bindings to resolve it.
        /// </summary>
        public static DependencyProperty AreRtcPropertiesVisibleProperty =
            DependencyProperty.Register("AreRtcPropertiesVisible", typeof(bool), typeof(NavRtcDrilldownControl),
                                        new PropertyMetadata(true));

        public static DependencyProperty AreWebClientPropertiesVisibleProperty =
            DependencyProperty.Register("AreWebClientPropertiesVisible", typeof(bool), typeof(NavRtcDrilldownControl),
                                        new PropertyMetadata(true));

        public NavRtcDrilldownControl()
        {
            InitializeComponent();
        }

        public bool AreRtcPropertiesVisible
        {
            get
            {
                return (bool)GetValue(AreRtcPropertiesVisibleProperty);
            }
            set
            {
                // Only calls from code pass through this wrapper, because XAML and bindings call
                // SetValue directly, so this equality check applies only to assignments made in
                // code.
                var oldValue = (bool)GetValue(AreRtcPropertiesVisibleProperty);
                if (value != oldValue)
                {
                    SetValue(AreRtcPropertiesVisibleProperty, value);
                }
            }
        }

        public bool AreWebClientPropertiesVisible
        {
            get
            {
                return (bool)GetValue(AreWebClientPropertiesVisibleProperty);
            }
            set
            {
                var oldValue = (bool)GetValue(AreWebClientPropertiesVisibleProperty);
                if (value != oldValue)
                {
                    SetValue(AreWebClientPropertiesVisibleProperty, value);
                }
            }
        }
	}
}
