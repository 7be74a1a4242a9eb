/*
 * Code-behind for the advanced ADO settings view; it only loads its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for AdoAdvancedView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class AdoAdvancedView : UserControl
    {
        public AdoAdvancedView()
        {
            InitializeComponent();
        }
    }
}
