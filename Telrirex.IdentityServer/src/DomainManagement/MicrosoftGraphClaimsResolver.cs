/*
 * Reads a Microsoft Graph user's identity and security-group names to serve as a claims resolver.
 * One constructor sends a fixed access token and loads the signed-in user through the Me endpoint.
 * The other fetches a token from the token manager on every request and loads the user named by
 * the login username. Either way the user is fetched once, synchronously, during construction, and
 * the getters read that cached object. Group names cost two more Graph calls each time they are
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telrirex.IdentityServer.TokenManagement;
using GartaDex.DomainManagement;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.GetMemberGroups;
using Microsoft.Graph.DirectoryObjects.GetByIds;

namespace Telrirex.IdentityServer.DomainManagement
{
    public class MicrosoftGraphClaimsResolver : IClaimsResolver
    {
        private readonly GraphServiceClient myGraphClient;
        private readonly User myGraphUser;
        private const string BearerTokenType = "bearer";

        public MicrosoftGraphClaimsResolver(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken)) throw new ArgumentNullException(nameof(accessToken));

            myGraphClient = new GraphServiceClient(new DelegateAuthenticationProvider(async (requestMessage) =>
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(BearerTokenType, accessToken);
            }), null);

            // Blocking on Result means a Graph failure here surfaces from the constructor wrapped
            // in an AggregateException.
            myGraphUser = myGraphClient.Me.GetAsync().Result;
        }

        public MicrosoftGraphClaimsResolver(ITokenManager tokenManager, string loginUsername)
        {
            if (tokenManager == null) throw new ArgumentNullException(nameof(tokenManager));
            if (string.IsNullOrEmpty(loginUsername)) throw new ArgumentNullException(nameof(loginUsername));

            myGraphClient = new GraphServiceClient(new DelegateAuthenticationProvider(async (requestMessage) =>
            {
                var accessToken = tokenManager.GetOffice365AccessToken();
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(BearerTokenType, accessToken);
            }), null);

            // The username is URL-encoded because it becomes a path segment of the users request.
            myGraphUser = myGraphClient.Users[WebUtility.UrlEncode(loginUsername)].GetAsync().Result;
        }

        public string GetLoginUsername()
        {
            return myGraphUser.UserPrincipalName;
        }

        public string GetUpn()
        {
            return myGraphUser.UserPrincipalName;
        }

        public string GetEmail()
        {
            // Falls back to the user principal name when the Graph user has no mail address.
            return myGraphUser.Mail ?? myGraphUser.UserPrincipalName;
        }

        public string GetFullName()
        {
            return myGraphUser.DisplayName;
        }

        public async Task<IEnumerable<string>> GetGroupNamesAsync()
        {
            return await ResolveGroupNamesAsync();
        }

        public IEnumerable<string> GetGroupNames()
        {
            return ResolveGroupNamesAsync().Result;
        }

        private async Task<IEnumerable<string>> ResolveGroupNamesAsync()
        {
            if (myGraphUser == null) throw new InvalidOperationException("GraphUser is null");

            var groups = new List<string>();

            //No need to wrap these calls with the additional methods that catch aggregate exceptions
            var memberGroupIds = (await myGraphClient.Users[myGraphUser.Id].GetMemberGroups.PostAsGetMemberGroupsPostResponseAsync(new GetMemberGroupsPostRequestBody { SecurityEnabledOnly = true }))?.Value;
            // A missing or empty membership list ends here with an empty result, which skips the
            // lookup by ids.
            if (memberGroupIds == null || !memberGroupIds.Any()) return Enumerable.Empty<string>();

            // Resolves the membership ids to directory objects in one call and keeps the display
            // names of those that deserialize as Group; any other object type is dropped.
            var directoryObjects = (await myGraphClient.DirectoryObjects.GetByIds.PostAsGetByIdsPostResponseAsync(new GetByIdsPostRequestBody { Ids = memberGroupIds.ToList() })).Value;
            foreach (var graphObject in directoryObjects)
            {
                if (graphObject is Group groupObject)
                {
                    groups.Add(groupObject.DisplayName);
                }
            }

            return groups.AsEnumerable();
        }
    }
}
