using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telrirex.IdentityServer.TokenManagement;
using GartaDex;
using GartaDex.DomainManagement;
using Microsoft.Graph;

namespace Telrirex.IdentityServer.DomainManagement
{
    public partial class MicrosoftGraphSearcher : IDomainSearcher
    {
        private readonly ITokenManager myTokenManager;

        public MicrosoftGraphSearcher(ITokenManager tokenManager)
        {
            myTokenManager = tokenManager ?? throw new ArgumentNullException(nameof(tokenManager));
        }

        /// <summary>
        /// Groups are listed before users in the combined result.
        /// </summary>
        public IList<DomainIdentity> Search(string search)
        {
            // A null or empty search string is reported as an ArgumentNullException in every
            // search method.
            if (string.IsNullOrEmpty(search)) throw new ArgumentNullException(nameof(search));

            var list = new List<DomainIdentity>();
            list.AddRange(SearchGroups(search));
            list.AddRange(SearchUsers(search));

            return list;
        }

        public IList<DomainIdentity> SearchUsers(string search)
        {
            if (string.IsNullOrEmpty(search)) throw new ArgumentNullException(nameof(search));

            //graph result extentions will throw the appropriate exceptions in certain conditions
            var graphResultTask = FindUsersTask(search);
            var users = (GetGraphResult(graphResultTask));

            //we only support the common name field for office365 at this time, so we don't need to worry about the domain
            return users.Select(u => DomainIdentity.CreateFromOffice365User(u.UserPrincipalName, u.DisplayName)).ToList();
        }

        public IList<DomainIdentity> SearchGroups(string search)
        {
            if (string.IsNullOrEmpty(search)) throw new ArgumentNullException(nameof(search));

            //graph result extentions will throw the appropriate exceptions in certain conditions
            var graphResultTask = FindGroupsTask(search);
            var groups = (GetGraphResult(graphResultTask));

            //we only support the common name field for office365 at this time, so we don't need to worry about the domain
            return groups.Select(g => DomainIdentity.CreateFromOffice365Group(g.DisplayName)).ToList();
        }

        public void Dispose()
        {
        }

        private T GetGraphResult<T>(Task<T> task) where T : class
        {
            try
            {
                // Blocks until the Graph call finishes; failures arrive wrapped in an
                // AggregateException.
                return task.Result;
            }
            catch (AggregateException aggEx)
            {
                if (aggEx.InnerException is Microsoft.Graph.Models.ODataErrors.ODataError serviceEx)
                {
                    // An expired or rejected token is turned into InvalidLoginException; every
                    // other failure is rethrown still wrapped.
                    if (serviceEx.Error.Code == "InvalidAuthenticationToken")
                    {
                        throw new InvalidLoginException(serviceEx);
                    }
                }

                // Rethrowing with "throw aggEx" resets the stack trace of the aggregate exception.
                throw aggEx;
            }
        }

        private const string BearerTokenType = "bearer";

        private GraphServiceClient GetGraphClient()
        {
            return new GraphServiceClient(new DelegateAuthenticationProvider(async (requestMessage) =>
            {
                // A token is fetched per request, so a token refreshed between calls is picked up.
                var accessToken = myTokenManager.GetOffice365AccessToken();

                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(BearerTokenType, accessToken);
            }));
        }
    }
}
