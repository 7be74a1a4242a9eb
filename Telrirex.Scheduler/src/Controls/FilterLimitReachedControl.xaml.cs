/*
 * Code-behind for a control that, apart from loading its markup, opens a hyperlink's target
 * outside the application when the link is activated.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Telrirex.Telemetry;

namespace Telrirex.Scheduler.Controls
{
    [Obfuscation(Exclude = true)]
    public partial class FilterLimitReachedControl : UserControl
    {
        public FilterLimitReachedControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to Process.Start, so the operating system opens it
            // with its handler for that kind of address.
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
