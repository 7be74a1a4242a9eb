/*
 * Runs the Word export's view models against a new Excel workbook. Each test first opens a report
 * through the static Excel context, then checks either the charts page or an export with nothing
 * chosen. Tests in one xUnit collection run one at a time, so these never share that static
 * context with a parallel test.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.WordExport;
using Telrirex.WordExport.ViewModels;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.WordExport
{
    /// <summary>
    /// The export itself copies through the WPF clipboard and the configure window's ranges page
    /// shows a WPF message box, neither of which Mono has; these tests take the pages and paths
    /// that stay clear of them.
    /// </summary>
    [Collection("ExcelContext")]
    public class WordExportTests
    {
        /// <summary>
        /// Each call creates a new Excel application and workbook, so no test sees the charts or
        /// saved settings of an earlier one.
        /// </summary>
        private static JetWorksheet NewReport()
        {
            ExcelContext.Init(new Excel.ApplicationClass());
            ExcelThreadUtility.SetMainThread();
            var sheet = ExcelContext.Instance.Application.AddWorkbook().ActiveWorksheet;
            // The report name is cached only after AddWorkbook, once a workbook is open to read it
            // from.
            ExcelContext.Instance.CacheReportName();
            return sheet;
        }

        [Fact]
        public void Charts_page_lists_the_workbook_charts_with_the_selection_saved_in_the_report()
        {
            // Excel names chart objects Chart 1 and Chart 2 in the order they are added, so the
            // saved entry below matches the second chart only.
            var sheet = NewReport();
            ((Excel.ChartObjects)sheet.Worksheet.ChartObjects()).Add(10, 10, 300, 200);
            ((Excel.ChartObjects)sheet.Worksheet.ChartObjects()).Add(10, 300, 300, 200);
            // Saved is set to true so the settings are stored as saved export choices, with the
            // second chart marked as selected.
            var saved = new DataExportSettings { Saved = true };
            saved.Charts.Add("Chart 2", Tuple.Create("Chart 2", true));
            ExcelContext.Instance.Report.SaveWordExportSettings(saved);

            // The page gets its settings back from the report, so the test covers the round trip
            // through SaveWordExportSettings and GetWordExportSettings.
            var page = new ChartsViewModel(ExcelContext.Instance.Report.GetWordExportSettings());

            // The first chart has no saved entry and comes out unselected; the second was saved
            // with true.
            Assert.Equal(new[] { false, true }, page.Charts.Select(c => c.IsSelected));
            // The second chart was added 300 wide.
            Assert.Equal(300, page.Charts[1].Width);
            Assert.Null(page.ErrorText);
        }

        [Fact]
        public async Task Export_with_nothing_chosen_reports_it_and_locks_the_report_again()
        {
            var sheet = NewReport();

            var model = new GeneratedWordDocumentViewModel();
            // The new report has no ranges or charts defined, so Export stops with that message
            // and no file to open.
            await model.Export();

            Assert.Equal(StringResources.NoRangesOrChartsDefinedInTemplateMessage, model.Status);
            Assert.True(model.IsUncaughtError);
            Assert.False(model.IsOpenFileVisible);
            // Even after the failed export the worksheet ends up protected.
            Assert.True(sheet.IsProtected);
        }
    }
}
