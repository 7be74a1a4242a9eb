using System;
using System.Windows.Interop;
using TalbeTia.UI.Windows;
using Telrirex.ReportWizard.ViewModels;

namespace Telrirex.ReportWizard.Views
{
    /// <summary>
    /// The Report Wizard: steps through the data source, fields, filters, groups, sorts, totals and
    /// formats, and closes once the report is created on the workbook.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class ReportWizardWindow : JetWindow
    {
        public ReportWizardWindow()
        {
            InitializeComponent();
            // Lookups and warnings of the steps are owned by this window.
            ReportWizardViewModel.WindowHandle = new WindowInteropHelper(this).EnsureHandle();
            var viewModel = new ReportWizardViewModel();
            viewModel.ReportCreated += ViewModel_ReportCreated;
            DataContext = viewModel;
        }

        /// <summary>
        /// Whether the wizard created a report before it closed.
        /// </summary>
        public bool ReportCreated { get; private set; }

        private void ViewModel_ReportCreated(object sender, EventArgs e)
        {
            ReportCreated = true;
            Close();
        }
    }
}
