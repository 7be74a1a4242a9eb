/*
 * Connects a NAV data source to a remote WCF data service over HTTPS and answers table, field,
 * count, sum, value, record and lookup queries against it. The nested client wraps each service
 * call, turns WCF failures into data-source exceptions, and loads connection settings and
 * encrypted credentials into the ambient NavClientDataSourceContext that the service calls run
 * with. The outer data source keeps one client per managed thread and one query converter per
 * company. Each query first has its filters converted and split into a filter set. Queries with no
 * calculated filters or calculated fields go straight to the service. Otherwise GetRecordSet
 * fetches raw rows, filters, computes, de-duplicates and sorts them locally before reducing them
 * to the requested shape. Table metadata is loaded lazily through events hooked onto each table
 * when tables are loaded.
 */
namespace Telrirex.Data.Nav
{
    using Telrirex.Data.Shared;
    using Telrirex.Data.Shared.Nav;
    using Jet.Encryption;
    using Telrirex.Services.Shared;
    using Telrirex.Services.Shared.CustomContexts;
    using GartaDex;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Security;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Routes queries either to the service in one call or through local row processing, depending
    /// on whether calculated filters or fields are involved.
    /// </summary>
    internal class NavRemoteServiceDataSource : NavRtcDataSourceBase
    {
        #region Classes

