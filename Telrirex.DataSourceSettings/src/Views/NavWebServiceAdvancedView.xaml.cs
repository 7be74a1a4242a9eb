/*
 * Code-behind with no event handlers; the public constructor just runs InitializeComponent to
 * build the layout declared in markup.
 */
#pragma warning disable 1591
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for NavWebServiceAdvancedView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class NavWebServiceAdvancedView : UserControl
    {
        public NavWebServiceAdvancedView()
        {
            this.InitializeComponent();
        }
    }
}
