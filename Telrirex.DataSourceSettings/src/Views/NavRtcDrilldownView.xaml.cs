/*
 * Internal code-behind with no handlers of its own; its constructor only builds the controls
 * declared in the matching markup.
 */
#pragma warning disable 1591
using Telrirex.DataSourceSettings.ViewModels;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for NavRtcDrilldownView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal partial class NavRtcDrilldownView : System.Windows.Controls.UserControl
    {
        public NavRtcDrilldownView()
        {
            this.InitializeComponent();
        }
    }
}
