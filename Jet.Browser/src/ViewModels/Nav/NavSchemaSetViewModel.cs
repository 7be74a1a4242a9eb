/*
 * Represents one company of a NAV data source: it loads the company's tables and shows help for
 * tables and fields. GetTables opens the source, filters and sorts the tables, wraps each one and
 * subscribes to its property, busy and help events; Dispose removes those subscriptions. A failure
 * flag shared with the owning data source view model makes table loading return an empty list once
 * any open has failed. Help requests from tables and fields are answered from help topics loaded
 * on demand from the client directory of a NavCFrontDataSourceInfo source and shown in a help
 * window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalbeTia.UI.Windows;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Browser.ViewModels.Nav
{
    class NavSchemaSetViewModel : SchemaSetViewModel
    {
        private NavHelpTopicCollection HelpTopics { get; set; }
        private Action SetLastOpenFailed { get; }
        private Func<bool> GetLastOpenFailed { get; }

        public NavSchemaSetViewModel(DataSourceInfo info, string name, Action setLastOpenFailed, Func<bool> getLastOpenFailed) : base(info, name)
        {
            SetLastOpenFailed = setLastOpenFailed;
            GetLastOpenFailed = getLastOpenFailed;
        }

        public static string GetTableCaption(NavTableDictionary tables, string tableName)
        {
            // Falls back to the given name when the table is not in the schema, so a caption is
            // always returned.
            return tables.TryGetSchemaObject(tableName, out var table) ? table.Caption : tableName;
        }

        public static string GetFieldCaption(NavTableDictionary tables, string tableName, string fieldName)
        {
            // Falls back to the field name when either the table or the field is missing.
            return tables.TryGetSchemaObject(tableName, out var table) && table.Fields.TryGetSchemaObject(fieldName, out var field) ? field.Caption : fieldName;
        }

        protected override List<TableViewModel> GetTables()
        {
            OnIsBusy(true);
            INavDataSource dataSource = null;

            try
            {
                // Once any open has failed, no further attempt is made and an empty table list is
                // returned.
                if (GetLastOpenFailed())
                {
                    return new List<TableViewModel>();
                }

                dataSource = (INavDataSource)DataSourceManager.Instance.OpenDataSource(Info.Name);
                var wsDataSource = dataSource as NavWebServiceDataSource;
                // Only a NavWebServiceDataSource can report itself as a Business Central app;
                // every other source counts as not one.
                var isBusinessCentralApp = wsDataSource != null && wsDataSource.IsBusinessCentralApp;
                // Tables with zero records are hidden unless DisplayEmptyTables is set or the
                // table is a view. An unknown count defaults to 1 and is kept, so with counts 0,
                // null and 5 only the last two are shown. The rest are sorted by display name.
                var tables = ((IJetDataSource)dataSource).Schema.Tables.Cast<NavTableInfo>().Where(table => Info.DisplayEmptyTables || table.IsView || table.RecordCount.GetValueOrDefault(1) != 0).OrderBy(table => table.DisplayName).Select(table => new NavTableViewModel(table, Info.Name, Name, isBusinessCentralApp)).ToList<TableViewModel>();
                tables.ForEach(table =>
                {
                    table.PropertyChanged += Table_PropertyChanged;
                    ((NavTableViewModel)table).HelpRequested += Table_HelpRequested;
                    table.IsBusy += Table_IsBusy;
                });
                // Dispose relies on this flag to know whether the table subscriptions exist.
                TablesLoaded = true;
                return tables;
            }
            catch
            {
                // Any exception sets the shared failure flag, which also stops the other schema
                // sets of the same data source from loading tables.
                SetLastOpenFailed();
                return new List<TableViewModel>();
            }
            finally
            {
                dataSource?.Close();
                OnIsBusy(false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Dispose of managed objects here
                    if (TablesLoaded)
                    {
                        // Removes the handlers added in GetTables and disposes each table.
                        Tables.ForEach(table =>
                        {
                            table.IsBusy -= Table_IsBusy;
                            table.PropertyChanged -= Table_PropertyChanged;
                            ((NavTableViewModel)table).HelpRequested -= Table_HelpRequested;
                            table.Dispose();
                            table = null;
                        });
                    }
                }

                Disposed = true;
            }
        }

        private void Help(int tableNumber)
        {
            // HelpTopics stays null for other source types or a missing language folder, which
            // leads to the no-help-loaded message below.
            LoadHelpTopics();

            if (HelpTopics != null)
            {
                // A lookup by table number alone selects the table's own topic.
                var topic = HelpTopics[Convert.ToInt32(tableNumber)];
                DisplayTopic(topic, HelpTopics.Directory);
                return;
            }

            JetMessageBox.Show(StringResources.NoHelpLoadedMessage, ExcelContext.Instance.Handle, JetDialogIcon.Information, default(string), default(JetDialogResult?), default(string), JetDialogButtons.Ok);
        }

        private void Help(int tableNumber, int fieldNumber)
        {
            LoadHelpTopics();

            if (HelpTopics != null)
            {
                var topic = HelpTopics[Convert.ToInt32(tableNumber), Convert.ToInt32(fieldNumber)];
                DisplayTopic(topic, HelpTopics.Directory);
                return;
            }

            JetMessageBox.Show(StringResources.NoHelpLoadedMessage, ExcelContext.Instance.Handle, JetDialogIcon.Information, default(string), default(JetDialogResult?), default(string), JetDialogButtons.Ok);
        }

        private void LoadHelpTopics()
        {
            OnIsBusy(true);

            try
            {
                // Loaded once and then kept; if the folder was missing, HelpTopics stays null and
                // loading is tried again on the next request.
                if (HelpTopics == null && Info is NavCFrontDataSourceInfo cFrontDataSourceInfo)
                {
                    // The help folder is the client directory combined with the code of the
                    // language that matches the configured LCID.
                    var obsoleteLanguage = NavLanguages.GetLanguage(cFrontDataSourceInfo.LCID);
                    var language = obsoleteLanguage.Code;
                    string languagePath = Path.Combine(cFrontDataSourceInfo.ClientDirectory, language);

                    if (Directory.Exists(languagePath))
                    {
                        HelpTopics = NavHelpFileParser.LoadHelpTopics(languagePath);
                    }
                }
            }
            finally
            {
                OnIsBusy(false);
            }
        }

        private void DisplayTopic(NavHelpTopic topic, string languagePath)
        {
            if (topic != null && topic.IsValid)
            {
                var file = Path.Combine(languagePath, topic.MasterFile);
                // The topic is addressed as help file, then "::/", then topic file, so a help file
                // "a.chm" and a topic "b.htm" give "a.chm::/b.htm", opened through the master file
                // in the language folder.
                var helpUri = new StringBuilder(topic.HelpFile);
                helpUri.Append("::/");
                helpUri.Append(topic.TopicFile);
                System.Windows.Forms.Help.ShowHelp(null, file, HelpNavigator.Topic, helpUri.ToString());
                return;
            }

            // Reached when the topic is null or not valid.
            JetMessageBox.Show(StringResources.NoHelpAvailableMessage, ExcelContext.Instance.Handle, JetDialogIcon.Information, default(string), default(JetDialogResult?), default(string), JetDialogButtons.Ok);
        }

        private void Table_HelpRequested(object sender, HelpRequestedEventArgs e)
        {
            // With no field number, table-level help is shown; otherwise field-level help.
            if (e.FieldNumber == null)
            {
                Help(e.TableNumber);
            }
            else
            {
                Help(e.TableNumber, e.FieldNumber.Value);
            }
        }
    }
}
