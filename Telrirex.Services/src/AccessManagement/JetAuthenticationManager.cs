using GartaDex;
using GartaDex.DomainManagement;
using GartaDex.Identity;
using BelviDor.Accounts.Core.Services;
using BelviDor.Accounts.Data;
using BelviDor.Accounts.Shared;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Settings = GartaDex.IdentityConstants.Settings;

namespace Telrirex.Services.AccessManagement
{
    /// <summary>
    /// Represents a service authentication mechanism that will resolve any token associated with a service call.
    /// </summary>
    internal class JetAuthenticationManager : ServiceAuthenticationManager
    {
        /// <summary>
        /// Called automatically to handle authentication of the incoming message.
        /// </summary>
        /// <param name="authPolicy">The <see cref="ServiceAuthorizationManager"/> that has already asserted its own internal policy.</param>
        /// <param name="listenUri">The <see cref="Uri"/> that the <see cref="OperationContext"/> is being listened for on.</param>
        /// <param name="message">The <see cref="Message"/> to determine/resolve the context for.</param>
        /// <returns>The <see cref="ReadOnlyCollection{T}"/> of policies to process.</returns>
        public override ReadOnlyCollection<System.IdentityModel.Policy.IAuthorizationPolicy> Authenticate(ReadOnlyCollection<System.IdentityModel.Policy.IAuthorizationPolicy> authPolicy, Uri listenUri, ref Message message)
        {
            using (new TraceActivity("JstAuth", "JetAuthenticationManager", "Authenticate", "Message: {0}", message))
            {
                JetPrincipal user;

                // Used for communication between services or workstations.
                if(this.TryGetAccessToken(message, out string accessToken))
                {
                    user = this.ValidateAccessToken(accessToken);
                }
                // Used if drivers or services haven't been updated to use the access token method or if an anonymous user wants to use a service method.
                else if(message.Properties.Security.ServiceSecurityContext.IsAnonymous)
                {
                    user = JetPrincipal.Anonymous;
                }
                // Used from local workstation or server that's connected through AD or from Active Directory integration.
                else
                {
                    // Retrieve the windows identity to pass to the call
                    user = this.ValidateADUser(message.Properties.Security.ServiceSecurityContext.WindowsIdentity);
                }

                message.Properties["JetPrincipal"] = user;
                ServiceLogger.AddLogEntry("JetAuthenticationManager", "Authenticate", "Using JetPrincipal: {0}", user);

                return base.Authenticate(authPolicy, listenUri, ref message);
            }
        }

        /// <summary>
        /// Validates the token provided in the header.
        /// </summary>
        /// <param name="accessToken">The token to validate</param>
        /// <returns>The <see cref="JetPrincipal"/> representing the retrieved user object/identity</returns>
        private JetPrincipal ValidateAccessToken(string accessToken)
        {
            ServiceLogger.LogEnterMethod("JetAuthenticationManager", "Authenticate", "Authenticating token");
            var configuration = this.GetConfiguration();

            var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
            return new JetPrincipal(handler.ValidateToken(accessToken, new TokenValidationParameters
            {
                NameClaimType = "jst_login_username",
                RoleClaimType = "role",
                ValidateAudience = false,
                ValidateIssuer = true,
                ValidIssuer = configuration.Issuer,
                ValidateLifetime = true,
                IssuerSigningKeys = configuration.SigningKeys,
                SaveSigninToken = true
            }, out var validatedToken));
        }

