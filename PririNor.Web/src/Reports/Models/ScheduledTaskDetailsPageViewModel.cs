/*
 * Page model for a scheduled task's detail view. It holds the task, the name of the partial view
 * to render, the user's email addresses and email and SMTP configuration flags. It also derives
 * the default run options from the task's reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Services.Shared.Models.Email;

namespace PririNor.Web.Areas.Reports.Models
{
    [Obfuscation(Exclude = true)]
    public class ScheduledTaskDetailsPageViewModel
    {
        /// <summary>
        /// Reports and Email are public partial view names for callers; Schedule is private and is
        /// used only as the constructor default.
        /// </summary>
        public const string Reports = "Reports";
        public const string Email = "Email";
        private const string Schedule = "Schedule";

        public ScheduledTaskViewModel ScheduledTask { get; private set; }
        public IEnumerable<EmailAddress> UserEmailAddresses { get; set; }
        public string PartialViewName { get; private set; }

        public bool IsEmailConfigured { get; set; }
        public bool IsSmtpConfigured { get; set; }

        /// <summary>
        /// Without a partialViewName argument, the page renders the "Schedule" partial.
        /// </summary>
        public ScheduledTaskDetailsPageViewModel(ScheduledTaskViewModel scheduledTask, string partialViewName = Schedule)
        {
            if (scheduledTask == null)
            {
                throw new ArgumentNullException("scheduledTask");
            }
            ScheduledTask = scheduledTask;
            PartialViewName = partialViewName;
        }

        /// <summary>
        /// The last report in ScheduledTask.Reports supplies the defaults through its current
        /// version's options. With no reports, an empty array is returned rather than null.
        /// </summary>
        public IEnumerable<RunOptionViewModel> GetDefaultReportOptions()
        {
            if (ScheduledTask.Reports.Any())
            {
                return ScheduledTask.Reports.Last().CurrentVersion.Options;
            }
            return new RunOptionViewModel[0];
        }
    }
}
