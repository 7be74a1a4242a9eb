using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Base of the data sources that reach a database through an ADO.NET provider. The schema is
	/// loaded on demand from the provider's metadata, captions come from the friendly-name tables
	/// when they are turned on, and queries are built by SqlQuery and run on a connection kept open
	/// per thread (or one shared connection) until Close.
	/// </summary>
	internal abstract partial class AdoDataSource : JetDataSource
	{
		#region Fields

		private readonly AdoDataSourceSchema myAdoSchema;

		private readonly Dictionary<int, DbConnection> myConnections = new Dictionary<int, DbConnection>();

		private readonly object myConnectionLock = new object();

		#endregion

		#region Constructors

		protected AdoDataSource(AdoDataSourceInfo info, AdoDataSourceSchema schema)
			: base(info, schema)
		{
			myAdoSchema = schema;
			CanUseAdoInterop = true;
			schema.TrimTrailingSpaces = info.TrimTrailingSpaces;
			schema.BlankMatchesNull = info.BlankFilterMatchesNull;
			schema.TablesRequested += HandleTablesRequested;
			schema.LiteralsRequested += HandleLiteralsRequested;
			schema.FavoritesChanged += Schema_FavoritesChanged;
		}

		#endregion

		#region Properties

		public new AdoDataSourceInfo Info => (AdoDataSourceInfo)base.Info;

		public virtual AdoDataSourceSchema AdoSchema => myAdoSchema;

		/// <summary>
		/// When false the provider's literals are not read through an interop connection and the
		/// built-in defaults are kept.
		/// </summary>
		protected bool CanUseAdoInterop { get; set; }

		protected virtual string ConnectionString => Info.ProviderConnectionString;

		protected virtual bool SupportsBatchQueryExecution => false;

		/// <summary>
		/// The open connection of the calling thread, or of the data source when connections are
		/// not made per thread. It is created and opened on first use and kept until Close.
		/// </summary>
		protected virtual DbConnection Connection
		{
			get
			{
				if (Disposed)
				{
					throw new ObjectDisposedException(GetType().Name);
				}

				lock (myConnectionLock)
				{
					int key = Info.ShouldCreateConnectionsPerThread ? Thread.CurrentThread.ManagedThreadId : 0;
					if (!myConnections.TryGetValue(key, out DbConnection connection))
					{
						connection = CreateConnection();
						myConnections.Add(key, connection);
					}

					if (connection.State == ConnectionState.Broken)
					{
						connection.Close();
					}

					if (connection.State == ConnectionState.Closed)
					{
						using (Impersonator.Impersonate())
						{
							OpenConnection(connection);
						}
					}

					return connection;
				}
			}
		}

		#endregion

		#region Abstract members

		protected abstract DbConnection CreateConnection();

		protected abstract DbDataAdapter CreateDataAdapter(string query, DbConnection connection);

		protected abstract IEnumerator<AdoTableInfo> LoadTables(GetObjectCaptionDelegate getObjectCaption);

		protected abstract IEnumerator<FieldInfo> LoadFields(AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption);

		protected abstract IEnumerator<string> LoadPrimaryKey(AdoTableInfo table);

		protected virtual IEnumerator<TableLink> LoadForeignKeys(AdoTableInfo table)
		{
			yield break;
		}

		#endregion

		#region Open and close

		/// <summary>
		/// Opening makes the first connection, so a wrong connection string fails here.
		/// </summary>
		public override void Open()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}

			if (State == DataSourceState.Closed)
			{
				var connection = Connection;
				State = DataSourceState.Open;
			}
		}

		public override void Close()
		{
			lock (myConnectionLock)
			{
				foreach (var connection in myConnections.Values)
				{
					connection.Close();
					connection.Dispose();
				}

				myConnections.Clear();
			}

			State = DataSourceState.Closed;
		}

		/// <summary>
		/// Closes only the calling thread's connection; the data source stays open.
		/// </summary>
		public void CloseCurrentThread()
		{
			lock (myConnectionLock)
			{
				int key = Info.ShouldCreateConnectionsPerThread ? Thread.CurrentThread.ManagedThreadId : 0;
				if (myConnections.TryGetValue(key, out DbConnection connection))
				{
					connection.Close();
					connection.Dispose();
					myConnections.Remove(key);
				}
			}
		}

		protected virtual void OpenConnection(DbConnection connection)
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

		/// <summary>
		/// A command on this thread's open connection, with the configured timeout.
		/// </summary>
		public DbCommand CreateCommand()
		{
			var command = Connection.CreateCommand();
			command.CommandTimeout = Info.CommandTimeout;
			return command;
		}

		protected virtual IDataReader OpenReader(string query)
		{
			var command = CreateCommand();
			command.CommandText = query;
			try
			{
				return command.ExecuteReader();
			}
			catch (DbException exception)
			{
				throw new DataProviderException(exception.Message, exception);
			}
		}

		protected override string[] LoadCompanies(string companyFilter)
		{
			return new string[0];
		}

		protected override void Dispose(bool disposing)
		{
			if (!Disposed && disposing)
			{
				myAdoSchema.TablesRequested -= HandleTablesRequested;
				myAdoSchema.LiteralsRequested -= HandleLiteralsRequested;
				myAdoSchema.FavoritesChanged -= Schema_FavoritesChanged;
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
