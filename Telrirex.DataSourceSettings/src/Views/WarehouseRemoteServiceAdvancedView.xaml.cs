/*
 * Public WPF user control code-behind that adds nothing beyond loading its XAML-defined content
 * through InitializeComponent in the constructor.
 */
using TalbeTia.UI.Views;
using GartaDex.Resources;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class WarehouseRemoteServiceAdvancedView : UserControl
    {
        public WarehouseRemoteServiceAdvancedView()
        {
            InitializeComponent();
        }
    }
}
