using System.Collections.Generic;
using System.Linq;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Excel;
using Telrirex.Functions;

namespace Telrirex.Scheduler
{
    /// <summary>
    /// The batch builder of the batch-report wizard: writes the batch definition on the active
    /// sheet of the new workbook, one setting a row (caption in column B, value in C; column A holds
    /// the report's tags), the named ranges the batch fills (name in C, value in D), the filters shown as report options, and
    /// last the batch list: an NL() of the values of the batch field that the report runs once for.
    /// </summary>
    internal class Wizard
    {
        private readonly JetWorkbook myReport;

        public Wizard(JetWorkbook report) => myReport = report;

        public void CreateReport(ReportInfo reportInfo)
        {
            var sheet = myReport.ActiveWorksheet ?? (JetWorksheet)myReport.Worksheets[1];
            sheet.MarkAsJetWorksheet();

            int row = 0;
            foreach (var setting in GetSettings(reportInfo))
            {
                row++;
                sheet.Cell(row, 2).Value = setting.Key;
                sheet.Cell(row, 3).Value = setting.Value;
            }

            var options = new[]
            {
                new[] { reportInfo.OptionRange1, reportInfo.OptionValue1 },
                new[] { reportInfo.OptionRange2, reportInfo.OptionValue2 },
                new[] { reportInfo.OptionRange3, reportInfo.OptionValue3 },
                new[] { reportInfo.OptionRange4, reportInfo.OptionValue4 },
                new[] { reportInfo.OptionRange5, reportInfo.OptionValue5 }
            };
            for (int i = 0; i < options.Length; i++)
            {
                row++;
                // The first range takes each item of the batch list.
                sheet.Cell(row, 2).Value = i == 0 ? "Batch list range" : "Option " + (i + 1);
                sheet.Cell(row, 3).Value = options[i][0];
                sheet.Cell(row, 4).Value = options[i][1];
            }

            // A report option's value is read by the batch list from its cell, so it can be changed.
            var optionCells = new Dictionary<string, string>();
            foreach (var filter in reportInfo.Filters.Where(f => f.IsReportOption))
            {
                row++;
                sheet.Cell(row, 2).Value = filter.ReportOptionTitle;
                sheet.Cell(row, 3).Value = filter.Value;
                sheet.Cell(row, 1).AddTag(JetTags.Option);
                optionCells[filter.Field] = sheet.Cell(row, 3).GetAddress(AddressMode.Absolute);
            }

            if (!string.IsNullOrEmpty(reportInfo.BatchListTable) && !string.IsNullOrEmpty(reportInfo.BatchListField))
            {
                row++;
                sheet.Cell(row, 2).Value = StringResources.BatchListCaption;
                sheet.Cell(row, 3).Formula = BuildBatchList(reportInfo, optionCells);
            }
        }

        private static IEnumerable<KeyValuePair<string, object>> GetSettings(ReportInfo reportInfo)
        {
            yield return new KeyValuePair<string, object>("Batch template", reportInfo.BatchTemplateName);
            yield return new KeyValuePair<string, object>("Input folder", reportInfo.InputFolder);
            yield return new KeyValuePair<string, object>("Input file", reportInfo.InputFileName);
            yield return new KeyValuePair<string, object>("Output folder", reportInfo.OutputFolder);
            yield return new KeyValuePair<string, object>("Output format", reportInfo.OutputFormat?.Name ?? string.Empty);
            yield return new KeyValuePair<string, object>("File organization", reportInfo.OutputFileOrganizationType?.Value.ToString() ?? string.Empty);
            yield return new KeyValuePair<string, object>("Remove hidden elements", reportInfo.IsRemoveHiddenElements);
            yield return new KeyValuePair<string, object>("Logging", reportInfo.IsLoggingEnabled);
            yield return new KeyValuePair<string, object>("Send e-mail", reportInfo.IsSendEmail);
            yield return new KeyValuePair<string, object>("Attach report", reportInfo.IsAttachedReportToEmail);
            yield return new KeyValuePair<string, object>("Use SMTP", reportInfo.IsUseSMTPForEmail);
            yield return new KeyValuePair<string, object>("Recipients", reportInfo.EmailRecipients);
            yield return new KeyValuePair<string, object>("Subject", reportInfo.EmailSubject);
            yield return new KeyValuePair<string, object>("Body", reportInfo.EmailBody);
        }

        /// <summary>
        /// NL("Rows", table, field, filter field, value or option cell..., "DataSource=", name,
        /// "Company=", company).
        /// </summary>
        private static string BuildBatchList(ReportInfo reportInfo, Dictionary<string, string> optionCells)
        {
            var function = new FunctionBuilder("NL");
            var references = new List<string>();
            function.AddArgument("Rows");
            function.AddArgument(reportInfo.BatchListTable);
            function.AddArgument(reportInfo.BatchListField);

            foreach (var filter in reportInfo.Filters)
            {
                function.AddArgument(filter.Field);
                if (optionCells.TryGetValue(filter.Field, out var cell))
                {
                    function.AddReference(references.Count);
                    references.Add(cell);
                }
                else
                {
                    function.AddArgument(filter.Value);
                }
            }

            // The data source and company, when set, are the last name/value pairs.
            foreach (var pair in new[] { new[] { TagResources.DataSourceEquals, reportInfo.DataSourceName }, new[] { TagResources.CompanyEquals, reportInfo.Company } })
            {
                if (!string.IsNullOrEmpty(pair[1]))
                {
                    function.AddArgument(pair[0]);
                    function.AddArgument(pair[1]);
                }
            }

            // The placeholders {0}, {1}.. become the option cells, the highest first so {1} never
            // touches {10}.
            return Enumerable.Range(0, references.Count).Reverse()
                .Aggregate(function.ToString(), (formula, i) => formula.Replace("{" + i + "}", references[i]));
        }
    }
}