        /// <summary>
        /// Session-based service proxy that also acts as an IJetDataSource; every service member
        /// below uses the same try/catch translation around a single Channel call.
        /// </summary>
        private class NavRemoteServiceClient :
            RemoteDataServiceClientBase<INavRemoteDataService, NavRemoteServiceDataSourceInfo>,
            INavRemoteDataService,
            IDisposable,
            IJetDataSource
        {
            /// <summary>
            /// Builds the address, credentials and timeout from the info first, and only then runs
            /// Init, so the ambient context is filled after the channel settings exist.
            /// </summary>
            public NavRemoteServiceClient(NavRemoteServiceDataSourceInfo info)
                : this(GetAddress(info), GetCredentials(info), info.Timeout.Value)
            {
                Init(info);
            }

            /// <summary>
            /// Uses a secure, sessionful binding whose timeout is the given number of seconds, for
            /// example 90 becomes 00:01:30.
            /// </summary>
            private NavRemoteServiceClient(
                EndpointAddress address,
                NetworkCredential credentials,
                int timeout)
                : base(JetServiceBindings.CreateSecureSessionfulBinding(new TimeSpan(0, 0, timeout)),
                    address)
            {
                // With null credentials the client keeps its default Windows credential.
                if (credentials != null)
                {
                    this.ClientCredentials.Windows.ClientCredential = credentials;
                }
                // Delegation is set on both the client credentials and the channel factory
                // credentials so the service side may pass the caller's identity on to further
                // resources.
                this.ClientCredentials.Windows.AllowedImpersonationLevel =
                    System.Security.Principal.TokenImpersonationLevel.Delegation;
                this.ChannelFactory.Credentials.Windows.AllowedImpersonationLevel =
                    System.Security.Principal.TokenImpersonationLevel.Delegation;
            }

            private static EndpointAddress GetAddress(NavRemoteServiceDataSourceInfo info)
            {
                UriBuilder addressBuilder = new UriBuilder(
                    "https",
                    info.Server.Value,
                    info.Port.Value,
                    string.Format(
                        "{0}/NavRemoteDataService/navremotedataservice.svc",
                        info.Instance.Value));

                // A blank server name yields an empty host, which is reported as a missing server
                // rather than as a malformed endpoint.
                if (string.IsNullOrWhiteSpace(addressBuilder.Host))
                {
                    throw new RemoteDataServiceServerNotSpecifiedException();
                }
                else
                {
                    return new EndpointAddress(addressBuilder.Uri);
                }
            }

            /// <summary>
            /// IIS authentication uses the separate IIS account; any other authentication type uses
            /// the Windows user id, password and domain.
            /// </summary>
            private static NetworkCredential GetCredentials(NavRemoteServiceDataSourceInfo info)
            {
                if (info.AuthenticationType.Value == NavRemoteServiceAuthenticationType.IIS)
                {
                    return GetIisCredentials(info);
                }

                string individualUserId = info.UserId.Value;
                string combinedDomain = info.Domain.Value;
                // Both values are passed by ref, so the user id and domain sent below are whatever
                // GetUserDomain leaves in them, not necessarily the raw settings.
                WindowsUserImpersonator.GetUserDomain(ref individualUserId, ref combinedDomain);

                return new NetworkCredential(individualUserId, info.Password.Value, combinedDomain);
            }

            private static NetworkCredential GetIisCredentials(NavRemoteServiceDataSourceInfo info)
            {
                // All three IIS values must be non-empty; if any one of them is null or empty, the
                // connection is refused with MissingIisCredentialsException.
                if (!string.IsNullOrEmpty(info.IisUserName.Value) && !string.IsNullOrEmpty(info.IisUserPassword.Value) && !string.IsNullOrEmpty(info.IisUserDomain.Value))
                {
                    return new NetworkCredential(info.IisUserName.Value, info.IisUserPassword.Value, info.IisUserDomain.Value);
                }
                else
                {
                    throw new MissingIisCredentialsException();
                }
            }

            /// <summary>
            /// Fills the per-call NavClientDataSourceContext with the data source's settings; the
            /// NAV password and the user id, password and domain are stored only in encrypted form
            /// using the shared cipher key.
            /// </summary>
            protected override void Init(DataSourceInfo info)
            {
                base.Info = (NavRemoteServiceDataSourceInfo)info;
                NavClientDataSourceContext.Current.DataSourceName = base.Info.Name;

                NavClientDataSourceContext.Current.NavUserId = base.Info.NavUserId.Value;
                NavClientDataSourceContext.Current.NavPassword = base.Info.NavPassword.Value.Encrypt(GlobalConstants.CipherKey);

                NavClientDataSourceContext.Current.LCID = (int)base.Info.LCID.Value;
                NavClientDataSourceContext.Current.DropFormat = (int)base.Info.DropFormat.Value;
                NavClientDataSourceContext.Current.DisplayRecordCount = (bool)base.Info.DisplayRecordCount;
                NavClientDataSourceContext.Current.DisplayEmptyTables = (bool)base.Info.DisplayEmptyTables;
                NavClientDataSourceContext.Current.DrilldownType = (int)base.Info.DrilldownType.Value;
                // Records the client's current culture separately from the configured LCID.
                NavClientDataSourceContext.Current.ClientCultureLCID = CultureInfo.CurrentCulture.LCID;
                NavClientDataSourceContext.Current.DefaultCompany = base.Info.DefaultCompany.Value;

                // Mirrors GetCredentials: the IIS account, or the Windows user and domain after
                // the same GetUserDomain split, so the context and the transport credentials
                // describe the same user.
                if (base.Info.AuthenticationType.Value == NavRemoteServiceAuthenticationType.IIS)
                {
                    NavClientDataSourceContext.Current.UserRoleType = (int)NavUserRoleType.IIS;
                    NavClientDataSourceContext.Current.UserId = base.Info.IisUserName.Value.Encrypt(GlobalConstants.CipherKey);
                    NavClientDataSourceContext.Current.Password = base.Info.IisUserPassword.Value.Encrypt(GlobalConstants.CipherKey);
                    NavClientDataSourceContext.Current.Domain = base.Info.IisUserDomain.Value.Encrypt(GlobalConstants.CipherKey);
                }
                else
                {
                    string individualUserId = base.Info.UserId.Value;
                    string combinedDomain = base.Info.Domain.Value;
                    WindowsUserImpersonator.GetUserDomain(ref individualUserId, ref combinedDomain);

                    NavClientDataSourceContext.Current.UserRoleType = (int)NavUserRoleType.Windows;
                    NavClientDataSourceContext.Current.UserId = individualUserId.Encrypt(GlobalConstants.CipherKey);
                    NavClientDataSourceContext.Current.Password = base.Info.Password.Value.Encrypt(GlobalConstants.CipherKey);
                    NavClientDataSourceContext.Current.Domain = combinedDomain.Encrypt(GlobalConstants.CipherKey);
                }
            }

            /// <summary>
            /// Copies the client's current company into the context so later calls run against it.
            /// </summary>
            protected override void SetContextCompany()
            {
                NavClientDataSourceContext.Current.CurrentCompany = this.CurrentCompany;
            }

            /// <summary>
            /// Checks the service version that the context holds.
            /// </summary>
            protected override void ValidateServiceVersion()
            {
                this.ValidateServiceVersion(NavClientDataSourceContext.Current.ServiceVersion);
            }

            /// <summary>
            /// Explicit interface member that exposes the base info, which is separate from the
            /// public Info property declared below.
            /// </summary>
            DataSourceInfo IJetDataSource.Info => base.Info;

            /// <summary>
            /// Schema requests are served by the remote NavSchema call.
            /// </summary>
            public DataSourceSchema Schema => this.NavSchema;

            /// <summary>
            /// These three events have empty accessors: handlers added are discarded and never
            /// raised by this client.
            /// </summary>
            public event EventHandler<LoadCentralizedTableDetailsEventArgs> CentralizedTableDetailsRequested
            {
                add
                {
                }

                remove
                {
                }
            }

            public event EventHandler<DrilldownFormRequestedEventArgs> CentralizedDrilldownFormRequested
            {
                add
                {
                }

                remove
                {
                }
            }

            public event EventHandler<QueryProgressReportedEventArgs> QueryProgressReported
            {
                add
                {
                }

                remove
                {
                }
            }

            #region INavRemoteDataService Members

            /// <summary>
            /// Auto-property with its own storage, distinct from base.Info, which Init sets and the
            /// catch blocks read.
            /// </summary>
            public NavDataSourceInfoBase Info
            {
                get;
                set;
            }

            /// <summary>
            /// Fetches the schema from the service on every read; failures are translated like
            /// every other call below.
            /// </summary>
            public NavDataSourceSchema NavSchema
            {
                get
                {
                    try
                    {
                        // A JetUnexpectedFault carries a serialized server exception, which is
                        // rebuilt and rethrown without aborting the channel.
                        return this.Channel.NavSchema;
                    }
                    catch (FaultException<JetUnexpectedFault> ex)
                    {
                        throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                    }
                    catch (TimeoutException ex)
                    {
                        this.Abort();
                        throw new RemoteDataServiceTimeoutException(ex);
                    }
                    catch (EndpointNotFoundException ex)
                    {
                        this.Abort();
                        throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                    }
                    catch (MessageSecurityException ex)
                    {
                        this.Abort();
                        // A message security failure is reported as an impersonation failure for
                        // the configured Windows user id.
                        throw new ImpersonationException(base.Info.UserId.Value, ex);
                    }
                    catch (CommunicationException ex)
                    {
                        this.Abort();
                        throw new RemoteDataServiceCommunicationException(ex);
                    }
                }
            }

            /// <summary>
            /// Returns the service's table dictionary; LoadTables enumerates it as NavTableInfo
            /// items.
            /// </summary>
            public NavTableDictionary GetTables()
            {
                try
                {
                    return this.Channel.GetTables();
                }
                catch (FaultException<JetUnexpectedFault> ex)
                {
                    throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                }
                catch (TimeoutException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceTimeoutException(ex);
                }
                catch (EndpointNotFoundException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                }
                catch (MessageSecurityException ex)
                {
                    this.Abort();
                    throw new ImpersonationException(base.Info.UserId.Value, ex);
                }
                catch (CommunicationException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceCommunicationException(ex);
                }
            }

            /// <summary>
            /// Returns a Hashtable that LoadTotalingAccounts reads as string keys and string
            /// values.
            /// </summary>
            public Hashtable GetTotalingAccounts()
            {
                try
                {
                    return this.Channel.GetTotalingAccounts();
                }
                catch (FaultException<JetUnexpectedFault> ex)
                {
                    throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                }
                catch (TimeoutException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceTimeoutException(ex);
                }
                catch (EndpointNotFoundException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                }
                catch (MessageSecurityException ex)
                {
                    this.Abort();
                    throw new ImpersonationException(base.Info.UserId.Value, ex);
                }
                catch (CommunicationException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceCommunicationException(ex);
                }
            }

            /// <summary>
            /// Returns the closing-date filter string that LoadClosingDates splits into dates.
            /// </summary>
            public string GetExcludeClosingDatesFilter()
            {
                try
                {
                    return this.Channel.GetExcludeClosingDatesFilter();
                }
                catch (FaultException<JetUnexpectedFault> ex)
                {
                    throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                }
                catch (TimeoutException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceTimeoutException(ex);
                }
                catch (EndpointNotFoundException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                }
                catch (MessageSecurityException ex)
                {
                    this.Abort();
                    throw new ImpersonationException(base.Info.UserId.Value, ex);
                }
                catch (CommunicationException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceCommunicationException(ex);
                }
            }

            /// <summary>
            /// Returns dimension fields that LoadDimensionCodes turns into name and caption pairs.
            /// </summary>
            public IEnumerable<NavFieldInfo> GetDimensions()
            {
                try
                {
                    return this.Channel.GetDimensions();
                }
                catch (FaultException<JetUnexpectedFault> ex)
                {
                    throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                }
                catch (TimeoutException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceTimeoutException(ex);
                }
                catch (EndpointNotFoundException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                }
                catch (MessageSecurityException ex)
                {
                    this.Abort();
                    throw new ImpersonationException(base.Info.UserId.Value, ex);
                }
                catch (CommunicationException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceCommunicationException(ex);
                }
            }

            /// <summary>
            /// Returns the field dictionary of one table, identified by table number.
            /// </summary>
            public NavFieldDictionary GetFields(int table)
            {
                try
                {
                    return this.Channel.GetFields(table);
                }
                catch (FaultException<JetUnexpectedFault> ex)
                {
                    throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                }
                catch (TimeoutException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceTimeoutException(ex);
                }
                catch (EndpointNotFoundException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                }
                catch (MessageSecurityException ex)
                {
                    this.Abort();
                    throw new ImpersonationException(base.Info.UserId.Value, ex);
                }
                catch (CommunicationException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceCommunicationException(ex);
                }
            }

            /// <summary>
            /// Returns the keys of one table, identified by table number.
            /// </summary>
            public NavKeyCollection GetKeys(int table)
            {
                try
                {
                    return this.Channel.GetKeys(table);
                }
                catch (FaultException<JetUnexpectedFault> ex)
                {
                    throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                }
                catch (TimeoutException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceTimeoutException(ex);
                }
                catch (EndpointNotFoundException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                }
                catch (MessageSecurityException ex)
                {
                    this.Abort();
                    throw new ImpersonationException(base.Info.UserId.Value, ex);
                }
                catch (CommunicationException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceCommunicationException(ex);
                }
            }

            /// <summary>
            /// Returns global dimensions keyed by string; only the values are used by
            /// LoadGlobalDimensions.
            /// </summary>
            public Dictionary<string, NavGlobalDimension> GetGlobalDimensions()
            {
                try
                {
                    return this.Channel.GetGlobalDimensions();
                }
                catch (FaultException<JetUnexpectedFault> ex)
                {
                    throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                }
                catch (TimeoutException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceTimeoutException(ex);
                }
                catch (EndpointNotFoundException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                }
                catch (MessageSecurityException ex)
                {
                    this.Abort();
                    throw new ImpersonationException(base.Info.UserId.Value, ex);
                }
                catch (CommunicationException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceCommunicationException(ex);
                }
            }

            /// <summary>
            /// Returns fields, relations and page ids for one table, used by
            /// Table_TableDetailsRequested.
            /// </summary>
            public NavTableDetails GetTableDetails(int table)
            {
                try
                {
                    return this.Channel.GetTableDetails(table);
                }
                catch (FaultException<JetUnexpectedFault> ex)
                {
                    throw ExceptionExtensions.Deserialize(ex.Detail.Info);
                }
                catch (TimeoutException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceTimeoutException(ex);
                }
                catch (EndpointNotFoundException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
                }
                catch (MessageSecurityException ex)
                {
                    this.Abort();
                    throw new ImpersonationException(base.Info.UserId.Value, ex);
                }
                catch (CommunicationException ex)
                {
                    this.Abort();
                    throw new RemoteDataServiceCommunicationException(ex);
                }
            }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Explicit IDisposable forwards to the client's own Dispose.
            /// </summary>
            void IDisposable.Dispose()
            {
                this.Dispose();
            }

            #endregion
        } // NavRemoteServiceClient

