using System;
using System.Data.Common;
using System.Collections.Generic;
using GartaDex;
using System.Data.OleDb;
using System.Data;
using Telrirex.Data.Shared.Ado;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;
using System.Text;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Jet <see cref="AdoDataSource"/> implementation for communicating with SQLite database.
	/// </summary>
	internal class SqliteDataSource : AdoDataSource
	{
		/// <summary>
		/// GetSqliteSchemaTable tests only for "Tables"; any other collection name selects views.
		/// </summary>
		private const string TableMetaDataCollection = "Tables";
		private const string ViewMetaDataCollection = "Views";
		private const string ColumnMetaDataCollection = "Columns";

		private const string TableNameColumn = "TABLE_NAME";
		private const string FieldNameColumn = "COLUMN_NAME";
		private const string FieldTypeColumn = "DATA_TYPE";

		/// <summary>
		/// The company is kept as CurrentCompany and goes into every RecordKey built by
		/// NewRecordKey.
		/// </summary>
		public SqliteDataSource(Telrirex.Data.Shared.Ado.AdoDataSourceInfo info, string company)
			: base(info, new OleDataSourceSchema(false, true))
		{
			// To force the use of our internal implementation override the CanUseAdoInterop property
			CanUseAdoInterop = false;
			CurrentCompany = company;
		}

		/// <summary>
		/// See <see cref="DataSource.CurrentCompany"/>.
		/// </summary>    
		public override string CurrentCompany { get; protected set; }

		protected override string ConnectionString
		{
			get { return (Info as AdoDataSourceInfo).ProviderConnectionString; }
		}

		protected override bool SupportsBatchQueryExecution
		{
			get { return true; }
		}

		/// <summary>
		/// Holds every connection that Connection has handed out, across all threads. Close closes
		/// and clears them, which makes each thread's cached connection stale.
		/// </summary>
		public List<DbConnection> SqliteConnections { get; } = new List<DbConnection>();

		/// <summary>
		/// Guards SqliteConnections and the creation of per-thread connections, because List is not
		/// thread-safe.
		/// </summary>
		private object ConnectionLock { get; } = new object();

		/// <summary>
		/// Caches one connection per thread. A cached connection that is no longer in
		/// SqliteConnections, for example after Close, is replaced on the next read.
		/// </summary>
		private readonly System.Threading.ThreadLocal<DbConnection> threadConnection = new System.Threading.ThreadLocal<DbConnection>();

		/// <summary>
		/// Set by the public CreateTable for its transaction and assigned to each helper command.
		/// Microsoft.Data.Sqlite rejects commands on a connection with a pending transaction unless
		/// the command's Transaction is set.
		/// </summary>
		private DbTransaction tableTransaction;

		protected override DbDataAdapter CreateDataAdapter(string query, DbConnection connection)
		{
			// The cast throws InvalidCastException for any connection that is not a
			// SqliteConnection.
			return new SqliteDataAdapter(query, (SqliteConnection)connection);
		}

		protected override DbConnection CreateConnection()
		{
			var connection = new SqliteConnection(ConnectionString);
			// The collations are registered on every new connection before it opens, so the
			// COLLATE JETCODE and COLLATE UNICODE index clauses built below resolve on any
			// thread's connection.
			ConfigureCollations(connection);
			return connection;
		}

		protected override DbConnection Connection
		{
			get
			{
				if (Disposed)
				{
					throw new ObjectDisposedException("SqliteDataSource");
				}

				lock (ConnectionLock)
				{
					// Each thread gets its own connection, created and opened on first use and
					// kept in SqliteConnections until Close; later reads on that thread reuse it.
					DbConnection connection = threadConnection.Value;

					// The cached value is null on a thread's first read, and it is missing from
					// the list after Close has cleared it.
					if (connection == null || !SqliteConnections.Contains(connection))
					{
						connection = threadConnection.Value = CreateConnection();
						SqliteConnections.Add(connection);
					}

					// A registered connection that has been closed is reopened rather than
					// replaced.
					if (connection.State == ConnectionState.Closed)
					{
						connection.Open();
					}

					return connection;
				}
			}
		}

		/// <summary>
		/// Provider failures surface as DataProviderException, with the original exception as the
		/// inner exception.
		/// </summary>
		protected override void OpenConnection(System.Data.Common.DbConnection connection)
		{
			try
			{
				if (connection.State == ConnectionState.Closed)
				{
					connection.Open();
				}
			}
			catch (DbException exception)
			{
				throw new DataProviderException(exception.Message, exception);
			}
		}

		public override void Close()
		{
			// Connections read while the source was closed are released too.
			if (State == DataSourceState.Open || SqliteConnections.Count > 0)
			{
				lock (ConnectionLock)
				{
					foreach (var sqliteConnection in SqliteConnections)
					{
						if (sqliteConnection.State == ConnectionState.Open)
						{
							sqliteConnection.Close();
						}
					}

					// Clearing the list is what forces Connection to build fresh connections
					// afterwards, including on threads other than the caller's.
					SqliteConnections.Clear();

					State = DataSourceState.Closed;
				}
			}
		}

		/// <summary>
		/// The reader is returned still open. Only failures that occur while executing the query
		/// are wrapped in DataProviderException.
		/// </summary>
		protected override IDataReader OpenReader(string query)
		{
			IDataReader reader;

			var command = CreateCommand();
			command.CommandText = query;

			try
			{
				reader = command.ExecuteReader();
			}
			catch (DbException exception)
			{
				throw new DataProviderException(exception.Message, exception);
			}

			return reader;
		}

		/// <summary>
		/// As an iterator, this method opens the source only when enumeration starts. The finally
		/// block runs when enumeration ends or the enumerator is disposed, so a caller that stops
		/// early still triggers the close.
		/// </summary>
		protected override IEnumerator<AdoTableInfo> LoadTables(GetObjectCaptionDelegate getObjectCaption)
		{
			var state = State;

			if (state == DataSourceState.Closed)
			{
				Open();
			}

			try
			{
				using (var tables = GetSqliteSchemaTable(TableMetaDataCollection))
				{
					foreach (DataRow row in tables.Rows)
					{
						var name = row[TableNameColumn] as string;
						var caption = getObjectCaption(name);


						uint? count = null;
						// The row count is queried whenever counts are displayed or empty tables
						// are hidden; otherwise it stays null to avoid a COUNT(*) per table.
						if (Info.DisplayRecordCount || !Info.DisplayEmptyTables)
							count = GetTableRecordCount(name);

						// Tables and views differ only in the sixth argument, false here and true
						// in the view loop. Views never receive a count.
						yield return new AdoTableInfo(name, caption, null, null, false, false, count);
					}
				}

				using (var tables = GetSqliteSchemaTable(ViewMetaDataCollection))
				{
					foreach (DataRow row in tables.Rows)
					{
						var name = row[TableNameColumn] as string;
						var caption = getObjectCaption(name);

						yield return new AdoTableInfo(name, caption, null, null, false, true, null);
					}
				}
			}
			finally
			{
				// Reading Connection here returns this thread's connection, opening it if
				// needed, so this test is normally true once the source was opened by this
				// method.
				if (state == DataSourceState.Closed && Connection.State == ConnectionState.Open)
				{
					Close();
				}
			}
		}

		/// <summary>
		/// Returns a one-column DataTable of names. In LIKE, '_' matches any single character, so
		/// the table filter drops sqlite_sequence and also any name beginning with "sqlite"
		/// followed by one more character.
		/// </summary>
		private DataTable GetSqliteSchemaTable(string objectType)
		{
			var table = new DataTable();
			table.Columns.Add("TABLE_NAME", typeof(string));

			using (var command = Connection.CreateCommand())
			{
				command.CommandText =
					objectType == "Tables"
						? "SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'"
						: "SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'view'";

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var row = table.NewRow();
						row["TABLE_NAME"] = reader["TABLE_NAME"];
						table.Rows.Add(row);
					}
				}
			}

			return table;
		}

		protected override IEnumerator<FieldInfo> LoadFields(AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption)
		{
			using (var command = Connection.CreateCommand())
			{
				command.CommandText = $"PRAGMA table_info({table.Name.Quote("\"")})";

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var fieldName = reader["name"].ToString();
						var fieldType = reader["type"].ToString();

						yield return new FieldInfo(
							fieldName,
							getObjectCaption(fieldName),
							GetFieldType(fieldType),
							false);
					}
				}
			}
		}

		/// <summary>
		/// In table_info, pk is 0 for columns outside the primary key and otherwise the column's
		/// 1-based position in it. For PRIMARY KEY (b, a), b has pk 1 and a has pk 2, so the result
		/// is b then a.
		/// </summary>
		protected override IEnumerator<string> LoadPrimaryKey(AdoTableInfo table)
		{
			const string PrimaryKeyRowName = "pk";

			var state = State;

			if (state == DataSourceState.Closed)
			{
				// Need the connection open to do this.
				Open();
			}

			try
			{
				using (var pkTable = new DataTable())
				{
					using (var dataAdapter = CreateDataAdapter($"PRAGMA table_info({ table.Name.Quote("\"") })", Connection))
					{
						// The rows are filled before the finally block may close the connection,
						// so the enumerator returned here needs no open connection.
						dataAdapter.Fill(pkTable);

						return pkTable.Select($"{PrimaryKeyRowName} <> 0", $"{PrimaryKeyRowName} ASC")
							.Select(row => row["name"])
							.Cast<string>()
							.GetEnumerator();
					}
				}
			}
			finally
			{
				if (state == DataSourceState.Closed && Connection.State == ConnectionState.Open)
				{
					Close();
				}
			}
		}

		protected override void LoadSchemaLiteralsFromDatabase(AdoDataSourceSchemaLiterals literals)
		{
			// Identifiers are quoted with double quotes
			literals.QuotePrefix = "\"";
			literals.QuoteSuffix = "\"";

			// Remove trailing blanks: http://www.sqlite.org/lang_corefunc.html
			literals.TrimFormatString = "RTRIM({0})";

			// Dates are written as quoted text, matching the string form that FieldValueToString
			// stores.
			literals.DatePrefix = "'";
			literals.DateSuffix = "'";
		}

		/// <summary>
		/// Conversion applies only to fields that Schema knows; any other value comes back as the
		/// base method returned it.
		/// </summary>
		protected override object GetColumnValue(System.Data.IDataReader reader, string table, int columnIndex, object defaultValue = null)
		{
			// SQLite always returns String type values for Date fields, so we need to parse it from the string
			var value = base.GetColumnValue(reader, table, columnIndex, defaultValue);

			var fieldName = reader.GetName(columnIndex);

			// Default to not converting the date
			if (!Schema.Tables.Contains(table) || !Schema.Tables[table].Fields.Contains(fieldName))
			{
				return value;
			}

			var columnType = Schema.Tables[table].Fields[fieldName].Type;

			if (value != null)
			{
				// Boolean columns are handled first, so they never reach date parsing. When
				// ConvertToBoolean throws, the raw value is kept.
				if (table != SqlEquals.Prefix && columnType == OleDbType.Boolean.GetHashCode())
				{
					try
					{
						// Return boolean as true or 1
						value = value.ConvertToBoolean();
					}
					catch { }
				}
				else if (DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
				{
					if (columnType == OleDbType.Date.GetHashCode() ||
						columnType == OleDbType.DBDate.GetHashCode())
					{
						// Only a table named "Date" has its values cut to the date part; other
						// tables keep the full DateTime.
						value = table == "Date"
							? date.Date
							: date;
					}
					else if (columnType == OleDbType.DBTime.GetHashCode())
					{
						// A time-only string such as "14:30:00" parses as today at 14:30, so
						// subtracting today's midnight gives a TimeSpan of 14:30:00.
						value = date - DateTime.Today;
					}
				}
			}
			return value;
		}

		protected override Telrirex.Data.Shared.RecordKey NewRecordKey(string table)
		{
			return new Telrirex.Data.Shared.RecordKey(Info.Name, CurrentCompany, table);
		}

		/// <summary>
		/// Every argument is required, and an empty name is also rejected. data holds one row per
		/// first-dimension index and one column per field, in field order.
		/// </summary>
		public void CreateTable(string name, IEnumerable<FieldInfo> fields, string[] primaryKey, IEnumerable<FieldCollection> indexes, object[,] data)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			else if (fields == null)
			{
				throw new ArgumentNullException("fields");
			}
			else if (primaryKey == null)
			{
				throw new ArgumentNullException("primaryKey");
			}
			else if (indexes == null)
			{
				throw new ArgumentNullException("indexes");
			}
			else if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			var fieldInfos = fields.ToList();

			// With three fields, data must be sized [rows, 3]; a [rows, 2] array throws before
			// anything touches the database.
			if (data.GetLength(1) != fieldInfos.Count())
			{
				throw new InvalidOperationException("The field count must match the data");
			}
			else if (primaryKey.Any(pk => fieldInfos.All(f => f.Name != pk)))
			{
				throw new InvalidOperationException("The primary key names must be valid fields.");
			}

			var indexInfos = indexes.ToList();

			if (indexInfos.Any(i => i.Any(indexField => fieldInfos.All(f => f.Name != indexField))))
			{
				throw new InvalidOperationException("The index fields must be valid fields.");
			}

			var state = State;

			if (state == DataSourceState.Closed)
			{
				// Need the connection open to do this.
				Open();
			}

			try
			{
				// If any step throws before Commit, disposing the transaction rolls back the table
				// and its rows.
				using (var transaction = Connection.BeginTransaction())
				{
					tableTransaction = transaction;
					CreateTable(name, fieldInfos, primaryKey, transaction.Connection);
					PopulateTable(name, fieldInfos, data, transaction.Connection);
					// Errors from individual indexes are swallowed inside CreateIndexes, so they
					// never prevent the commit.
					CreateIndexes(name, fieldInfos, indexInfos, transaction.Connection);

					transaction.Commit();
				}
			}
			finally
			{
				if (state == DataSourceState.Closed && Connection.State == ConnectionState.Open)
				{
					Close();
				}
			}
		}

		/// <summary>
		/// Matching is case-insensitive and exact, so a declared type such as "VARCHAR(20)",
		/// "INT(11)" or an empty type falls to VarChar. GetHashCode of an int-backed enum equals
		/// its numeric value, so these codes compare directly with FieldInfo.Type.
		/// </summary>
		private int GetFieldType(string typeName)
		{
			switch (typeName.ToLower())
			{
				case "int":
				case "integer":
				case "tinyint":
				case "smallint":
				case "mediumint":
				case "bigint":
					return OleDbType.Integer.GetHashCode();

				case "datetime":
				case "date":
					return OleDbType.Date.GetHashCode();

				case "double":
				case "real":
				case "float":
					return OleDbType.Double.GetHashCode();

				case "timestamp":
				case "binary":
				case "blob":
					return OleDbType.Binary.GetHashCode();

				case "numeric":
				case "decimal":
					return OleDbType.Decimal.GetHashCode();

				case "boolean":
				case "bool":
					return OleDbType.Boolean.GetHashCode();

				case "time":
					return OleDbType.DBTime.GetHashCode();

				default:
					return OleDbType.VarChar.GetHashCode();
			}
		}

		/// <summary>
		/// This is the reverse mapping used for CREATE TABLE. It does not round-trip exactly:
		/// Double becomes NUMERIC and reads back as Decimal, and Guid becomes TEXT and reads back
		/// as VarChar.
		/// </summary>
		private string GetFieldTypeName(int fieldType)
		{
			switch ((OleDbType)fieldType)
			{
				case OleDbType.Integer:
				case OleDbType.BigInt:
					return "INTEGER";

				case OleDbType.Date:
					return "DATE";

				case OleDbType.Double:
				case OleDbType.Decimal:
					return "NUMERIC";

				case OleDbType.Guid:
				case OleDbType.VarChar:
					return "TEXT";

				case OleDbType.Binary:
				case OleDbType.VarBinary:
					return "BINARY";

				case OleDbType.Boolean:
					return "BOOLEAN";

				case OleDbType.DBTime:
					return "TIME";

				default:
					throw new InvalidOperationException(
						"SQLite field type must be one of the following OleDbTypes: Integer, BigInt, Date, Double, Decimal, VarChar, Guid, Binary, VarBinary, Boolean, or DBTime");
			}
		}

		/// <summary>
		/// The table name is double-quoted with embedded quotes doubled. A null result, DBNull or
		/// any failure gives 0.
		/// </summary>
		private uint GetTableRecordCount(string tableName)
		{
			using (var command = Connection.CreateCommand())
			{
				command.CommandText = $"SELECT COUNT(*) FROM \"{tableName?.Replace("\"", "\"\"")}\"";
				try
				{
					var value = command.ExecuteScalar();

					if (value != null && !value.Equals(DBNull.Value))
					{
						return Convert.ToUInt32(value);
					}
				}
				catch { }
			}

			return 0;
		}

		/// <summary>
		/// Produces, for example, CREATE TABLE [T] ([Id] [INTEGER],[Name] [TEXT], PRIMARY KEY (
		/// [Id] ASC )); an empty primaryKey array omits the key clause. SQLite accepts square
		/// brackets as identifier quotes.
		/// </summary>
		private void CreateTable(string name, IEnumerable<FieldInfo> fields, string[] primaryKey, DbConnection connection)
		{
			var connectionInfo = new StringBuilder("CREATE TABLE [");
			connectionInfo.Append(name);
			connectionInfo.Append("] (");
			connectionInfo.Append(GetCreateTableFieldString(fields));
			if (primaryKey.Any())
			{
				connectionInfo.Append($", PRIMARY KEY ( {GetCreateTablePrimaryKeyString(primaryKey)} )");
			}
			connectionInfo.Append(")");

			using (var command = connection.CreateCommand())
			{
				command.CommandText = connectionInfo.ToString();
				command.Transaction = tableTransaction;

				try
				{
					command.ExecuteNonQuery();
				}
				catch (DbException exception)
				{
					throw new DataProviderException(exception.Message, exception);
				}
			}
		}

		/// <summary>
		/// For {"A","B"} this yields "[A] ASC, [B] ASC".
		/// </summary>
		private StringBuilder GetCreateTablePrimaryKeyString(string[] primaryKey)
		{
			var primaryKeyString = new StringBuilder();

			foreach (var field in primaryKey)
			{
				if (primaryKeyString.Length > 0)
				{
					primaryKeyString.Append(", ");
				}

				primaryKeyString.Append("[");
				primaryKeyString.Append(field);
				primaryKeyString.Append("] ASC");
			}

			return primaryKeyString;
		}

		/// <summary>
		/// Throws through GetFieldTypeName for an unsupported type, which happens before any row is
		/// inserted.
		/// </summary>
		private StringBuilder GetCreateTableFieldString(IEnumerable<FieldInfo> fields)
		{
			var fieldString = new StringBuilder();

			foreach (var field in fields)
			{
				if (fieldString.Length > 0)
				{
					fieldString.Append(",");
				}

				fieldString.Append("[");
				fieldString.Append(field.Name);
				fieldString.Append("] [");
				fieldString.Append(GetFieldTypeName(field.Type));
				fieldString.Append("]");
			}

			return fieldString;
		}

		/// <summary>
		/// One INSERT is issued per first-dimension row of data. The values are positional, so they
		/// must follow the table's column order, and the same command is reused with new text each
		/// time.
		/// </summary>
		private void PopulateTable(string name, IEnumerable<FieldInfo> fields, object[,] data, DbConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				var fieldList = fields.ToList();
				command.Transaction = tableTransaction;

				for (int i = 0; i < data.GetLength(0); i++)
				{
					var insertValuesString = new StringBuilder("INSERT INTO [");
					insertValuesString.Append(name);
					insertValuesString.Append("] VALUES (");
					insertValuesString.Append(CreateInsertValuesString(fieldList, data, i));
					insertValuesString.Append(")");

					command.CommandText = insertValuesString.ToString();

					try
					{
						command.ExecuteNonQuery();
					}
					catch (DbException exception)
					{
						// The drop is tried outside the transaction before the error is rethrown;
						// the uncommitted transaction is rolled back when it is disposed.
						DropTable(name);

						// Data could not get inserted
						throw new DataProviderException(exception.Message, exception);
					}
				}
			}
		}

		/// <summary>
		/// Indexes are named by position, for example T_Index_0 and T_Index_1. A failing index is
		/// skipped and the loop continues.
		/// </summary>
		private void CreateIndexes(string table, IEnumerable<FieldInfo> fields, IEnumerable<FieldCollection> indexes, DbConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				var fieldInfos = fields.ToList();
				var fieldCollections = indexes.ToList();
				command.Transaction = tableTransaction;

				for (int i = 0; i < fieldCollections.Count; i++)
				{
					var createIndexString = new StringBuilder("CREATE INDEX [");
					createIndexString.Append(table);
					createIndexString.Append("_Index_");
					createIndexString.Append(i);
					createIndexString.Append("] ON [");
					createIndexString.Append(table);
					createIndexString.Append("] (");
					createIndexString.Append(CreateIndexFieldString(fieldCollections[i], fieldInfos));
					createIndexString.Append(")");

					command.CommandText = createIndexString.ToString();
					try
					{
						command.ExecuteNonQuery();
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Names that are not table fields are skipped; if every name is skipped, the column list
		/// is empty. Code fields sort with JETCODE, and other fields use UNICODE only when
		/// SqlQuery.IsUnicodeCollationRequired asks for it.
		/// </summary>
		private StringBuilder CreateIndexFieldString(FieldCollection indexFieldNames, List<FieldInfo> tableFields)
		{
			var indexFieldString = new StringBuilder();

			foreach (var fieldName in indexFieldNames)
			{
				var tableField = tableFields.Find(f => f.Name == fieldName);

				if (tableField != null)
				{
					if (indexFieldString.Length > 0)
					{
						indexFieldString.Append(", ");
					}

					indexFieldString.Append("[");
					indexFieldString.Append(tableField.Name);
					indexFieldString.Append("]");

					if (tableField.IsCodeField)
					{
						indexFieldString.Append(" COLLATE JETCODE");
					}
					else if (SqlQuery.IsUnicodeCollationRequired(tableField))
					{
						indexFieldString.Append(" COLLATE UNICODE");
					}
				}
			}

			return indexFieldString;
		}

		/// <summary>
		/// Runs on the thread's connection without the pending transaction, and any error is
		/// ignored so that the caller's original exception is the one rethrown.
		/// </summary>
		private void DropTable(string name)
		{
			try
			{
				using (var command = Connection.CreateCommand())
				{
					command.CommandText = $"DROP TABLE [{name}]";
					command.ExecuteNonQuery();
				}
			}
			catch { }
		}

		/// <summary>
		/// Builds the comma-separated value list for row i, converting each column with the type of
		/// the matching field.
		/// </summary>
		private StringBuilder CreateInsertValuesString(List<FieldInfo> fields, object[,] data, int i)
		{
			var insertValuesString = new StringBuilder();

			for (int j = 0; j < data.GetLength(1); j++)
			{
				if (insertValuesString.Length > 0)
				{
					insertValuesString.Append(", ");
				}

				insertValuesString.Append(FieldValueToString(fields[j].Type, data[i, j]));
			}

			return insertValuesString;
		}

		/// <summary>
		/// Turns one value into a SQL literal according to its field type. CreateTable has already
		/// rejected unsupported types through GetFieldTypeName, so every type reaching here is
		/// handled by a case above the default.
		/// </summary>
		private string FieldValueToString(int fieldType, object value)
		{
			switch ((OleDbType)fieldType)
			{
				case OleDbType.Integer:
				case OleDbType.Double:
				case OleDbType.Decimal:
				case OleDbType.BigInt:
					// A value that does not parse as a double under the current culture, such as
					// "abc" or null, is written as 0. Accepted values are formatted with the
					// invariant culture.
					return Convert.ToString(
						double.TryParse(value?.ToString(), out var _) ? value : 0,
						CultureInfo.InvariantCulture);

				case OleDbType.Boolean:
					// The value must be a bool; the cast throws on null or on any other type.
					return (bool)value ? "1" : "0";

				case OleDbType.Guid:
				case OleDbType.VarChar:
					var stringValue = Convert.ToString(value);

					// Null, empty and whitespace-only strings are all stored as an empty string,
					// never as NULL.
					if (string.IsNullOrWhiteSpace(stringValue))
					{
						stringValue = string.Empty;
					}

					return stringValue.Quote("'");

				case OleDbType.Binary:
				case OleDbType.VarBinary:
					var byteValue = value as byte[];

					// Bytes {0x0A, 0x1B} become X'0A1B', a SQLite blob literal; a value that is
					// not a byte array becomes an empty string.
					return byteValue == null
						? "''"
						: "X" + BitConverter.ToString(byteValue).Replace("-", string.Empty).Quote("'");

				case OleDbType.Date:
					if (value is DateTime dateValue)
					{
						// The FFFFFFF specifier drops trailing zero digits, so a value with no
						// fractional seconds ends at the seconds. A value that is not a DateTime
						// is stored as NULL.
						return dateValue.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF").Quote("'");  // http://www.sqlite.org/lang_datefunc.html
					}
					return "NULL";

				case OleDbType.DBTime:
					var timeSpanValue = (TimeSpan)value;
					// The value must be a TimeSpan; the constant "c" format writes 1 hour 30
					// minutes as '01:30:00'.
					return timeSpanValue.ToString("c").Quote("'");

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// JETCODE compares in the current culture, ignoring case and using string sort. UNICODE
		/// compares in the current culture and is case-sensitive. Both apply only on connections
		/// created by CreateConnection.
		/// </summary>
		private void ConfigureCollations(SqliteConnection connection)
		{
			connection.CreateCollation(
				"JETCODE",
				(string1, string2) => string.Compare(string1, string2, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.StringSort));

			connection.CreateCollation(
				"UNICODE",
				(string1, string2) => string.Compare(string1, string2, CultureInfo.CurrentCulture, CompareOptions.None));
		}
	}
}
