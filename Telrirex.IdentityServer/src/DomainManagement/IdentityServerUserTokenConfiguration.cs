/*
 * Supplies the connection settings that a user-token service client needs: host and port from the
 * bound provider options, the authority URI from the "AppSettings:Authority" configuration key,
 * and a refresh token that is read from and written back to the current HTTP session under one
 * shared key. SessionId is always Guid.Empty.
 */
using System;
using Telrirex.IdentityServer.Exceptions;
using Telrirex.IdentityServer.Options;
using Telrirex.Services.Client.ServiceClientProviders;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Telrirex.IdentityServer.DomainManagement
{
    internal class IdentityServerUserTokenConfiguration :
        IUserTokenServiceClientProviderConfiguration
    {
        private readonly JetServiceClientProviderOptions myProviderOptions;
        private readonly IHttpContextAccessor myHttpContextAccessor;
        private readonly IConfiguration myConfiguration;
        public const string UserRefreshTokenSessionKey = "refresh_token";

        public IdentityServerUserTokenConfiguration(IOptions<JetServiceClientProviderOptions> options,
            IHttpContextAccessor httpContextAccessor,
            IConfiguration configuration)
        {
            // Rejects a missing options wrapper or an unbound Value here, so the Host and Port
            // getters can use the options without checks.
            if (options?.Value == null) throw new ArgumentNullException(nameof(options));
            myProviderOptions = options.Value;

            myHttpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            myConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Host => myProviderOptions.Host;

        public int Port => myProviderOptions.Port;

        public Guid SessionId => Guid.Empty;

        /// <summary>
        /// The client of Startup's "OpenIdConnect" sign-in, to which the session's refresh token was issued.
        /// </summary>
        public string ClientId => Configuration.Clients.AccountsAdminClientId;

        public string JetHubUri => myConfiguration["AppSettings:Authority"];

        /// <summary>
        /// RefreshToken and SaveToken both go through the session of the current request, so they
        /// need an HTTP context with session support; GetString yields null until a token has been
        /// saved.
        /// </summary>
        public string RefreshToken => myHttpContextAccessor.HttpContext.Session.GetString(UserRefreshTokenSessionKey);

        public void SaveToken(string refreshToken)
        {
            myHttpContextAccessor.HttpContext.Session.SetString(UserRefreshTokenSessionKey, refreshToken);
        }
    }
}
