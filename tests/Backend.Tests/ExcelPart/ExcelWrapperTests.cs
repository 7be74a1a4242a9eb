/*
 * Drives the Excel wrapper types against a live Excel instance through COM interop. Each test
 * starts its own Excel application, adds a workbook and works on its active sheet. The tests cover
 * bulk formula writes, the text fallback for dates before 1900, column replication, ranges of
 * several areas, workbook and sheet names, and a save cancelled through the event wrapper.
 */
using System;
using GartaDex;
using Telrirex.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.ExcelPart
{
    public class ExcelWrapperTests
    {
        /// <summary>
        /// Creates a new Excel application and returns the active sheet of a new workbook; callers
        /// throw away the out parameter.
        /// </summary>
        private static JetWorksheet NewSheet(out ExcelApplication application)
        {
            application = new ExcelApplication(new Excel.ApplicationClass());
            return application.AddWorkbook().ActiveWorksheet;
        }

        [Fact]
        public void Formula_list_lands_in_the_cells_of_the_range()
        {
            var sheet = NewSheet(out _);
            // A 2×2 block for B2:C3; text that starts with an apostrophe is taken as text, not as
            // a formula.
            object[,] formulas = { { "Total", "=SUM(A2:A3)" }, { 12.5, "'=text" } };

            // Cell takes row, then column, so Cell(2, 3) is C2 and Cell(3, 2) is B3.
            Assert.True(sheet.GetRange("B2:C3").TrySetFormulaList(formulas, false, true));

            Assert.Equal("=SUM(A2:A3)", sheet.Cell(2, 3).FormulaString);
            Assert.Equal(12.5, sheet.Cell(3, 2).Value);
            // "'=text" in C3 reads back as "=text": the apostrophe made Excel store it as text and
            // is not part of the value.
            Assert.Equal("=text", sheet.Cell(3, 3).ValueString);
            // GetAddress returns the absolute form of the address.
            Assert.Equal("$B$2:$C$3", sheet.GetRange("B2:C3").GetAddress());
        }

        [Fact]
        public void Dates_before_1900_are_written_as_text_after_the_bulk_write_fails()
        {
            var sheet = NewSheet(out _);
            var date = new DateTime(1850, 3, 1);
            // Excel has no date serials before 1900, so the bulk write cannot take this date. The
            // date is written as the text DateUtility makes, and the number beside it is still
            // written.
            object[,] formulas = { { date, 1.0 } };

            Assert.True(sheet.GetRange("A1:B1").TrySetFormulaList(formulas, false, true));

            Assert.Equal(DateUtility.DateToString(date, null), sheet.Cell(1, 1).Value);
            Assert.Equal(1.0, sheet.Cell(1, 2).Value);
        }

        [Fact]
        public void Column_replicator_inserts_a_column_per_further_value_and_shifts_what_was_right()
        {
            var sheet = NewSheet(out _);
            sheet.Cell(2, 2).Formula = "=\"template\"";
            sheet.Cell(2, 3).Formula = "after";

            // Three values: x is not written and B2 keeps its template formula. y and 10 each get
            // a newly inserted column to its right, so "after" moves from C2 to E2.
            new ColumnReplicator(sheet.Cell(2, 2), false).Expand(new object[] { "x", "y", "10" });

            Assert.Equal("=\"template\"", sheet.Cell(2, 2).FormulaString);
            Assert.Equal("y", sheet.Cell(2, 3).Value);
            Assert.Equal("10", sheet.Cell(2, 4).Value);
            Assert.Equal("after", sheet.Cell(2, 5).Value);
            // The row above each inserted column carries an Auto tag.
            Assert.True(sheet.Cell(1, 3).ContainsTag("Auto") && sheet.Cell(1, 4).ContainsTag("Auto"));
        }

        [Fact]
        public void First_cell_of_a_range_of_several_areas_whose_first_area_is_one_cell_is_read()
        {
            var sheet = NewSheet(out _);
            sheet.Cell(1, 1).Value = "Total";
            var range = sheet.GetRange("A1,C3:D4");

            // The range's first area is the single cell A1, and both its value and its local
            // formula are read from that cell.
            Assert.Equal("Total", range.ValueString);
            Assert.Equal("Total", range.FormulaLocalString);
        }

        [Fact]
        public void Workbook_name_is_refused_twice_and_a_sheet_name_is_found_only_with_its_sheet()
        {
            var sheet = NewSheet(out _);
            var names = sheet.Parent.Names;

            // Total is a workbook name with an absolute reference; Local is a sheet name with a
            // relative one.
            names.Add("Total", sheet.GetRange("C3"), AddressMode.Absolute);
            sheet.Names.Add("Local", sheet.GetRange("D4"), AddressMode.Relative);

            Assert.Equal("$C$3", names["Total"].Range.GetAddress());
            // Adding a workbook name that already exists throws.
            Assert.Throws<InvalidOperationException>(() => names.Add("Total", sheet.GetRange("D4"), AddressMode.Absolute));
            // A sheet name is found only when its sheet is given.
            Assert.True(names.Contains("Local", sheet.Name));
            Assert.False(names.Contains("Local"));
        }

        [Fact]
        public void Save_cancelled_by_a_handler_leaves_the_workbook_unsaved()
        {
            var excel = new Excel.ApplicationClass();
            var application = new ExcelApplication(excel);
            // For the using block, the event wrapper raises the application's WorkbookBeforeSave
            // from Excel's own events.
            using (new ExcelApplicationEvents(application, excel))
            {
                var workbook = application.AddWorkbook();
                workbook.ActiveWorksheet.Cell(1, 1).Value = 1;
                // The handler cancels every save, so after the cell change Saved stays false.
                application.WorkbookBeforeSave += (sender, e) => e.Cancel = true;

                workbook.Save();

                Assert.False(workbook.Saved);
            }
        }
    }
}
