using System;
using System.ComponentModel;
using System.Windows;
using Telrirex.Setup.BootstrapperLibrary.ViewModels;

namespace Telrirex.Setup.BootstrapperLibrary.Views
{
    /// <summary>
    /// The set-up wizard's window: the current page with the navigation buttons. Closing asks the
    /// view model whether setup may finish; once closed, the bootstrapper's UI thread stops.
    /// </summary>
    internal partial class BootstrapperWindow : Window
    {
        public BootstrapperWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext is BootstrapperViewModel viewModel && !viewModel.TryFinishSetup())
                e.Cancel = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            TelrirexBootstrapperApplication.Dispatcher.InvokeShutdown();
        }
    }
}
