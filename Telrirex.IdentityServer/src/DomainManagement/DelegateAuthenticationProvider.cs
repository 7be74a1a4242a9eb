/*
 * Adapts a callback that authenticates an HttpRequestMessage to Kiota's IAuthenticationProvider.
 * The callback fills a throwaway message, and only that message's Authorization header is copied
 * onto the Kiota request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Telrirex.IdentityServer.DomainManagement
{
    /// <summary>
    /// Graph authentication by a callback that sets the Authorization header of the outgoing
    /// request, as Microsoft.Graph 4 offered it; Microsoft.Graph 5 authenticates through Kiota.
    /// </summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> myAuthenticateRequest;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticateRequest)
        {
            // A null callback is refused here rather than on the first request.
            myAuthenticateRequest = authenticateRequest ?? throw new ArgumentNullException(nameof(authenticateRequest));
        }

        public async Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object> additionalAuthenticationContext = null,
            CancellationToken cancellationToken = default)
        {
            using (var message = new HttpRequestMessage())
            {
                await myAuthenticateRequest(message);
                if (message.Headers.Authorization != null)
                {
                    // Any existing Authorization header is removed first so the request carries
                    // exactly one; when the callback sets none, the request is left as it was.
                    request.Headers.Remove("Authorization");
                    request.Headers.Add("Authorization", message.Headers.Authorization.ToString());
                }
            }
        }
    }
}
