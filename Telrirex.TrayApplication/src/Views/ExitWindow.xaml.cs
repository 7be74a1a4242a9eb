/*
 * Confirms an exit while reports are running; OK logs the chosen ExitResult and sets DialogResult
 * to true so the caller acts on that choice.
 */
using System.Windows;
using System.Reflection;
using TalbeTia.UI;
using GartaDex;
using Telrirex.TrayApplication.ViewModels;

namespace Telrirex.TrayApplication.Views
{
    /// <summary>
    /// Interaction logic for ExitWindow.xaml
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal partial class ExitWindow
    {
        #region Constructors (2)

        public ExitWindow()
        {
            TelrirexLogger.Instance.Log();

            InitializeComponent();
        }

        #endregion

        #region Methods (1)

        // Private Methods (1) 

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The cast assumes the caller has already set DataContext to an ExitWindowViewModel.
            TelrirexLogger.Instance.Log(() => $"Exit result: '{((ExitWindowViewModel)DataContext).ExitResult}'");

            DialogResult = true;
            
            Close();
        }

        #endregion
    }
}
