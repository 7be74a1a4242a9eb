using Telrirex.PlatformIntegration.Models.ProductApi;
using System.Threading;
using System.Threading.Tasks;

namespace Telrirex.PlatformIntegration;

/// <summary>
/// Defines a contract for a platform service that provides integration with cloud-based user
/// management and licensing functionality.
/// </summary>
/// <remarks>The IPlatformService interface enables retrieval of user information, user permissions, and
/// application licensing details within an organization. Implementations are expected to handle authentication,
/// organization scoping, and cancellation logic as appropriate. This service is suitable for scenarios that require
/// programmatic access to cloud organization users and license data.</remarks>
public interface IPlatformService
{
    /// <summary>
    /// Overload taking loose arguments. Leaving clientId, tenantId and secret as empty strings is
    /// the default case, so callers pass credentials only when they need to override it.
    /// </summary>
    Task<GetUsersResponse> GetUsersAsync(int organizationId, CancellationToken cancellationToken = default,
        string clientId = "", string tenantId = "", string secret = "");

    Task<GetUsersResponse> GetUsersAsync(GetUsersRequest request, CancellationToken cancellationToken = default);

    Task<GetUserPermissionsResponse> GetUserPermissionsAsync(int organizationId, int userId,
        CancellationToken cancellationToken = default);

    Task<GetUserPermissionsResponse> GetUserPermissionsAsync(GetUserPermissionsRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Defaults select organization 0 and product "Jet". The credential strings and refreshToken
    /// default to empty, so callers pass only the parts they need.
    /// </summary>
    Task<GetApplicationLicensesResponse> GetApplicationLicensesAsync(int organizationId = 0,
        string productName = "Jet", CancellationToken cancellationToken = default, string clientId = "",
        string tenantId = "", string secret = "", string refreshToken = "");

    /// <summary>
    /// Request-based overload. Cancellation is the only argument beyond the request itself.
    /// </summary>
    Task<GetApplicationLicensesResponse> GetApplicationLicensesAsync(GetApplicationLicensesRequest request,
        CancellationToken cancellationToken = default);
}
