/*
 * Supplies account service clients asynchronously in two forms: a general one and a
 * service-to-service one.
 */
using System.Threading.Tasks;
using BelviDor.Accounts.Client;

namespace Telrirex.IdentityServer.Services
{
    public interface IJetAccountServiceClientProvider
    {
        Task<AccountServiceClient> GetAccountServiceClientAsync();
        Task<AccountServiceClient> GetServiceToServiceAccountServiceClientAsync();
    }
}