        #endregion Classes

        #region Fields

        /// <summary>
        /// Table and field numbers used by TryGetDimTable to locate dimension data for a table.
        /// </summary>
        private const int DimensionSetEntryTableNumber = 480;
        private const int DefaultDimensionTableNumber = 352;
        private const int DimensionSetIdFieldNumber = 480;

        /// <summary>
        /// Table number to drilldown page id, filled as table details are loaded.
        /// </summary>
        private Dictionary<int, int> myDrilldownPageIds;
        private NavLanguageModule myLanguageModule;
        /// <summary>
        /// One query converter per company name, since conversion depends on the current company.
        /// </summary>
        private LargeDictionary<string, NavRemoteDataServiceQueryConverter> myCompanyQueryConverters;

        #endregion // Fields

        #region Constructors

        public NavRemoteServiceDataSource(NavRemoteServiceDataSourceInfo info)
            : base(info)
        {
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Looks up the calling thread's client by managed thread id; the factory builds a new one,
        /// and if the data source is already open it opens that client and its default company
        /// right away so it matches the others.
        /// </summary>
        private NavRemoteServiceClient Client =>
            this.Clients.TryAdd(
                Thread.CurrentThread.ManagedThreadId,
                () =>
                {
                    NavRemoteServiceClient service = new NavRemoteServiceClient((NavRemoteServiceDataSourceInfo)this.Info);

                    if (this.State == DataSourceState.Open)
                    {
                        service.Open();
                        service.OpenCompany(this.Info.DefaultCompany.Value);
                    }

                    return service;
                });

        /// <summary>
        /// Created on first use.
        /// </summary>
        private Dictionary<int, int> DrilldownPageIds =>
            this.myDrilldownPageIds ??
            (this.myDrilldownPageIds = new Dictionary<int, int>());

        /// <summary>
        /// Looks up the converter for the current company; the factory builds one from this schema,
        /// filter parser and field finder.
        /// </summary>
        private NavRemoteDataServiceQueryConverter QueryConverter =>
            this.CompanyQueryConverters.TryAdd(
                this.CurrentCompany,
                () => new NavRemoteDataServiceQueryConverter(
                    this.Schema,
                    this.FilterParser,
                    this.FindField));

        private LargeDictionary<string, NavRemoteDataServiceQueryConverter> CompanyQueryConverters =>
            this.myCompanyQueryConverters ??
            (this.myCompanyQueryConverters = new LargeDictionary<string, NavRemoteDataServiceQueryConverter>());

        /// <summary>
        /// Holds one client per managed thread id; Close closes and clears all of them.
        /// </summary>
        private LargeDictionary<int, NavRemoteServiceClient> Clients { get; } =
            new LargeDictionary<int, NavRemoteServiceClient>();

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Opens only from the Closed state; calling it again while open does nothing.
        /// </summary>
        public override void Open()
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException("GpRemoteServiceDataSource");
            }

