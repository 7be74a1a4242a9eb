/*
 * Exposes a remote data service as an ADO-style data source: the outer class keeps one WCF client
 * per managed thread and forwards queries, company selection, schema loading and drilldown
 * requests to it. The nested client builds an HTTPS endpoint and Windows credentials from the data
 * source info, and copies display options and encrypted credentials into the ambient client
 * context. Each service call it defines rethrows service faults as the deserialized remote
 * exception, and turns transport errors into an aborted channel plus a data service exception.
 * Schemas are cached per company. Most of their lazy request events are answered by handlers that,
 * when the thread's client is closed, open it with the default company for that one call and close
 * it again. Opening the data source opens the current thread's client; closing it tears down every
 * thread's client and clears the current company.
 */
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Jet.Encryption;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.CustomContexts;
using Telrirex.Services.Shared.Models;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.ServiceModel;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Represents a connection to a remote data service using GP drilldown.
	/// </summary>
	internal class GpRemoteServiceDataSource : GpDataSourceBase, IUniversalRemoteServiceDataSourceDrilldown
	{
		/// <summary>
		/// WCF client for the remote service; the outer class creates one per thread and reaches it
		/// through the Client property.
		/// </summary>
		private class GpRemoteServiceClient : RemoteDataServiceClientBase<IGpRemoteDataService, GpRemoteServiceDataSourceInfo>, IGpRemoteDataService
		{
			/// <summary>
			/// Key handed to Encrypt for the user, password and domain strings that Init places in
			/// the shared client context; changing it changes the encrypted values those context
			/// fields hold.
			/// </summary>
			private const ulong ContextEncryptionKey = 3238236979722433947ul;

			private static EndpointAddress GetAddress(GpRemoteServiceDataSourceInfo info)
			{
				var uriBuilder = new UriBuilder("https", info.Server, info.Port, string.Format("{0}/GpRemoteDataService/gpremotedataservice.svc", info.Instance));
				// A blank host can produce no usable endpoint, so it is reported as a missing
				// server instead of failing later in the channel.
				if (!string.IsNullOrWhiteSpace(uriBuilder.Host)) return new EndpointAddress(uriBuilder.Uri);
				throw new RemoteDataServiceServerNotSpecifiedException();
			}

			private static NetworkCredential GetCredentials(GpRemoteServiceDataSourceInfo info)
			{
				var userId = info.UserId.Value;
				var domain = info.Domain.Value;
				// The user and domain pair is adjusted in place before the credential is built;
				// Init repeats the same step so the context carries the same pair as the Windows
				// credential.
				WindowsUserImpersonator.GetUserDomain(ref userId, ref domain);
				return new NetworkCredential(userId, info.Password, domain);
			}

			/// <summary>
			/// Address and credentials are computed by static helpers because the base constructor
			/// needs the binding and address before any instance code runs; Init then fills the
			/// shared context.
			/// </summary>
			public GpRemoteServiceClient(GpRemoteServiceDataSourceInfo info)
				: this(GetAddress(info), GetCredentials(info), info.Timeout.Value)
			{
				Init(info);
			}

			/// <summary>
			/// The timeout is in seconds and becomes the binding's time span, e.g. 90 gives 1
			/// minute 30 seconds.
			/// </summary>
			private GpRemoteServiceClient(EndpointAddress address, NetworkCredential credentials, int timeout)
				: base(JetServiceBindings.CreateSecureSessionfulBinding(new TimeSpan(0, 0, timeout)), address)
			{
				// When no credential is given, the client keeps its default Windows credential.
				if (credentials != null) ClientCredentials.Windows.ClientCredential = credentials;
				// Delegation lets the service use the caller's Windows identity onward; it is set
				// on both the client credentials and the channel factory credentials.
				ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Delegation;
				ChannelFactory.Credentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Delegation;
			}

			/// <summary>
			/// Casts to GpRemoteServiceDataSourceInfo, so any other info type throws here, and then
			/// writes display settings and credentials into GpClientDataSourceContext.Current.
			/// </summary>
			protected override void Init(DataSourceInfo info)
			{
				Info = (GpRemoteServiceDataSourceInfo)info;

				GpClientDataSourceContext.Current.DataSourceName = Info.Name;
				GpClientDataSourceContext.Current.DisplayRecordCount = Info.DisplayRecordCount;
				GpClientDataSourceContext.Current.DisplayEmptyTables = Info.DisplayEmptyTables;
				GpClientDataSourceContext.Current.DefaultCompany = Info.DefaultCompany;

				GpClientDataSourceContext.Current.FriendlyGroupName = Info.FriendlyGroupName;
				GpClientDataSourceContext.Current.FriendlyNames = Info.FriendlyNames;
				// The stored format number is cast straight to the enum, so it must match a
				// SchemaObjectDisplayFormat value.
				GpClientDataSourceContext.Current.FriendlyNameDisplayFormat = (SchemaObjectDisplayFormat)Info.FriendlyNameDisplayFormat;

				var userId = Info.UserId.Value;
				var domain = Info.Domain.Value;
				WindowsUserImpersonator.GetUserDomain(ref userId, ref domain);
				// Credentials go into the context only in encrypted form, all three under
				// ContextEncryptionKey.
				GpClientDataSourceContext.Current.UserId = userId.Encrypt(ContextEncryptionKey);
				GpClientDataSourceContext.Current.Password = Info.Password.Value.Encrypt(ContextEncryptionKey);
				GpClientDataSourceContext.Current.Domain = domain.Encrypt(ContextEncryptionKey);
			}

			/// <summary>
			/// Copies the client's current company into the shared context so later calls carry it.
			/// </summary>
			protected override void SetContextCompany()
			{
				GpClientDataSourceContext.Current.CurrentCompany = CurrentCompany;
			}

			/// <summary>
			/// Checks the service version recorded on the shared context through the base class
			/// overload.
			/// </summary>
			protected override void ValidateServiceVersion()
			{
				ValidateServiceVersion(GpClientDataSourceContext.Current.ServiceVersion);
			}

			/// <summary>
			/// Fetches the table list; its catch blocks set the pattern every service call below
			/// repeats.
			/// </summary>
			public TableDictionary GetTables()
			{
				try
				{
					return Channel.GetTables();
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					// Service-side failures arrive as a JetUnexpectedFault whose Info is turned
					// back into an exception and thrown; unlike the other catches, this one leaves
					// the channel unaborted.
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					// The channel is aborted before wrapping the error, so a timed-out session is
					// torn down instead of being reused in a broken state.
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					// The endpoint address goes into the exception so the unreachable URL is
					// visible to the caller.
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					// Message security failures are reported as impersonation problems for the
					// configured user id.
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					// CommunicationException is the base type of the fault, endpoint and security
					// exceptions above, so it has to stay last or it would catch them first.
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Fetches the fields of the named table with the same error translation as GetTables.
			/// </summary>
			public FieldDictionary GetFields(string table)
			{
				try
				{
					return Channel.GetFields(table);
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Fetches the account dictionary answered to the schema's AccountsRequested event.
			/// </summary>
			public GpAccountDictionary GetAccounts()
			{
				try
				{
					return Channel.GetAccounts();
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Returns the service's first open year as a plain integer.
			/// </summary>
			public int GetFirstOpenYear()
			{
				try
				{
					return Channel.GetFirstOpenYear();
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Returns the current budget ids used by GpSchema_CurrentBudgetIdsRequested.
			/// </summary>
			public StringCollection GetCurrentBudgetIds()
			{
				try
				{
					return Channel.GetCurrentBudgetIds();
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Returns the budget collection for the schema's BudgetsRequested event.
			/// </summary>
			public GpBudgetCollection GetBudgets()
			{
				try
				{
					return Channel.GetBudgets();
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Returns the service's current year for the schema's CurrentYearRequested event.
			/// </summary>
			public int GetCurrentYear()
			{
				try
				{
					return Channel.GetCurrentYear();
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Returns the fiscal year definitions for the schema's FiscalYearsRequested event.
			/// </summary>
			public GpYearDefinitionCollection GetFiscalYears()
			{
				try
				{
					return Channel.GetFiscalYears();
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			#region IJetDataSource

			/// <summary>
			/// Explicit interface member exposing the typed info as the general DataSourceInfo.
			/// </summary>
			DataSourceInfo IJetDataSource.Info => Info;

			/// <summary>
			/// Lists friendly-name groups from the service; the outer GetFriendlyNameGroups reaches
			/// it after verifying the connection.
			/// </summary>
			public string[] GetFriendlyNameGroups()
			{
				try
				{
					return Channel.GetFriendlyNameGroups();
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// The client carries no schema of its own; reading this property always throws.
			/// </summary>
			public DataSourceSchema Schema => throw new NotSupportedException();

			/// <summary>
			/// Fetches the foreign keys of one table for HandleForeignKeysRequested.
			/// </summary>
			public TableLinkCollection GetForeignKeys(string table)
			{
				try
				{
					return Channel.GetForeignKeys(table);
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Fetches the primary key fields of one table for HandlePrimaryKeyRequested.
			/// </summary>
			public FieldCollection GetPrimaryKey(string table)
			{
				try
				{
					return Channel.GetPrimaryKey(table);
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Fetches the lookup table of values and captions for one field; the caller treats a
			/// null result as no lookup.
			/// </summary>
			public DataTable GetValueCaptionTable(string table, string field)
			{
				try
				{
					return Channel.GetValueCaptionTable(table, field);
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Runs a drilldown query on the service; queryStringInfo may be null here, while the
			/// outer ExecuteRemoteDrilldownQuery requires it.
			/// </summary>
			public DataTable ExecuteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo = null)
			{
				try
				{
					return Channel.ExecuteDrilldownQuery(query, queryStringInfo);
				}
				catch (FaultException<JetUnexpectedFault> fex)
				{
					throw GartaDex.ExceptionExtensions.Deserialize(fex.Detail.Info);
				}
				catch (TimeoutException tex)
				{
					Abort();
					throw new RemoteDataServiceTimeoutException(tex);
				}
				catch (EndpointNotFoundException enfex)
				{
					Abort();
					throw new RemoteDataServiceEndpointNotFoundException(Endpoint.Address.ToString(), enfex);
				}
				catch (System.ServiceModel.Security.MessageSecurityException msex)
				{
					Abort();
					throw new ImpersonationException(Info.UserId, msex);
				}
				catch (CommunicationException cex)
				{
					Abort();
					throw new RemoteDataServiceCommunicationException(cex);
				}
			}

			/// <summary>
			/// Progress reporting is not offered by this client: both subscribing and unsubscribing
			/// throw.
			/// </summary>
			public event EventHandler<QueryProgressReportedEventArgs> QueryProgressReported
			{
				add => throw new NotSupportedException();
				remove => throw new NotSupportedException();
			}

			/// <summary>
			/// Routes the interface Dispose to the client's own Dispose.
			/// </summary>
			void IDisposable.Dispose() => this.Dispose();
			#endregion
		}

		/// <summary>
		/// Created on first use by QueryConverter and then reused.
		/// </summary>
		private SqlRemoteDataServiceQueryConverter myQueryConverter;
		/// <summary>
		/// Each managed thread gets its own client keyed by thread id; the factory builds a client
		/// for the current thread and opens it right away only if the data source is already open.
		/// </summary>
		private GpRemoteServiceClient Client
			=> Clients.TryAdd(System.Threading.Thread.CurrentThread.ManagedThreadId, () =>
			{
				var client = new GpRemoteServiceClient((GpRemoteServiceDataSourceInfo)Info);
				if (State == DataSourceState.Open) client.Open();
				return client;
			});

		/// <summary>
		/// Built lazily from Schema the first time filters need converting.
		/// </summary>
		private SqlRemoteDataServiceQueryConverter QueryConverter => myQueryConverter ?? (myQueryConverter = new SqlRemoteDataServiceQueryConverter(Schema));

		/// <summary>
		/// Schemas cached by company name, so switching companies keeps earlier schemas instead of
		/// rebuilding them.
		/// </summary>
		private LargeDictionary<string, AdoDataSourceSchema> CompanySchemas { get; } = new LargeDictionary<string, AdoDataSourceSchema>();

		/// <summary>
		/// Per-thread clients; Close walks and clears this whole map, while a failed Open removes
		/// only the current thread's entry.
		/// </summary>
		private LargeDictionary<int, GpRemoteServiceClient> Clients { get; } = new LargeDictionary<int, GpRemoteServiceClient>();

		/// <summary>
		/// Serializes AdoSchema reads, which open and may close the data source while building a
		/// schema.
		/// </summary>
		private object SchemaLock { get; set; } = new object();

		public GpRemoteServiceDataSource(GpRemoteServiceDataSourceInfo info)
			: base(info)
		{ }

		/// <summary>
		/// Opening an already open data source does nothing; a disposed one throws.
		/// </summary>
		public override void Open()
		{
			if (Disposed) throw new ObjectDisposedException("GpRemoteServiceDataSource");

			if (State == DataSourceState.Closed)
			{
				try
				{
					// Only the current thread's client is opened here; clients for other threads
					// open when first created while the state is Open.
					if (Client.State == DataSourceState.Closed)
						Client.Open();
					State = DataSourceState.Open;
				}
				catch (RemoteDataServiceCertificateValidationException)
				{
					// After a certificate validation failure the thread's client is dropped, so
					// the next attempt builds a fresh client instead of reusing the failed one.
					Clients.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
					throw;
				}
			}
		}

		public override void Close()
		{
			// The company is cleared even when the data source is already closed, so the next
			// query opens the default company again.
			CurrentCompany = string.Empty;
			if (State == DataSourceState.Open)
			{
				foreach (var client in Clients.Values)
				{
					try
					{
						// Each client is closed, its session ended and then disposed; any
						// exception is swallowed so one failing client does not stop the others
						// from being released.
						client.Close();
						client.CloseSession();
						client.Dispose();
					}
					catch { }
				}
				// Emptying the map means later calls build new clients instead of reusing disposed
				// ones.
				Clients.Clear();
				State = DataSourceState.Closed;
			}
		}

		/// <summary>
		/// Opens the company configured as the default in the data source info.
		/// </summary>
		public override void OpenCompany()
		{
			OpenCompany(Info.DefaultCompany);
		}

		public override void OpenCompany(string company)
		{
			// Null or empty names fall back to the default company.
			if (string.IsNullOrEmpty(company))
				company = Info.DefaultCompany;
			// The service is told first; if it rejects the company, the base class and
			// CurrentCompany keep their previous values.
			Client.OpenCompany(company);

			base.OpenCompany(company);
			CurrentCompany = company;
		}

		/// <summary>
		/// Requires an open connection and a company before asking the service.
		/// </summary>
		public override string[] GetFriendlyNameGroups()
		{
			VerifyConnectionOpen();
			return Client.GetFriendlyNameGroups();
		}

		public override object[] ExecuteQueries(IQuery[] queries)
		{
			// Filters are converted in place before sending. Like ExecuteQuery, this path calls
			// VerifyConnectionOpen first.
			VerifyConnectionOpen();
			QueryConverter.ConvertFilters(queries);
			return Client.ExecuteQueries(queries);
		}

		public override object ExecuteQuery(IQuery query)
		{
			VerifyConnectionOpen();
			// A single query is wrapped in a one-element array so it goes through the same filter
			// conversion as ExecuteQueries.
			QueryConverter.ConvertFilters(new[] { query });
			return Client.ExecuteQuery(query);
		}

		/// <summary>
		/// Besides the base check, selects the default company when none is open, so callers never
		/// query without a company.
		/// </summary>
		protected override void VerifyConnectionOpen()
		{
			base.VerifyConnectionOpen();
			if (String.IsNullOrEmpty(CurrentCompany)) OpenCompany();
		}

		/// <summary>
		/// The company filter is passed straight to the current thread's client.
		/// </summary>
		protected override string[] LoadCompanies(string companyFilter)
		{
			return Client.GetCompanies(companyFilter);
		}

		/// <summary>
		/// Both arguments are required here, and the connection and company are verified before the
		/// query reaches the client.
		/// </summary>
		public DataTable ExecuteRemoteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo)
		{
			if (query == null) throw new ArgumentNullException(nameof(query));
			if (queryStringInfo == null) throw new ArgumentNullException(nameof(queryStringInfo));

			VerifyConnectionOpen();
			return Client.ExecuteDrilldownQuery(query, queryStringInfo);
		}

		/// <summary>
		/// Returns the cached schema of the current company, creating it on first request and
		/// opening the data source for that purpose if needed.
		/// </summary>
		public override AdoDataSourceSchema AdoSchema
		{
			get
			{
				lock (SchemaLock)
				{
					// The earlier state is recorded so the finally block can restore it; e.g. on a
					// closed source this getter opens, selects the default company, builds or
					// finds the schema, then closes, which also clears CurrentCompany again.
					var wasOpen = State == DataSourceState.Open;
					Open();
					if (String.IsNullOrEmpty(CurrentCompany)) OpenCompany();

					try
					{
						// A new schema gets all its lazy-load events wired to this data source, so
						// tables, accounts, years and budgets come from the service only when the
						// schema asks for them.
						return CompanySchemas.TryAdd(CurrentCompany, () =>
						{
							var result = new GpDataSourceSchema(Info.CaseSensitiveSchema, Info.UseNoLockHint);
							result.TablesRequested += HandleTablesRequested;
							result.AccountsRequested += GpSchema_AccountsRequested;
							result.FirstOpenYearRequested += GpSchema_FirstOpenYearRequested;
							result.CurrentBudgetIdsRequested += GpSchema_CurrentBudgetIdsRequested;
							result.BudgetsRequested += GpSchema_BudgetsRequested;
							result.CurrentYearRequested += GpSchema_CurrentYearRequested;
							result.FiscalYearsRequested += GpSchema_FiscalYearsRequested;
							result.FavoritesChanged += Schema_FavoritesChanged;
							return result;
						});
					}
					finally
					{
						// Closing only when the source was closed before leaves a caller's open
						// connection untouched.
						if (!wasOpen) Close();
					}
				}
			}
		}

		/// <summary>
		/// No friendly field map is supplied here.
		/// </summary>
		protected override DataView GetFriendlyFieldMap(string tableName)
		{
			return null;
		}

		/// <summary>
		/// No friendly table map is supplied here.
		/// </summary>
		protected override DataView GetFriendlyTableMap()
		{
			return null;
		}

		/// <summary>
		/// Loads table metadata; if this thread's client was closed, it is opened with the default
		/// company for this call and closed again in the finally block.
		/// </summary>
		protected override IEnumerator<AdoTableInfo> LoadTables(GetObjectCaptionDelegate getObjectCaption)
		{
			// The state is captured once before anything opens, so the finally block closes only a
			// client this method opened itself.
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				// The table list has already been fetched when the enumerator is returned, so
				// closing the client afterwards does not cut it off.
				return Client.GetTables().Cast<AdoTableInfo>().GetEnumerator();
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Same temporary open as LoadTables; when the client is already open but no company is
		/// selected, the data source's default company is opened instead.
		/// </summary>
		protected override IEnumerator<FieldInfo> LoadFields(AdoTableInfo table, GetObjectCaptionDelegate getObjectCaption)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				else if (string.IsNullOrEmpty(CurrentCompany))
					OpenCompany();
				return Client.GetFields(table.Name).GetEnumerator();
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Adds the table's foreign keys to the event's items, opening the client with the default
		/// company only for this call if it was closed.
		/// </summary>
		protected override void HandleForeignKeysRequested(object sender, ItemsRequestedEventArgs<TableLinkCollection> e)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				// Senders that are not tables add nothing, yet the finally block still closes a
				// client opened above.
				if (!(sender is AdoTableInfo table)) return;
				e.Items.AddRange(Client.GetForeignKeys(table.Name));
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Adds the table's primary key fields to the event's items, with the same temporary open
		/// and close as the foreign key handler.
		/// </summary>
		protected override void HandlePrimaryKeyRequested(object sender, ItemsRequestedEventArgs<FieldCollection> e)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				if (!(sender is AdoTableInfo table)) return;
				e.Items.AddRange(Client.GetPrimaryKey(table.Name));
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Fills value captions only for numeric fields of a table sender; anything else leaves the
		/// event untouched.
		/// </summary>
		protected override void HandleValueCaptionsRequested(object sender, ValueCaptionEventArgs e)
		{
			if (!(sender is AdoTableInfo table))
				return;
			if (Schema.FieldIsNumeric(table.Fields[e.FieldId]))
			{
				using (var valueCaptions = Client.GetValueCaptionTable(table.Name, e.FieldId))
				{
					// A null lookup table means the service had no captions for this field, and
					// nothing is added.
					if (valueCaptions != null) //lookup table might not have existed
					{
						foreach (DataRow valueCaption in valueCaptions.Rows)
						{
							// Each row maps an integer value to its caption text; a value repeated
							// in later rows overwrites the earlier caption.
							var identifier = Convert.ToInt32(valueCaption["VPN"]);
							var caption = Convert.ToString(valueCaption["VFN"]);
							e.ValueCaptions[identifier] = caption;
						}

						return;
					}
				}
			}
		}

		/// <summary>
		/// Answers the schema's account request with the temporary open and close used by the other
		/// handlers.
		/// </summary>
		private void GpSchema_AccountsRequested(object sender, ItemsRequestedEventArgs<GpAccountDictionary> e)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				e.Items.AddRange(Client.GetAccounts());
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Sets the event's year to the first open year, opening the client with the default
		/// company for this call if it was closed.
		/// </summary>
		private void GpSchema_FirstOpenYearRequested(object sender, YearRequestedEventArgs e)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				e.Year = Client.GetFirstOpenYear();
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Adds the current budget ids to the event's items, with the same temporary open and
		/// close.
		/// </summary>
		private void GpSchema_CurrentBudgetIdsRequested(object sender, ItemsRequestedEventArgs<StringCollection> e)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				e.Items.AddRange(Client.GetCurrentBudgetIds());
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Adds the budgets to the event's items, with the same temporary open and close.
		/// </summary>
		private void GpSchema_BudgetsRequested(object sender, ItemsRequestedEventArgs<GpBudgetCollection> e)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				e.Items.AddRange(Client.GetBudgets());
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Sets the event's year to the current year, opening the client with the default company
		/// for this call if it was closed.
		/// </summary>
		private void GpSchema_CurrentYearRequested(object sender, YearRequestedEventArgs e)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				e.Year = Client.GetCurrentYear();
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Adds the fiscal year definitions to the event's items, with the same temporary open and
		/// close.
		/// </summary>
		private void GpSchema_FiscalYearsRequested(object sender, ItemsRequestedEventArgs<GpYearDefinitionCollection> e)
		{
			var state = Client.State;
			try
			{
				if (state == DataSourceState.Closed)
				{
					Client.Open();
					Client.OpenCompany(Info.DefaultCompany);
				}
				e.Items.AddRange(Client.GetFiscalYears());
			}
			finally
			{
				if (state == DataSourceState.Closed)
				{
					Client.Close();
				}
			}
		}

		/// <summary>
		/// Runs once; after base disposal, an explicit dispose also closes every thread's client
		/// through Close.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					this.Close();
				}
			}
		}
	}
}
