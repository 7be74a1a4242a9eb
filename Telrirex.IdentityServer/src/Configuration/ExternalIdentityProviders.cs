using IdentityServer4;
using Telrirex.IdentityServer.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Telrirex.IdentityServer.Configuration
{
    public static class ExternalIdentityProviders
    {
        /// <summary>
        /// Adds Office 365 sign-in as the "aad" scheme when AppSettings holds the tenant and the
        /// Graph application; the sign-in lands in the external cookie that ExternalController reads.
        /// </summary>
        public static IServiceCollection AddExternalIdentityProviders(this IServiceCollection services, IConfiguration configuration,
            IHostingEnvironment environment, ILogger logger)
        {
            if (!configuration.IsOffice365Configured())
            {
                logger.LogInformation("Office 365 sign-in is not configured.");
                return services;
            }

            string clientSecret = configuration["AppSettings:MicrosoftGraphClientSecret"];
            // In production the secret is stored protected (see Startup.ProtectSecrets).
            if (environment.IsProduction() && !ClientSecretHelper.TryCurrentUserUnprotect(clientSecret, out clientSecret))
            {
                logger.LogError("Office 365 sign-in is off: the MicrosoftGraphClientSecret could not be unprotected.");
                return services;
            }

            services.AddAuthentication()
                .AddOpenIdConnect("aad", "Office 365", options =>
                {
                    options.SignInScheme = IdentityServerConstants.ExternalCookieAuthenticationScheme;
                    options.SignOutScheme = IdentityServerConstants.SignoutScheme;
                    options.Authority = string.Format(configuration["AppSettings:AadAuthority"], configuration["AppSettings:Tenant"]) + "/v2.0";
                    options.ClientId = configuration["AppSettings:MicrosoftGraphClientId"];
                    options.ClientSecret = clientSecret;
                    options.ResponseType = "code";
                    options.CallbackPath = "/signin-aad";
                    // The access token is read back in ExternalController to query Graph.
                    options.SaveTokens = true;
                    options.Scope.Add("User.Read");
                });
            logger.LogInformation("Office 365 sign-in is configured.");

            return services;
        }
    }
}
