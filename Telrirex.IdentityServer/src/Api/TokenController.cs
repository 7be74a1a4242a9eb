/*
 * Exposes a GET endpoint that returns an impersonation JWT for a user. Callers must meet the
 * impersonation policy. The user is looked up by uuid through the service-to-service account
 * client, and a principal is built under the default tenant and the configured authentication
 * type. Success and failure share one JSON shape with error, errorMessage and token fields.
 */
using Telrirex.IdentityServer.DomainManagement;
using Telrirex.IdentityServer.Extensions;
using Telrirex.IdentityServer.Services;
using GartaDex;
using GartaDex.Identity;
using BelviDor.Accounts.Client;
using BelviDor.Accounts.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Telrirex.IdentityServer.Api
{
    [Produces("application/json")]
    [Route("api/token")]
    public class TokenController : ControllerBase
    {
        private readonly IConfiguration myConfiguration;

        private readonly IJetAccountServiceClientProvider myServiceClientProvider;

        private readonly ILogger<TokenController> myLogger;

        private readonly IJetServiceClientJwtIssuer myIssuer;

        private readonly IClaimsResolverFactory myClaimsResolverFactory;

        /// <summary>
        /// Each dependency is required; a null argument throws ArgumentNullException at
        /// construction instead of failing later inside a request.
        /// </summary>
        public TokenController(IConfiguration configuration, IJetAccountServiceClientProvider serviceClientProvider, ILogger<TokenController> logger, IJetServiceClientJwtIssuer issuer, IClaimsResolverFactory claimsResolverFactory)
        {
            myConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            myServiceClientProvider = serviceClientProvider ?? throw new ArgumentNullException(nameof(serviceClientProvider));
            myLogger = logger ?? throw new ArgumentNullException(nameof(logger));
            myIssuer = issuer ?? throw new ArgumentNullException(nameof(issuer));
            myClaimsResolverFactory = claimsResolverFactory ?? throw new ArgumentNullException(nameof(claimsResolverFactory));
        }
        
        [HttpGet]
        [Route("issue/{uuid}")]
        [Authorize(Policy = "ImpersonateUserPolicy")]
        public async Task<IActionResult> OnGetTokenAsync(string uuid)
        {
            try
            {
                myLogger.LogDebug("Received request for token to impersonsate " + uuid);
                var userModel = await GetUserModelAsync(uuid);
                // The configured authentication type chooses both the claims resolver for this
                // user and the identity provider recorded on the principal, which keeps the two
                // consistent.
                var type = myConfiguration.GetAuthenticationType();
                var resolver = myClaimsResolverFactory.GetClaimsResolver(type, userModel);
                var provider = type.ToIdentityProvider();
                var defaultTenant = IdentityConstants.Settings.DefaultTenantUuid;
                // The principal always uses the default tenant, not one taken from the user. Admin
                // status is copied from the account service's user model.
                var principal = new JetPrincipal(userModel.Uuid, defaultTenant, provider, resolver, type, userModel.IsAdmin, "");
                var result = await myIssuer.IssueImpersonatedJwtAsync(principal);
                return new JsonResult(new
                {
                    error = false,
                    errorMessage = string.Empty,
                    token = result
                })
                {
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                // Exceptions from any step (user lookup, resolver choice, issuing) end up here.
                // The response keeps the same fields, with error set to true, the exception
                // message, and an empty token.
                return new JsonResult(new { error = true, errorMessage = ex.Message, token = string.Empty }) { StatusCode = 400};
            }
        }

        private async Task<UserModel> GetUserModelAsync(string uuid)
        {
            // The lookup uses the service-to-service client, not the caller's own credentials.
            var client = await myServiceClientProvider.GetServiceToServiceAccountServiceClientAsync();
            return await client.GetUser(uuid, null);
        }
    }
}
