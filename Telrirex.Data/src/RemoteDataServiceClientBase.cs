/*
 * Wraps a WCF ClientBase channel to a remote data service so that every call runs through the same
 * exception translation: opening, choosing a company, running queries and managing the session.
 * Each public member forwards to Channel. A fault carrying a JetUnexpectedFault is rethrown as the
 * exception rebuilt from its detail. Timeouts, missing endpoints, security failures and other
 * communication errors abort the client and are rethrown as the library's own exception types. A
 * server-certificate callback is attached to the process-wide ServicePointManager in the
 * constructor and detached in Dispose; it records each handshake's policy errors so that a later
 * CommunicationException can be reported as a certificate failure, and it accepts certificates
 * whose thumbprint the data source settings allow. Subclasses supply Init, which State, Open and
 * OpenCompany(string) call with Info before using the channel, and the version check that Open
 * runs after the channel opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared;
using GartaDex;

namespace Telrirex.Data
{
  /// <summary>
  /// T is the contract reached through Channel and must offer both the data-service and the lookup
  /// operations. U holds the connection settings exposed as Info, including the UserId,
  /// SupportsCompanies and DefaultCompany values read below.
  /// </summary>
  internal abstract class RemoteDataServiceClientBase<T, U>
    : ClientBase<T>
    where T : class, IRemoteDataService, IRemoteLookupQuery
    where U : DataSourceInfo, IAuthenticationInfo
  {
    /// <summary>
    /// Reads the field names from the service without calling Init first, unlike State.
    /// ExecuteQuery also uses it to fill an empty field list. Its catch clauses are the pattern
    /// every remote member below repeats.
    /// </summary>
    public IEnumerable<string> QueryFields
    {
      get
      {
        try
        {
          return Channel.QueryFields;
        }
        catch (FaultException<JetUnexpectedFault> ex)
        {
          // A service-side fault is rethrown as the exception rebuilt from its detail, and it is
          // the only case that does not abort the client. This clause must stay ahead of the
          // CommunicationException clause: FaultException<T> derives from CommunicationException,
          // and C# rejects a catch that an earlier clause already covers.
          throw ((JetFaultBase)ex.Detail).Info.Deserialize();
        }
        catch (TimeoutException ex)
        {
          // Abort tears the client down at once, without the orderly shutdown that Close would
          // attempt on a connection that has already failed.
          this.Abort();
          throw new RemoteDataServiceTimeoutException(ex);
        }
        catch (EndpointNotFoundException ex)
        {
          this.Abort();
          // The endpoint address goes into the exception so that the error names the server that
          // could not be reached.
          throw new RemoteDataServiceEndpointNotFoundException(this.Endpoint.Address.ToString(), ex);
        }
        catch (MessageSecurityException ex)
        {
          this.Abort();
          // EndpointNotFoundException and MessageSecurityException are both CommunicationException
          // subtypes, so they must be caught before the general clause below or they would be
          // reported as plain communication errors.
          throw new ImpersonationException(Info.UserId, ex);
        }
        catch (CommunicationException ex)
        {
          this.Abort();

          // SslPolicyErrors is the value left by ValidateServerCertificate during the last
          // handshake. It is non-None only when that callback refused the certificate, so the
          // generic error is then reported as a certificate failure, with the saved certificate
          // and chain status attached.
          if (SslPolicyErrors != SslPolicyErrors.None)
            throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

          throw new RemoteDataServiceCommunicationException(ex);
        }
      }
    }

    /// <summary>
    /// Has no default, so it must be set before any member that reads it. When it also implements
    /// IRemoteDataSourceInfo, it supplies the certificate rules used in ValidateServerCertificate.
    /// </summary>
    public U Info { get; set; }

    public DataSourceState State
    {
      get
      {
        try
        {
          // Info is handed to the subclass before every State read, including reads made before
          // Open.
          Init(Info);

          return Channel.State;
        }
        catch (FaultException<JetUnexpectedFault> ex)
        {
          throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
          throw new ImpersonationException(Info.UserId, ex);
        }
        catch (CommunicationException ex)
        {
          this.Abort();

          if (SslPolicyErrors != SslPolicyErrors.None)
            throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

          throw new RemoteDataServiceCommunicationException(ex);
        }
      }
    }

    public CalcFieldDelegate CalcFieldDelegate { get; set; }
    /// <summary>
    /// Set only by OpenCompany(string), and only after the service call succeeded; it stays null
    /// until then.
    /// </summary>
    public string CurrentCompany { get; private set; }

    /// <summary>
    /// These three properties are written by ValidateServerCertificate and read by every
    /// CommunicationException handler. The certificate and chain status are filled only when the
    /// handshake reported policy errors.
    /// </summary>
    protected X509Certificate2 InvalidCertificate { get; set; }
    protected List<X509ChainStatus> InvalidChainStatus { get; set; }
    protected SslPolicyErrors SslPolicyErrors { get; set; }

    protected RemoteDataServiceClientBase(CustomBinding binding, EndpointAddress address)
      : base(binding, address)
    {
      // ServerCertificateValidationCallback is static, so this handler runs for HTTPS connections
      // made through ServicePointManager anywhere in the process. The static delegate also holds a
      // reference to this instance until Dispose removes it.
      ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
    }

    /// <summary>
    /// Init receives Info before State, Open and OpenCompany(string) touch the channel.
    /// ValidateServiceVersion runs at the end of Open and may use the protected overload that
    /// compares major versions.
    /// </summary>
    protected abstract void Init(DataSourceInfo info);
    protected abstract void ValidateServiceVersion();

    public void Open()
    {
      try
      {
        Init(Info);
        Channel.Open();

        // Runs only once Channel.Open has succeeded, so an unreachable server is reported as a
        // connection error rather than a version mismatch.
        ValidateServiceVersion();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    public void Close()
    {
      try
      {
        // This Close hides ClientBase.Close and sends the channel's Close only while the client is
        // Opened; in any other state it does nothing. It never closes the ClientBase itself, which
        // Dispose does through base.Close.
        if (base.State == CommunicationState.Opened)
          Channel.Close();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    public string[] GetCompanies()
    {
      // The support check runs before the try, so CompaniesNotSupportedException reaches the
      // caller unwrapped and no call goes to the service.
      if (!Info.SupportsCompanies)
        throw new CompaniesNotSupportedException();

      try
      {
        return Channel.GetCompanies();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    public string[] GetCompanies(string companyFilter)
    {
      // Same precondition as the parameterless overload; the filter is passed to the service
      // unchanged.
      if (!Info.SupportsCompanies)
        throw new CompaniesNotSupportedException();

      try
      {
        return Channel.GetCompanies(companyFilter);
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    /// <summary>
    /// Uses Info.DefaultCompany and goes through the virtual overload, so overrides of
    /// OpenCompany(string) also apply here.
    /// </summary>
    public virtual void OpenCompany()
    {
      OpenCompany(Info.DefaultCompany);
    }

    /// <summary>
    /// Hook run after a company has been opened. It is empty here, so only subclasses that must
    /// react to the new CurrentCompany override it.
    /// </summary>
    protected virtual void SetContextCompany()
    {
    }

    public virtual void OpenCompany(string company)
    {
      try
      {
        Init(Info);
        Channel.OpenCompany(company);
        // Assigned only after the service accepted the company, so a failed call keeps the
        // previous value. If SetContextCompany then throws, the new value stays set.
        CurrentCompany = company;

        SetContextCompany();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    public void CancelQuery()
    {
      try
      {
        Channel.CancelQuery();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    /// <summary>
    /// Only Lookup queries that ask for RowsArray results are reshaped; every other result is
    /// returned exactly as the service sent it.
    /// </summary>
    public object ExecuteQuery(IQuery query)
    {
      try
      {
        object result = Channel.ExecuteQuery(query);

        // For this combination the service result must be a jagged object[][]. Any other shape
        // fails the cast with InvalidCastException, which none of these clauses catch.
        if (query.QueryType == QueryTypes.Lookup
            && query.ResultType == ResultTypes.RowsArray)
        {
          //convert jagged-arrays to rectangular array
          object[,] rectangular = ((object[][])result).ToRectangularArray();

          // Such a query must implement IListQuery, because its Fields list decides the column
          // count of an empty result below.
          IListQuery listQuery = (IListQuery)query;

          // An empty field list is filled from the service so that the caller learns the column
          // names. This modifies the caller's query object.
          if (listQuery.Fields.Count == 0)
          {
            // This is a second remote call. If it fails, QueryFields has already aborted the
            // client and thrown its translated exception.
            IEnumerable<string> queryFields = QueryFields;

            // OrderBy uses the default string comparer, which is culture-sensitive; when
            // OrderFields is false, the service's order is kept. A null list leaves Fields empty,
            // which gives zero columns below.
            if (queryFields != null)
              listQuery.Fields.AddRange(listQuery.OrderFields
                                          ? queryFields.OrderBy(field => field)
                                          : queryFields);
          }

          //if there are no rows, we still need to return the number of columns
          if (rectangular.GetLength(0) == 0)
            rectangular = new object[0, listQuery.Fields.Count];

          // With no rows and three fields, rectangular was replaced above by object[0,3], so
          // GetLength(1) still reports three columns. When there are rows, the converted array is
          // returned as is.
          result = rectangular;
        }

        return result;
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    /// <summary>
    /// Only DataManipulation queries with a positive Limit are changed, and the caller's objects
    /// are changed in place. Because of the &amp;&amp; short-circuit, the ILimitableQuery cast
    /// happens only for DataManipulation queries, which must implement it. Example: [Lookup Limit
    /// 10, DataManipulation Limit 5] is sent as [Lookup Limit 10, DataManipulation Limit 0].
    /// </summary>
    public object[] ExecuteQueries(IQuery[] queries)
    {
      try
      {
        //don't count rows for the queries supplied, the count is only set to 0
        //to avoid a sql error
        queries.Where(query => query.QueryType == QueryTypes.DataManipulation && ((ILimitableQuery)query).Limit > 0)
         .ForEach(query => ((ILimitableQuery)query).Limit = 0);

        // Goes through the virtual RunExecuteQueries so subclasses can change how the batch is
        // sent. Its exceptions still pass through the clauses below.
        return RunExecuteQueries(queries);
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    /// <summary>
    /// The company is passed explicitly; CurrentCompany is neither read nor changed.
    /// </summary>
    public void PrefetchQuery(IQuery query, string company)
    {
      try
      {
        Channel.PrefetchQuery(query, company);
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    /// <summary>
    /// This method and the three that follow are plain forwarders: they make no Init call and
    /// translate exceptions in the same way as the members above.
    /// </summary>
    public void OpenLocalDataSource()
    {
      try
      {
        Channel.OpenLocalDataSource();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    public void CloseLocalDataSource()
    {
      try
      {
        Channel.CloseLocalDataSource();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    public void ClearQueryFilterCache()
    {
      try
      {
        Channel.ClearQueryFilterCache();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    public void CloseSession()
    {
      try
      {
        Channel.CloseSession();
      }
      catch (FaultException<JetUnexpectedFault> ex)
      {
        throw ((JetFaultBase)ex.Detail).Info.Deserialize();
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
        throw new ImpersonationException(Info.UserId, ex);
      }
      catch (CommunicationException ex)
      {
        this.Abort();

        if (SslPolicyErrors != SslPolicyErrors.None)
          throw new RemoteDataServiceCertificateValidationException(SslPolicyErrors, InvalidCertificate, InvalidChainStatus, ex);

        throw new RemoteDataServiceCommunicationException(ex);
      }
    }

    /// <summary>
    /// Sends the whole batch in one service call and returns the service's results unchanged.
    /// ExecuteQueries has already zeroed the limits.
    /// </summary>
    protected virtual object[] RunExecuteQueries(IQuery[] queries)
    {
      return Channel.ExecuteQueries(queries);
    }

    /// <summary>
    /// Compatibility is decided by the major version alone. Example: a client at 3.2 with a service
    /// at 3.7 passes, while a client at 3.2 with a service at 4.0 throws. A null service version
    /// also throws.
    /// </summary>
    protected void ValidateServiceVersion(Version serviceVersion)
    {
      if (serviceVersion == null)
        throw new RemoteDataServiceVersionIncompatibleException();

      // GetType() returns the runtime type, so this reads the version of the assembly that
      // declares the concrete subclass.
      Version version = GetType().Assembly.GetName().Version;
      if (version.Major != serviceVersion.Major)
        throw new RemoteDataServiceVersionIncompatibleException();
    }

    #region IDisposable implementation

    /// <summary>
    /// Only Dispose(bool) reads it, so that teardown runs at most once.
    /// </summary>
    public bool Disposed { get; private set; }

    public void Dispose()
    {
      Dispose(true);
      // Teardown, including removal of the static handler, has already run, so the finalizer is
      // not needed.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The certificate handler is removed and the Disposed flag set in finally, so both happen and
    /// later calls do nothing even if teardown threw or the channel had faulted.
    /// Exceptions are swallowed so that Dispose and the finalizer never throw.
    /// </summary>
    protected void Dispose(bool disposing)
    {
      if (!Disposed)
      {
        try
        {
          /* Abort() any faulted connection rather than Close(). 
             No exception to catch.*/
          if (base.State == CommunicationState.Faulted)
            this.Abort();
          else
          {
            // Closing happens only from Opened. A client in Created or Closed state goes straight
            // to disposing the channel.
            if (base.State == CommunicationState.Opened)
            {
              // this.Close sends the channel-level Close through the wrapper above, then
              // base.Close closes the ClientBase. Both calls are needed because the wrapper leaves
              // the ClientBase open.
              this.Close();
              base.Close();
            }
            
            // Reached in every state except Faulted, including right after the two closes above.
            Channel.Dispose();
          }
        }
        catch { }
        finally
        {
          // Removing the handler detaches this instance from the static ServicePointManager event.
          ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
          Disposed = true;
        }
      }
    }

    ~RemoteDataServiceClientBase()
    {
      // Runs the same teardown when Dispose was never called. After Dispose, GC.SuppressFinalize
      // keeps this from running.
      Dispose(false);
    }

    #endregion IDisposable implementation

    #region SSL-validation

    /// <summary>
    /// Returns whether the TLS handshake may continue. As a side effect it leaves the policy
    /// errors, certificate and chain status for the catch clauses to report.
    /// </summary>
    protected bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // Copied into X509Certificate2 because Thumbprint is available only on that type.
      X509Certificate2 cert = new X509Certificate2(certificate);

      // Values from any earlier handshake are cleared first, so the saved state always describes
      // the latest certificate checked.
      InvalidCertificate = null;
      InvalidChainStatus = new List<X509ChainStatus>();
      SslPolicyErrors = sslPolicyErrors;

      if (SslPolicyErrors != SslPolicyErrors.None)
      {
        InvalidCertificate = cert;
        InvalidChainStatus.AddRange(chain.ChainStatus);
      }

      // Without IRemoteDataSourceInfo settings, no thumbprint rules apply and the method falls
      // through to the plain policy check at the end.
      IRemoteDataSourceInfo info = Info as IRemoteDataSourceInfo;

      // Uppercased so that the match below ignores the case of the configured thumbprint. It is
      // null when info or its value is missing.
      string allowedThumbprint = info?.AllowedCertificateThumbprint.Value?.ToUpper();

      if (info != null && cert.Thumbprint != null)
      {
        // Matches the temporary list by exact key and the allowed thumbprint ignoring case. Either
        // match makes the certificate known, so the explicit decision below replaces the
        // platform's policy result.
        if (info.TemporaryCertificates.ContainsKey(cert.Thumbprint) || cert.Thumbprint.ToUpper() == allowedThumbprint)
        {
          ServicePoint servicePoint = ServicePointManager.FindServicePoint(new Uri($"https://{info.Server.Value}:{info.Port.Value}"));
          servicePoint.MaxIdleTime = 100000;

          // A certificate that is not the allowed one must be in TemporaryCertificates to get
          // here, so the indexer cannot throw KeyNotFoundException. A temporary entry whose value
          // is false refuses the certificate even when the chain had no errors.
          if (cert.Thumbprint == allowedThumbprint || info.TemporaryCertificates[cert.Thumbprint])
          {
            //allow the specified certificate thumbprint or a certificate
            //that is accepted as temporary.
            SslPolicyErrors = SslPolicyErrors.None;
            // Acceptance has just reset SslPolicyErrors to None, so a later CommunicationException
            // is reported as a plain communication error. InvalidCertificate and
            // InvalidChainStatus keep the values saved above.
            return true;
          }

          // A refusal keeps the chain's reported errors. If those were None, a resulting
          // CommunicationException is reported as a plain communication error rather than a
          // certificate one.
          return false;
        }
      }

      // Unknown certificates, and settings without certificate rules, are accepted only when the
      // platform found no policy errors.
      return SslPolicyErrors == SslPolicyErrors.None;
    }

    #endregion SSL-validation
  }
}
