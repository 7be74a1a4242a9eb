using ExcelDna.Integration;
using Telrirex;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Functions;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.AddIn
{
    /// <summary>
    /// The worksheet functions as Excel calculates them, one cell at a time. A data source query
    /// goes through DataSourceManager, whose progress reports need WPF (Telrirex.Framework's ProgressManager),
    /// which Mono lacks; this cell needs no query.
    /// </summary>
    [Collection("ExcelContext")]
    public class WorksheetFunctionTests
    {
        public WorksheetFunctionTests()
        {
            ExcelContext.Init(new Excel.ApplicationClass());
            ExcelContext.Instance.Application.AddWorkbook();
            JetFunctionEvaluator.Init();
            FunctionCache.Purge();
        }

        [Fact]
        public void A_cell_shows_what_the_batch_run_fetched_for_its_function_without_a_query()
        {
            // The batch (Telrirex.BatchExecution) executes the queries of many cells at once and caches each result.
            var function = JetFunctionFactory.CreateFunction(JetFunctionNames.NL, new object[] { "Sum", "Customer", "Balance", "City", "Paris" });
            FunctionCacheWrapper.Instance.CacheResultWrapper(function, 40d, ExcelContext.Instance.InDesignMode);

            Assert.Equal(40d, ExcelDnaFunctions.NL("Sum", "Customer", "Balance", "City", "Paris"));
            // A function no batch fetched needs the data source, and there is none.
            Assert.Equal(ExcelError.ExcelErrorValue, ExcelDnaFunctions.NL("Sum", "Customer", "Balance", "City", "Oslo"));
        }
    }
}
