using System;
using Telrirex.Services.Client.ServiceClientProviders;

namespace Telrirex.Services
{
    /// <summary>
    /// Client-credentials settings the service tier uses to get a token of a user from the token
    /// server behind JetHubUrl.
    /// </summary>
    internal class JstImpersonationClientConfiguration : IClientCredentialsConfiguration
    {
        public JstImpersonationClientConfiguration(Guid userUuid)
        {
            Uuid = userUuid.ToString();
        }

        public string ClientId => "<CLIENT_ID>";

        public string ClientSecret => "<CLIENT_SECRET>";

        /// <summary>
        /// The second scope allows acting on a user's behalf.
        /// </summary>
        public string Scope => "api-ids api-ids-impersonate";

        public string Uuid { get; }

        public string JetHubUri => ServiceSettings.Instance["JetHubUrl"];
    }
}