            if (this.State == DataSourceState.Closed)
            {
                try
                {
                    // The calling thread's client is opened only if it is still closed; the
                    // context's Reset flag is set before that open.
                    if (this.Client.State == DataSourceState.Closed)
                    {
                        NavClientDataSourceContext.Current.Reset = true;
                        this.Client.Open();
                        // The open call leaves the database kind in the context, and a Business
                        // Central database switches the info to that type.
                        if (NavClientDataSourceContext.Current.DatabaseIsBusinessCentral)
                        {
                            this.Info.SetBusinessCentralType();
                        }
                    }

                    this.State = DataSourceState.Open;
                }
                catch (RemoteDataServiceCertificateValidationException)
                {
                    this.Clients.Remove(Thread.CurrentThread.ManagedThreadId);
                    throw;
                }
            }
        }

        /// <summary>
        /// Clears the current company even when the data source is not open.
        /// </summary>
        public override void Close()
        {
            this.CurrentCompany = string.Empty;

            if (this.State == DataSourceState.Open)
            {
                // Each client is closed, its session closed and it is disposed; an error on one
                // client is swallowed so the rest are still shut down.
                foreach (NavRemoteServiceClient registeredClient in this.Clients.Values)
                {
                    try
                    {
                        registeredClient.Close();
                        registeredClient.CloseSession();
                        registeredClient.Dispose();
                    }
                    catch
                    {
                        // Fail silently.
                    }
                }

                // Emptying the map makes the next Client access build a new client for the thread.
                this.Clients.Clear();
                this.State = DataSourceState.Closed;
            }
        }

        /// <summary>
        /// A null or empty company falls back to the configured default company; the service client
        /// is switched before the base class records the company.
        /// </summary>
        public override void OpenCompany(string company)
        {
            if (string.IsNullOrEmpty(company))
            {
                company = this.Info.DefaultCompany.Value;
            }

            this.Client.OpenCompany(company);
            base.OpenCompany(company);
        }

        /// <summary>
        /// A batch goes to the service in one call only when CanExecuteQueriesAsBatch allows it;
        /// its filters are converted first.
        /// </summary>
        public override object[] ExecuteQueries(IQuery[] queries)
        {
            if (this.CanExecuteQueriesAsBatch(queries))
            {
                this.QueryConverter.ConvertFilters(queries);
                return this.Client.ExecuteQueries(queries);
            }
            else
            {
                // Otherwise the base class runs the queries, which routes each through the Query*
                // overrides below.
                return base.ExecuteQueries(queries);
            }
        }

        public override void CancelQuery()
        {
            this.Client.CancelQuery();
        }

        /// <summary>
        /// Company names matching the filter come from the service.
        /// </summary>
        protected override string[] LoadCompanies(string companyFilter)
        {
            return this.Client.GetCompanies(companyFilter);
        }

        /// <summary>
        /// With calculated filters the rows must be checked locally, so rows are fetched with no
        /// requested fields and counted; otherwise the service returns the count, which is cast to
        /// int.
        /// </summary>
        protected override int QueryCount(ITableQuery query)
        {
            NavTableInfo table = (NavTableInfo)this.NavSchema.Tables[query.Table];

            this.QueryConverter.ConvertFilters(new IQuery[] { (IQuery)query });
            NavDataSource.FilterSet filters = this.CreateFilterSet(table, query);

            if (filters.CalcFilters.Count > 0)
            {
                return this.GetRecordSet(
                    QueryTypes.Count,
                    table,
                    new List<NavFieldInfo>(),
                    filters,
                    applyDefaultSort: false,
                    record => record).Count();
            }
            else
            {
                return (int)this.Client.ExecuteQuery((IQuery)query);
            }
        }

        /// <summary>
        /// The service sums only when there are no calculated filters and no calculated fields
        /// among the requested fields.
        /// </summary>
        protected override double QuerySum(IListQuery query)
        {
            NavTableInfo table = (NavTableInfo)this.NavSchema.Tables[query.Table];
            List<NavFieldInfo> fields = this.FindFields(table, query.Fields);

            this.QueryConverter.ConvertFilters(new IQuery[] { (IQuery)query });
            NavDataSource.FilterSet filters = this.CreateFilterSet(table, query);

            if (filters.CalcFilters.Count == 0)
            {
                if (!fields.Exists(f => f.Class == NavFieldClass.CalcField))
                {
                    return (double)this.Client.ExecuteQuery((IQuery)query);
                }
            }

            // Locally, each matching row's first column is converted using the first requested
            // field's name and the results are summed, so at least one field is needed.
            return Convert.ToDouble(
                this.GetRecordSet(
                    QueryTypes.Sum,
                    table,
                    fields,
                    filters,
                    applyDefaultSort: false,
                    record => this.ConvertSumValue(record[0], fields[0].Name)).Sum());
        }

        /// <summary>
        /// Local path returns first-column values, de-duplicated and cut to the query's limit.
        /// </summary>
        protected override object[] QueryValues(ILimitableQuery query)
        {
            NavTableInfo table = (NavTableInfo)this.NavSchema.Tables[query.Table];
            List<NavFieldInfo> fields = this.FindFields(table, query.Fields);

            this.QueryConverter.ConvertFilters(new IQuery[] { (IQuery)query });
            NavDataSource.FilterSet filters = this.CreateFilterSet(table, query);

            if (filters.CalcFilters.Count > 0 || fields.Exists(f => f.Class == NavFieldClass.CalcField))
            {
                return this.GetRecordSet(QueryTypes.Values, table, fields, filters, query.ApplyDefaultSort, record => record[0], query.Limit, uniqueify: true).ToArray();
            }
            else
            {
                ((IQuery)query).QueryType = QueryTypes.Values;
                return (object[])this.Client.ExecuteQuery((IQuery)query);
            }
        }

        /// <summary>
        /// Local path returns each matching row as a record key string built from the table and
        /// fields, de-duplicated and limited.
        /// </summary>
        protected override object[] QueryRecords(ILimitableQuery query)
        {
            NavTableInfo table = (NavTableInfo)this.NavSchema.Tables[query.Table];
            List<NavFieldInfo> fields = this.FindFields(table, query.Fields);

            this.QueryConverter.ConvertFilters(new IQuery[] { (IQuery)query });
            NavDataSource.FilterSet filters = this.CreateFilterSet(table, query);

            if (filters.CalcFilters.Count > 0 || fields.Exists(f => f.Class == NavFieldClass.CalcField))
            {
                return this.GetRecordSet(QueryTypes.Records, table, fields, filters, query.ApplyDefaultSort, record => this.BuildRecordKey(table, fields, record).ToString(), query.Limit, uniqueify: true).ToArray();
            }
            else
            {
                ((IQuery)query).QueryType = QueryTypes.Records;
                return (object[])this.Client.ExecuteQuery((IQuery)query);
            }
        }

