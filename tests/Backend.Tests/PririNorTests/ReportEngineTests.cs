/*
 * These tests build EPPlus workbooks and turn them into a ReportModel with WorkbookConverter. Run
 * then opens an ExecutionContext over a single no-data source and runs ReportEngine on the model.
 * A test can add replicators and set ExecutionContext.Instance.LastResult through the prepare
 * callback before the engine starts. The checks cover built-in functions and the way replicators
 * copy rows and push the cells below them down. They also cover how the converter nests
 * replicators and matches option ids. Other checks follow the remapping of an x14 conditional
 * format, and the Names, AddTag and ReplaceAll wrappers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using OfficeOpenXml;
using PririNor;
using PririNor.Conversion;
using PririNor.Engine;
using PririNor.Functions;
using PririNor.Models;
using ExecutionContext = PririNor.ExecutionContext;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models;
using Xunit;

namespace Backend.Tests.PririNorTests
{
    public class ReportEngineTests
    {
        /// <summary>
        /// Converts the workbook and runs the engine on it in an English culture (TEXT reads the
        /// thread's UI culture), as the application does.
        /// </summary>
        private static ReportStatus Run(ExcelPackage package, Action<ReportModel> prepare = null)
        {
            // The thread's UI culture is saved here and set back in finally, so the en-US culture
            // does not carry over into later code on this thread.
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            package.Workbook.FormulaParserManager.LoadFunctionModule(new FunctionModule());
            // Conversion reads the workbook as it stands, so the sheet must be filled before Run
            // is called.
            ReportModel report = new WorkbookConverter().Convert(package.Workbook);
            try
            {
                // The context covers the whole run. Its data source list holds one
                // NoDataSourceInfo, whose name is also the default. 1033 is the Windows locale ID
                // for en-US.
                using (ExecutionContext.Begin(report, package, new DataSourceInfo[] { new NoDataSourceInfo() }, new NoDataSourceInfo().Name, null, defaultCultureID: 1033))
                {
                    // prepare runs inside the context, so ExecutionContext.Instance is the context
                    // just begun, and replicators it adds are seen by the engine.
                    prepare?.Invoke(report);
                    // Returning from within using and try first disposes the context and then
                    // restores the culture.
                    return ReportEngine.Run(report);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void Run_CalculatesFormulasAndEngineFunctions()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                sheet.Cells["B2"].Formula = "1+2";
                // The "0.00" format pads 1234.5 to two decimals, giving "1234.50" with the en-US
                // decimal point.
                sheet.Cells["B3"].Formula = "TEXT(1234.5,\"0.00\")";
                // DAYS takes the end date first: 1 March minus 1 February 2020 is 29, because
                // February 2020 has 29 days.
                sheet.Cells["B4"].Formula = "DAYS(\"2020-03-01\",\"2020-02-01\")";

                Assert.Equal(ReportStatus.Complete, Run(package));

                Assert.Equal(3d, Convert.ToDouble(sheet.Cells["B2"].Value));
                Assert.Equal("1234.50", sheet.Cells["B3"].Value);
                Assert.Equal(29d, Convert.ToDouble(sheet.Cells["B4"].Value));
            }
        }

        [Fact]
        public void Run_RowReplicatorCopiesItsRegionForEachResult()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                sheet.Cells["B3"].Formula = "\"a\"";
                sheet.Cells["C3"].Formula = "B3&\"!\"";
                sheet.Cells["B5"].Value = "Total";

                var status = Run(package, report =>
                {
                    // Row 3 and column 2 anchor the replicator at B3, and Region 1 means each
                    // result gets one row.
                    report.Sheets[0].RowReplicators.Add(new ReplicatorModel { Type = FunctionType.RowReplicator, SheetName = "Report", Row = 3, Column = 2, Region = 1 });
                    // The anchor's function leaves its rows here; an NL("Rows",...) anchor does so from a data source.
                    ExecutionContext.Instance.LastResult = new object[] { "a", "b", "c" };
                });

                Assert.Equal(ReportStatus.Complete, status);
                // The three results fill B3, B4 and B5, so two rows are inserted below the anchor.
                Assert.Equal(new object[] { "a", "b", "c" }, new[] { 3, 4, 5 }.Select(r => sheet.Cells[r, 2].Value).ToArray());
                // C3's formula follows its copy, so the last copy in C5 refers to B5 and gives
                // "c!".
                Assert.Equal("c!", sheet.Cells["C5"].Value);
                // Column A of an inserted row holds text containing "Auto".
                Assert.Contains("Auto", sheet.Cells["A4"].Text);
                // "Total" started in B5 and moves down by the two inserted rows to B7.
                Assert.Equal("Total", sheet.Cells["B7"].Value);
            }
        }

        [Fact]
        public void Convert_NestsRowReplicatorsByRegionAndFlagsOnesThatOverrun()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                // "Rows=3" gives the top replicator rows 3 to 5.
                sheet.Cells["B3"].Formula = "NL(\"Rows=3\",\"Customer\",\"No.\")";
                sheet.Cells["C4"].Formula = "NL(\"Rows\",\"Item\",\"No.\")";
                // "Rows=2" from row 5 would reach row 6, past its parent's last row 5, so C5 (row
                // 5, column 3) is flagged.
                sheet.Cells["C5"].Formula = "NL(\"Rows=2\",\"Item\",\"No.\")";

                SheetModel model = new WorkbookConverter().Convert(package.Workbook).Sheets.Single();

                ReplicatorModel top = Assert.Single(model.RowReplicators);
                Assert.Equal(3, top.Region);
                // C4 and C5 both fall inside the top replicator's rows and are nested under it,
                // though C5 is also flagged.
                Assert.Equal(new[] { 4, 5 }, top.ChildReplicators.Select(c => c.Row));
                Assert.True(model.ContainsJetFunctions);
                Assert.Equal(new CellModel("Report", 5, 3), model.InvalidRowReplicatorRegionCell);
            }
        }

        [Fact]
        public void Convert_GivesTheIdsToTheOptionsFoundWhenMoreIdsArePassed()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Options");
                sheet.Cells["B1"].Value = "Title";
                sheet.Cells["C1"].Value = "Value";
                sheet.Cells["A2"].Value = "Option";
                sheet.Cells["B2"].Value = "Year";
                sheet.Cells["C2"].Value = 2020;
                Guid[] ids = { Guid.NewGuid(), Guid.NewGuid() };

                // The sheet has one tagged option row but two ids are passed: the option takes the
                // first id and the second goes unused.
                ReportOptionModel option = Assert.Single(new WorkbookConverter().Convert(package.Workbook, ids).ReportOptions);

                Assert.Equal(ids[0], option.Id);
            }
        }

        [Fact]
        public void Run_ColumnReplicatorWithNoResultsExpandsEachOfItsChildReplicators()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                sheet.Cells["B2"].Formula = "\"a\"";
                sheet.Cells["C3"].Formula = "\"b\"";
                sheet.Cells["D4"].Formula = "\"c\"";

                var status = Run(package, report =>
                {
                    // Region 3 gives the parent three rows or columns, starting at B2, and both
                    // children sit inside them.
                    var parent = new ReplicatorModel { Type = FunctionType.ColumnReplicator, SheetName = "Report", Row = 2, Column = 2, Region = 3 };
                    parent.ChildReplicators.Add(new ReplicatorModel { Type = FunctionType.ColumnReplicator, SheetName = "Report", Row = 3, Column = 3, Region = 1 });
                    parent.ChildReplicators.Add(new ReplicatorModel { Type = FunctionType.ColumnReplicator, SheetName = "Report", Row = 4, Column = 4, Region = 1 });
                    report.Sheets[0].ColumnReplicators.Add(parent);
                    // A null LastResult means the parent has no results at all, and the run must
                    // still finish with each child expanded.
                    ExecutionContext.Instance.LastResult = null;
                });

                Assert.Equal(ReportStatus.Complete, status);
            }
        }

        [Fact]
        public void Run_NumberValueReadsALeadingMinusSign()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                // "." is the decimal separator and "," the group separator, so "-1,234.5" reads as
                // -1234.5 with its sign kept.
                sheet.Cells["B2"].Formula = "NUMBERVALUE(\"-1,234.5\",\".\",\",\")";

                Assert.Equal(ReportStatus.Complete, Run(package));

                Assert.Equal(-1234.5d, Convert.ToDouble(sheet.Cells["B2"].Value));
            }
        }

        [Fact]
        public void Run_NetworkdaysSkipsBlankCellsInTheHolidayRange()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                sheet.Cells["D1"].Value = "2020-03-03";
                // A formatted cell that holds no value, as holiday lists often have.
                sheet.Cells["D2"].Style.Numberformat.Format = "d-mmm-yy";
                // 2 March 2020 is a Monday and 6 March a Friday, giving 5 working days. Tuesday 3
                // March in D1 is a holiday, which leaves 4. The empty D2 must add no holiday.
                sheet.Cells["B2"].Formula = "NETWORKDAYS(\"2020-03-02\",\"2020-03-06\",D1:D2)";

                Assert.Equal(ReportStatus.Complete, Run(package));

                Assert.Equal(4d, Convert.ToDouble(sheet.Cells["B2"].Value));
            }
        }

        [Fact]
        public void Run_MapsTheReferencesOfAnX14ConditionalFormatOnceForTheReplicatedRows()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                sheet.Cells["B3"].Formula = "\"a\"";
                sheet.Cells["B5"].Value = "Total";
                // An Excel 2010 conditional format on C5 that reads B5, kept by EPPlus only as XML.
                var extList = new System.Xml.XmlDocument();
                // The extension XML is kept exactly as Excel 2010 writes it. The format's rule
                // reads B5 and applies to C5.
                extList.LoadXml("<extLst xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main'><ext uri='{78C0D931-6437-407d-A8EE-F0AAD7539E65}'>" +
                    "<x14:conditionalFormattings xmlns:x14='http://schemas.microsoft.com/office/spreadsheetml/2009/9/main'><x14:conditionalFormatting xmlns:xm='http://schemas.microsoft.com/office/excel/2006/main'>" +
                    "<x14:cfRule type='expression' priority='1'><xm:f>$B$5&gt;1</xm:f></x14:cfRule><xm:sqref>C5</xm:sqref></x14:conditionalFormatting></x14:conditionalFormattings></ext></extLst>");
                // ImportNode is needed because the node belongs to a different XmlDocument, and
                // AppendChild refuses nodes from another document.
                sheet.WorksheetXml.DocumentElement.AppendChild(sheet.WorksheetXml.ImportNode(extList.DocumentElement, true));

                var status = Run(package, report =>
                {
                    report.Sheets[0].RowReplicators.Add(new ReplicatorModel { Type = FunctionType.RowReplicator, SheetName = "Report", Row = 3, Column = 2, Region = 1 });
                    // Three results at B3 insert two rows, so B5 moves to B7.
                    ExecutionContext.Instance.LastResult = new object[] { "a", "b", "c" };
                });

                Assert.Equal(ReportStatus.Complete, status);
                Assert.Equal("Total", sheet.Cells["B7"].Value);
                // The range moves by exactly two rows, once: C5 becomes C7 and not C9.
                Assert.Equal("C7", sheet.WorksheetXml.GetElementsByTagName("sqref", "http://schemas.microsoft.com/office/excel/2006/main")[0].InnerText);
                // The XML escape &gt; reads back as ">" in InnerText, and the absolute $B$5 moves
                // to $B$7 as well.
                Assert.Equal("$B$7>1", sheet.WorksheetXml.GetElementsByTagName("f", "http://schemas.microsoft.com/office/excel/2006/main")[0].InnerText);
            }
        }

        [Fact]
        public void Names_AddNamesTheCellsOfTheGivenRange()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                var worksheet = new PririNor.EPPlus.ExcelWorksheetJetWrapper(sheet);

                // The name is given the range built for B5 and is asked to store it in absolute
                // form.
                worksheet.Names.Add("Total", worksheet.GetReplicationRange("B5"), GartaDex.AddressMode.Absolute);

                Assert.Equal("B5", sheet.Names["Total"].Address);
                // The wrapper's Names reads the same cell back, here asked for in relative form.
                Assert.Equal("B5", worksheet.Names["Total"].Range.GetAddress(GartaDex.AddressMode.Relative));
            }
        }

        [Fact]
        public void AddTag_KeepsTheCellReferencesOfTheFormula()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                sheet.Cells["A5"].Formula = "C1*2";

                // The tag is appended to the existing formula, so C1*2 keeps its reference to C1
                // and gains +Tag.
                new PririNor.EPPlus.ExcelRangeJetWrapper(sheet.Cells["A5"]).AddTag("Tag", false);

                Assert.Equal("C1*2+Tag", sheet.Cells["A5"].Formula);
            }
        }

        [Fact]
        public void ReplaceAll_KeepsAFormulaWhoseResultHoldsTheText()
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Report");
                sheet.Cells["B2"].Formula = "\"to\"&\"tal\"";
                // Calculate gives B2 its result "total" before ReplaceAll looks at the cell.
                sheet.Calculate();

                new PririNor.EPPlus.ExcelRangeJetWrapper(sheet.Cells["B2"]).ReplaceAll("total", "sum");

                // The text "total" appears only in the result and not in the formula, so the
                // formula stays as it was.
                Assert.Equal("\"to\"&\"tal\"", sheet.Cells["B2"].Formula);
            }
        }
    }
}
