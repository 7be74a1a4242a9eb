/*
 * Builds client objects for the Jet service endpoints, each from a URL template filled in with
 * https, the configured host and the configured port. Derived classes supply the transport pieces:
 * header providers, the SOAP binding, the HTTP client factory, the relative URL suffix and how
 * credentials are applied. SOAP clients go through CreateSoapClient, which checks host and port,
 * builds the binding and endpoint, calls the given constructor and then applies credentials. Web
 * clients go through CreateWebClient, which checks the same settings and shares one HTTP client
 * per full URI.
 */
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using BelviDor.Accounts.Client;
using BelviDor.Shared.Client;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    /// <summary>
    /// Each public getter builds a new client object on every call; only the HTTP clients behind
    /// the web clients are shared between calls.
    /// </summary>
    internal abstract class ServiceClientProviderBase : IServiceClientProvider
    {
        private IServiceClientProviderConfiguration Configuration { get; }
        /// <summary>
        /// Web HTTP clients are cached per full URI and reused across calls. SOAP clients are
        /// created new each time.
        /// </summary>
        private Dictionary<string, IHttpClient> HttpClients { get; } = new Dictionary<string, IHttpClient>();

        protected ServiceClientProviderBase(IServiceClientProviderConfiguration configuration)
        {
            // A null configuration fails here rather than at the first client request, where Host
            // and Port are first read.
            Configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        public DataSourceServiceClient GetDataSourceServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/DataSourceService/" + RelativeUrl;

            return CreateSoapClient<DataSourceServiceClient, IDataSourceService>(relativeUrl, false, (headers, binding, address) =>
            {
                return new DataSourceServiceClient(headers, binding, address);
            });
        }

        public AppRegistrationServiceClient GetAppRegistrationServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/AppRegistrationService/" + RelativeUrl;

            return CreateSoapClient<AppRegistrationServiceClient, IAppRegistrationService>(relativeUrl, false, (headers, binding, address) =>
            {
                return new AppRegistrationServiceClient(headers, binding, address);
            });
        }

        public ReportServiceClient GetReportServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/ReportService/" + RelativeUrl;

            return CreateSoapClient<ReportServiceClient, IReportService>(relativeUrl, false, (headers, binding, address) =>
            {
                return new ReportServiceClient(headers, binding, address);
            });
        }

        public BudgetServiceClient GetBudgetServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/BudgetService/" + RelativeUrl;

            return CreateSoapClient<BudgetServiceClient, IBudgetService>(relativeUrl, false, (headers, binding, address) =>
            {
                return new BudgetServiceClient(headers, binding, address);
            });
        }

        public DashboardServiceClient GetDashboardServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/DashboardService/" + RelativeUrl;

            return CreateSoapClient<DashboardServiceClient, IDashboardService>(relativeUrl, false, (headers, binding, address) =>
            {
                return new DashboardServiceClient(headers, binding, address);
            });
        }

        public SystemServiceClient GetSystemServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/SystemService/" + RelativeUrl;

            return CreateSoapClient<SystemServiceClient, ISystemService>(relativeUrl, false, (headers, binding, address) =>
            {
                return new SystemServiceClient(headers, binding, address);
            });
        }

        public MsalCacheServiceClient GetMsalCacheServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/MsalCacheService/" + RelativeUrl;

            return CreateSoapClient<MsalCacheServiceClient, IMsalCacheService>(relativeUrl, false, (headers, binding, address) =>
            {
                return new MsalCacheServiceClient(headers, binding, address);
            });
        }

        public ActivationServiceProxyClient GetActivationServiceClient() {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/ActivationServiceProxy/" + RelativeUrl;

            return CreateSoapClient<ActivationServiceProxyClient, IActivationServiceProxy>(relativeUrl, false, (headers, binding, address) => {
                return new ActivationServiceProxyClient(headers, binding, address);
            });
        }

        public AccountServiceClient GetAccountServiceClient()
        {
            // Accounts and platform are the two web clients here; a new WebQueryProvider is made
            // on each call, while the HTTP client under it comes from the cache.
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/AccountsApi/" + RelativeUrl;

            return CreateWebClient<AccountServiceClient>(relativeUrl, httpClient => new AccountServiceClient(httpClient, new WebQueryProvider()));
        }

        public PlatformServiceClient GetPlatformServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/PlatformService/" + RelativeUrl;
            return CreateWebClient<PlatformServiceClient>(relativeUrl, httpClient => new PlatformServiceClient(httpClient, new WebQueryProvider()));
        }

        public FileStreamServiceClient GetFileStreamServiceClient()
        {
            var relativeUrl = "{0}://{1}:{2}/Jet.Services/FileStreamService/"  + RelativeUrl;

            // Only the file stream service asks for a streamed binding. All other SOAP clients are
            // buffered.
            return CreateSoapClient<FileStreamServiceClient, IFileStreamService>(relativeUrl, true, (headers, binding, address) =>
            {
                return new FileStreamServiceClient(headers, binding, address);
            });
        }

        /// <summary>
        /// The constraints let the result be passed to ApplyCredentials, which takes a
        /// ServiceClientBase of the same service interface.
        /// </summary>
        private ServiceClient CreateSoapClient<ServiceClient, Interface>(string endpoint, bool stream, Func<IMessageHeaderProvider[], Binding, EndpointAddress, ServiceClient> construct)
          where ServiceClient : ServiceClientBase<Interface>
          where Interface : class
        {
            // Host and Port are checked on every client request because the configuration may
            // change after construction.
            if (string.IsNullOrWhiteSpace(Configuration.Host))
            {
                // The exception names the configuration property, not a parameter of this method.
                throw new ArgumentNullException("Host");
            }

            // The port must fall in 1 to 65535, so 0 and negative values are rejected.
            if (Configuration.Port <= 0 || Configuration.Port > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Port");
            }

            // The stream flag only selects which binding the derived class returns; the endpoint
            // and constructor call are the same either way.
            Binding soapBinding = GetSoapBinding(stream);
            EndpointAddress endpointAddress = new EndpointAddress(GetAddress(endpoint));
            // HeaderProviders is read once per client, so each client gets whatever array the
            // derived class returns at that moment.
            ServiceClient client = construct.Invoke(HeaderProviders, soapBinding, endpointAddress);
            // Credentials are applied after construction because they are set on the client's
            // ClientCredentials.
            ApplyCredentials(client);

            return client;
        }

        private TWebClient CreateWebClient<TWebClient>(string endpoint, Func<IHttpClient, TWebClient> construct)
        {
            if (string.IsNullOrWhiteSpace(Configuration.Host))
            {
                throw new ArgumentNullException("Host");
            }

            if (Configuration.Port <= 0 || Configuration.Port > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Port");
            }

            // The cache key is the fully formatted URI, so a change of host or port adds a new
            // entry and leaves the old one in the dictionary.
            string uri = GetAddress(endpoint);

            IHttpClient httpClient;
            // The Dictionary is not synchronized, so concurrent callers must not create web
            // clients at the same time.
            if (HttpClients.TryGetValue(uri, out var localClient))
            {
                httpClient = localClient;
            }
            else
            {
                httpClient = GetHttpClient(uri);
                // Add throws on a duplicate key; the TryGetValue miss just before it rules that
                // out for a single caller.
                HttpClients.Add(uri, httpClient);
            }

            return construct.Invoke(httpClient);
        }

        /// <summary>
        /// baseUri must carry the {0}, {1} and {2} placeholders for scheme, host and port, in that
        /// order.
        /// </summary>
        private string GetAddress(string baseUri)
        {
            // The scheme is always https, whatever the configuration says.
            return string.Format(baseUri, Uri.UriSchemeHttps, Configuration.Host, Configuration.Port);
        }

        /// <summary>
        /// These are the hooks a derived provider must supply; GetSoapBinding runs for every SOAP
        /// client, while GetHttpClient runs once per distinct URI for each provider instance.
        /// </summary>
        protected abstract IMessageHeaderProvider[] HeaderProviders { get; }
        protected abstract Binding GetSoapBinding(bool stream);
        protected abstract IHttpClient GetHttpClient(string baseUri);
        /// <summary>
        /// The suffix placed after the trailing slash of every service path, in both SOAP and web
        /// URLs.
        /// </summary>
        protected abstract string RelativeUrl { get; }
        protected abstract void ApplyCredentials<T>(ServiceClientBase<T> client)
          where T : class;
    }
}
