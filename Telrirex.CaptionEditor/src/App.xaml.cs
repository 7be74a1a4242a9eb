using System;
using System.Windows;
using TalbeTia;
using TalbeTia.UI;
using GartaDex;
using System.Windows.Threading;

namespace Telrirex.CaptionEditor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App() : base()
        {
            try
            {
                // A failure is reported, and startup continues with the current culture.
                ThreadUtility.SetThreadUICulture(JetSettings.Instance.GetUICulture());
            }
            catch (Exception ex)
            {
                ErrorHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// Marks UI-thread exceptions handled so the application keeps running after showing them.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            //Handle the exception, preventing a crash.
            e.Handled = true;
            //And show our message
            ErrorHandler.ShowError(e.Exception);
        }
    }
}
