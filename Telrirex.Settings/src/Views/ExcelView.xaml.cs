/*
 * Code-behind for the Excel settings panel; it only loads its XAML layout.
 */
using System.Reflection;
using System.Windows.Controls;

namespace Telrirex.Settings.Views
{
    [Obfuscation(Exclude = true)]
    partial class ExcelView : UserControl
    {
        public ExcelView()
        {
            InitializeComponent();
        }
    }
}
