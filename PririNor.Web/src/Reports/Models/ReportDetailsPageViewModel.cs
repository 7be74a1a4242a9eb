using System;
using System.Reflection;
using Telrirex.Services.Shared.Models;

namespace PririNor.Web.Areas.Reports.Models
{
    /// <summary>
    /// Data for the report details page: the report, an optional partial view to render and how the
    /// report is opened.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ReportDetailsPageViewModel
    {

        #region Properties

        /// <summary>
        /// Gets the report.
        /// </summary>
        /// <value>
        /// The report.
        /// </value>
        public ReportViewModel Report { get; }

        /// <summary>
        /// Gets the name of the partial view.
        /// </summary>
        /// <value>
        /// The name of the partial view.
        /// </value>
        public string PartialViewName { get; }

        /// <summary>
        /// Gets or sets the scheduler page.
        /// </summary>
        /// <value>
        /// The scheduler page.
        /// </value>
        public SchedulerPageViewModel SchedulerPage { get; set; }

        /// <summary>
        /// Gets or sets the report open type.
        /// </summary>
        /// <value>
        /// The report open type.
        /// </value>
        public ReportOpenType ReportOpenType { get; private set; }

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportDetailsPageViewModel"/> class.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="partialViewName">Name of the partial view. Optional</param>
        /// <param name="reportOpenType">Type of the report open.</param>
        /// <exception cref="ArgumentNullException">report</exception>
        public ReportDetailsPageViewModel(ReportViewModel report, string partialViewName, ReportOpenType reportOpenType = ReportOpenType.Link)
        {
            // Report is required; the partial view name may be null and opening defaults to Link.
            this.Report = report ?? throw new ArgumentNullException(nameof(report));
            this.PartialViewName = partialViewName;
            this.ReportOpenType = reportOpenType;
        }
    }
}
