/*
 * Runs the report wizard on a new Excel workbook for a Customer report, then checks the cells it
 * writes. The report lists City, Name and Balance, is grouped by City, totalled on Balance, and
 * excludes the name Bob. The customer data comes from the SQLite fixture of the data source tests.
 * The checked cells cover a group list, a detail list nested under each group, a field lookup per
 * detail row, subtotals at two levels and a hidden marker row.
 */
using System;
using Backend.Tests.TelrirexData;
using Telrirex.Excel;
using Telrirex.ReportWizard;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.ReportWizard
{
    public class ReportWizardTests : IDisposable
    {
        // The SQLite Customer table of the data source tests.
        private readonly SqliteDataSourceTests mySource = new SqliteDataSourceTests();

        /// <summary>
        /// xUnit creates the class for each test and disposes it afterwards, which releases the
        /// SQLite source.
        /// </summary>
        public void Dispose() => mySource.Dispose();

        [Fact]
        public void Fields_of_a_table_grouped_and_totalled_become_group_and_detail_lists_with_subtotals()
        {
            using (var dataSource = mySource.Open())
            {
                var fields = dataSource.Schema.Tables["Customer"].Fields;
                var report = new ReportInfo("Customer", new[] { fields["City"], fields["Name"], fields["Balance"] });
                report.AddGroup(fields["City"]);
                report.AddTotal(fields["Balance"]);
                report.AddFilter(new ReportFilter("Name", "<>Bob", false));
                var workbook = new ExcelApplication(new Excel.ApplicationClass()).AddWorkbook();

                new Wizard(workbook).CreateReport(report);

                var sheet = (JetWorksheet)workbook.Worksheets[1];
                // E5 lists the City groups with the name filter applied; Rows=5 comes first in the
                // formula.
                Assert.Equal("=NL(\"Rows=5\",\"Customer\",\"City\",\"Name\",\"<>Bob\")", sheet.Cell(5, 5).FormulaString);
                // F6 lists the rows for the city in E5, with the same filter. Each group's detail
                // therefore follows its group cell.
                Assert.Equal("=NL(\"Rows\",\"Customer\",,\"City\",E5,\"Name\",\"<>Bob\")", sheet.Cell(6, 6).FormulaString);
                Assert.Equal(new object[] { "Name", "Balance" }, new[] { sheet.Cell(5, 7).Value, sheet.Cell(5, 8).Value });
                // The $F anchor keeps the column fixed, so every copied row still reads Balance
                // for the key in its own F cell.
                Assert.Equal("=NF($F6,\"Balance\")", sheet.Cell(6, 8).FormulaString);
                // SUBTOTAL function 9 sums. H5:H7 is one group's block.
                Assert.Equal("=SUBTOTAL(9,H5:H7)", sheet.Cell(8, 8).FormulaString);
                // The wider range H5:H10 also covers the group subtotal in H8. Function 9 skips
                // other SUBTOTAL cells, so that subtotal is not counted twice.
                Assert.Equal("=SUBTOTAL(9,H5:H10)", sheet.Cell(11, 8).FormulaString);
                Assert.True(sheet.Cell(1, 6).ContainsTag("Hide"));
            }
        }
    }
}
