/*
 * Code-behind for the activation token info control; the constructor calls InitializeComponent,
 * which loads the markup and connects its named elements.
 */
using System.Windows;
using System.Windows.Controls;
using TalbeTia;
using TalbeTia.UI;

namespace Telrirex.Licensing.Views
{
    /// <summary>
    /// Interaction logic for ActivationTokenInfoControl.xaml
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public partial class ActivationTokenInfoControl
	{
        public ActivationTokenInfoControl()
        {
            InitializeComponent();
        }
    }
}
