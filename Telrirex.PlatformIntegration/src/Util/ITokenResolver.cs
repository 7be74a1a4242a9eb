/*
 * Declares extraction of claims from an MSAL AuthenticationResult as a sequence of Claim objects.
 */
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.Identity.Client;

namespace Telrirex.PlatformIntegration.Util;

public interface ITokenResolver
{
    IEnumerable<Claim> GetTokenClaims(AuthenticationResult authenticationResult);
}
