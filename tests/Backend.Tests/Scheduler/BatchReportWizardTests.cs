/*
 * Checks the sheet the report wizard writes for a batch report. Column C holds the template name,
 * input file, output format and option range. One filter becomes a report option with its value in
 * a row of its own. A batch list formula reads the chosen table and field with both filters and
 * the data source.
 */
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Scheduler;
using Telrirex.Scheduler.ViewModels;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.Scheduler
{
    public class BatchReportWizardTests
    {
        [Fact]
        public void The_batch_definition_holds_the_settings_and_a_batch_list_filtered_by_the_wizard_filters()
        {
            var report = new ReportInfo
            {
                BatchTemplateName = "Monthly",
                InputFolder = "/tmp/in",
                InputFileName = "Sales.xlsx",
                OutputFormat = new OutputFormatViewModel(AutoPilotModes.Pdf),
                OptionRange1 = "CustomerName",
                BatchListTable = "Customer",
                BatchListField = "Name"
            };
            // The data source name ends up as the DataSource= pair at the end of the batch list
            // formula.
            report.SetDataSource("Sales");
            report.AddFilter(new ReportFilter("City", "London", false));
            // The third argument marks this filter as the report option: its value goes to row 20,
            // while the London filter, passed false, is written into the formula as it stands.
            report.AddFilter(new ReportFilter("Balance", ">0", true));
            var workbook = new ExcelApplication(new Excel.ApplicationClass()).AddWorkbook();

            new Wizard(workbook).CreateReport(report);

            var sheet = (JetWorksheet)workbook.Worksheets[1];
            // Template name, input file and output format sit in rows 1, 3 and 5 of column C; the
            // Pdf mode is written as "Pdf".
            Assert.Equal(new object[] { "Monthly", "Sales.xlsx", "Pdf" }, new[] { sheet.Cell(1, 3).Value, sheet.Cell(3, 3).Value, sheet.Cell(5, 3).Value });
            Assert.Equal("CustomerName", sheet.Cell(15, 3).Value);
            // The report option's value sits in its own row, and the batch list reads it from there.
            Assert.Equal(new object[] { "Balance", ">0" }, new[] { sheet.Cell(20, 2).Value, sheet.Cell(20, 3).Value });
            Assert.True(sheet.Cell(20, 1).ContainsTag("Option"));
            // The batch list reads the option through the absolute $C$20, so changing that one
            // cell changes the list.
            Assert.Equal("=NL(\"Rows\",\"Customer\",\"Name\",\"City\",\"London\",\"Balance\",$C$20,\"DataSource=\",\"Sales\")", sheet.Cell(21, 3).FormulaString);
        }
    }
}