        /// <summary>
        /// Calculated filters cannot be combined with binary data, so that case is rejected before
        /// any field lookup.
        /// </summary>
        protected override object QueryValue(IIndexableQuery query)
        {
            NavTableInfo table = (NavTableInfo)this.NavSchema.Tables[query.Table];

            this.QueryConverter.ConvertFilters(new IQuery[] { (IQuery)query });
            NavDataSource.FilterSet filters = this.CreateFilterSet(table, query);
            if (filters.CalcFilters.Count > 0 && query.RequireBinaryData)
            {
                throw new BinaryFieldNotSupportedWithCalcFiltersException();
            }
            // Field lookup here includes link filters, flow fields, formula fields and binary
            // data, unlike the plain FindFields calls elsewhere.
            List<NavFieldInfo> fields = this.FindFields(table, query.Fields, filters.LinkFilters, filters.FlowFields, query.FormulaFields, query.RequireBinaryData);
            // Record number 0 is treated as 1.
            int recordNumber = query.RecordNumber == 0 ? 1 : query.RecordNumber;

            // The local path is taken for calculated filters or calculated fields.
            if (filters.CalcFilters.Count > 0 || fields.Exists(f => f.Class == NavFieldClass.CalcField))
            {
                // Calculated filters with binary data were already rejected above; this check adds
                // the case of calculated fields with binary data.
                if (query.RequireBinaryData)
                {
                    throw new BinaryFieldNotSupportedWithCalcFiltersException();
                }

                // The record number is passed as the limit, so without manual sorting only that
                // many matching rows are collected; for RecordNumber 3, up to three first-column
                // values are gathered and entry 3 is returned.
                IEnumerable<object> processingResult = this.GetRecordSet(QueryTypes.Value, table, fields, filters, applyDefaultSort: false, record => record.First(), recordNumber);
                ValueCollection records = new ValueCollection(processingResult);

                return records[recordNumber];
            }
            else
            {
                return this.Client.ExecuteQuery((IQuery)query);
            }
        }

        /// <summary>
        /// Returns the record key string of the selected row, or the service's answer when no local
        /// processing is needed.
        /// </summary>
        protected override object QueryRecord(IIndexableQuery query)
        {
            NavTableInfo table = (NavTableInfo)this.NavSchema.Tables[query.Table];
            List<NavFieldInfo> fields = this.FindFields(table, query.Fields);

            this.QueryConverter.ConvertFilters(new IQuery[] { (IQuery)query });
            NavDataSource.FilterSet filters = this.CreateFilterSet(table, query);
            // Record number 0 is treated as 1, and no limit is passed below, so all matching rows
            // are collected before indexing.
            int recordNumber = query.RecordNumber == 0 ? 1 : query.RecordNumber;

            if (filters.CalcFilters.Count > 0 || fields.Exists(f => f.Class == NavFieldClass.CalcField))
            {
                IEnumerable<object[]> processingResult = this.GetRecordSet(QueryTypes.Record, table, fields, filters, applyDefaultSort: false, record => record.ToArray());
                ValueCollection records = new ValueCollection(processingResult);

                // If the indexed entry is not a row array, an empty string is returned instead of
                // a key.
                if (!(records[recordNumber] is object[] foundRecord))
                {
                    return string.Empty;
                }
                else
                {
                    return this.BuildRecordKey(table, fields, foundRecord).ToString();
                }
            }
            else
            {
                return this.Client.ExecuteQuery((IQuery)query);
            }
        }

        /// <summary>
        /// Reads one field of one record by turning the record key's field values into string
        /// filters on the key's table and running a value query.
        /// </summary>
        protected override object QueryField(
            RecordKey key,
            string field,
            StringFilterCollection flowFilters)
        {
            QueryInfo fieldQueryInfo = this.CreateFieldQuery(
                key.Table,
                field,
                key.Fields.ToStringFilters(),
                flowFilters);

            return this.QueryValue(fieldQueryInfo);
        }

        /// <summary>
        /// Lookups take the local path for calculated filters, calculated fields, or a notify
        /// delegate, the last so progress can be reported as rows are found.
        /// </summary>
        protected override object[,] QueryLookup(ILimitableQuery query)
        {
            NavTableInfo table = (NavTableInfo)this.NavSchema.Tables[query.Table];

            this.QueryConverter.ConvertFilters(new IQuery[] { (IQuery)query });
            NavDataSource.FilterSet filters = this.CreateFilterSet(table, query);

            List<NavFieldInfo> fields = this.FindFields(table, query.Fields, filters.LinkFilters, filters.FlowFields, query.FormulaFields, query.RequireBinaryData);

            if (filters.CalcFilters.Count > 0 || fields.Exists(f => f.Class == NavFieldClass.CalcField) || query.NotifyDelegate != null)
            {
                // With no resolved fields, lookup fields are added to the query's field and order
                // lists and then resolved again.
                if (fields.Count == 0)
                {
                    this.AddLookupFields(table, query.Fields, query.OrderFields);
                    fields = this.FindFields(table, query.Fields, filters.LinkFilters, filters.FlowFields, query.FormulaFields, query.RequireBinaryData);
                }

                // Each row is cut to the requested field count, dropping helper columns appended
                // for sorting or calculation; duplicates are kept only when IncludeDuplicates is
                // set.
                IEnumerable<object[]> processingResult =
                    this.GetRecordSet(
                        queryType: QueryTypes.Lookup,
                        table: table,
                        fields: fields,
                        filters: filters,
                        applyDefaultSort: query.ApplyDefaultSort,
                        convertRecord: record => record.Take(fields.Count).ToArray(),
                        limit: query.Limit,
                        uniqueify: !query.IncludeDuplicates,
                        notifyDelegate: query.NotifyDelegate == null ? null : (Action<IList<object[]>, bool>)((results, alwaysNotify) => this.NotifyRecordsFound(query.Fields, results, query.NotifyDelegate, query.NotifyInterval, alwaysNotify)));

                // The list of rows is turned into a two-dimensional array with one column per
                // field.
                return this.LookupToArray(processingResult.ToArray(), fields.Count);
            }
            else
            {
                return (object[,])this.Client.ExecuteQuery((IQuery)query);
            }
        }

        /// <summary>
        /// Builds a drilldown query string from the configured drilldown type and the drilldown
        /// server, instance, port, SSL and region settings held in the context.
        /// </summary>
        protected override string QueryString(IQuery query)
        {
            return BuildNavRtcQueryString(
                query,
                (NavDrilldownType)this.Info.DrilldownType,
                NavClientDataSourceContext.Current.DrilldownServer,
                NavClientDataSourceContext.Current.RoleTailoredClientInstance,
                NavClientDataSourceContext.Current.RoleTailoredClientDrilldownPort,
                NavClientDataSourceContext.Current.WebClientDrilldownInstance,
                NavClientDataSourceContext.Current.WebClientDrilldownPort,
                NavClientDataSourceContext.Current.DrilldownUsesSsl,
                NavClientDataSourceContext.Current.WebClientDrilldownRegionFormat);
        }

