/*
 * Loads a WPF user control from XAML, and each time the control becomes visible it calls
 * UpdateServer on its drill-down view model.
 */
using TalbeTia.UI.Views;
using Telrirex.DataSourceSettings.ViewModels;
using GartaDex.Resources;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for WebClientDrilldownView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    partial class WebClientDrilldownView : UserControl
    {
        public WebClientDrilldownView()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue carries the new IsVisible state, so hiding the control does nothing. The as
            // cast skips the call when DataContext is null or holds another type.
            if ((bool)e.NewValue)
            {
                WebClientDrilldownViewModel viewModel = DataContext as WebClientDrilldownViewModel;
                if (viewModel != null)
                {
                    viewModel.UpdateServer();
                }
            }
        }
    }
}
