/*
 * About dialog that is owned by the Excel window and centred over it.
 */
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Framework.ViewModels;
using Telrirex.Licensing.Shared;
using Telrirex.PlatformIntegration;
using System.Windows;
using System.Windows.Interop;

namespace Telrirex.Framework.Views
{
    internal partial class AboutWindow : JetWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Making the Excel window handle the owner is what lets CenterOwner position the
            // dialog over Excel.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = ExcelContext.Instance.Handle;
        }
    }
}
