/*
 * Extends the MSAL AuthenticationResult with a flag recording whether the token came from the
 * silent flow. One constructor forwards the full set of token fields to the base. The other copies
 * them from an existing result and adds the flag, which is how the application adapter wraps MSAL
 * output.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.Identity.Client;

namespace Telrirex.PlatformIntegration.Models.Authentication
{
    public class JetAuthenticationResult: AuthenticationResult
    {
        /// <summary>
        /// Set by the copying constructor or directly; the field-by-field constructor leaves it
        /// false.
        /// </summary>
        public bool IsAuthenticatedWithSilentFlow { get; set; }

        public JetAuthenticationResult(string accessToken, bool isExtendedLifeTimeToken, string uniqueId, DateTimeOffset expiresOn, DateTimeOffset extendedExpiresOn, string tenantId, IAccount account, string idToken, IEnumerable<string> scopes, Guid correlationId, string tokenType = "Bearer", AuthenticationResultMetadata authenticationResultMetadata = null, ClaimsPrincipal claimsPrincipal = null, string spaAuthCode = null) : base(accessToken, isExtendedLifeTimeToken, uniqueId, expiresOn, extendedExpiresOn, tenantId, account, idToken, scopes, correlationId, tokenType, authenticationResultMetadata, claimsPrincipal, spaAuthCode)
        {
        }

        /// <summary>
        /// Reads every field of authenticationResult while building the base call, so a null
        /// argument throws NullReferenceException before the flag is set.
        /// </summary>
        public JetAuthenticationResult(bool isAuthenticatedWithSilentFlow, AuthenticationResult authenticationResult) : base(authenticationResult.AccessToken, 
            authenticationResult.IsExtendedLifeTimeToken, 
            authenticationResult.UniqueId, 
            authenticationResult.ExpiresOn, 
            authenticationResult.ExtendedExpiresOn,
            authenticationResult.TenantId, 
            authenticationResult.Account, 
            authenticationResult.IdToken, 
            authenticationResult.Scopes, 
            authenticationResult.CorrelationId, 
            authenticationResult.TokenType, 
            authenticationResult.AuthenticationResultMetadata, 
            authenticationResult.ClaimsPrincipal,
            authenticationResult.SpaAuthCode)
        {
            IsAuthenticatedWithSilentFlow = isAuthenticatedWithSilentFlow;
        }
    }
}
