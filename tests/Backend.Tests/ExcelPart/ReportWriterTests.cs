/*
 * Writes a small report layout into a new Excel workbook through ReportWriter and ExcelWriter,
 * then reads back the sheets and cells. DoublingLayout puts a literal and a bold formula on the
 * report grid. The formula's {0} placeholder names an id from ReferenceCache. The test checks that
 * the placeholder became the A1 address of the referenced cell, and that tags mark both the report
 * and the options sheet.
 */
using GartaDex;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Models;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.ExcelPart
{
    public class ReportWriterTests
    {
        /// <summary>
        /// A report with an options sheet: 12 in B2 and, in C2, a bold formula on B2.
        /// </summary>
        private class DoublingLayout : ReportLayout
        {
            public override bool HasOptions() => true;

            protected override void PerformLayout()
            {
                base.PerformLayout();
                // The id returned here goes into the formula element's reference list below, where
                // it fills the {0} placeholder.
                int id = ReferenceCache.Add(new Reference(new Location(ReportGridIndex, 1, 1)));
                LayoutElements.Add(new LayoutElementInfo("12", new Location(ReportGridIndex, 1, 1)));
                // Location (2, 1) lands in C2 and (1, 1) in B2, so grid coordinates count from
                // zero: X 2 becomes column C and Y 1 becomes row 2. The placeholder therefore
                // resolves to B2, giving "=B2*2".
                LayoutElements.Add(new LayoutElementInfo("={0}*2", new Location(ReportGridIndex, 2, 1), new[] { id }) { Format = new FormatInfo { Bold = true } });
            }
        }

        [Fact]
        public void A_layout_is_written_to_the_options_and_report_sheets_with_its_references_resolved()
        {
            var workbook = new ExcelApplication(new Excel.ApplicationClass()).AddWorkbook();

            new ReportWriter(new ExcelWriter(workbook)).Write(new DoublingLayout());

            Assert.Equal("Options", workbook.Worksheets[1].Name);
            var report = (JetWorksheet)workbook.Worksheets[2];
            Assert.Equal("Report", report.Name);
            Assert.Equal("=B2*2", report.Cell(2, 3).FormulaString);
            Assert.True(report.Cell(2, 3).Bold);
            Assert.Equal(12.0, report.Cell(2, 2).Value);
            // The "Values" tag sits in A1 of the report sheet, and the "HideSheet" tag in A1 of
            // the options sheet.
            Assert.True(report.Cell(1, 1).ContainsTag("Values"));
            Assert.True(((JetWorksheet)workbook.Worksheets[1]).Cell(1, 1).ContainsTag("HideSheet"));
        }
    }
}
