using System;
using System.Collections.Generic;
using Telrirex.Services.Shared.Models;

namespace PririNor.Application.Models
{
    /// <summary>
    /// One piece of engine work: the application's arguments with the option values and run flags
    /// of this call.
    /// </summary>
    internal class RunReportWorkDefinition
    {
        public RunReportWorkDefinition(NimbusApplicationArgs args, IEnumerable<ReportOption> options = null, bool runWithLogging = false, bool scheduled = false)
        {
            Args = args ?? throw new ArgumentNullException(nameof(args));
            Options = options;
            RunWithLogging = runWithLogging;
            Scheduled = scheduled;
        }

        public NimbusApplicationArgs Args { get; }

        /// <summary>
        /// Values matched to the workbook's report options by id; null keeps the workbook's values.
        /// </summary>
        public IEnumerable<ReportOption> Options { get; }

        public bool RunWithLogging { get; }
        public bool Scheduled { get; }

        public Guid Uuid => Args.Uuid;
        public string JetHubUri => Args.JetHubUri;
        public string ServiceHost => Args.ServiceHost;
        public int ServicePort => Args.ServicePort;
        public Guid SessionId => Args.SessionId;
    }
}
