/*
 * Checks drilldown on the SQLite Customer table of SqliteDataSourceTests. A filtered Sum query is
 * converted, the source renders the converted query as text, and the window's first tab loads the
 * matching records in the background before the export data is read. A second test converts a Sum
 * on a cube source that is built but never opened, and checks its field list.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Backend.Tests.TelrirexData;
using Telrirex.Data.Shared;
using Telrirex.Data.Cubes;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Drilldown;
using Telrirex.Drilldown.ViewModels;
using Xunit;

namespace Backend.Tests.Drilldown
{
    public class DrilldownTests : IDisposable
    {
        // The SQLite Customer table of the data source tests.
        private readonly SqliteDataSourceTests mySource = new SqliteDataSourceTests();

        /// <summary>
        /// Disposes the SQLite fixture this class owns.
        /// </summary>
        public void Dispose() => mySource.Dispose();

        /// <summary>
        /// Polls LoadingComplete every 20 ms for up to 30 seconds. It returns without failing on a
        /// timeout, so the test's own assertions report the problem.
        /// </summary>
        private static void WaitForLoad(GridDrilldownViewModelBase tab)
        {
            var watch = Stopwatch.StartNew();
            while (!tab.LoadingComplete && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Drilldown_of_a_filtered_sum_shows_the_records_behind_it()
        {
            using (var dataSource = mySource.Open())
            {
                var sum = new QueryInfo(QueryTypes.Sum, "Customer", "Balance");
                sum.StringFilters.Add("City", "Paris");

                // As the drilldown manager does: convert the cell's query, ask the source for its query text.
                var query = QueryInfoToDrilldownConverter.Convert(sum, dataSource);
                query.ResultType = ResultTypes.QueryString;
                var queryString = (string)dataSource.ExecuteQuery(query);

                using (var window = new DrilldownWindowViewModel(query, dataSource, null, new[] { new AdoQueryStringInfo(queryString, "Customer") }))
                {
                    var tab = window.SelectedTab;
                    // The first call starts the load; the second, made once loading has finished,
                    // returns the filled rows.
                    tab.GetExportData();
                    WaitForLoad(tab);
                    var data = tab.GetExportData();

                    Assert.Null(tab.ErrorMessage);
                    Assert.Equal(2, tab.RecordCount);
                    // Row 0 holds the column headers, so two records make three rows.
                    Assert.Equal(3, data.GetLength(0));
                    // Column order is not assumed: the No column is found among the first four
                    // header cells.
                    var noColumn = Array.IndexOf(new[] { data[0, 0], data[0, 1], data[0, 2], data[0, 3] }, "No");
                    // The two Customer records in Paris are C1 and C3, in that order.
                    Assert.Equal(new object[] { "C1", "C3" }, new[] { data[1, noColumn], data[2, noColumn] });
                }
            }
        }

        [Fact]
        public void Drilldown_of_a_cube_query_lists_each_field_once()
        {
            using (var cube = new CubeDataSource(new CubeDataSourceInfo("Cube")))
            {
                // Converting a Sum on Amount lists Amount once in the query's fields.
                var query = QueryInfoToDrilldownConverter.Convert(new QueryInfo(QueryTypes.Sum, "Sales", "Amount"), cube);

                Assert.Equal(new[] { "Amount" }, query.Fields);
            }
        }
    }
}
