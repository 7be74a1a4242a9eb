using System;
using System.Windows;
using System.Windows.Interop;
using Telrirex.Scheduler.ViewModels;

namespace Telrirex.Scheduler
{
    /// <summary>
    /// The batch-report wizard: its pages one at a time, Previous and Next/Finish. Finish writes
    /// the batch definition into the open report and closes the window with ReportCreated set.
    /// </summary>
    internal partial class BatchReportWizardWindow : Window
    {
        public BatchReportWizardWindow()
        {
            InitializeComponent();
            var viewModel = new BatchReportWizardViewModel();
            viewModel.ReportCreated += ViewModel_ReportCreated;
            DataContext = viewModel;
        }

        /// <summary>
        /// Whether Finish wrote a report; otherwise the caller closes the empty workbook.
        /// </summary>
        public bool ReportCreated { get; private set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The filter lookup windows are owned by this window.
            BatchReportWizardViewModel.WindowHandle = new WindowInteropHelper(this).Handle;
        }

        private void ViewModel_ReportCreated(object sender, EventArgs e)
        {
            ReportCreated = true;
            Close();
        }
    }
}
