/*
 * Page model for the scheduler, carrying the report id and the email and SMTP configuration flags.
 */
using System;
using System.Reflection;

namespace PririNor.Web.Areas.Reports.Models
{
    [Obfuscation(Exclude = true)]
    public class SchedulerPageViewModel
    {
        public Guid ReportId { get; set; }

        public bool IsEmailConfigured { get; set; }
        public bool IsSmtpConfigured { get; set; }
    }
}
