/*
 * Declares product API reads; each takes a typed request and a cancellation token and returns a
 * sequence of cloud users, a user's permission strings, or application license components.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telrirex.PlatformIntegration.Models;
using Telrirex.PlatformIntegration.Models.ProductApi;

namespace Telrirex.PlatformIntegration.Repositories;

public interface IProductApiRepository
{
    Task<IEnumerable<CloudUser>> GetUsers(GetUsersRequest request, CancellationToken cancellationToken);
    Task<IEnumerable<string>> GetUserPermissions(GetUserPermissionsRequest request, CancellationToken cancellationToken);

    Task<IEnumerable<CloudLicenseComponent>>
        GetApplicationLicenses(GetApplicationLicensesRequest request, CancellationToken cancellationToken);
}
