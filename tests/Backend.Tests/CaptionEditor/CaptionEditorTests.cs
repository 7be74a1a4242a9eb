/*
 * Exercises the caption editor view model over a temporary SQLite file that holds the map tables.
 * The constructor creates one language with one table and one field mapping. Connection builds a
 * view model that opens that file. The test edits captions, saves them, then reads them back
 * through a second, fresh view model. Dispose releases pooled connections and then deletes the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Telrirex.CaptionEditor.ViewModels;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared.Ado;
using Xunit;

namespace Backend.Tests.CaptionEditor
{
    public class CaptionEditorTests : IDisposable
    {
        /// <summary>
        /// A new file name for each test instance, so tests never share a database.
        /// </summary>
        private readonly string myPath = Path.Combine(Path.GetTempPath(), "captions-" + Guid.NewGuid().ToString("N") + ".db");

        public CaptionEditorTests()
        {
            using (var connection = new SqliteConnection("Data Source=" + myPath))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Language 1033 maps one table, RM00101, with one field, CUSTNMBR. JETVMAP is
                // created with no rows.
                command.CommandText =
                    "CREATE TABLE JETFPG (FPG TEXT, JETNAME TEXT); INSERT INTO JETFPG VALUES ('1033', 'English');" +
                    "CREATE TABLE JETTMAP (FPG TEXT, TFN TEXT, TPN TEXT, TTN TEXT); INSERT INTO JETTMAP VALUES ('1033', 'Customer Master', 'RM00101', 'RM_Customer');" +
                    "CREATE TABLE JETFMAP (FPG TEXT, TPN TEXT, FFN TEXT, FPN TEXT, FTN TEXT); INSERT INTO JETFMAP VALUES ('1033', 'RM00101', 'Customer Number', 'CUSTNMBR', 'CUSTNMBR');" +
                    "CREATE TABLE JETVMAP (FPG TEXT, TPN TEXT, FPN TEXT, VPN TEXT, VFN TEXT);";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the file open; clearing the pools first lets
            // File.Delete succeed.
            SqliteConnection.ClearAllPools();
            File.Delete(myPath);
        }

        private ConnectionViewModel Connection()
        {
            var info = new AdoDataSourceInfo("Local");
            info.AdoConnectionString.Value = "Data Source=" + myPath;
            var connection = ConnectionViewModel.CreateConnectionViewModel("Local", info);
            // Replaces how the view model opens its source: each call opens a new SqliteDataSource
            // on the temporary file.
            connection.OpenDataSource = () =>
            {
                var dataSource = new SqliteDataSource(info, string.Empty);
                dataSource.Open();
                return dataSource;
            };
            return connection;
        }

        // The editor lists a language's table and field captions from the map tables, and saving
        // writes the edited ones back; a fresh load reads the new captions.
        [Fact]
        public void EditedCaptions_AreSaved_AndReadBack()
        {
            var editor = Connection();
            var table = editor.CurrentLanguage.TableCaptions.Single();
            table.Caption = "Customers";
            table.FieldCaptions.Single().Caption = "Customer No.";

            // Writes the current language's edited table and field captions back to the map
            // tables.
            editor.Save(editor.CurrentLanguage);

            // A second view model reads from the file, so the new captions must have been stored,
            // not just kept in memory.
            var reloaded = Connection().CurrentLanguage.TableCaptions.Single();
            Assert.Equal("Customers", reloaded.Caption);
            Assert.Equal("Customer No.", reloaded.FieldCaptions.Single().Caption);
            // Saving also clears the change flag on the edited table.
            Assert.False(table.HasChanged);
        }
    }
}
