/*
 * Mirrors a ReportOption as a settable view model, and ToReportOption builds a ReportOption back
 * from the current values.
 */
using System;
using System.Reflection;
using Telrirex.Services.Shared.Models;

namespace PririNor.Web.Areas.Reports.Models
{
    [Obfuscation(Exclude = true)]
    public class RunOptionViewModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
        public bool HasLookup { get; set; }
        public bool IsDataSource { get; set; }

        public RunOptionViewModel()
        {
        }

        /// <summary>
        /// Accepts only a ReportOption; null or any other type throws before any property is
        /// copied.
        /// </summary>
        public RunOptionViewModel(dynamic option)
        {
            if (option == null)
            {
                throw new ArgumentNullException("option");
            }

            var reportOption = option as ReportOption;
            if (reportOption == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(ReportOption), option.GetType()));
            }

            Id = reportOption.Id;
            Title = reportOption.Title;
            Value = reportOption.Value;
            HasLookup = reportOption.HasLookup;
            IsDataSource = reportOption.IsDataSource;
        }

        /// <summary>
        /// A new ReportOption is built from the current property values, so any edits made after
        /// construction are carried into it.
        /// </summary>
        public ReportOption ToReportOption()
        {
            return new ReportOption(Id, Title, Value, HasLookup, IsDataSource);
        }
    }
}
