/*
 * Internal code-behind whose constructor only calls InitializeComponent to build the layout
 * declared in markup; it holds no logic.
 */
#pragma warning disable 1591
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for NavSqlConnectionView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal partial class NavSqlConnectionView : UserControl
    {
        public NavSqlConnectionView()
        {
            InitializeComponent();
        }
    }
}
