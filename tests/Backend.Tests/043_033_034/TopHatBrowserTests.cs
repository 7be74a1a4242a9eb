using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Telrirex.Browser.TopHat.ViewModels;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared.Ado;
using Telrirex.Framework;
using Xunit;

namespace Backend.Tests.BrowserTopHat
{
    public class TopHatBrowserTests : IDisposable
    {
        private readonly string myPath = Path.Combine(Path.GetTempPath(), "telrirex-tophat-" + Guid.NewGuid().ToString("N") + ".db");

        public TopHatBrowserTests()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText =
                    "CREATE TABLE Customer (No TEXT PRIMARY KEY, Name TEXT, City TEXT, Balance NUMERIC);" +
                    "CREATE TABLE Item (No TEXT PRIMARY KEY, Description TEXT);";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(myPath);
        }

        [Fact]
        public async Task Browser_lists_the_tables_then_the_fields_of_the_chosen_table_and_a_values_drop_takes_one_field()
        {
            var info = new AdoDataSourceInfo("TopHat");
            info.AdoConnectionString.Value = "Data Source=" + myPath;
            using (var dataSource = new SqliteDataSource(info, string.Empty))
            {
                dataSource.Open();
                var viewModel = new BrowserViewModel();
                viewModel.LoadTables(dataSource, null);
                Assert.Equal(new[] { "Customer", "Item" }, viewModel.Tables.Select(table => table.Name));

                viewModel.CurrentTable = viewModel.Tables[0];
                var watch = Stopwatch.StartNew();
                while (viewModel.IsLoadingFields && watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    await Task.Delay(20);
                }

                var fields = viewModel.CurrentTable.Fields.Cast<FieldViewModel>().ToList();
                Assert.Equal(new[] { "Balance", "City", "Name", "No" }, fields.Select(field => field.Name));

                viewModel.CurrentAction = viewModel.Actions.Single(action => action.Action == ActionTypes.First);
                Assert.False(viewModel.FieldDragDropAllowed(fields.Take(2)));
                Assert.True(viewModel.FieldDragDropAllowed(fields.Take(1)));
            }
        }
    }
}
