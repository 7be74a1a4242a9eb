/*
 * A Label with a bindable IsRequired flag that defaults to false; the class stores the flag and
 * changes nothing else from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class JetLabel : Label
    {
        public static DependencyProperty IsRequiredProperty =
            DependencyProperty.Register("IsRequired", typeof(Boolean), typeof(JetLabel), new FrameworkPropertyMetadata(false, IsRequiredChanged));

        public Boolean IsRequired
        {
            get { return (Boolean)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        static void IsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is JetLabel label)
            {
                if (e.Property == IsRequiredProperty)
                {
                    label.IsRequired = (Boolean)e.NewValue;
                }
            }
        }

    }
}
