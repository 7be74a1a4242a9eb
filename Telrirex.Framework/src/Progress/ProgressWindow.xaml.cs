using System.Windows;
using TalbeTia.UI.Windows;
using Telrirex.Progress.ViewModels;

namespace Jet.Progress.Views
{
    /// <summary>
    /// The progress window that the progress manager opens on its own UI thread while a report
    /// calculates.
    /// </summary>
    internal partial class ProgressWindow : JetWindow
    {
        public ProgressWindow(ProgressWindowViewModel viewModel, bool delayShow)
        {
            InitializeComponent();
            DataContext = viewModel;
            CancelButton.Visibility = viewModel.ShowCancel ? Visibility.Visible : Visibility.Collapsed;
            // A window that appears after a delay, in the middle of the user's work, does not take
            // the focus from the spreadsheet.
            ShowActivated = !delayShow;
        }
    }
}
