/*
 * A RadioButton styled from the JetRadioButtonStyle resource, or left unstyled if that key is not
 * found.
 */
using System.Windows;
using System.Windows.Controls;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class JetRadioButton : RadioButton
    {
        public JetRadioButton() : base()
        {
            this.Style = this.TryFindResource("JetRadioButtonStyle") as Style;
        }
    }
}