        /// <summary>
        /// Loaded from a resource on first use and then reused.
        /// </summary>
        protected override NavLanguageModule LanguageModule
        {
            get
            {
                if (this.myLanguageModule == null)
                {
                    this.myLanguageModule = this.LoadLanguageModuleResource();
                }

                return this.myLanguageModule;
            }
        }

        /// <summary>
        /// Each table gets handlers for lazy details and drilldown page ids, and its favorite flag,
        /// while the tables are counted.
        /// </summary>
        protected override IEnumerator<NavTableInfo> LoadTables(out int totalCount)
        {
            totalCount = 0;

            IEnumerable<NavTableInfo> tables = this.Client.GetTables().Cast<NavTableInfo>();

            foreach (NavTableInfo table in tables)
            {
                table.TableDetailsRequested += this.Table_TableDetailsRequested;
                table.DrilldownPageIdRequested += this.Table_DrilldownPageIdRequested;
                table.IsFavorite = this.IsFavorite(table);

                totalCount++;
            }

            // The enumerator returned is a new pass over the same cast sequence.
            return tables.GetEnumerator();
        }

        protected override IEnumerable<DimCode> LoadDimensionCodes()
        {
            return this.Client.GetDimensions().Select(d => new DimCode(d.Name, d.Caption));
        }

        /// <summary>
        /// The count and the enumerator each come from a GetFields call for the table.
        /// </summary>
        protected override IEnumerator<NavFieldInfo> LoadFields(NavTableInfo tableInfo, out int totalCount)
        {
            totalCount = this.Client.GetFields(tableInfo.Number).Count;

            return this.Client.GetFields(tableInfo.Number).Cast<NavFieldInfo>().GetEnumerator();
        }

        protected override NavKey[] LoadKeys(NavTableInfo table)
        {
            return this.Client.GetKeys(table.Number).ToArray();
        }

        /// <summary>
        /// The filter's first three characters repeat before every date, with an ampersand between
        /// entries; the third character is returned as the prefix.
        /// </summary>
        protected override List<DateTime> LoadClosingDates(out string closingDatePrefix)
        {
            string filter = this.Client.GetExcludeClosingDatesFilter();
            List<DateTime> dates = new List<DateTime>();

            // A non-empty filter must have at least three characters, or Substring throws.
            if (filter.Length > 0)
            {
                // For a filter "ABXd1&ABXd2": the prefix is "X", the delimiter is "&ABX", the
                // remainder "d1&ABXd2" splits into "d1" and "d2".
                closingDatePrefix = filter.Substring(2, 1);
                string delimiter = "&" + filter.Substring(0, 3);
                filter = filter.Substring(3);
                string[] dateStrings = filter.Split(delimiter);
                DateTime date;

                foreach (string dateString in dateStrings)
                {
                    // Parts that do not parse as invariant-culture dates are skipped silently.
                    if (DateUtility.TryParseDate(dateString, out date, CultureInfo.InvariantCulture))
                    {
                        dates.Add(date);
                    }
                }
            }
            else
            {
                // No filter means no dates and an empty prefix.
                closingDatePrefix = string.Empty;
            }

            return dates;
        }

        protected override IEnumerable<NavGlobalDimension> LoadGlobalDimensions()
        {
            return this.Client.GetGlobalDimensions().Values;
        }

        /// <summary>
        /// The dimension set entry and default dimension tables never get a dimension table
        /// themselves.
        /// </summary>
        protected override bool TryGetDimTable(NavTableInfo sourceTable, out NavTableInfo dimTable)
        {
            dimTable = null;

            if (sourceTable.Number != DimensionSetEntryTableNumber && sourceTable.Number != DefaultDimensionTableNumber)
            {
                // A table with the dimension set id field uses the dimension set entry table.
                if (sourceTable.NavFields.Contains(DimensionSetIdFieldNumber))
                {
                    dimTable = this.NavSchema.Tables[DimensionSetEntryTableNumber];
                }
                else if (this.NavSchema.Tables.TryGetSchemaObject(DefaultDimensionTableNumber, out dimTable))
                {
                    NavFieldInfo tableIdField = dimTable.NavFields[1];
                    QueryInfo countQuery = new QueryInfo(QueryTypes.Count, dimTable.Name);
                    countQuery.StringFilters.Add(tableIdField.Name, sourceTable.Number.ToString());

                    if ((int)this.Client.ExecuteQuery(countQuery) == 0)
                    {
                        dimTable = null;
                    }
                }
            }

            bool found = dimTable != null;

            // A dimension table found without read permission raises an error rather than
            // returning false.
            if (found && dimTable.Permissions.ReadPermission == default)
            {
                throw new NavTablePermissionException(dimTable.Caption);
            }

            return found;
        }

        /// <summary>
        /// Casts each entry's key and value to string as they are yielded.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, string>> LoadTotalingAccounts()
        {
            foreach (DictionaryEntry account in this.Client.GetTotalingAccounts())
            {
                yield return new KeyValuePair<string, string>((string)account.Key, (string)account.Value);
            }
        }

