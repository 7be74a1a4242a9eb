using System.Collections.Generic;
using GartaDex;
using Telrirex.Services.Shared.Models;

namespace PririNor.Application.Models
{
    /// <summary>
    /// Outcome of a report run. Runtime is in seconds; 0 means not measured.
    /// </summary>
    internal class RunReportWorkResult
    {
        public ReportStatus Status { get; set; }
        public byte[] Workbook { get; set; }
        public ExceptionInfo Error { get; set; }
        public long Runtime { get; set; }
    }

    /// <summary>
    /// Outcome of a conversion: the workbook with its report model, and the report options found.
    /// </summary>
    internal class ConvertReportWorkResult
    {
        public ReportVersionStatus Status { get; set; }
        public byte[] Workbook { get; set; }
        public IEnumerable<ReportOption> ReportOptions { get; set; } = new ReportOption[0];
        public ExceptionInfo Error { get; set; }
    }

    /// <summary>
    /// The text of each calculated cell, in the order asked.
    /// </summary>
    internal class CalculateReportCellsWorkResult
    {
        public IEnumerable<string> CellResults { get; set; }
        public ExceptionInfo Error { get; set; }
    }

    internal class ReportOptionLookupWorkResult
    {
        public ReportOptionLookupResult LookupResult { get; set; }
        public ExceptionInfo Error { get; set; }
    }
}
