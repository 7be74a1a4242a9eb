/*
 * Adapts SQLite commands to DbDataAdapter. Typed command properties hide the base ones, Fill loads
 * a reader straight into a DataTable, and Update runs the matching insert, update or delete
 * command row by row. For each row it opens the connection if needed, copies row values into
 * parameters through the table mapping, executes, closes the connection and accepts the row's
 * changes.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Telrirex.Data.Ado
{
	internal class SqliteDataAdapter : DbDataAdapter
	{
		public SqliteDataAdapter()
		{
		}

		public SqliteDataAdapter(SqliteCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}

		public SqliteDataAdapter(string selectCommandText, string connectionString)
		{
			SelectCommand = new SqliteCommand(selectCommandText, new SqliteConnection(connectionString));
		}

		public SqliteDataAdapter(string selectCommandText, SqliteConnection connection)
		{
			SelectCommand = new SqliteCommand(selectCommandText, connection);
		}

		/// <summary>
		/// The getter casts, so a non-SQLite command assigned through the base type makes it throw.
		/// </summary>
		public new SqliteCommand SelectCommand
		{
			get => (SqliteCommand)base.SelectCommand;
			set => base.SelectCommand = value;
		}

		public new SqliteCommand InsertCommand
		{
			get => (SqliteCommand)base.InsertCommand;
			set => base.InsertCommand = value;
		}

		public new SqliteCommand UpdateCommand
		{
			get => (SqliteCommand)base.UpdateCommand;
			set => base.UpdateCommand = value;
		}

		public new SqliteCommand DeleteCommand
		{
			get => (SqliteCommand)base.DeleteCommand;
			set => base.DeleteCommand = value;
		}

		/// <summary>
		/// Returns the table's total row count after loading, which includes rows it held before.
		/// Any failure is rethrown as DataException with the original as inner exception.
		/// </summary>
		protected override int Fill(DataTable dataTable, IDataReader dataReader)
		{
			try
			{
				dataTable.Load(dataReader);
				return dataTable.Rows.Count;
			}
			catch (Exception ex)
			{
				throw new DataException("An error occurred while filling the DataTable.", ex);
			}
		}

		/// <summary>
		/// Counts rows handled, not ExecuteNonQuery's result. Unchanged rows, and rows whose
		/// command is null, are left pending. The first failure stops the loop and is rethrown with
		/// the row state, and rows before it have already been accepted.
		/// </summary>
		protected override int Update(DataRow[] dataRows, DataTableMapping tableMapping)
		{
			var rowsAffected = 0;

			foreach (var row in dataRows)
			{
				try
				{
					switch (row.RowState)
					{
						case DataRowState.Added:

							if (InsertCommand != null)
							{
								EnsureConnectionOpen(InsertCommand.Connection);
								// Parameters that name a source column take the row's value
								// before the command runs.
								BindParameters(InsertCommand, row, tableMapping);
								InsertCommand.ExecuteNonQuery();
								// Closes after every row, even if the connection was open
								// beforehand.
								EnsureConnectionClosed(InsertCommand.Connection);
								rowsAffected++;
								// Accepting marks the row unchanged so a repeated Update skips it.
								row.AcceptChanges();
							}

							break;

						case DataRowState.Modified:

							if (UpdateCommand != null)
							{
								EnsureConnectionOpen(UpdateCommand.Connection);
								BindParameters(UpdateCommand, row, tableMapping);
								UpdateCommand.ExecuteNonQuery();
								EnsureConnectionClosed(UpdateCommand.Connection);
								rowsAffected++;
								row.AcceptChanges();
							}

							break;

						case DataRowState.Deleted:

							if (DeleteCommand != null)
							{
								EnsureConnectionOpen(DeleteCommand.Connection);
								BindParameters(DeleteCommand, row, tableMapping);
								DeleteCommand.ExecuteNonQuery();
								EnsureConnectionClosed(DeleteCommand.Connection);
								rowsAffected++;
								// For a deleted row, accepting removes it from its table.
								row.AcceptChanges();
							}

							break;
					}
				}
				catch (Exception ex)
				{
					throw new DataException(string.Format("An error occurred while updating the database for row state '{0}'.", row.RowState), ex);
				}
			}

			return rowsAffected;
		}

		private static void BindParameters(SqliteCommand command, DataRow row, DataTableMapping tableMapping)
		{
			foreach (SqliteParameter parameter in command.Parameters)
			{
				if (string.IsNullOrEmpty(parameter.SourceColumn))
				{
					continue;
				}

				// A mapped source column is read under its DataSet column name; without a mapping
				// the source column name is used as is.
				var columnName = tableMapping?.ColumnMappings.Contains(parameter.SourceColumn) == true ? tableMapping.ColumnMappings[parameter.SourceColumn].DataSetColumn : parameter.SourceColumn;
				// A deleted row holds only its original values.
				parameter.Value = row[columnName, row.RowState == DataRowState.Deleted ? DataRowVersion.Original : parameter.SourceVersion];
			}
		}

		/// <summary>
		/// A null or already open connection is left alone, and a failure to open becomes a
		/// DataException.
		/// </summary>
		private void EnsureConnectionOpen(DbConnection connection)
		{
			if (connection == null || connection.State == ConnectionState.Open)
			{
				return;
			}

			try
			{
				connection.Open();
			}
			catch (Exception ex)
			{
				throw new DataException("Failed to open the database connection.", ex);
			}
		}

		/// <summary>
		/// A null or already closed connection is left alone, and a failure to close becomes a
		/// DataException.
		/// </summary>
		private void EnsureConnectionClosed(DbConnection connection)
		{
			if (connection == null || connection.State == ConnectionState.Closed)
			{
				return;
			}

			try
			{
				connection.Close();
			}
			catch (Exception ex)
			{
				throw new DataException("Failed to close the database connection.", ex);
			}
		}
	}
}
