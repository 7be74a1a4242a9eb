/*
 * Opens an ADO.NET connection that matches the provider named in an OLE DB style connection
 * string, then answers schema rowset requests for tables, primary keys, statistics and literals.
 * OLE DB connections answer primary keys, statistics and literals with their native schema
 * rowsets. Other providers rebuild tables from GetSchema or INFORMATION_SCHEMA, primary keys from
 * a schema-only query, and literals from the provider's identifier quoting. Each rowset is copied
 * into a [column, row] array. The constructor opens the connection, GetSchemaRows can then be
 * called any number of times, and Dispose releases the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Linq;
using Microsoft.Data.SqlClient;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using ADODB;

namespace Telrirex.Data.Ado
{
	internal abstract partial class AdoDataSource
	{
		/// <summary>
		/// A connection made from an OLE DB style connection string that answers schema rowset
		/// requests with the ADO.NET provider the string names (ODBC, SQL Server, Oracle, or OLE DB
		/// for any other provider). Rows come back indexed [column, row], like an ADO recordset's
		/// GetRows.
		/// </summary>
		internal class AdoInteropConnection : IDisposable
		{
			private const string TableCatalogColumn = "TABLE_CATALOG";
			private const string TableSchemaColumn = "TABLE_SCHEMA";
			private const string TableNameColumn = "TABLE_NAME";
			private const string ColumnNameColumn = "COLUMN_NAME";
			private const string LiteralNameColumn = "LiteralName";
			private const string LiteralValueColumn = "LiteralValue";

			/// <summary>
			/// Opened in the constructor and owned by this object; Dispose disposes it.
			/// </summary>
			private readonly DbConnection myConnection;

			public AdoInteropConnection(string connectionString)
			{
				var adoConnectionString = new AdoConnectionString(connectionString);
				var providerConnectionString = adoConnectionString.ToProviderSpecific();
				// Provider types not listed here fall back to an OLE DB connection.
				switch (adoConnectionString.ProviderType)
				{
					case DataProviders.Odbc:
						myConnection = new OdbcConnection(providerConnectionString);
						break;
					case DataProviders.Sql:
						myConnection = new SqlConnection(providerConnectionString);
						break;
					case DataProviders.Oracle:
						myConnection = new OracleConnection(providerConnectionString);
						break;
					default:
						myConnection = new OleDbConnection(providerConnectionString);
						break;
				}

				try
				{
					myConnection.Open();
				}
				catch (Exception exception) when (exception is DbException || exception is InvalidOperationException)
				{
					// The connection is disposed before the wrapped exception is thrown, so a
					// failed Open does not keep the provider object alive.
					myConnection.Dispose();
					throw new DataProviderException(exception.Message, exception);
				}
			}

			/// <summary>
			/// Rows of a schema rowset, restricted by position like the rowset's restriction
			/// columns. columns picks the rowset columns to return by index; null returns all.
			/// </summary>
			public object[,] GetSchemaRows(SchemaEnum schema, object[] restrictions, object[] columns)
			{
				DataTable table;
				try
				{
					table = GetSchemaTable(schema, restrictions);
				}
				catch (Exception exception) when (exception is DbException || exception is NotSupportedException || exception is ArgumentException || exception is InvalidOperationException)
				{
					throw new DataProviderException(exception.Message, exception);
				}

				using (table)
				{
					// Each entry of columns is a position in the schema table, so columns {2, 0}
					// puts table column 2 first and table column 0 second.
					int[] indices = columns == null
						? Enumerable.Range(0, table.Columns.Count).ToArray()
						: columns.Select(Convert.ToInt32).ToArray();
					// Column-major like an ADO GetRows result: 3 selected columns over 5 rows
					// gives a [3, 5] array.
					var rows = new object[indices.Length, table.Rows.Count];
					for (int row = 0; row < table.Rows.Count; row++)
					{
						for (int column = 0; column < indices.Length; column++)
						{
							object value = table.Rows[row][indices[column]];
							// DBNull becomes null so callers see no provider-specific null marker.
							rows[column, row] = value == DBNull.Value ? null : value;
						}
					}

					return rows;
				}
			}

			public void Dispose()
			{
				myConnection.Dispose();
			}

			private DataTable GetSchemaTable(SchemaEnum schema, object[] restrictions)
			{
				// Non-null only for OLE DB, which has the native rowsets; the other providers go
				// through the rebuilt tables below.
				var oleDbConnection = myConnection as OleDbConnection;
				switch (schema)
				{
					case SchemaEnum.adSchemaTables:
						return GetTables(restrictions);

					case SchemaEnum.adSchemaPrimaryKeys:
						return oleDbConnection != null
							? oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, restrictions)
							: GetPrimaryKeys(restrictions);

					// Statistics exist only for OLE DB; for other providers the default case
					// throws NotSupportedException, which GetSchemaRows wraps into
					// DataProviderException.
					case SchemaEnum.adSchemaStatistics when oleDbConnection != null:
						return oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Statistics, restrictions);

					case SchemaEnum.adSchemaDBInfoLiterals:
						// The literals rowset takes no restrictions, so any passed in are ignored.
						return oleDbConnection != null
							? oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.DbInfoLiterals, null)
							: GetLiterals();

					default:
						throw new NotSupportedException($"The schema rowset {schema} is not available through this provider.");
				}
			}

			/// <summary>
			/// Tables and views together; ODBC lists views in a collection of their own.
			/// </summary>
			private DataTable GetTables(object[] restrictions)
			{
				string[] tableRestrictions = ToStringRestrictions(restrictions);
				DataTable tables;
				try
				{
					// GetSchema is given restrictions only when some were passed.
					tables = tableRestrictions == null ? myConnection.GetSchema("Tables") : myConnection.GetSchema("Tables", tableRestrictions);
				}
				catch (ArgumentNullException) when (myConnection is OdbcConnection)
				{
					// An ODBC provider built without its metadata collections (Mono's) cannot
					// answer GetSchema, so the standard INFORMATION_SCHEMA views are read.
					return ReadInformationSchema(
						"SELECT table_catalog, table_schema, table_name, table_type FROM information_schema.tables " +
						"WHERE table_schema NOT IN ('information_schema', 'pg_catalog')", tableRestrictions, "table_catalog", "table_schema", "table_name", "table_type");
				}

				// Views are appended to the tables result, so ODBC callers get tables and views in
				// one rowset.
				if (myConnection is OdbcConnection)
				{
					using (DataTable views = tableRestrictions == null ? myConnection.GetSchema("Views") : myConnection.GetSchema("Views", tableRestrictions))
					{
						foreach (DataRow view in views.Rows)
						{
							tables.ImportRow(view);
						}
					}
				}

				return tables;
			}

			/// <summary>
			/// Rows of an INFORMATION_SCHEMA query; each non-null restriction adds an equality
			/// condition on the column at its position, as a parameter.
			/// </summary>
			private DataTable ReadInformationSchema(string sql, string[] restrictions, params string[] restrictionColumns)
			{
				using (var command = myConnection.CreateCommand())
				{
					// The loop stops at the shorter array. For example, {null, "dbo", "Orders"}
					// against catalog, schema and name appends "AND table_schema = ?" and "AND
					// table_name = ?". The positional ? markers make the parameter order match the
					// order in which conditions are appended.
					for (int i = 0; restrictions != null && i < restrictions.Length && i < restrictionColumns.Length; i++)
					{
						if (restrictions[i] != null)
						{
							sql += " AND " + restrictionColumns[i] + " = ?";
							var parameter = command.CreateParameter();
							parameter.Value = restrictions[i];
							command.Parameters.Add(parameter);
						}
					}

					command.CommandText = sql;
					var result = new DataTable();
					using (var reader = command.ExecuteReader())
					{
						result.Load(reader);
					}

					return result;
				}
			}

			/// <summary>
			/// The key columns of one table (catalog, schema, name), in key order, read from the
			/// key information of a schema-only query on it.
			/// </summary>
			private DataTable GetPrimaryKeys(object[] restrictions)
			{
				string[] names = ToStringRestrictions(restrictions);
				// The table name must be at position 2, after catalog and schema, because the
				// query needs a table to select from.
				if (names == null || names.Length < 3 || string.IsNullOrEmpty(names[2]))
				{
					throw new ArgumentException("The primary key rowset needs the table name restriction.", nameof(restrictions));
				}

				var result = new DataTable("PrimaryKeys");
				result.Columns.Add(TableCatalogColumn, typeof(string));
				result.Columns.Add(TableSchemaColumn, typeof(string));
				result.Columns.Add(TableNameColumn, typeof(string));
				result.Columns.Add(ColumnNameColumn, typeof(string));

				GetQuotes(out string prefix, out string suffix);
				// Empty parts are skipped and each remaining part is quoted with the suffix
				// doubled inside it. With "[" and "]", the names {null, "dbo", "Ord]er"} give
				// [dbo].[Ord]]er].
				var qualifiedName = string.Join(".", names.Take(3).Where(name => !string.IsNullOrEmpty(name))
					.Select(name => prefix + name.Replace(suffix, suffix + suffix) + suffix));

				using (var command = myConnection.CreateCommand())
				{
					command.CommandText = "SELECT * FROM " + qualifiedName;
					// SchemaOnly with KeyInfo returns column metadata without reading rows, and
					// marks key columns in IsKey.
					using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
					using (var columns = reader.GetSchemaTable())
					{
						foreach (DataRow column in columns.Rows)
						{
							// The pattern match skips rows where IsKey is DBNull or missing a
							// boolean.
							if (column["IsKey"] is bool isKey && isKey)
							{
								// Catalog, schema and table come from the restrictions, not from
								// the provider, so the rows echo what the caller asked for.
								result.Rows.Add(names[0], names[1], names[2], column["ColumnName"]);
							}
						}
					}
				}

				return result;
			}

			/// <summary>
			/// The identifier quotes of the provider as QUOTE_PREFIX and QUOTE_SUFFIX rows.
			/// </summary>
			private DataTable GetLiterals()
			{
				var result = new DataTable("DbInfoLiterals");
				result.Columns.Add(LiteralNameColumn, typeof(string));
				result.Columns.Add(LiteralValueColumn, typeof(string));

				GetQuotes(out string prefix, out string suffix);
				// A provider without quoting yields an empty table; the suffix row is added with
				// the prefix even if the suffix is empty.
				if (!string.IsNullOrEmpty(prefix))
				{
					result.Rows.Add("QUOTE_PREFIX", prefix);
					result.Rows.Add("QUOTE_SUFFIX", suffix);
				}

				return result;
			}

			private void GetQuotes(out string prefix, out string suffix)
			{
				// The marker is quoted by the provider and the text on each side of it becomes the
				// quotes: "[x]" gives prefix "[" and suffix "]".
				const string marker = "x";
				string quoted;
				if (myConnection is OdbcConnection odbcConnection)
				{
					// The ODBC builder needs the open connection to ask the driver for its quote
					// character.
					using (var builder = new OdbcCommandBuilder())
					{
						quoted = builder.QuoteIdentifier(marker, odbcConnection);
					}
				}
				else
				{
					using (var builder = DbProviderFactories.GetFactory(myConnection).CreateCommandBuilder())
					{
						// Without a command builder or a quote prefix the marker stays bare, so
						// prefix and suffix both come out empty.
						quoted = builder == null || string.IsNullOrEmpty(builder.QuotePrefix) ? marker : builder.QuotePrefix + marker + builder.QuoteSuffix;
					}
				}

				int index = quoted.IndexOf(marker, StringComparison.Ordinal);
				prefix = quoted.Substring(0, index);
				suffix = quoted.Substring(index + marker.Length);
			}

			private static string[] ToStringRestrictions(object[] restrictions)
			{
				// A restriction that is not a string becomes null, which GetSchema and
				// ReadInformationSchema treat as no restriction on that position; a null array
				// stays null.
				return restrictions?.Select(restriction => restriction as string).ToArray();
			}
		}
	}
}
