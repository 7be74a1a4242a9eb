/*
 * Dialog with OK and Cancel buttons, owned by the Excel window and centered over it. The buttons
 * set `DialogResult` to `true` or `false` before closing.
 */
using TalbeTia.UI.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for DataSourceConfigurationWindow.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class DataSourceConfigurationWindow : JetWindow
    {
        #region Constructors
        public DataSourceConfigurationWindow()
        {
            InitializeComponent(); 
            // The helper is not kept; setting its `Owner` ties this WPF window to the native Excel
            // handle. `CenterOwner` on the next line relies on that owner being set.
            new WindowInteropHelper(this) { Owner = Framework.ExcelContext.Instance.Handle };
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        #endregion

        #region Events
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #endregion
    }
}
