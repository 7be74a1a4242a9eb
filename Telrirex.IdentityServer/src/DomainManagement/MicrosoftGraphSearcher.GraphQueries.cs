/*
 * Queries Microsoft Graph users and groups with OData filters through GetGraphClient, and refuses
 * the forest members of the domain searcher with NotSupportedException. Every search text passes
 * through Quote before it goes into a filter literal, and a null response or value yields an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GartaDex.DomainManagement;
using Microsoft.Graph.Models;

namespace Telrirex.IdentityServer.DomainManagement
{
    /// <summary>
    /// The Graph queries of the searcher, and the forest members of IDomainSearcher, which an
    /// Office 365 tenant does not have.
    /// </summary>
    public partial class MicrosoftGraphSearcher
    {
        public IReadOnlyList<string> GetDomainsInForest()
        {
            throw new NotSupportedException("Office 365 has no Active Directory forest.");
        }

        public List<ActiveDirectoryDomainTree> GetAdDomainTrees()
        {
            throw new NotSupportedException("Office 365 has no Active Directory forest.");
        }

        public string GetRootAdDomain()
        {
            throw new NotSupportedException("Office 365 has no Active Directory forest.");
        }

        /// <summary>
        /// The tenant is the only domain, so the domain is not used.
        /// </summary>
        public IList<DomainIdentity> Search(string search, string domain)
        {
            return Search(search);
        }

        public IList<DomainIdentity> SearchUserByEmail(string search)
        {
            // An empty address is refused like a missing one; the match on mail is exact, not a
            // prefix.
            if (string.IsNullOrEmpty(search)) throw new ArgumentNullException(nameof(search));

            var users = GetGraphResult(FindUsersByFilterAsync($"mail eq '{Quote(search)}'"));
            return users.Select(u => DomainIdentity.CreateFromOffice365User(u.UserPrincipalName, u.DisplayName)).ToList();
        }

        private Task<List<User>> FindUsersTask(string search)
        {
            string text = Quote(search);
            // A user matches when the display name, UPN or mail starts with the text.
            return FindUsersByFilterAsync($"startswith(displayName,'{text}') or startswith(userPrincipalName,'{text}') or startswith(mail,'{text}')");
        }

        private async Task<List<User>> FindUsersByFilterAsync(string filter)
        {
            var response = await GetGraphClient().Users.GetAsync(request => request.QueryParameters.Filter = filter);
            // A null response and a null Value both become an empty list, so callers need no null
            // check.
            return response?.Value ?? new List<User>();
        }

        private async Task<List<Group>> FindGroupsTask(string search)
        {
            // Groups match on a display-name prefix only.
            string filter = $"startswith(displayName,'{Quote(search)}')";
            var response = await GetGraphClient().Groups.GetAsync(request => request.QueryParameters.Filter = filter);
            return response?.Value ?? new List<Group>();
        }

        /// <summary>
        /// A quote inside an OData string literal is written twice.
        /// </summary>
        private static string Quote(string text)
        {
            // For example a'b becomes a''b, so the text cannot end the literal early.
            return text.Replace("'", "''");
        }
    }
}
