/*
 * Loads and stores the captions of an ADO data source's tables, fields and values, each kept per
 * friendly-name group in three map tables. Languages lists the groups once. Each LanguageViewModel
 * gets a delegate to GetTables, each table gets one to GetFields, and each field gets one to
 * GetValues, so a level is read only when its view model asks for it. Every read goes through Read
 * and Use, which open and close the data source each time. myGroups maps each language back to its
 * group text, which Save and Export need. Import and Export move captions between the current
 * language and a DataSet file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared.Ado;
using Telrirex.Framework;
using GartaDex;

namespace Telrirex.CaptionEditor.ViewModels
{
    /// <summary>
    /// One company (or the data source itself) of an ADO data source. Its languages are the
    /// friendly-name groups, and the captions are the rows of the JETTMAP, JETFMAP and JETVMAP
    /// tables of each group. Any caption edit is raised as Changed.
    /// </summary>
    class ConnectionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with this object as sender whenever any language reports a change; the event args
        /// are passed on unchanged.
        /// </summary>
        public event EventHandler<EventArgs> Changed;

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<LanguageViewModel> myLanguages;
        private LanguageViewModel myCurrentLanguage;

        public string Name { get; private set; }

        AdoDataSourceInfo DataSource { get; set; }

        /// <summary>
        /// Opens the data source for one read or write; the caller closes it.
        /// </summary>
        internal Func<AdoDataSource> OpenDataSource { get; set; }

        public ObservableCollection<LanguageViewModel> Languages
        {
            get
            {
                if (myLanguages == null)
                {
                    // The groups are read once, on first access; later reads return the same
                    // collection, so groups added to the database afterwards are not listed.
                    myLanguages = new ObservableCollection<LanguageViewModel>(Use(dataSource => dataSource.GetFriendlyNameGroups()).Select(CreateLanguage));
                    myLanguages.ForEach(language => language.Changed += (sender, e) => Changed?.Invoke(this, e));
                }
                return myLanguages;
            }
        }

        /// <summary>
        /// Falls back to the first language on first read.
        /// </summary>
        public LanguageViewModel CurrentLanguage
        {
            // With no groups FirstOrDefault gives null, nothing is cached, and every later read
            // asks again.
            get { return myCurrentLanguage ?? (myCurrentLanguage = Languages.FirstOrDefault()); }
            set
            {
                myCurrentLanguage = value;
                // Raised on every set, even when the same language is assigned again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
            }
        }

        public static ConnectionViewModel CreateConnectionViewModel(string name, AdoDataSourceInfo dataSource)
        {
            // The delegate opens the source by name afresh on each call; a source that is not ADO
            // fails at the cast.
            return new ConnectionViewModel
            {
                Name = name,
                DataSource = dataSource,
                OpenDataSource = () => (AdoDataSource)DataSourceManager.Instance.OpenDataSource(dataSource.Name)
            };
        }

        /// <summary>
        /// Writes the edited table and field captions of the language, and replaces the value
        /// captions of each loaded field, in one transaction. Change tracking restarts afterwards.
        /// </summary>
        public void Save(LanguageViewModel language)
        {
            // Looked up before any connection opens; a language not made by CreateLanguage throws
            // KeyNotFoundException here.
            string group = GroupOf(language);
            Use(dataSource =>
            {
                using (DbCommand command = dataSource.CreateCommand())
                {
                    // One transaction covers every statement. If any throws, Commit is skipped and
                    // the exception leaves through Use, which still closes the source. The reset
                    // loop below is then not reached, so the edits stay marked as changed.
                    command.Transaction = command.Connection.BeginTransaction();
                    foreach (TableCaptionViewModel table in language.TableCaptions)
                    {
                        if (table.HasChanged)
                        {
                            Execute(command, "UPDATE JETTMAP SET TFN = @caption WHERE FPG = @group AND TPN = @table", table.Caption, group, table.Name);
                        }

                        // Tables whose fields were never loaded add no field or value statements.
                        foreach (FieldCaptionViewModel field in table.FieldCaptionsLoaded ? table.FieldCaptions : Enumerable.Empty<FieldCaptionViewModel>())
                        {
                            if (field.HasChanged)
                            {
                                Execute(command, "UPDATE JETFMAP SET FFN = @caption WHERE FPG = @group AND TPN = @table AND FPN = @field", field.Caption, group, table.Name, field.Name);
                            }

                            if (field.ValueCaptionsLoaded)
                            {
                                // Value captions have no change flag: a loaded field's rows are
                                // all deleted and inserted again from the list, so an emptied list
                                // leaves none.
                                Execute(command, "DELETE FROM JETVMAP WHERE FPG = @group AND TPN = @table AND FPN = @field", null, group, table.Name, field.Name);
                                foreach (ValueCaptionViewModel value in field.ValueCaptions)
                                {
                                    // Here caption fills @caption and value.Value fills @value.
                                    // The DELETE above passes a null caption, which AddParameter
                                    // skips because that SQL has no @caption.
                                    Execute(command, "INSERT INTO JETVMAP (FPG, TPN, FPN, VPN, VFN) VALUES (@group, @table, @field, @value, @caption)", value.Caption, group, table.Name, field.Name, value.Value);
                                }
                            }
                        }
                    }
                    command.Transaction.Commit();
                }
                // The result only gives Use a type to return.
                return true;
            });

            foreach (TableCaptionViewModel table in language.TableCaptions)
            {
                table.ResetChangeTracking();
                (table.FieldCaptionsLoaded ? table.FieldCaptions : Enumerable.Empty<FieldCaptionViewModel>()).ForEach(field => field.ResetChangeTracking());
            }
        }

        /// <summary>
        /// Writes the current language's three map tables to the file: XML for ".xml", a binary
        /// DataSet for any other extension.
        /// </summary>
        public void Export(string fileName)
        {
            string group = GroupOf(CurrentLanguage);
            using (var captions = new DataSet("Captions"))
            {
                // Each Read opens its own connection, so the three tables come from three separate
                // reads.
                foreach (string table in new[] { "JETTMAP", "JETFMAP", "JETVMAP" })
                {
                    captions.Tables.Add(Read(table, group));
                }

                if (IsXml(fileName))
                {
                    captions.WriteXml(fileName, XmlWriteMode.WriteSchema);
                    return;
                }

                // With this setting the DataSet serializes its data in binary, not as XML inside
                // the stream.
                captions.RemotingFormat = SerializationFormat.Binary;
                using (var stream = File.Create(fileName))
                {
                    new BinaryFormatter().Serialize(stream, captions);
                }
            }
        }

        /// <summary>
        /// Puts the captions of an exported file onto the matching tables, fields and values of
        /// the current language; they are stored with the next save. Names not in the language are
        /// skipped.
        /// </summary>
        public void Import(string fileName)
        {
            DataSet captions;
            if (IsXml(fileName))
            {
                captions = new DataSet();
                captions.ReadXml(fileName, XmlReadMode.ReadSchema);
            }
            else
            {
                using (var stream = File.OpenRead(fileName))
                {
                    captions = (DataSet)new BinaryFormatter().Deserialize(stream);
                }
            }

            using (captions)
            {
                LanguageViewModel language = CurrentLanguage;
                // Only rows whose TPN names a table of the language are applied.
                foreach (DataRow row in captions.Tables["JETTMAP"].Rows)
                {
                    TableCaptionViewModel table = language.TableCaptions.FirstOrDefault(t => t.Name == Convert.ToString(row["TPN"]));
                    if (table != null)
                    {
                        table.Caption = Convert.ToString(row["TFN"]);
                    }
                }

                foreach (TableCaptionViewModel table in language.TableCaptions)
                {
                    // Single quotes are doubled for the filter expression: a table named O'Hara
                    // gives TPN = 'O''Hara'.
                    DataRow[] fieldRows = captions.Tables["JETFMAP"].Select($"TPN = '{table.Name.Replace("'", "''")}'");
                    DataRow[] valueRows = captions.Tables["JETVMAP"].Select($"TPN = '{table.Name.Replace("'", "''")}'");
                    // Tables with no rows in either map are skipped before their FieldCaptions are
                    // touched.
                    if (fieldRows.Length == 0 && valueRows.Length == 0)
                    {
                        continue;
                    }

                    foreach (FieldCaptionViewModel field in table.FieldCaptions)
                    {
                        DataRow fieldRow = fieldRows.FirstOrDefault(row => Convert.ToString(row["FPN"]) == field.Name);
                        if (fieldRow != null)
                        {
                            field.Caption = Convert.ToString(fieldRow["FFN"]);
                        }

                        List<DataRow> values = valueRows.Where(row => Convert.ToString(row["FPN"]) == field.Name).ToList();
                        // A field without value rows keeps its value captions; one with rows has
                        // its list replaced, not merged.
                        if (values.Count > 0)
                        {
                            field.ValueCaptions.Clear();
                            values.ForEach(row => field.ValueCaptions.Add(new ValueCaptionViewModel(Convert.ToString(row["VPN"]), Convert.ToString(row["VFN"]))));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A group named by a number is shown as that culture's name; any other group shows as is.
        /// </summary>
        private LanguageViewModel CreateLanguage(string group)
        {
            int lcid;
            string displayName = group;
            // For example, "1033" shows as culture 1033's display name, with lcid 1033. A number
            // with no culture keeps the group text as its name but still passes the number. A
            // group such as "Default" leaves lcid at 0.
            if (int.TryParse(group, out lcid))
            {
                try
                {
                    displayName = CultureInfo.GetCultureInfo(lcid).DisplayName;
                }
                catch (CultureNotFoundException)
                {
                }
            }

            LanguageViewModel language = null;
            // The delegate captures the group, so the tables are read only when the language asks
            // for them.
            language = new LanguageViewModel(lcid, displayName, () => GetTables(group));
            myGroups[language] = group;
            return language;
        }

        /// <summary>
        /// Maps each language back to its exact group text, which neither the display name nor the
        /// lcid can give back.
        /// </summary>
        private readonly Dictionary<LanguageViewModel, string> myGroups = new Dictionary<LanguageViewModel, string>();

        private string GroupOf(LanguageViewModel language)
        {
            return myGroups[language];
        }

        private IEnumerable<TableCaptionViewModel> GetTables(string group)
        {
            DataTable tables = Read("JETTMAP", group);
            return tables.Rows.Cast<DataRow>()
                .Select(row => new TableCaptionViewModel(Convert.ToString(row["TPN"]), Convert.ToString(row["TFN"]), tableName => GetFields(group, tableName)))
                .ToList();
        }

        private IEnumerable<FieldCaptionViewModel> GetFields(string group, string tableName)
        {
            // All field rows of the group are read and then filtered by table in memory, once for
            // each table whose fields load; GetValues does the same for each field.
            DataTable fields = Read("JETFMAP", group);
            return fields.Rows.Cast<DataRow>()
                .Where(row => Convert.ToString(row["TPN"]) == tableName)
                .Select(row => new FieldCaptionViewModel(tableName, Convert.ToString(row["FPN"]), Convert.ToString(row["FFN"]), false,
                    (table, field) => GetValues(group, table, field), (table, field) => Enumerable.Empty<string>()))
                .ToList();
        }

        private IEnumerable<ValueCaptionViewModel> GetValues(string group, string tableName, string fieldName)
        {
            DataTable values = Read("JETVMAP", group);
            return values.Rows.Cast<DataRow>()
                .Where(row => Convert.ToString(row["TPN"]) == tableName && Convert.ToString(row["FPN"]) == fieldName)
                .Select(row => new ValueCaptionViewModel(Convert.ToString(row["VPN"]), Convert.ToString(row["VFN"])))
                .ToList();
        }

        /// <summary>
        /// The rows of one map table for the group; a database without the table gives no rows.
        /// </summary>
        private DataTable Read(string tableName, string group)
        {
            return Use(dataSource =>
            {
                var result = new DataTable(tableName);
                using (DbCommand command = dataSource.CreateCommand())
                {
                    // The table name is put into the SQL text and only the group is a parameter;
                    // the callers pass one of the three map table names.
                    command.CommandText = $"SELECT * FROM {tableName} WHERE FPG = @group";
                    AddParameter(command, "@group", group);
                    // Any DbException is swallowed, not just a missing table, and the DataTable is
                    // then left with no columns; Export still writes such a table.
                    try
                    {
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            result.Load(reader);
                        }
                    }
                    catch (DbException)
                    {
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Every database access goes through here: one open, the action, then Close in finally
        /// even when the action throws.
        /// </summary>
        private T Use<T>(Func<AdoDataSource, T> action)
        {
            AdoDataSource dataSource = OpenDataSource();
            try
            {
                return action(dataSource);
            }
            finally
            {
                dataSource.Close();
            }
        }

        private static void Execute(DbCommand command, string sql, string caption, string group, string table, string field = null, string value = null)
        {
            // Save reuses one command for all its statements, so the previous statement's
            // parameters are cleared first.
            command.Parameters.Clear();
            command.CommandText = sql;
            AddParameter(command, "@caption", caption);
            AddParameter(command, "@group", group);
            AddParameter(command, "@table", table);
            AddParameter(command, "@field", field);
            AddParameter(command, "@value", value);
            command.ExecuteNonQuery();
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            // Only placeholders found in the SQL text are bound. For example, the JETTMAP update
            // binds @caption, @group and @table and skips @field and @value.
            if (!command.CommandText.Contains(name))
            {
                return;
            }

            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // Null becomes DBNull, so the provider sends SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        private static bool IsXml(string fileName)
        {
            // The check ignores case, so ".XML" counts as XML too.
            return string.Equals(Path.GetExtension(fileName), ".xml", StringComparison.OrdinalIgnoreCase);
        }
    }
}
