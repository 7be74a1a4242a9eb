using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using PririNor.Web.Helpers;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    /// <summary>
    /// Model for Scheduled tasks
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ScheduledTaskViewModel
    {
        #region Construction

        /// <summary>
        /// Initialises a new instance of the <see cref="ScheduledTaskViewModel" /> class.
        /// </summary>
        public ScheduledTaskViewModel()
        {
            Name = StringResources.NewScheduledTaskCaption;
            IsEnabled = true;
            RecurrenceTypeId = (int)Telrirex.Services.Shared.Models.RecurrenceType.Daily;
            Recurrence = new RecurrenceBaseViewModel();
            // The default constructor reads the current session, so it needs an active signed-in
            // user and must not be used for model binding outside a request.
            Owner = SessionWrapper.CurrentUser.FullName;
            UserName = SessionWrapper.UserName;
            Domain = SessionWrapper.Domain;
            // A null report list gives the NotRun status for a new task.
            TaskStatus = new ScheduledTaskStatus(null);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ScheduledTaskViewModel" /> class.
        /// </summary>
        public ScheduledTaskViewModel(object scheduledTaskModel)
        {
            // The argument is taken as object; anything other than a ScheduledTask leaves this
            // null and the next line throws NullReferenceException rather than ArgumentException.
            var scheduledTaskServicesModel = scheduledTaskModel as ScheduledTask;

            this.Id = scheduledTaskServicesModel.Id;
            this.Name = scheduledTaskServicesModel.Name;
            this.IsEnabled = scheduledTaskServicesModel.IsEnabled;
            this.LastRunTime = scheduledTaskServicesModel.LastRunTime;
            this.NextRunTime = scheduledTaskServicesModel.NextRunTime;
            this.RecurrenceTypeId = (int)scheduledTaskServicesModel.RecurrenceType;
            this.Recurrence = this.LoadRecurrenceViewModel(scheduledTaskServicesModel.Recurrence, scheduledTaskServicesModel.RecurrenceType);

            foreach (var item in scheduledTaskServicesModel.Reports)
            {
                Reports.Add(new ReportViewModel(item));
            }

            foreach (var reportOption in scheduledTaskServicesModel.ReportOptions)
            {
                this.ReportOptions.Add(new RunOptionViewModel(reportOption));
            }

            // These two calls are bound at run time on the object passed in, so a type without
            // GetDecryptedDomain or GetDecryptedUserName fails only when this line runs.
            this.Domain = ((dynamic)scheduledTaskModel).GetDecryptedDomain();
            this.UserName = ((dynamic)scheduledTaskModel).GetDecryptedUserName();

            if (!string.IsNullOrWhiteSpace(scheduledTaskServicesModel.EmailTo))
            {
                this.EmailTo = scheduledTaskServicesModel.EmailTo.Split(',');
            }

            this.EmailSubject = scheduledTaskServicesModel.EmailSubject;
            this.EmailBody = scheduledTaskServicesModel.EmailBody;
            this.ErrorStatus = scheduledTaskServicesModel.ErrorStatus;
            // Built after the Reports loop above, since the combined status reads every report's
            // current version; moving it earlier always yields NotRun.
            this.TaskStatus = new ScheduledTaskStatus(this.Reports);

            if (scheduledTaskServicesModel.Owner != null)
            {
                this.Owner = scheduledTaskServicesModel.Owner.FullName;

                const string format = "{0}\\{1}";
                var owner = string.Format(format, SessionWrapper.Domain, SessionWrapper.UserName);
                var current = string.Format(format, this.Domain, this.UserName);
                // Only set when an Owner exists, so a task without an owner is never treated as
                // belonging to the current user.
                this.CurrentUserIsOwner = owner.Equals(current, StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                this.Owner = string.Empty;
            }
        }
        #endregion


        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        public string Owner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled { get; set; }


        /// <summary>
        /// Gets or sets the last run time.
        /// </summary>
        /// <value>
        /// The last run time.
        /// </value>
        public DateTime? LastRunTime { get; set; }

        /// <summary>
        /// Gets or sets the next run time.
        /// </summary>
        /// <value>
        /// The next run time.
        /// </value>
        public DateTime? NextRunTime { get; set; }

        /// <summary>
        /// Gets or sets the scheduler.
        /// </summary>
        /// <value>
        /// The scheduler.
        /// </value>
        public RecurrenceBaseViewModel Recurrence { get; set; }

        /// <summary>
        /// Gets or sets the type of the recurrence.
        /// </summary>
        /// <value>
        /// The type of the recurrence.
        /// </value>
        public int RecurrenceTypeId { get; set; }


        /// <summary>
        /// Get-only and filled by the mapping constructor; callers add to it rather than replace
        /// it.
        /// </summary>
        public Collection<RunOptionViewModel> ReportOptions { get; } = new Collection<RunOptionViewModel>();

        /// <summary>
        /// Gets or sets the time zone id.
        /// </summary>
        /// <value>
        /// The time zone.
        /// </value>
        public string TimeZone { get; set; }

        /// <summary>
        /// The reports
        /// </summary>
        private Collection<ReportViewModel> myReports;

        /// <summary>
        /// Gets the reports.
        /// </summary>
        /// <value>
        /// The reports.
        /// </value>
        public Collection<ReportViewModel> Reports => this.myReports ?? (this.myReports = new Collection<ReportViewModel>());

        /// <summary>
        /// Gets the name of the domain.
        /// </summary>
        /// <value>
        /// The name of the domain.
        /// </value>
        public string Domain { get; set; }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        [Required]
        public string UserName { get; set; }


        /// <summary>
        /// Gets the email to.
        /// </summary>
        /// <value>
        /// The email to.
        /// </value>
        public IEnumerable<string> EmailTo { get; set; } = Enumerable.Empty<string>();

        /// <summary>
        /// Gets the recurrence.
        /// </summary>
        /// <value>
        /// The recurrence.
        /// </value>
        public string RecurrenceDisplayString
        {
            get
            {
                // Reads StartTime before displayString; the local is otherwise unused.
                var x = this.Recurrence.StartTime;
                return this.Recurrence.displayString;
            }
        }

        /// <summary>
        /// Gets the name of the report.
        /// </summary>
        /// <value>
        /// The name of the report.
        /// </value>
        public string ReportName
        {
            get
            {
                string result = string.Empty;
                // Reports is never null because the getter creates the collection on first use;
                // one report shows its own name, more than one a shared caption.
                if (this.Reports == null || this.Reports.Count < 1)
                {
                    result = StringResources.NoReportsCaption;
                }
                else if (this.Reports.Count == 1)
                {
                    result = this.Reports[0].Name;
                }
                else
                {
                    result = StringResources.MultipleReportsCaption;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets or sets the last run status.
        /// </summary>
        /// <value>
        /// The last run status.
        /// </value>
        public ScheduledTaskStatus TaskStatus { get; set; }

        /// <summary>
        /// Gets or sets the email subject.
        /// </summary>
        /// <value>
        /// The email subject.
        /// </value>
        public string EmailSubject { get; set; }

        /// <summary>
        /// Gets or sets the email body.
        /// </summary>
        /// <value>
        /// The email body.
        /// </value>
        public string EmailBody { get; set; }

        /// <summary>
        /// Gets the error status.
        /// </summary>
        /// <value>
        /// The error status.
        /// </value>
        public ScheduledTaskErrorStatus ErrorStatus { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [current user is owner].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [current user is owner]; otherwise, <c>false</c>.
        /// </value>
        public bool CurrentUserIsOwner { get; }

        /// <summary>
        /// Loads the recurrence view model.
        /// </summary>
        /// <param name="recurrenceModel">The recurrence model.</param>
        /// <param name="recurrenceType">Type of the recurrence.</param>
        /// <returns></returns>
        public RecurrenceBaseViewModel LoadRecurrenceViewModel(ScheduleBase recurrenceModel, RecurrenceType recurrenceType)
        {
            // The schedule is cast to the class matching the recurrence type, so a mismatched pair
            // throws InvalidCastException; any other type, including DayInterval, uses the base
            // view model.
            switch (recurrenceType)
            {
                case RecurrenceType.Minutely:
                    return new MinutelyRecurrenceViewModel((MinutelySchedule)recurrenceModel);

                case RecurrenceType.Hourly:
                    return new HourlyRecurrenceViewModel((HourlySchedule)recurrenceModel);

                case RecurrenceType.Weekly:
                    return new WeeklyRecurrenceViewModel((WeeklySchedule)recurrenceModel);

                case RecurrenceType.Monthly:
                    return new MonthlyRecurrenceViewModel((MonthlySchedule)recurrenceModel);

                default:
                    return new RecurrenceBaseViewModel(recurrenceModel);
            }
        }

        /// <summary>
        /// Combined run status of a task, derived from the last run of each report's current
        /// version.
        /// </summary>
        public class ScheduledTaskStatus : IComparable<ScheduledTaskStatus>
        {
            /// <summary>
            /// Gets or sets the status description.
            /// </summary>
            /// <value>
            /// The status description.
            /// </value>
            public string StatusDescription { get; set; }

            /// <summary>
            /// Gets or sets the status code.
            /// </summary>
            /// <value>
            /// The status code.
            /// </value>
            public int StatusCode { get; set; }

            /// <summary>
            /// Compares to.
            /// </summary>
            /// <param name="other">The other.</param>
            /// <returns></returns>
            public int CompareTo(ScheduledTaskStatus other)
            {
                // Orders by the caption text, not by StatusCode, so the sort follows the localised
                // wording; a null other throws.
                return StringComparer.InvariantCultureIgnoreCase.Compare(this.StatusDescription, other.StatusDescription);
            }

            internal ScheduledTaskStatus(Collection<ReportViewModel> reportViewModels)
            {
                ReportStatus status;
                if (reportViewModels == null || !reportViewModels.Any())
                {
                    status = ReportStatus.NeverRun;
                }
                else
                {
                    List<ReportViewModel> reportsList = reportViewModels.ToList();
                    // Precedence is Succeeded, Failed, TimedOut, Cancelled: one succeeding report
                    // marks the whole task Succeeded even if others failed. E.g. reports at Failed
                    // and Succeeded give Succeeded.
                    if (reportsList.Any(r => r.CurrentVersion.LastRunStatusCode == (int)ReportStatus.Complete))
                    {
                        status = ReportStatus.Complete;
                    }
                    else if (reportsList.Any(r => r.CurrentVersion.LastRunStatusCode == (int)ReportStatus.Error))
                    {
                        status = ReportStatus.Error;
                    }
                    else if (reportsList.Any(r => r.CurrentVersion.LastRunStatusCode == (int)ReportStatus.TimedOut))
                    {
                        status = ReportStatus.TimedOut;
                    }
                    else if (reportsList.Any(r => r.CurrentVersion.LastRunStatusCode == (int)ReportStatus.Cancelled))
                    {
                        status = ReportStatus.Cancelled;
                    }
                    else
                    {
                        // Only all-NotRun reports give NotRun; any mix of other codes gives Other.
                        bool notRun = reportsList.All(r => r.CurrentVersion.LastRunStatusCode == (int)ReportStatus.NeverRun);
                        status = notRun ? ReportStatus.NeverRun : ReportStatus.Other;
                    }
                }
                this.StatusCode = (int)status;
                this.StatusDescription = status.ToCaptionString();
            }

            /// <summary>
            /// Parameterless constructor leaves both properties at defaults, for callers that set
            /// them afterwards.
            /// </summary>
            public ScheduledTaskStatus()
            {
            }
        }
    }
}
