/*
 * The tests drive Excel through interop with the process-wide ExcelContext. A helper starts an
 * Excel application, takes the current thread as Excel's main thread, and builds a sheet with one
 * tagged option row. The tests then check the options window model in editor and user modes, and
 * the assistant's dispatch of a grouped-report call. They also check moving options to their own
 * sheet, and where the table report builder puts its company reference.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GartaDex.Resources;
using Newtonsoft.Json.Linq;
using Telrirex.AI;
using Telrirex.AI.Builders;
using Telrirex.AI.Shared.Models;
using Telrirex.AI.Utils;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Jfx.ViewModels;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.ReportOptions
{
    // The tests share the process-wide ExcelContext: they run one after another, as the other
    // ExcelContext tests do.
    [Collection("ExcelContext")]
    public class ReportOptionsAndAiTests
    {
        /// <summary>
        /// A report whose sheet holds one option, Company = CRONUS, in the tagged Title and Value columns.
        /// </summary>
        private static JetWorksheet NewReportWithOption()
        {
            // Each call starts a new Excel application and makes it the shared context's
            // application, so each test begins with a fresh workbook.
            ExcelContext.Init(new Excel.ApplicationClass());
            // xunit runs each test on its own thread: this one is Excel's main thread now.
            ExcelThreadUtility.SetMainThread();
            // The rest of the helper writes into the active sheet of the workbook just added.
            var sheet = ExcelContext.Instance.Application.AddWorkbook().ActiveWorksheet;
            // The Title and Value tags on B1 and C1 mark the option table's columns, and the
            // Option tag on A2 marks row 2 as an option.
            sheet.Cell(1, 2).AddTag(TagResources.Title);
            sheet.Cell(1, 3).AddTag(TagResources.Value);
            sheet.Cell(2, 1).AddTag(TagResources.Option);
            sheet.Cell(2, 2).Value = "Company";
            sheet.Cell(2, 3).Value = "CRONUS";
            return sheet;
        }

        [Fact]
        public void Editor_reads_the_options_writes_edits_to_the_cells_and_adds_new_rows()
        {
            var sheet = NewReportWithOption();

            // The model is disposed by using once the test's checks are done.
            using (var model = new ReportOptionsWindowViewModel(ReportOptionMode.Editor))
            {
                var option = model.ReportOptions.Single();
                Assert.Equal("Company", option.Title);
                Assert.Equal("CRONUS", option.Value);

                // In editor mode the new value is written straight to C2.
                option.Value = "Other";
                // GetNewReportOption adds row 3 with the Option tag in A3, and setting Title on it
                // writes B3.
                var added = model.GetNewReportOption();
                added.Title = "Year";

                Assert.Equal("Other", sheet.Cell(2, 3).ValueString);
                Assert.True(option.HasChanged);
                Assert.True(sheet.Cell(3, 1).ContainsTag(TagResources.Option));
                Assert.Equal("Year", sheet.Cell(3, 2).ValueString);
            }
        }

        [Fact]
        public void Report_run_refuses_ok_while_a_value_is_invalid_and_cancel_puts_the_old_value_back()
        {
            var sheet = NewReportWithOption();

            using (var model = new ReportOptionsWindowViewModel(ReportOptionMode.User))
            {
                var option = model.ReportOptions.Single();
                // The extra closing parenthesis makes this formula invalid, so it never reaches
                // C2.
                option.Value = "=SUM(1))";

                Assert.True(option.HasErrors);
                Assert.Equal("CRONUS", sheet.Cell(2, 3).ValueString);
                // Passing true to HandleClosingRunMode returns false, so the window does not close
                // while a value has errors.
                Assert.False(model.HandleClosingRunMode(true));

                option.Value = "Other";
                Assert.False(option.HasErrors);
                // Passing false returns true, and C2 still holds CRONUS even though "Other" was
                // valid.
                Assert.True(model.HandleClosingRunMode(false));
                Assert.Equal("CRONUS", sheet.Cell(2, 3).ValueString);
            }
        }

        [Fact]
        public void Assistant_call_of_a_grouped_report_reaches_the_builder_with_its_arguments()
        {
            JArray groups = null;
            string title = null;
            bool moveOptions = false;
            int limit = 0;
            // The lambda replaces the static delegate and keeps the values it receives. It takes
            // groups fourth, title eighth, the move flag tenth and limit last.
            AiAssistManager.CreateGroupedReport = (tables, joins, filters, g, options, columns, formats, t, perCompany, move, l) =>
            {
                groups = g;
                title = t;
                moveOptions = move;
                limit = l;
            };

            // The call is JSON naming the function, with arguments given by name. These four
            // arrive at their places in the delegate call.
            AiAssistManager.FunctionHandler(@"{ ""name"": ""CreateGroupedReport"", ""arguments"": [
                { ""name"": ""groups"", ""value"": [ { ""field"": ""Customer No."" } ] },
                { ""name"": ""title"", ""value"": ""Sales by customer"" },
                { ""name"": ""moveReportOptions"", ""value"": true },
                { ""name"": ""limit"", ""value"": 50 } ] }");

            // groups reaches the builder as a JArray, and each element keeps its JSON fields.
            Assert.Equal("Customer No.", (string)groups.Single()["field"]);
            Assert.Equal("Sales by customer", title);
            Assert.True(moveOptions);
            Assert.Equal(50, limit);
        }

        [Fact]
        public void Moving_the_report_options_puts_them_on_an_options_sheet_the_report_refers_to()
        {
            var sheet = NewReportWithOption();

            // The move works on the report in ExcelContext and adds a sheet named by
            // ReportOptionsCaption.
            WorksheetUtils.MoveReportOptionsToNewSheet();

            var options = (JetWorksheet)ExcelContext.Instance.Report.Worksheets[StringResources.ReportOptionsCaption];
            Assert.Equal("Company", options.Cell(2, 2).ValueString);
            Assert.Equal("CRONUS", options.Cell(2, 3).ValueString);
            // The value cell on the report sheet becomes a formula that reads C2 on the options
            // sheet, with the sheet name in quotes.
            Assert.Equal($"='{options.Name}'!C2", sheet.Cell(2, 3).FormulaString);
        }

        [Fact]
        public void Table_report_per_company_keeps_the_company_cell_out_of_the_result_row()
        {
            ExcelContext.Init(new Excel.ApplicationClass());
            ExcelThreadUtility.SetMainThread();
            var sheet = ExcelContext.Instance.Application.AddWorkbook().ActiveWorksheet;
            // A table spec for Customer with the fields No. and Name, with no joins and no
            // filters. The last callback sets canceled to false.
            var builder = new TableReportBuilder(new[] { new TableSpec(JObject.Parse(@"{ ""tableName"": ""Customer"", ""fields"": [ ""No."", ""Name"" ] }")) },
                new JoinSpec[0], new FilterSpec[0], true, false, 0, () => { },
                (bool purge, bool restore, bool publish, bool deleteHidden, bool scheduled, out bool canceled) => canceled = false);

            // Headers and fields are written first, and then the main formula.
            builder.WriteHeadersAndFields(sheet);
            builder.WriteMainFormula(sheet);

            // No filters or links: headers on row 6, fields on row 7, the table formula in D8 and its results from E8 on.
            var company = Regex.Match(sheet.Cell(8, 4).FormulaString, @"""Company="",R(\d+)C(\d+)");
            // E8, the first result cell, has no formula, so the company reference is kept out of
            // the result row.
            Assert.Equal("", sheet.Cell(8, 5).FormulaString);
            // The referenced row lies above row 8, where the result row starts.
            Assert.True(int.Parse(company.Groups[1].Value) < 8);
            Assert.Equal("=NL(\"Sheets\",\"Company\",\"Name\")",
                sheet.Cell(int.Parse(company.Groups[1].Value), int.Parse(company.Groups[2].Value)).FormulaString);
        }
    }
}
