/*
 * Routes platform sign-in: application logins go to one token adapter, while user, AI and
 * reports-center logins go to another with the scope set each one needs. Adapter exceptions are
 * caught and returned as response objects with HasErrors, ErrorMessage and Exception instead of
 * being thrown. Every collaborator is optional, and missing ones are replaced by defaults built
 * from the configuration variables. The nullable flag myValidUserToken records the outcome of the
 * last user login, is checked lazily by UserTokenIsValid and is forced to false by
 * InvalidateUserToken.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telrirex.PlatformIntegration.Models;
using Telrirex.PlatformIntegration.Models.Authentication;
using Telrirex.PlatformIntegration.Models.Configs;
using Telrirex.PlatformIntegration.Util;
using Microsoft.Identity.Client;

namespace Telrirex.PlatformIntegration.Authentication
{
    public class AzureB2CAuthentication : ICloudAuthentication
    {
        private readonly ICloudConfigurationVariables myConfigVariables;
        private readonly IGetTokenAdapter myGetTokenAsApplicationAdapter;
        private readonly IGetTokenAdapter myGetTokenAsUserAdapter;
        private readonly ITokenResolver myTokenResolver;
        
        /// <summary>
        /// Null means no user login has been tried yet; true or false is the outcome of the last
        /// AutomaticallyAuthenticateAsUser or an InvalidateUserToken call.
        /// </summary>
        private bool? myValidUserToken { get; set; }

        public AzureB2CAuthentication() : this(null)
        {
            
        }

        public AzureB2CAuthentication(ICloudConfigurationVariables configVariables) : this(configVariables, 
            null, 
            null, 
            null, 
            null)
        {
#pragma warning disable CA5398 // Avoid hardcoding SslProtocols values
            // Runs after the chained constructor has built the defaults. The OR adds TLS 1.2 and
            // 1.3 to the process-wide ServicePointManager protocols while keeping those already
            // enabled; the five-argument constructor on its own does not do this.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;
#pragma warning restore CA5398 // Avoid hardcoding SslProtocols values
        }

        public AzureB2CAuthentication(ICloudConfigurationVariables configVariables, 
                    ITokenResolver tokenResolver,
                    IConfidentialClientApplication confidentialClient,
                    IGetTokenAdapter getTokenAsApplicationAdapter,
                    IGetTokenAdapter getTokenAsUserAdapter)
        {            
            myConfigVariables = configVariables ?? new PlatformEnvironment(new FileCloudConfigurationVariables(s => s));
            myTokenResolver = tokenResolver ?? new TokenResolver();

            // The injected confidential client only matters when no application adapter is passed;
            // if it is null too, the default adapter builds one from the arguments of its first
            // GetToken call.
            myGetTokenAsApplicationAdapter = getTokenAsApplicationAdapter ?? new ApplicationTokenServiceAdapter(myConfigVariables, confidentialClient);
            myGetTokenAsUserAdapter = getTokenAsUserAdapter ?? new UserTokenServiceAdapter(myConfigVariables);
        }

        public string GetCloudManagerUrl()
        {
            return myConfigVariables.PanelUrl;
        }

        public bool UserTokenIsValid()
        {
            // Only the first query triggers a login; InvalidateUserToken sets false rather than
            // null, so afterwards this returns false without trying again.
            if(!myValidUserToken.HasValue)
            {
                // Runs the silent-only user login on the thread pool and blocks the calling thread
                // until it completes; failures come back as responses, so this sets the flag
                // instead of throwing.
                Task.Run(async () =>
                {
                    return await AutomaticallyAuthenticateAsUser(false, default(CancellationToken), AzureAdAuthenticationBehavior.OnlySilent);
                }).Wait();
            }

            // A flag that is still null reads as false.
            return myValidUserToken.GetValueOrDefault();
        }

        public void InvalidateUserToken()
        {
            myValidUserToken = false;
        }

        public async Task<BaseAuthenticationResponse> AuthenticateAsApplication(bool forceRefresh = false, CancellationToken cancellationToken = default(CancellationToken), string clientId = "", string tenantId = "", string secret = "")
        {
            JetAuthenticationResult result = null;
            Exception exception = null;
            try
            {
                // No scope is passed, so the adapter's default applies;
                // ApplicationTokenServiceAdapter falls back to ProductApiScopes.
                result = await myGetTokenAsApplicationAdapter.GetToken(cancellationToken, forceRefresh: forceRefresh, clientId: clientId, tenantId: tenantId, secret: secret);
            }
            catch (Exception e)
            {
                exception = e;
            }

            bool hasErrors = exception != null;
            return new BaseAuthenticationResponse()
            {
                AuthenticationResult = result, 
				HasErrors = hasErrors, 
				ErrorMessage = hasErrors ? exception.Message : string.Empty, 
				Exception = exception
            };
        }

        public async Task<UserAuthenticationResponse> AutomaticallyAuthenticateAsUser(bool forceRefresh = false, CancellationToken cancellationToken = default(CancellationToken), AzureAdAuthenticationBehavior authenticationBehavior = AzureAdAuthenticationBehavior.SilentThenInteractive)
        {
            var authenticationResult = await AutomaticallyAuthenticateByScope(myConfigVariables.UserLoginScopes, forceRefresh, cancellationToken, authenticationBehavior);
            // A null response also counts as a failure, which is why the generic message and
            // exception are supplied.
            if (authenticationResult?.HasErrors ?? true)
            {
                var message = "Failed to authenticate user against Platform.";
                myValidUserToken = false;
                return new UserAuthenticationResponse() 
                { 
                    HasErrors = true, 
                    ErrorMessage = authenticationResult?.ErrorMessage ?? message, 
                    Exception = authenticationResult?.Exception ?? new Exception(message), 
                    
                };
            }

            // HasErrors is false here, so the flag is true exactly when a token result came back.
            myValidUserToken = authenticationResult.AuthenticationResult != null && !authenticationResult.HasErrors;
            return new UserAuthenticationResponse()
            {
                AuthenticationResult = authenticationResult.AuthenticationResult,
                User = BuildCloudUserFromToken(authenticationResult.AuthenticationResult),
            };
        }

        public async Task<BaseAuthenticationResponse> AuthenticateForAi(bool forceRefresh = true, CancellationToken cancellationToken = default)
        {
            // Unlike the user login, forceRefresh defaults to true here, so a refresh is requested
            // unless the caller opts out.
            return await AutomaticallyAuthenticateByScope(myConfigVariables.AiApiScopes, forceRefresh, cancellationToken);
        }

        public async Task<BaseAuthenticationResponse> AuthenticateForReportsCenter(bool forceRefresh = true, CancellationToken cancellationToken = default)
        {
            // Silent-only, and the reports-center flag travels through the user adapter into the
            // B2C client.
            return await AutomaticallyAuthenticateByScope(myConfigVariables.AngleProfessionalScopes, forceRefresh, cancellationToken, AzureAdAuthenticationBehavior.OnlySilent, isReportsCenter: true);
        }

        /// <summary>
        /// Never throws: any adapter exception becomes a response with HasErrors set. With an inner
        /// exception the message gets a second line, e.g. outer "Timeout" with inner "Socket
        /// closed" gives "Timeout", a newline, then "InnerException: Socket closed".
        /// </summary>
        private async Task<BaseAuthenticationResponse> AutomaticallyAuthenticateByScope(
            IEnumerable<string> scopes,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            AzureAdAuthenticationBehavior authenticationBehavior = AzureAdAuthenticationBehavior.SilentThenInteractive,
            bool isReportsCenter = false
        )
        {
            try
            {
                return new BaseAuthenticationResponse()
                {
                    AuthenticationResult = await myGetTokenAsUserAdapter.GetToken(cancellationToken, scopes, forceRefresh, authenticationBehavior, isReportsCenter: isReportsCenter)
                };
            }
            catch(Exception e)
            {
                return new BaseAuthenticationResponse
                {
                    HasErrors = true,
                    ErrorMessage = e.InnerException == null ? e.Message : $"{e.Message}" + Environment.NewLine + $"InnerException: {e.InnerException.Message}",
                    Exception = e
                };
            }
        }

        /// <summary>
        /// Any failure while resolving or mapping the claims is swallowed and yields null.
        /// </summary>
        private CloudUser BuildCloudUserFromToken(AuthenticationResult authenticationResult)
        {
            try
            {
                return CloudUser.BuildCloudUserFromJwtClaims(myTokenResolver.GetTokenClaims(authenticationResult));
            }
            catch
            {
                return null;
            }
        }
    }
}
