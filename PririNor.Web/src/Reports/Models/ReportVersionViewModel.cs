using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    /// <summary>
    /// Model for reports
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ReportVersionViewModel
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportVersionViewModel" /> class.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">version</exception>
        /// <exception cref="System.ArgumentException"></exception>
        public ReportVersionViewModel(object version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }
            // Accepts object but only a services ReportVersion; any other type is rejected with a
            // message naming both types.
            var servicesModel = version as Telrirex.Services.Shared.Models.ReportVersion;
            
            if (servicesModel == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.",
                                                            typeof(Telrirex.Services.Shared.Models.ReportVersion), 
                                                            version.GetType()));
            }

            this.Id = servicesModel.Id;
            this.ReportId = servicesModel.ReportId;
            this.Version = servicesModel.Version;
            this.Published = servicesModel.PublishTime;
            this.Publisher = servicesModel.Publisher;
            // The stored exception is deserialised once and reused below for both the message and
            // the help link.
            var exception = servicesModel.Exception?.Deserialize();

            // A name conflict shows the fixed conflict message even when an exception is stored;
            // otherwise the message is empty when none is stored.
            if (servicesModel.Status == ReportVersionStatus.NameConflict)
            {
                this.ErrorMessage = StringResources.ReportNameConflictMessage;
            }
            else
            {
                this.ErrorMessage = exception?.GetJetErrorMessage() ?? string.Empty;
            }

            if (exception != null)
            {
                // Only these two exception types supply a help link; for any other the link stays
                // null.
                var unsupportedReportUploadFileType = exception as UnsupportedReportUploadFileTypeException;
                if (unsupportedReportUploadFileType != null)
                {
                    this.ErrorHelpLink = unsupportedReportUploadFileType.HelpLink;
                }
                else
                {
                    var nimbusNotSupportedException = exception as NimbusNotSupportedException;
                    if (nimbusNotSupportedException != null)
                    {
                        this.ErrorHelpLink = nimbusNotSupportedException.HelpLink;
                    }
                }
            }

            this.StatusCode = (int)servicesModel.Status;
            this.Status = ReportVersionStatusExtensions.ToCaptionString(servicesModel.Status);
            this.FileExtension = servicesModel.FileExtension;

            foreach (var option in servicesModel.Options)
            {
                this.Options.Add(new RunOptionViewModel(option));
            }

            // A missing last run is shown as the never-run record, and HasReportRuns stays false.
            if (servicesModel.LastRunInfo == null)
            {
                this.LastRunInfo = new ReportRunViewModel(ReportRunInfo.NeverRun);
            }
            else
            {
                this.LastRunInfo = new ReportRunViewModel(servicesModel.LastRunInfo);
                this.HasReportRuns = true;
            }
        }
        #endregion
        /// <summary>
        /// Gets the last run.
        /// </summary>
        /// <value>
        /// The last run.
        /// </value>
        public ReportRunViewModel LastRunInfo { get; }


        /// <summary>
        /// Gets a value indicating whether this instance has report runs.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has report runs; otherwise, <c>false</c>.
        /// </value>
        public bool HasReportRuns { get; }

        /// <summary>
        /// Gets the published date.
        /// </summary>
        /// <value>
        /// The published.
        /// </value>
        public DateTime Published { get; }

        /// <summary>
        /// Gets the publisher.
        /// </summary>
        /// <value>
        /// The publisher.
        /// </value>
        public string Publisher { get; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id { get; }

        /// <summary>
        /// Gets the report id.
        /// </summary>
        /// <value>
        /// The report id.
        /// </value>
        public Guid ReportId { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public long Version { get; }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        public string FileExtension { get; }

        /// <summary>
        /// Filled from the version's options in the constructor.
        /// </summary>
        public Collection<RunOptionViewModel> Options { get; } = new Collection<RunOptionViewModel>();

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; }

        /// <summary>
        /// Gets the error help link.
        /// </summary>
        /// <value>
        /// The error help link.
        /// </value>
        public string ErrorHelpLink { get; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; }

        /// <summary>
        /// Gets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        public int StatusCode { get; }

        /// <summary>
        /// Gets the name of the last run status.
        /// </summary>
        /// <value>
        /// The name of the last run status.
        /// </value>
        public string LastRunStatus
        {
            get
            {
                // A version whose status code equals Cancelled reports Cancelled as its last run
                // unless that run succeeded. This compares the version status against the
                // ReportStatus value, so both enums must keep matching numbers.
                if (this.StatusCode == (int) ReportStatus.Cancelled
                    && this.LastRunInfo.StatusCode != (int) ReportStatus.Complete)
                {
                    return ReportStatus.Cancelled.ToCaptionString();
                }

                return this.LastRunInfo.Status;
            }
        }

        /// <summary>
        /// Gets the last run status code.
        /// </summary>
        /// <value>
        /// The last run status code.
        /// </value>
        public int LastRunStatusCode
        {
            get
            {
                // Must stay in step with LastRunStatus so the code and caption agree;
                // ScheduledTaskStatus reads this code to combine task status.
                if (this.StatusCode == (int) ReportStatus.Cancelled
                    && this.LastRunInfo.StatusCode != (int) ReportStatus.Complete)
                {
                    return (int) ReportStatus.Cancelled;
                }

                return this.LastRunInfo.StatusCode;
            }
        }
    }
}
