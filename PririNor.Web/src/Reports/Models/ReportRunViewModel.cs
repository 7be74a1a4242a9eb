/*
 * Turns one report run record, received as dynamic, into display-ready values. The constructor
 * rejects null or any object that is not a ReportRunInfo, then copies the identifiers and time. It
 * formats the duration, status and logged flag as text and wraps each run option in a
 * RunOptionViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    [Obfuscation(Exclude = true)]
    public class ReportRunViewModel
    {
        public long Id { get; private set; }
        public string ScheduledTaskName { get; private set; }
        public string User { get; private set; }
        public long Version { get; private set; }
        public DateTime Time { get; private set; }
        public string Duration { get; private set; }
        public string Status { get; private set; }
        public int StatusCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public string Logged { get; private set; }

        public Collection<RunOptionViewModel> Options { get; private set; }

        public ReportRunViewModel(dynamic runInfo)
        {
            if (runInfo == null)
            {
                throw new ArgumentNullException("runInfo");
            }

            // With a dynamic argument, the as cast yields null for any other type, so the check
            // below can report the type actually received.
            var reportRunInfo = runInfo as ReportRunInfo;
            if (reportRunInfo == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(ReportRunInfo), runInfo.GetType()));
            }

            Id = reportRunInfo.Id;
            ScheduledTaskName = reportRunInfo.ScheduledTaskName ?? string.Empty;
            User = reportRunInfo.User;
            Version = reportRunInfo.Version;
            Time = reportRunInfo.Time;
            // Duration stays empty when the run has no duration; otherwise the seconds are printed
            // in the constant TimeSpan format, so 3725 seconds becomes "01:02:05".
            Duration = string.Empty;
            if (reportRunInfo.Duration.HasValue)
            {
                var ts = TimeSpan.FromSeconds(reportRunInfo.Duration.Value);
                Duration = ts.ToString("c");
            }
            // The numeric status code is kept beside the caption so callers can test the status
            // without parsing display text.
            StatusCode = (int)reportRunInfo.Status;
            Status = reportRunInfo.Status.ToCaptionString();
            ErrorMessage = reportRunInfo.Exception.GetExceptionMessage();
            Options = new Collection<RunOptionViewModel>();
            foreach (var reportOption in reportRunInfo.Options)
            {
                Options.Add(new RunOptionViewModel(reportOption));
            }
            // The logged flag is shown as the localized yes or no caption, not as a boolean.
            Logged = reportRunInfo.Logged ? StringResources.YesCaption : StringResources.NoCaption;
        }
    }
}
