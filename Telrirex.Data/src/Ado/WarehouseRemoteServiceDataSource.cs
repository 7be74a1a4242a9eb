/*
 * Serves warehouse data by calling a remote service over HTTPS through a session-based channel,
 * with one client per managed thread held in Clients and made on first use by the Client property.
 * Public query methods verify the connection, which opens a company when none is current, then
 * convert filters and forward to the calling thread's client. Each client call turns service
 * faults and transport failures into the program's own exceptions, aborting the channel on
 * transport failures. Schema and key loads open a closed client for the call and close it again in
 * finally. Close shuts and disposes every client and empties the map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Jet.Encryption;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.CustomContexts;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Data.Ado
{
	internal class WarehouseRemoteServiceDataSource : WarehouseDataSourceBase, IUniversalRemoteServiceDataSourceDrilldown
	{
		#region Client

		/// <summary>
		/// Wraps one service channel. The public constructor builds the address and credentials
		/// before the base class makes the channel, then Init copies the settings into
		/// WarehouseClientDataSourceContext.Current, a context other code reads.
		/// </summary>
		private class WarehouseRemoteServiceClient : RemoteDataServiceClientBase<IWarehouseRemoteDataService, WarehouseRemoteServiceDataSourceInfo>, IWarehouseRemoteDataService, IRemoteDataService, IJetDataSource, IDisposable, IRemoteLookupQuery
		{
			private static EndpointAddress GetAddress(WarehouseRemoteServiceDataSourceInfo info)
			{
				var uriBuilder = new UriBuilder("https", info.Server, info.Port, $"{info.Instance}/WarehouseRemoteDataService/warehouseremotedataservice.svc");

				// An empty or blank Server leaves no host. It is rejected here, before the Uri is
				// built and before any channel exists.
				if (string.IsNullOrWhiteSpace(uriBuilder.Host))
				{
					throw new RemoteDataServiceServerNotSpecifiedException();
				}

				return new EndpointAddress(uriBuilder.Uri);
			}

			/// <summary>
			/// GetUserDomain takes the user and the domain by ref, so it may rewrite either before
			/// they go into the credential. Init repeats the same step for the values it stores.
			/// </summary>
			private static NetworkCredential GetCredentials(WarehouseRemoteServiceDataSourceInfo info)
			{
				string userName = info.UserId.Value;
				string domain = info.Domain.Value;

				WindowsUserImpersonator.GetUserDomain(ref userName, ref domain);

				return new NetworkCredential(userName, info.Password, domain);
			}

			/// <summary>
			/// The address and credentials come from static helpers because they are needed as
			/// constructor arguments before the base constructor runs.
			/// </summary>
			public WarehouseRemoteServiceClient(WarehouseRemoteServiceDataSourceInfo info)
				: this(GetAddress(info), GetCredentials(info), info.Timeout.Value)
			{
				Init(info);
			}

			/// <summary>
			/// timeout is a number of seconds, so 90 becomes a binding timeout of 1 minute 30
			/// seconds. The delegation level is set on both the client credentials and the channel
			/// factory credentials.
			/// </summary>
			private WarehouseRemoteServiceClient(EndpointAddress address, NetworkCredential credentials, int timeout)
				: base(JetServiceBindings.CreateSecureSessionfulBinding(new TimeSpan(0, 0, timeout)), address)
			{
				if (credentials != null)
				{
					ClientCredentials.Windows.ClientCredential = credentials;
				}

				ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Delegation;
				ChannelFactory.Credentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Delegation;
			}

			#region Methods

			/// <summary>
			/// The cast throws if info is not a WarehouseRemoteServiceDataSourceInfo. The user,
			/// password and domain go into the context only after Encrypt with a fixed key, never
			/// as plain text.
			/// </summary>
			protected override void Init(Telrirex.Data.Shared.DataSourceInfo info)
			{
				Info = (WarehouseRemoteServiceDataSourceInfo)info;

				WarehouseClientDataSourceContext.Current.DataSourceName = Info.Name;
				WarehouseClientDataSourceContext.Current.DisplayRecordCount = Info.DisplayRecordCount;
				WarehouseClientDataSourceContext.Current.DisplayEmptyTables = Info.DisplayEmptyTables;
				WarehouseClientDataSourceContext.Current.DefaultCompany = Info.DefaultCompany;
				WarehouseClientDataSourceContext.Current.FriendlyGroupName = Info.FriendlyGroupName;
				WarehouseClientDataSourceContext.Current.FriendlyNames = Info.FriendlyNames;
				WarehouseClientDataSourceContext.Current.FriendlyNameDisplayFormat = (SchemaObjectDisplayFormat)Info.FriendlyNameDisplayFormat;

				string userName = Info.UserId.Value;
				string domain = Info.Domain.Value;

				WindowsUserImpersonator.GetUserDomain(ref userName, ref domain);
				WarehouseClientDataSourceContext.Current.UserId = userName.Encrypt(3238236979722433947u);
				WarehouseClientDataSourceContext.Current.Password = Info.Password.Value.Encrypt(3238236979722433947u);
				WarehouseClientDataSourceContext.Current.Domain = domain.Encrypt(3238236979722433947u);

				WarehouseClientDataSourceContext.Current.ShowBinaryFieldsInDrilldown = Info.ShowBinaryFieldsInDrilldown.Value;
			}

			/// <summary>
			/// The version to check is read from the shared context, not from Info.
			/// </summary>
			protected override void ValidateServiceVersion()
			{
				ValidateServiceVersion(WarehouseClientDataSourceContext.Current.ServiceVersion);
			}

			#endregion Methods

			#region IWarehouseRemoteDataService Members

			public TableDictionary GetTables()
			{
				// Every service call below uses this same mapping. The catch order matters because
				// EndpointNotFoundException, MessageSecurityException and FaultException all
				// derive from CommunicationException; if they came after it, they would be caught
				// as generic communication errors. A JetUnexpectedFault carries a serialized
				// exception, which is rebuilt and thrown without aborting the channel.
				try
				{
					return Channel.GetTables();
				}
				catch (FaultException<JetUnexpectedFault> exception)
				{
					throw exception.Detail.Info.Deserialize();
				}
				catch (System.TimeoutException exception)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(exception);
				}
				catch (EndpointNotFoundException exception)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), exception);
				}
				catch (System.ServiceModel.Security.MessageSecurityException exception)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, exception);
				}
				catch (CommunicationException exception)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(exception);
				}
			}

			/// <summary>
			/// Passes the table name to the service unchanged and uses the same error mapping as
			/// GetTables.
			/// </summary>
			public FieldDictionary GetFields(string table)
			{
				try
				{
					return Channel.GetFields(table);
				}
				catch (FaultException<JetUnexpectedFault> exception)
				{
					throw exception.Detail.Info.Deserialize();
				}
				catch (System.TimeoutException exception)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(exception);
				}
				catch (EndpointNotFoundException exception)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), exception);
				}
				catch (System.ServiceModel.Security.MessageSecurityException exception)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, exception);
				}
				catch (CommunicationException exception)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(exception);
				}
			}

			#endregion IWarehouseRemoteDataService Members

			#region IJetDataSource Members

			/// <summary>
			/// Implements the interface member explicitly and returns the same Info, typed as the
			/// base DataSourceInfo.
			/// </summary>
			DataSourceInfo IJetDataSource.Info => this.Info;

			public DataSourceSchema Schema => throw new NotImplementedException();

			#endregion IJetDataSource Members

			#region IRemoteDataService Members

			public string[] GetFriendlyNameGroups()
			{
				try
				{
					return Channel.GetFriendlyNameGroups();
				}
				catch (FaultException<JetUnexpectedFault> exception)
				{
					throw exception.Detail.Info.Deserialize();
				}
				catch (System.TimeoutException exception)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(exception);
				}
				catch (EndpointNotFoundException exception)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), exception);
				}
				catch (System.ServiceModel.Security.MessageSecurityException exception)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, exception);
				}
				catch (CommunicationException exception)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(exception);
				}
			}

			public TableLinkCollection GetForeignKeys(string table)
			{
				try
				{
					return Channel.GetForeignKeys(table);
				}
				catch (FaultException<JetUnexpectedFault> exception)
				{
					throw exception.Detail.Info.Deserialize();
				}
				catch (System.TimeoutException exception)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(exception);
				}
				catch (EndpointNotFoundException exception)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), exception);
				}
				catch (System.ServiceModel.Security.MessageSecurityException exception)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, exception);
				}
				catch (CommunicationException exception)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(exception);
				}
			}

			public FieldCollection GetPrimaryKey(string table)
			{
				try
				{
					return Channel.GetPrimaryKey(table);
				}
				catch (FaultException<JetUnexpectedFault> exception)
				{
					throw exception.Detail.Info.Deserialize();
				}
				catch (System.TimeoutException exception)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(exception);
				}
				catch (EndpointNotFoundException exception)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), exception);
				}
				catch (System.ServiceModel.Security.MessageSecurityException exception)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, exception);
				}
				catch (CommunicationException exception)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(exception);
				}
			}

			public DataTable GetValueCaptionTable(string table, string field)
			{
				try
				{
					return Channel.GetValueCaptionTable(table, field);
				}
				catch (FaultException<JetUnexpectedFault> exception)
				{
					throw exception.Detail.Info.Deserialize();
				}
				catch (System.TimeoutException exception)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(exception);
				}
				catch (EndpointNotFoundException exception)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), exception);
				}
				catch (System.ServiceModel.Security.MessageSecurityException exception)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, exception);
				}
				catch (CommunicationException exception)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(exception);
				}
			}

			public DataTable ExecuteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo = null)
			{
				try
				{
					return Channel.ExecuteDrilldownQuery(query, queryStringInfo);
				}
				catch (FaultException<JetUnexpectedFault> exception)
				{
					throw exception.Detail.Info.Deserialize();
				}
				catch (System.TimeoutException exception)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(exception);
				}
				catch (EndpointNotFoundException exception)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), exception);
				}
				catch (System.ServiceModel.Security.MessageSecurityException exception)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, exception);
				}
				catch (CommunicationException exception)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(exception);
				}
			}

			#endregion IRemoteDataService Members

			public override void OpenCompany()
			{
				throw new CompaniesNotSupportedException();
			}

			public override void OpenCompany(string company)
			{
				throw new CompaniesNotSupportedException();
			}

			/// <summary>
			/// Runs the queries one at a time through ExecuteQuery, so result i belongs to
			/// queries[i]. An exception stops the remaining queries.
			/// </summary>
			protected override object[] RunExecuteQueries(IQuery[] queries)
			{
				var result = new List<object>();

				foreach (var query in queries)
				{
					result.Add(ExecuteQuery(query));
				}

				return result.ToArray();
			}

			public event System.EventHandler<QueryProgressReportedEventArgs> QueryProgressReported
			{
				add
				{
					throw new NotImplementedException();
				}

				remove
				{
					throw new NotImplementedException();
				}
			}

			/// <summary>
			/// Explicit IDisposable forwards to the base Dispose.
			/// </summary>
			void IDisposable.Dispose()
			{
				Dispose();
			}
		}

		#endregion Client

		#region Fields


		/// <summary>
		/// Made on first use by QueryConverter and then reused.
		/// </summary>
		private SqlRemoteDataServiceQueryConverter myQueryConverter;
		#endregion Fields

		#region Properties

		/// <summary>
		/// Returns the client stored under the current thread's id, building one with the factory
		/// when none is stored. A new client is opened only if the data source is already Open. A
		/// thread that arrives after Open therefore gets a usable channel, while before Open the
		/// client stays closed for Open to handle.
		/// </summary>
		private WarehouseRemoteServiceClient Client
		{
			get
			{
				return Clients.TryAdd(Thread.CurrentThread.ManagedThreadId, () =>
				{
					var client = new WarehouseRemoteServiceClient((WarehouseRemoteServiceDataSourceInfo)Info);

					if (this.State == DataSourceState.Open)
					{
						client.Open();
					}

					return client;
				});
			}
		}

		/// <summary>
		/// Built from AdoSchema the first time a query is converted and kept for later queries.
		/// </summary>
		private SqlRemoteDataServiceQueryConverter QueryConverter => myQueryConverter ?? (myQueryConverter = new SqlRemoteDataServiceQueryConverter(AdoSchema));

		#endregion Properties
		/// <summary>
		/// Keyed by ManagedThreadId so that each thread uses its own channel.
		/// </summary>
		private LargeDictionary<int, WarehouseRemoteServiceClient> Clients { get; } = new LargeDictionary<int, WarehouseRemoteServiceClient>();

		public WarehouseRemoteServiceDataSource(WarehouseRemoteServiceDataSourceInfo info)
			: base(info)
		{
		}

		#region Methods

		/// <summary>
		/// Only the calling thread's client is opened here; other threads' clients open as they are
		/// first read through Client.
		/// </summary>
		public override void Open()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException("GpRemoteServiceDataSource");
			}

			if (this.State == DataSourceState.Closed)
			{
				try
				{
					if (Client.State == DataSourceState.Closed)
					{
						Client.Open();
					}

					this.State = DataSourceState.Open;
				}
				catch (RemoteDataServiceCertificateValidationException)
				{
					// After a certificate failure the thread's client is dropped, so the next
					// attempt builds a fresh one instead of reusing it.
					Clients.Remove(Thread.CurrentThread.ManagedThreadId);

					throw;
				}
			}
		}

		/// <summary>
		/// Each client's errors are swallowed so that one broken channel does not keep the others
		/// from being closed and disposed. The map is then cleared, so the next access builds new
		/// clients.
		/// </summary>
		public override void Close()
		{
			if (this.State == DataSourceState.Open)
			{
				foreach (var client in Clients.Values)
				{
					try
					{
						client.Close();
						client.CloseSession();
						client.Dispose();
					}
					catch
					{ }
				}

				Clients.Clear();

				this.State = DataSourceState.Closed;
			}
		}

		public override string[] GetFriendlyNameGroups()
		{
			VerifyConnectionOpen();

			return this.Client.GetFriendlyNameGroups();
		}

		/// <summary>
		/// Filters are converted before the array is passed to the client.
		/// </summary>
		public override object[] ExecuteQueries(IQuery[] queries)
		{
			VerifyConnectionOpen();

			this.QueryConverter.ConvertFilters(queries);

			return this.Client.ExecuteQueries(queries);
		}

		public override object ExecuteQuery(IQuery query)
		{
			VerifyConnectionOpen();

			this.QueryConverter.ConvertFilters(new IQuery[] { query });

			return this.Client.ExecuteQuery(query);
		}

		/// <summary>
		/// The base check runs first. A company is then opened when CurrentCompany is null or
		/// empty.
		/// </summary>
		protected override void VerifyConnectionOpen()
		{
			base.VerifyConnectionOpen();

			if (string.IsNullOrEmpty(CurrentCompany))
			{
				OpenCompany();
			}
		}

		/// <summary>
		/// Both arguments are required here, although the client treats queryStringInfo as
		/// optional.
		/// </summary>
		public DataTable ExecuteRemoteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo)
		{
			if (query == null)
			{
				throw new ArgumentNullException("query");
			}

			if (queryStringInfo == null)
			{
				throw new ArgumentNullException("queryStringInfo");
			}

			VerifyConnectionOpen();

			return this.Client.ExecuteDrilldownQuery(query, queryStringInfo);
		}

		protected override System.Data.DataView GetFriendlyFieldMap(string tableName)
		{
			return null;
		}

		protected override System.Data.DataView GetFriendlyTableMap()
		{
			return null;
		}

		/// <summary>
		/// Records the thread client's state and opens the client if it was closed. The finally
		/// block closes it again only in that case, so a client that was already open stays open.
		/// The table list is fetched before the finally block runs; only the Cast over it is lazy.
		/// </summary>
		protected override IEnumerator<AdoTableInfo> LoadTables(GetObjectCaptionDelegate getObjectCaption)
		{
			var restoreState = Client.State;

			try
			{
				if (restoreState == DataSourceState.Closed)
				{
					Client.Open();
				}

				return Client.GetTables().Cast<AdoTableInfo>().GetEnumerator();
			}
			finally
			{
				if (restoreState == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Same state restore as LoadTables. When the client was already open, a missing company is
		/// also opened before the fields are fetched.
		/// </summary>
		protected override IEnumerator<FieldInfo> LoadFields(AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption)
		{
			var restoreState = Client.State;

			try
			{
				if (restoreState == DataSourceState.Closed)
				{
					Client.Open();
				}
				else if (string.IsNullOrEmpty(CurrentCompany))
				{
					OpenCompany();
				}

				return Client.GetFields(table.Name).GetEnumerator();
			}
			finally
			{
				if (restoreState == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// A sender that is not an AdoTableInfo adds nothing, but the finally block still restores
		/// the client's state.
		/// </summary>
		protected override void HandleForeignKeysRequested(object sender, ItemsRequestedEventArgs<TableLinkCollection> e)
		{
			var restoreState = Client.State;

			try
			{
				if (restoreState == DataSourceState.Closed)
				{
					Client.Open();
				}

				if (!(sender is AdoTableInfo table))
				{
					return;
				}

				e.Items.AddRange(Client.GetForeignKeys(table.Name));
			}
			finally
			{
				if (restoreState == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Same pattern as HandleForeignKeysRequested, but filling e with the table's primary key
		/// fields.
		/// </summary>
		protected override void HandlePrimaryKeyRequested(object sender, ItemsRequestedEventArgs<FieldCollection> e)
		{
			var restoreState = Client.State;

			try
			{
				if (restoreState == DataSourceState.Closed)
				{
					Client.Open();
				}

				if (!(sender is AdoTableInfo table))
				{
					return;
				}

				e.Items.AddRange(Client.GetPrimaryKey(table.Name));
			}
			finally
			{
				if (restoreState == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Only numeric fields get captions. Each row maps VPN, converted to int, to VFN; for
		/// example, a row with VPN 2 and VFN "Closed" sets e.ValueCaptions[2] to "Closed". The
		/// using block disposes the table returned by the service.
		/// </summary>
		protected override void HandleValueCaptionsRequested(object sender, ValueCaptionEventArgs e)
		{
			if (!(sender is AdoTableInfo table))
			{
				return;
			}

			if (Schema.FieldIsNumeric(table.Fields[e.FieldId]))
			{
				using (var resultTable = Client.GetValueCaptionTable(table.Name, e.FieldId))
				{
					if (resultTable != null)
					{
						foreach (DataRow row in resultTable.Rows)
						{
							var value = Convert.ToInt32(row["VPN"]);
							var caption = Convert.ToString(row["VFN"]);

							e.ValueCaptions[value] = caption;
						}

						return;
					}
				}
			}
		}

		/// <summary>
		/// The Disposed check turns repeated calls into no-ops. Base disposal runs first, then
		/// Close shuts every thread's client when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				base.Dispose(disposing);

				if (disposing)
				{
					Close();
				}
			}
		}

		#endregion Methods
	}
}