        /// <summary>
        /// Runs one lookup query for raw rows, then applies calculated filters, computes calculated
        /// fields, converts each row, removes duplicates, applies the limit and sorts locally when
        /// needed.
        /// </summary>
        private IEnumerable<T> GetRecordSet<T>(QueryTypes queryType, NavTableInfo table, List<NavFieldInfo> fields, NavDataSource.FilterSet filters, bool applyDefaultSort, Func<List<object>, T> convertRecord, int limit = 0, bool uniqueify = false, Action<IList<T>, bool> notifyDelegate = null)
        {
            List<T> tempResults = new List<T>();
            SortedList<NavSortKey, T> sortedResults = new SortedList<NavSortKey, T>();
            LargeDictionary<object, object> uniqueCheck = new LargeDictionary<object, object>();

            // The out values tell which local steps apply and where helper columns sit within each
            // raw row.
            QueryInfo query = this.BuildGetRecordSetQuery(queryType, table, fields, filters, applyDefaultSort, out bool containsPrimaryKey, out bool containsCalcFilters, out bool containsCalcFields, out bool manualSort, out Dictionary<NavFieldInfo, int> addedFieldIndexes);

            // Rows come back as a two-dimensional array, one row per record and one column per
            // field sent.
            object[,] results = (object[,])this.Client.ExecuteQuery(query);

            for (int i = 0; i < results.GetLength(0); i++)
            {
                List<object> record = new List<object>();

                for (int j = 0; j < results.GetLength(1); j++)
                {
                    record.Add(results[i, j]);
                }

                // Rows failing any calculated filter are dropped before any further work.
                if (!containsCalcFilters || this.CalcFiltersMatch(table, filters.CalcFilters, addedFieldIndexes, record))
                {
                    if (containsCalcFields)
                    {
                        this.ProcessCalcFieldRecord(table, fields, addedFieldIndexes, record, true);
                    }

                    T result = convertRecord(record);
                    object uniqueKey = result;

                    // Array results are compared on their first fields.Count values through
                    // HashableRecord; other results are compared as they are.
                    if (uniqueify)
                    {
                        if (result is object[] recordToCheck)
                        {
                            uniqueKey = new HashableRecord(recordToCheck, fields.Count, 0);
                        }
                    }

                    // When the fields include the primary key, rows are kept even if their
                    // converted results repeat.
                    if (containsPrimaryKey || !uniqueify || !uniqueCheck.ContainsKey(uniqueKey))
                    {
                        // When sorting locally, rows go into a SortedList keyed by their sort
                        // values, and the limit is applied only after all rows are read.
                        if (manualSort)
                        {
                            sortedResults.Add(this.GetSortKey(filters.SortFields, record, addedFieldIndexes), result);
                        }
                        else
                        {
                            tempResults.Add(result);

                            // The delegate gets the whole list so far after each added row, with
                            // false meaning not final.
                            if (notifyDelegate != null)
                            {
                                notifyDelegate(tempResults, false);
                            }

                            // Without manual sorting, reading stops as soon as the limit is
                            // reached; a limit of 0 means no limit.
                            if (limit > 0 && tempResults.Count == limit)
                            {
                                break;
                            }
                        }

                        if (uniqueify)
                        {
                            uniqueCheck.Add(uniqueKey, uniqueKey);
                        }
                    }
                }
            }

            if (manualSort)
            {
                // The limit is capped at the number of sorted rows, so the notifying loop below,
                // which runs exactly resultsToReturn times, stays within the list like Take in
                // the non-notifying branch.
                int resultsToReturn = limit > 0 ? Math.Min(limit, sortedResults.Count) : sortedResults.Count;

                if (notifyDelegate == null)
                {
                    tempResults.AddRange(sortedResults.Values.Take(resultsToReturn));
                }
                else
                {
                    for (int i = 0; i < resultsToReturn; i++)
                    {
                        tempResults.Add(sortedResults.Values[i]);
                        notifyDelegate(tempResults, false);
                    }
                }
            }

            // A final call with true is made even when no row was found.
            if (notifyDelegate != null)
            {
                notifyDelegate(tempResults, true);
            }

            return tempResults;
        }

        /// <summary>
        /// Fields default to the primary key for Record and Records queries, and this changes the
        /// caller's list.
        /// </summary>
        private QueryInfo BuildGetRecordSetQuery(QueryTypes queryType, NavTableInfo table, List<NavFieldInfo> fields, NavDataSource.FilterSet filters, bool applyDefaultSort, out bool containsPrimaryKey, out bool containsCalcFilters, out bool containsCalcFields, out bool manualSort, out Dictionary<NavFieldInfo, int> addedFieldIndexes)
        {
            if (queryType == QueryTypes.Record || queryType == QueryTypes.Records)
            {
                if (fields.Count == 0)
                {
                    // Use key fields for Record and Records query types.
                    fields.AddRange(table.PrimaryKey.Fields);
                }
            }

            // Record queries without sort fields sort by the primary key so that a record number
            // always points to the same row.
            if (queryType == QueryTypes.Record)
            {
                if (filters.SortFields.Count == 0)
                {
                    // Use key fields for sorting on Record query types.
                    filters.SortFields.AddRange(table.PrimaryKey.Fields.Select(f => new NavSortInfo(f)));
                }
            }

            // The primary-key check uses the caller's fields before sort and calculation helpers
            // are added.
            containsPrimaryKey = this.ContainsPrimaryKeyFields(table, fields);
            addedFieldIndexes = new Dictionary<NavFieldInfo, int>();
            // Helper fields for sorting, calculated fields and calculated filters go into a copy,
            // and addedFieldIndexes records their positions.
            List<NavFieldInfo> modifiedFields = new List<NavFieldInfo>(fields);
            this.AppendSortFieldsToQuery(filters.SortFields, modifiedFields);
            containsCalcFields = this.TryGetCalcFields(table, modifiedFields, addedFieldIndexes);
            containsCalcFilters = this.TryGetCalcFilterFields(table, filters.CalcFilters, modifiedFields, addedFieldIndexes);
            // Local sorting is needed when any sort field is calculated, or when default sorting
            // applies and calculated fields exist, since the service cannot sort by values it does
            // not compute.
            manualSort = filters.SortFields.Exists(sort => sort.Field.Class == NavFieldClass.CalcField) ||
                (applyDefaultSort && containsCalcFields);

            if (this.ShouldAppendFieldsToSort(queryType, applyDefaultSort, manualSort, containsCalcFields))
            {
                this.AppendFieldsToSort(filters.SortFields, fields);
            }

            // Every record set is fetched as a Lookup, whatever the caller's query type.
            QueryInfo query = new QueryInfo(QueryTypes.Lookup, table.Name);

            foreach (NavFieldInfo field in modifiedFields)
            {
                // Formula fields are sent under an alias made by dropping the name's first
                // character; a field named "XAmount" is sent as "Formula(Amount)" and mapped back
                // to its original name.
                if (field.Class == NavFieldClass.FormulaField)
                {
                    string formulaFieldAlias = string.Format("Formula({0})", field.Name.Substring(1));
                    query.Fields.Add(formulaFieldAlias);
                    query.FormulaFields.Add(new SpecialFieldInfo(formulaFieldAlias, field.Name, SpecialFieldType.Field));
                }
                else
                {
                    query.Fields.Add(field.Name);
                }
            }

            filters.ArrayFilters.ForEach(f => query.ArrayFilters.Add(f.Field.Name, f.Value));
            filters.StringFilters.ForEach(f => query.StringFilters.Add(f.Field.Name, f.Value));
            filters.FlowFields.ForEach(f => query.FlowFields.Add(new SpecialFieldInfo(f.Id, f.Name, SpecialFieldType.FlowField)));
            filters.LinkFilters.ForEach(lf => query.LinkFilters.Add(this.ConvertLinkFilter(lf)));

            // Calculated sort fields are left out of the service sort; local sorting handles them.
            foreach (NavSortInfo sort in filters.SortFields)
            {
                if (sort.Field.Class != NavFieldClass.CalcField)
                {
                    query.SortFields.Add(sort.Field.Name, sort.Descending ? SortTypes.Descending : SortTypes.Ascending);
                }
            }

            return query;
        }

