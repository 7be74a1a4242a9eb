/*
 * Supplies client-credentials settings for an impersonating service client: a fixed client id,
 * secret and scope, plus the Uuid and JetHub URI read from the work definition given at
 * construction.
 */
using PririNor.Application.Models;
using Telrirex.Services.Client.ServiceClientProviders;

namespace PririNor.Application
{
    internal class NimbusImpersonationClientProviderConfiguration : IClientCredentialsConfiguration
    {
        private  RunReportWorkDefinition WorkDefinition { get; }


        public NimbusImpersonationClientProviderConfiguration(RunReportWorkDefinition workDefinition)
        {
            WorkDefinition = workDefinition;
        }

        public string ClientSecret => "<CLIENT_SECRET>";
        /// <summary>
        /// Two space-separated scopes, so one token covers both API access and impersonation.
        /// </summary>
        public string Scope => "api-ids api-ids-impersonate";

        public string ClientId => "<CLIENT_ID>";

        public string Uuid => WorkDefinition.Uuid.ToString() ?? "";
        public string JetHubUri => WorkDefinition.JetHubUri;
    }
}