        /// <summary>
        /// Validates an existing active directory user, creating the JST account if it doesn't exist.
        /// </summary>
        /// <param name="windowsIdentity">The Windows/AD identity</param>
        /// <returns>The JetPrincipal representing the associated user object.</returns>
        private JetPrincipal ValidateADUser(WindowsIdentity windowsIdentity)
        {
            ServiceLogger.LogEnterMethod("JetAuthenticationManager", "ValidateADUser", "Authenticating windows user: {0}", windowsIdentity.Name);
            var adCR = new ActiveDirectoryClaimsResolver(windowsIdentity);
            using(var userService = new UserService(unitOfWork: new UnitOfWork(new AccountsContext(ServiceSettings.Instance.GetSqlConnectionString())), publisher: Telrirex.Services.DomainEvents.InMemoryPublisher.Instance))
            {
                var validationModel = new UserValidationRequestModel()
                {
                    IsDefaultLogin = true,
                    TenantUuid = Settings.DefaultTenantUuid,
                    UserProvisionModel = new UserProvisionModel
                    {
                        DefaultLoginType = "ActiveDirectory",
                        DefaultUsername = $"{windowsIdentity.GetDomain()}\\{windowsIdentity.GetUsername()}",
                        IsAdmin = false
                    },
                    Groups = adCR.GetGroupNames().ToArray()
                };
                var determinationModel = userService.ValidateJstUser(Settings.DefaultTenantUuid, validationModel);

                if (!determinationModel.IsJstUser)
                {
                    return JetPrincipal.Anonymous;
                }

                var userRolesRequestModel = new UserRolesRequestModel
                {
                    TenantUuid = GartaDex.IdentityConstants.Settings.DefaultTenantUuid,
                    Uuid = determinationModel.UserModel.Uuid,
                    DefaultLoginGroups = validationModel.Groups
                };

                var userRoles = userService.GetUserRoles(Settings.DefaultTenantUuid, userRolesRequestModel);
                return new JetPrincipal(determinationModel.UserModel.Uuid, Settings.DefaultTenantUuid, "Windows", adCR, ServiceAuthenticationType.Windows, userRoles.IsAdmin);
            }            
        }

        /// <summary>
        /// Attempts to resolve an Access Token from the given <see cref="Message"/>
        /// </summary>
        /// <param name="message">The message to retrieve the Access Token from</param>
        /// <param name="accessToken">The resultant access token.</param>
        private bool TryGetAccessToken(Message message, out string accessToken)
        {
            accessToken = string.Empty;
            if (message.Headers.Any(header => header.Name == "AccessToken" && header.Namespace == "http://www.belrotia.com/Jet.Configuration.Shared"))
            {
                // Services in SOAP mode
                accessToken = message.Headers.GetHeader<string>("AccessToken", "http://www.belrotia.com/Jet.Configuration.Shared");
                return true;
            }
            if (message.Properties["httpRequest"] is HttpRequestMessageProperty httpRequestMessageProperty)
            {
                if (httpRequestMessageProperty.Headers[HttpRequestHeader.Authorization]?.StartsWith("Bearer ", StringComparison.InvariantCultureIgnoreCase) ?? false)
                {
                    // Services in RESTful mode
                    accessToken = httpRequestMessageProperty.Headers[HttpRequestHeader.Authorization].Split(" ")[1];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Performs the lookup and retrieves the <see cref="OpenIdConnectConfiguration"/> object from the Jet Hub server for validating authentication tokens passed to Jet Services.
        /// </summary>
        /// <returns>The <see cref="OpenIdConnectConfiguration"/> retrieved from the Jet Hub service (for this authority).</returns>
        private OpenIdConnectConfiguration GetConfiguration()
        {
            ServiceLogger.LogEnterMethod("JetAuthenticationManager", "GetConfiguration");
            using(new SslValidator(this.JetHubUrlValidator))
            {
                var jetHubUri = new Uri(new Uri(ServiceSettings.Instance["JetHubUrl"]), $"identity/.well-known/openid-configuration");

                var configManager = new ConfigurationManager<OpenIdConnectConfiguration>(jetHubUri.AbsoluteUri, new OpenIdConnectConfigurationRetriever());
                return configManager.GetConfigurationAsync().Result;
            }
        }

        /// <summary>
        /// Determines how to handle validation of the Jet Hub's certificate.
        /// </summary>
        private bool JetHubUrlValidator(object request, X509Certificate certificate, X509Chain certificateChain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            ServiceLogger.LogEnterMethod("JetAuthenticationManager", "JetHubUrlValidator", "Policy Errors: {0}", policyErrors);

            if (policyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            if (bool.TryParse(ServiceSettings.Instance["AllowSelfSignedJetHubSSLCertificates"], out var allowSelfSigned) && allowSelfSigned)
            {
                var expectedHost = new Uri(ServiceSettings.Instance["JetHubUrl"]).Host;
                var actualHost = ((X509Certificate2)certificate).GetNameInfo(X509NameType.DnsFromAlternativeName, false);
                ServiceLogger.AddLogEntry("JetAuthenticationManager", "JetHubUrlValidator", "Expected Host: '{0}', Declared Host: '{1}'", expectedHost, actualHost);

                return expectedHost.IsEquivalentTo(actualHost);
            }

            return false;
        }
    }
}
