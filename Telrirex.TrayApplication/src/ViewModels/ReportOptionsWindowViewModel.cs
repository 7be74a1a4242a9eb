/*
 * Backs the report options window with an accumulating list of reports, a selected report and a
 * title. AddReports appends each batch, logs its size, updates the title with the new total and
 * selects the first report only when nothing is selected yet. Title and SelectedReport raise
 * change notifications only on real changes, and the selection is compared by reference.
 */
namespace Telrirex.TrayApplication.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;

    using GartaDex;
    using GartaDex.Resources;

    using Telrirex.Telemetry.Models;

    [Obfuscation(Exclude = true)]
    internal class ReportOptionsWindowViewModel : ViewModelBase
    {
        public string Title
        {
            get => this.myTitle;
            private set
            {
                if (this.myTitle != value)
                {
                    this.myTitle = value;
                    this.OnPropertyChanged();
                }
            }
        }
        private string myTitle;


        /// <summary>
        /// The collection is created on first access, so anyone subscribing to CollectionChanged
        /// and every later caller share the same instance.
        /// </summary>
        public ObservableCollection<ReportRunViewModel> Reports => this.myReports ?? (this.myReports = new ObservableCollection<ReportRunViewModel>());
        private ObservableCollection<ReportRunViewModel> myReports;

        public ReportRunViewModel SelectedReport
        {
            get => this.mySelectedReport;
            set
            {
                if (!ReferenceEquals(this.mySelectedReport, value))
                {
                    this.mySelectedReport = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private ReportRunViewModel mySelectedReport;


        public void AddReports(IEnumerable<ReportRunViewModel> reports)
        {
            JetLogger.Instance.Log(() => string.Format("Adding {0} reports", reports?.Count()));

            if (reports is null)
            {
                throw new System.ArgumentNullException(nameof(reports));
            }

            TelemetryManager.Instance.Log(new ClickEvent($"ReportOptionsWindow_AddReport_Count_{reports.Count()}"));
            this.Reports.AddRange(reports);
            // The title counts all reports held, not just this batch: 2 existing reports plus 3
            // added show the caption followed by (5).
            this.Title = $"{StringResources.ReportsCaption} ({this.Reports.Count})";

            // An existing selection is kept. An empty batch added to an empty list leaves the
            // selection null.
            if (this.SelectedReport is null && this.Reports.Any())
            {
                this.SelectedReport = this.Reports[0];
            }
        }
    }
}
