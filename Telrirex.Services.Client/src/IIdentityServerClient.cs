/*
 * Declares asynchronous identity operations: searching the directory by term, getting an
 * impersonation token for a UUID, and checking group membership.
 */
using Telrirex.Services.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telrirex.Services.Client
{
    interface IIdentityServerClient
    {
        Task<IList<Identity>> SearchActiveDirectory(string searchTerm);

        Task<string> GetImpersonationToken(string uuid);

        Task<bool> IsUserInGroups(UserGroups userGroupsModel);
    }
}
