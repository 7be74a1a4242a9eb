/*
 * Code-behind for the review step that routes mouse-wheel scrolling over its data grid to the
 * outer ControlsScrollViewer.
 */
using System.Windows;
using System.Windows.Input;

namespace Telrirex.ReportWizard.Controls
{
    /// <summary>
    /// Interaction logic for ReviewAndFinishControl.xaml
    /// </summary>
    public partial class ReviewAndFinishControl
    {
        public ReviewAndFinishControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The outer viewer's offset moves against the wheel delta, so a Delta of 120 moves it back
        /// by 120. Marking the event handled stops the grid from scrolling itself.
        /// </summary>
        private void TelrirexDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ControlsScrollViewer.ScrollToVerticalOffset(ControlsScrollViewer.ContentVerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
