using System.Windows;
using System.Windows.Controls;

namespace TalbeTia.UI.Controls
{
    /// <summary>
    /// Text box and check box of the product's look; like <see cref="JetRadioButton"/>, each takes
    /// its style by key when one is found.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class JetTextBox : TextBox
    {
        public JetTextBox() : base()
        {
            this.Style = this.TryFindResource("JetTextBoxStyle") as Style;
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class JetCheckBox : CheckBox
    {
        public JetCheckBox() : base()
        {
            this.Style = this.TryFindResource("JetCheckBoxStyle") as Style;
        }
    }
}
