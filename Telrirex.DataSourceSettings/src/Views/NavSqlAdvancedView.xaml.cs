/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content and
 * adds no logic of its own.
 */
namespace Telrirex.DataSourceSettings.Views
{
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    [Obfuscation(Exclude = true)]
    internal partial class NavSqlAdvancedView : UserControl
    {
        public NavSqlAdvancedView()
        {
            this.InitializeComponent();
        }
    }
}
