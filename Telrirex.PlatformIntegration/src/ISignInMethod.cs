/*
 * Declares an internal sign-in strategy for MSAL public clients: interactive token acquisition,
 * builder configuration from a B2CConfig, and browser logout.
 */
using System;
using SelviZa.Stelvio.Auth.Common;
using Microsoft.Identity.Client;
using System.Threading;
using System.Threading.Tasks;

namespace Telrirex.PlatformIntegration;

internal interface ISignInMethod
{
    /// <summary>
    /// Receives a factory instead of a built request, so the implementation creates the builder
    /// itself.
    /// </summary>
    Task<AuthenticationResult> AcquireTokenInteractiveAsync(
        Func<AcquireTokenInteractiveParameterBuilder> createRequestBuilder,
        CancellationToken cancellationToken);

    PublicClientApplicationBuilder ConfigureBuilder(PublicClientApplicationBuilder builder, B2CConfig config);
    Task LogoutFromBrowserAsync(B2CConfig config);
}
