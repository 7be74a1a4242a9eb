/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content and
 * adds no logic of its own.
 */
using System.Reflection;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    [Obfuscation(Exclude = true)]
    public partial class RemoteServiceAuthenticationView : UserControl
    {
        public RemoteServiceAuthenticationView()
        {
            this.InitializeComponent();
        }
    }
}
