/*
 * Sets the thread UI culture from the value returned by JetSettings when the WPF application
 * starts, and shows any failure through ErrorHandler instead of letting startup stop.
 */
using System;
using TalbeTia;
using TalbeTia.UI;

namespace Telrirex.GpUpdater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    partial class App
    {
        #region Methods

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                ThreadUtility.SetThreadUICulture(JetSettings.Instance.GetUICulture());
            }
            catch (Exception ex)
            {
                ErrorHandler.ShowError(ex);
            }
        }
        #endregion
    }
}
