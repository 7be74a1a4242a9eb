using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Adapter for SQLite. Fill loads from the reader, and Update runs the configured command once
	/// for each changed row.
	/// </summary>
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

		protected override int Fill(DataTable dataTable, IDataReader dataReader)
		{
			try
			{
				// Rows loaded here are merged into any rows the table already holds, but the count
				// returned covers the whole table, not only the new rows.
				dataTable.Load(dataReader);
				return dataTable.Rows.Count;
			}
			catch (Exception ex)
			{
				throw new DataException("An error occurred while filling the DataTable.", ex);
			}
		}

		protected override int Update(DataRow[] dataRows, DataTableMapping tableMapping)
		{
			var rowsAffected = 0;

			// Rows are handled one at a time with no transaction, so a failure leaves earlier rows
			// written and stops at the failing row.
			foreach (var row in dataRows)
			{
				try
				{
					switch (row.RowState)
					{
						case DataRowState.Added:

							// Rows whose command is not set are skipped and are not counted.
							if (InsertCommand != null)
							{
								EnsureConnectionOpen(InsertCommand.Connection);
								// The command is run as configured; row values are not bound to
								// its parameters here.
								InsertCommand.ExecuteNonQuery();
								// The connection is closed after every row, including a connection
								// that was already open before the call.
								EnsureConnectionClosed(InsertCommand.Connection);
								rowsAffected++;
								row.AcceptChanges();
							}

							break;

						case DataRowState.Modified:

							if (UpdateCommand != null)
							{
								EnsureConnectionOpen(UpdateCommand.Connection);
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
								DeleteCommand.ExecuteNonQuery();
								EnsureConnectionClosed(DeleteCommand.Connection);
								rowsAffected++;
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
