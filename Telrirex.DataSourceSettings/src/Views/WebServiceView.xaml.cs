/*
 * Code-behind for a public WPF user control. Its constructor only runs InitializeComponent to
 * build the content declared in XAML.
 */
using TalbeTia.UI.Views;
using GartaDex.Resources;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class WebServiceView : UserControl
    {
        public WebServiceView()
        {
            InitializeComponent();
        }
    }
}
