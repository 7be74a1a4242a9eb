/*
 * Code-behind for a single group entry view that only loads its XAML layout.
 */
using System.Windows.Controls;
using TalbeTia.UI.Controls;

namespace Telrirex.ReportWizard.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class GroupControl
    {
        public GroupControl()
        {
            InitializeComponent();
        }
    }
}
