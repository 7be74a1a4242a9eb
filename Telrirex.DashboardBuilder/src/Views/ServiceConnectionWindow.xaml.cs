/*
 * Code-behind of the service connection dialog: Save marks the view model to keep its settings and
 * closes, and every close restores the settings unless saving, then sets DialogResult to the
 * outcome of a silent connection test.
 */
using TalbeTia;
using TalbeTia.UI.Windows;
using Telrirex.DashboardBuilder.ViewModels;
using GartaDex;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Telrirex.DashboardBuilder.Views
{
    [Obfuscation(Exclude = true)]
	internal partial class ServiceConnectionWindow : TelrirexWindow
    {
        /// <summary>
        /// A new command object is created on each read of this property.
        /// </summary>
        public Command SaveCommand => new Command(SaveExecuted, CanSaveExecute);
        private ServiceConnectionWindowViewModel ViewModel => DataContext as ServiceConnectionWindowViewModel;
        public ServiceConnectionWindow()
        {
            InitializeComponent();
            Closing += ServiceConnectionWindow_Closing;
        }

        private void SaveExecuted()
        {
            ViewModel.DoSaveSettings = true;
            Close();
        }

        private bool CanSaveExecute(object arg)
        {
            return ViewModel.CanSaveSettings();
        }

        private void ServiceConnectionWindow_Closing(object sender, CancelEventArgs e)
        {
            ViewModel.Close();
            DialogResult = ViewModel.TestConnection(false);
        }
    }
}
