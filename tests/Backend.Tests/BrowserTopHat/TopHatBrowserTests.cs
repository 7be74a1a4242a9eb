/*
 * Drives the TopHat browser view model against the PostgreSQL table created by
 * OdbcDataSourceTests. The test registers an ADO source as the default in JetDataSourceSettings
 * and picks it in the view model. It then chooses the table, waits for its fields to load in the
 * background, and checks which field drops the First action allows.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Backend.Tests.TelrirexData;
using Telrirex.Browser.TopHat.ViewModels;
using Telrirex.Data.Shared.Ado;
using Telrirex.Framework;
using Xunit;

namespace Backend.Tests.BrowserTopHat
{
    /// <summary>
    /// Runs against the PostgreSQL table of the ODBC data source tests (Telrirex.Data).
    /// The add-in host tests reload the same data source settings, so they do not run alongside.
    /// </summary>
    [Collection("ActivationTokenManager")]
    public class TopHatBrowserTests : IDisposable
    {
        /// <summary>
        /// This fixture supplies the table name and the ODBC connection string; it is disposed
        /// along with this class.
        /// </summary>
        private readonly OdbcDataSourceTests mySource = new OdbcDataSourceTests();

        public void Dispose()
        {
            // Open sources the view model left behind are closed first, then the table fixture is
            // disposed.
            DataSourceManager.Instance.CloseAll();
            mySource.Dispose();
        }

        [Fact]
        public async Task Browser_lists_the_tables_then_the_fields_of_the_chosen_table_and_a_values_drop_takes_one_field()
        {
            var info = new AdoDataSourceInfo("Browse " + mySource.myTable);
            // The ODBC string goes into the Extended Properties of an MSDASQL string, so the ADO
            // source reaches PostgreSQL through the OLE DB provider for ODBC.
            info.AdoConnectionString.Value = "Provider=MSDASQL;Extended Properties=\"" + mySource.myOdbc + "\"";
            JetDataSourceSettings.DataSources.Add(info);
            JetDataSourceSettings.DataSources.SetDefault(info.Name);

            var viewModel = new BrowserViewModel();
            viewModel.CurrentDataSource = viewModel.DataSources.Single(dataSource => dataSource.Name == info.Name);
            Assert.False(viewModel.IsDataSourceConnectionError);

            viewModel.CurrentTable = viewModel.Tables.Single(table => table.Name == mySource.myTable);
            var watch = Stopwatch.StartNew();
            // Fields load in the background. The loop polls every 20 ms for up to 30 seconds, then
            // the assertions run whether loading finished or not.
            while (viewModel.IsLoadingFields && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                await Task.Delay(20);
            }

            var fields = viewModel.CurrentTable.Fields.Cast<FieldViewModel>().ToList();
            // The field names come back in alphabetical order.
            Assert.Equal(new[] { "descr", "kind", "no", "qty" }, fields.Select(field => field.Name));

            viewModel.CurrentAction = viewModel.Actions.Single(action => action.Action == ActionTypes.First);
            // With the First action chosen, a drop of two fields is refused and a drop of one is
            // allowed.
            Assert.False(viewModel.FieldDragDropAllowed(fields.Take(2)));
            Assert.True(viewModel.FieldDragDropAllowed(fields.Take(1)));
        }
    }
}
