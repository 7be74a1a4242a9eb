/*
 * Code-behind with no logic of its own; the constructor only loads the markup-defined layout
 * through InitializeComponent.
 */
#pragma warning disable 1591
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for NavRtcDisplayView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class NavRtcDisplayView : UserControl
    {
        public NavRtcDisplayView()
        {
            this.InitializeComponent();
        }
    }
}
