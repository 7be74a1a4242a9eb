/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content and
 * adds no logic of its own.
 */
namespace Telrirex.DataSourceSettings.Views
{
    using System.Reflection;
    using System.Windows.Controls;

    [Obfuscation(Exclude = true)]
    public partial class RemoteServiceConnectionView : UserControl
    {
        public RemoteServiceConnectionView()
        {
            this.InitializeComponent();
        }
    }
}
