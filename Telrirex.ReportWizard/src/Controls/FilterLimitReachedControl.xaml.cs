/*
 * Code-behind for a notice control whose hyperlink, when clicked, passes its absolute URI string
 * to Process.Start so the system opens it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.Controls
{
    [Obfuscation(Exclude = true)]
    public partial class FilterLimitReachedControl
    {
        public FilterLimitReachedControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