        /// <summary>
        /// Converts a NAV link filter, including its fields, filters, links and nested links, into
        /// the service's link filter shape, recursing for nested links.
        /// </summary>
        private LinkFilterInfo ConvertLinkFilter(NavLinkFilter navLinkFilter)
        {
            LinkFilterInfo linkFilter = new LinkFilterInfo
            {
                LinkTable = navLinkFilter.TableId.ToString(),
                IsInclusive = navLinkFilter.IsInclusive,
                MatchesBlanks = navLinkFilter.MatchesBlanks
            };

            foreach (NavLinkField field in navLinkFilter.Fields)
            {
                // Sum fields carry their own filters and are sent as Sum special fields; other
                // link fields are sent as plain fields.
                if (field is NavLinkSumField sumField)
                {
                    SpecialFieldInfo flowField = new SpecialFieldInfo(sumField.Id, sumField.Field.Name, SpecialFieldType.Sum);
                    sumField.Filters.ForEach(f => flowField.Filters.Add(f.Field.Name, f.Value));
                    linkFilter.Fields.Add(flowField);
                }
                else
                {
                    linkFilter.Fields.Add(new SpecialFieldInfo(field.Id, field.Field.Name, SpecialFieldType.Field));
                }
            }

            navLinkFilter.Filters.ForEach(f => linkFilter.StringFilters.Add(f.Field.Name, f.Value));
            navLinkFilter.Links.ForEach(l => linkFilter.Links.Add(l.Field.Name, l.LinkField.Name));
            navLinkFilter.NestedLinks.ForEach(n => linkFilter.NestedLinks.Add(this.ConvertLinkFilter(n)));
            return linkFilter;
        }

        /// <summary>
        /// Decides from one query only: the first query, or for Field queries the first query that
        /// has a key.
        /// </summary>
        private bool CanExecuteQueriesAsBatch(IQuery[] queries)
        {
            if (queries.Length > 0)
            {
                IQuery query = queries[0];
                NavTableInfo table = null;

                if (query.QueryType == QueryTypes.Field)
                {
                    query = queries.FirstOrDefault(q => q.Key != null);

                    if (query != null)
                    {
                        table = (NavTableInfo)this.NavSchema.Tables[query.Key.Table];
                    }
                }
                else
                {
                    table = (NavTableInfo)this.NavSchema.Tables[((ITableQuery)query).Table];
                }

                // A Field batch where no query has a key is sent to the service as is.
                if (table == null)
                {
                    return true;
                }

                // The query is cast to IListQuery to read its fields.
                List<NavFieldInfo> fields = this.FindFields(table, ((IListQuery)query).Fields);
                NavDataSource.FilterSet filterSet = this.CreateFilterSet(table, query);

                // Batching is allowed only when there are no calculated filters and no calculated
                // fields.
                if (filterSet.CalcFilters.Count == 0)
                {
                    if (fields.All(f => f.Class != NavFieldClass.CalcField))
                    {
                        return true;
                    }
                }
            }

            // An empty batch is not sent to the service.
            return false;
        }

        /// <summary>
        /// Opens the thread's client and default company if it was closed, loads the table's
        /// details, and closes it again afterwards only in that case.
        /// </summary>
        private void Table_TableDetailsRequested(object sender, LoadTableDetailsEventArgs e)
        {
            DataSourceState state = this.Client.State;

            try
            {
                if (state == DataSourceState.Closed)
                {
                    this.Client.Open();
                    this.Client.OpenCompany(this.Info.DefaultCompany.Value);
                }

                NavTableInfo table = (NavTableInfo)sender;
                NavTableDetails tableDetails = this.Client.GetTableDetails(table.Number);

                // Each field's relations get the related-field loader attached and are resolved at
                // once.
                foreach (NavFieldDetails fieldDetails in tableDetails.Fields)
                {
                    e.FieldDetails.Add(fieldDetails);
                    fieldDetails.TableRelations.LoadTableRelatedField += this.LoadRelatedField;
                    fieldDetails.TableRelations.HandleRelatedFieldLoad();
                }

                // Details are marked as the current model before table relations are copied and
                // resolved the same way.
                e.IsDeprecatedDetailsModel = false;
                tableDetails.TableRelations.ForEach(r => e.TableRelations.Add(r));
                e.TableRelations.LoadTableRelatedField += this.LoadRelatedField;
                e.TableRelations.HandleRelatedFieldLoad();

                // Page ids are recorded here so Table_DrilldownPageIdRequested can answer later.
                this.AddDrilldownPageId(table, tableDetails);
            }
            finally
            {
                if (state == DataSourceState.Closed)
                {
                    this.Client.Close();
                }
            }
        }

        /// <summary>
        /// The drilldown form id is used when numeric, then the lookup form id; for "21" the page
        /// id is 21, and when neither is numeric nothing is stored.
        /// </summary>
        private void AddDrilldownPageId(NavTableInfo table, NavTableDetails tableDetails)
        {
            if (int.TryParse(tableDetails.DrilldownFormId, out int drilldownPageId))
            {
                this.AddToDrilldownPageIds(table.Number, drilldownPageId);
            }
            else if (int.TryParse(tableDetails.LookupFormId, out int lookupPageId))
            {
                this.AddToDrilldownPageIds(table.Number, lookupPageId);
            }
        }

        /// <summary>
        /// A later id for the same table replaces the earlier one.
        /// </summary>
        private void AddToDrilldownPageIds(int tableNumber, int drilldownPageId)
        {
            if (this.DrilldownPageIds.ContainsKey(tableNumber))
            {
                this.DrilldownPageIds[tableNumber] = drilldownPageId;
            }
            else
            {
                this.DrilldownPageIds.Add(tableNumber, drilldownPageId);
            }
        }

        /// <summary>
        /// If no page id is known for the table, e.Data is left as it is.
        /// </summary>
        private void Table_DrilldownPageIdRequested(object sender, EventArgs<int> e)
        {
            NavTableInfo table = (NavTableInfo)sender;

            _ = table.Relations; // Force load deferred table relations if not yet loaded.

            if (this.DrilldownPageIds.ContainsKey(table.Number))
            {
                e.Data = this.DrilldownPageIds[table.Number];
            }
        }

        /// <summary>
        /// The base class disposes first; on explicit disposal all thread clients are then closed
        /// through Close.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// The tenant id comes from the ambient context.
        /// </summary>
        protected override string GetTenantId()
        {
            return NavClientDataSourceContext.Current.TenantId;
        }

        #endregion // Methods
    } // NavRemoteServiceDataSource
} // Jet.Data.Nav
