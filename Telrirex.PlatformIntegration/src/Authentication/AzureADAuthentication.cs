/*
 * Declares two authentication contracts: ICloudAuthentication requests tokens for a user, an
 * application, AI and the reports center, and tracks the user token's state, while
 * IGetTokenAdapter offers a single scope-driven GetToken call.
 */
using Telrirex.PlatformIntegration.Models.Authentication;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telrirex.PlatformIntegration.Authentication;

public interface ICloudAuthentication
{
    Task<UserAuthenticationResponse> AutomaticallyAuthenticateAsUser(bool forceRefresh = false,
        CancellationToken cancellationToken = default,
        AzureAdAuthenticationBehavior authenticationBehavior =
            AzureAdAuthenticationBehavior.SilentThenInteractive);

    /// <summary>
    /// clientId, tenantId and secret default to empty strings rather than null.
    /// </summary>
    Task<BaseAuthenticationResponse> AuthenticateAsApplication(bool forceRefresh = false,
        CancellationToken cancellationToken = default, string clientId = "", string tenantId = "", string secret = "");

    Task<BaseAuthenticationResponse> AuthenticateForAi(bool forceRefresh = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other calls, forceRefresh defaults to true here, so callers who omit it ask for a
    /// refresh.
    /// </summary>
    Task<BaseAuthenticationResponse> AuthenticateForReportsCenter(bool forceRefresh = true,
        CancellationToken cancellationToken = default);

    string GetCloudManagerUrl();
    bool UserTokenIsValid();
    void InvalidateUserToken();
}

public interface IGetTokenAdapter
{
    /// <summary>
    /// Every option after the cancellation token is optional: scope defaults to null and the
    /// credential strings to empty strings.
    /// </summary>
    Task<JetAuthenticationResult> GetToken(
        CancellationToken cancellationToken,
        IEnumerable<string> scope = null,
        bool forceRefresh = false,
        AzureAdAuthenticationBehavior authenticationBehavior = AzureAdAuthenticationBehavior.SilentThenInteractive,
        string clientId = "",
        string tenantId = "",
        string secret = "",
        bool isReportsCenter = false);
}
