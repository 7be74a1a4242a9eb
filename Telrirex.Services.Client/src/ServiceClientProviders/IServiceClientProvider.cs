/*
 * An interface of ten getters, each returning a different typed service client; implementations
 * decide how each client is built or reused.
 */
using Telrirex.Services.Client.Clients;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    /// <summary>
    /// Hands out one typed client per back-end service.
    /// </summary>
    interface IServiceClientProvider
    {
        DataSourceServiceClient GetDataSourceServiceClient();
        AppRegistrationServiceClient GetAppRegistrationServiceClient();
        PlatformServiceClient GetPlatformServiceClient();
        ReportServiceClient GetReportServiceClient();
        SystemServiceClient GetSystemServiceClient();
        MsalCacheServiceClient GetMsalCacheServiceClient();
        ActivationServiceProxyClient GetActivationServiceClient();
        /// <summary>
        /// Unlike the other getters, this client type is written with its full namespace,
        /// BelviDor.Accounts.Client.
        /// </summary>
        BelviDor.Accounts.Client.AccountServiceClient GetAccountServiceClient();
        FileStreamServiceClient GetFileStreamServiceClient();
        DashboardServiceClient GetDashboardServiceClient();
    }
}
