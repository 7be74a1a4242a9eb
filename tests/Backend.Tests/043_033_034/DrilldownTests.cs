using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Data.Sqlite;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Drilldown;
using Telrirex.Drilldown.ViewModels;
using Xunit;

namespace Backend.Tests.Drilldown
{
    public class DrilldownTests : IDisposable
    {
        private readonly string myPath = Path.Combine(Path.GetTempPath(), "telrirex-drilldown-" + Guid.NewGuid().ToString("N") + ".db");

        public DrilldownTests()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText =
                    "CREATE TABLE Customer (No TEXT PRIMARY KEY, Name TEXT, City TEXT, Balance NUMERIC);" +
                    "INSERT INTO Customer VALUES ('C1', 'Ann', 'Paris', 10), ('C2', 'Bob', 'Oslo', 20), ('C3', 'Cid', 'Paris', 30);";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(myPath);
        }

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
            var info = new AdoDataSourceInfo("Local");
            info.AdoConnectionString.Value = "Data Source=" + myPath;
            using (var dataSource = new SqliteDataSource(info, string.Empty))
            {
                dataSource.Open();
                var sum = new QueryInfo(QueryTypes.Sum, "Customer", "Balance");
                sum.StringFilters.Add("City", "Paris");

                // As the drilldown manager does: convert the cell's query, ask the source for its query text.
                var query = QueryInfoToDrilldownConverter.Convert(sum, dataSource);
                query.ResultType = ResultTypes.QueryString;
                var queryString = (string)dataSource.ExecuteQuery(query);

                using (var window = new DrilldownWindowViewModel(query, dataSource, null, new[] { new AdoQueryStringInfo(queryString, "Customer") }))
                {
                    var tab = window.SelectedTab;
                    tab.GetExportData();
                    WaitForLoad(tab);
                    var data = tab.GetExportData();

                    Assert.Null(tab.ErrorMessage);
                    Assert.Equal(2, tab.RecordCount);
                    Assert.Equal(3, data.GetLength(0));
                    var noColumn = Array.IndexOf(new[] { data[0, 0], data[0, 1], data[0, 2], data[0, 3] }, "No");
                    Assert.Equal(new object[] { "C1", "C3" }, new[] { data[1, noColumn], data[2, noColumn] });
                }
            }
        }
    }
}
