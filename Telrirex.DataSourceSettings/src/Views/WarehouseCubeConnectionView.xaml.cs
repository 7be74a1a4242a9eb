/*
 * Code-behind for a WPF user control whose constructor only loads the layout and bindings declared
 * in its XAML through InitializeComponent. It adds no logic of its own.
 */
using TalbeTia.UI.Views;
using GartaDex.Resources;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for WarehouseCubeConnectionView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    partial class WarehouseCubeConnectionView : UserControl
    {
        public WarehouseCubeConnectionView()
        {
            InitializeComponent();
        }
    }
}
