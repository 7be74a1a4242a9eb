using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    /// <summary>
    /// Represents report model for reports listing data.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ReportViewModel : IReportsItemViewModel
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; }

        /// <summary>
        /// Gets the name of the data source.
        /// </summary>
        /// <value>
        /// The name of the data source.
        /// </value>
        public string DataSource { get; }

        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <value>
        /// The company.
        /// </value>
        public string Company { get; }

        /// <summary>
        /// Gets the name of the owner name.
        /// </summary>
        /// <value>
        /// The full name of the owner.
        /// </value>
        public string OwnerName { get; }

        /// <summary>
        /// Gets the current version.
        /// </summary>
        /// <value>
        /// The current version.
        /// </value>
        public ReportVersionViewModel CurrentVersion { get; }

        /// <summary>
        /// Gets the last run status.
        /// </summary>
        /// <value>
        /// The last run status.
        /// </value>
        public string Status => CurrentVersion.LastRunStatus;

        /// <summary>
        /// Gets the last run time.
        /// </summary>
        /// <value>
        /// The last run time.
        /// </value>
        public DateTime? Time => CurrentVersion.LastRunInfo.Time;

        /// <summary>
        /// Gets the last run duration.
        /// </summary>
        /// <value>
        /// The last run duration.
        /// </value>
        public string Duration => CurrentVersion.LastRunInfo.Duration;

        /// <summary>
        /// Gets the published.
        /// </summary>
        /// <value>
        /// The published.
        /// </value>
        public DateTime? Published => CurrentVersion.Published;

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public ReportsItemViewModelType Type => ReportsItemViewModelType.Report;

        /// <summary>
        /// Gets a value indicating whether this instance is current user owner.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is current user owner; otherwise, <c>false</c>.
        /// </value>
        public bool IsCurrentUserOwner { get; }

        /// <summary>
        /// Gets a value indicating whether [shared globally].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [shared globally]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSharedGlobally { get; }

        /// <summary>
        /// <see cref="UserReportAccessStatus"/>
        /// </summary>
        public bool IsCurrentUserAuthorized { get; }

        /// <summary>
        /// Gets or sets the user report status.
        ///  Null if current user is not an owner.
        ///  Valid report status if current user is an owner.
        /// </summary>
        /// <value>
        /// The user report status.
        /// </value>
        public UserReportAccessStatus? UserReportAccessStatus { get; set; }

        /// <summary>
        /// Gets a value indicating whether the current user can download the report.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the current user can download the report; otherwise, <c>false</c>.
        /// </value>
        public bool CurrentUserCanDownloadReport
        {
            // Owners may download a report that has never run; once runs exist, download depends
            // only on the last run's outcome, for owners and others alike.
            get
            {
                // When there are no runs this branch decides alone, because the next check
                // requires runs and so returns false for non-owners.
                if (IsCurrentUserOwner && !CurrentVersion.HasReportRuns)
                {
                    return true;
                }

                if (CurrentVersion.HasReportRuns)
                {
                    // Both a succeeded and a failed last run allow download; any other run status,
                    // such as one still in progress, denies it.
                    if (CurrentVersion.LastRunStatusCode == (int)ReportStatus.Complete ||
                        CurrentVersion.LastRunStatusCode == (int)ReportStatus.Error)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the path of the report.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string FolderPath { get; }

        /// <summary>
        /// Gets the folder identifier.
        /// </summary>
        /// <value>
        /// The folder identifier.
        /// </value>
        public Guid? FolderId { get; }

        public bool IsShared { get; }

        public long DataSourceId { get; private set; }

        public long? OwnerId { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportViewModel" /> class.
        /// </summary>
        public ReportViewModel()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportViewModel"/> class.
        /// </summary>
        /// <param name="reportModel">The report model.</param>
        public ReportViewModel(dynamic reportModel)
        {
            // The argument is dynamic, so the null check comes first: calling GetType on null in
            // the message below would throw a different exception.
            if (reportModel == null)
            {
                throw new ArgumentNullException(nameof(reportModel));
            }

            // The "as" cast yields null for any other runtime type, which is then reported with
            // the received type in the message.
            var report = reportModel as Report;

            if (report == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(Report), reportModel.GetType()));
            }

            Id = report.Id;
            Name = report.Name;
            Description = report.Description;
            DataSource = report.DataSourceName;

            Company = report.Company;

            // CurrentVersion is always set here; Status, Time, Duration, Published and the
            // download check dereference it with no null guard.
            CurrentVersion = new ReportVersionViewModel(report.CurrentVersion);
            IsSharedGlobally = report.IsSharedGlobally;
            IsShared = report.IsShared;
            IsCurrentUserAuthorized = report.IsCurrentUserAuthorized;
            IsCurrentUserOwner = report.IsCurrentUserOwner;
            FolderId = report.FolderId;
            DataSourceId = report.DataSourceId;

            // Without an owner, OwnerId stays null and OwnerName becomes an empty string rather
            // than null, so views can print it directly.
            if (report.Owner != null)
            {
                OwnerId = report.Owner.Id;
                OwnerName = report.Owner.FullName;
            }
            else
            {
                OwnerName = string.Empty;
            }

            // The path is prefixed with the reports caption and a slash, e.g. caption "Reports"
            // and folder "A/B" give "Reports/A/B"; an empty folder path leaves a trailing slash.
            FolderPath = StringResources.ReportsCaption + '/' + report.FolderPath;
        }
    }
}
