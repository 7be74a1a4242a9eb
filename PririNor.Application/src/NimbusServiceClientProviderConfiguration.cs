/*
 * Gives a service client its host, port and session id, each read from the run-report work
 * definition on every access rather than copied when the object is built.
 */
using PririNor.Application.Models;
using Telrirex.Services.Client.ServiceClientProviders;

namespace PririNor.Application
{
    internal class NimbusServiceClientProviderConfiguration : IServiceClientProviderConfiguration
    {
        private RunReportWorkDefinition WorkDefinition { get; }
        public NimbusServiceClientProviderConfiguration(RunReportWorkDefinition workDefinition)
        {
            WorkDefinition = workDefinition;
        }
        public string Host => WorkDefinition.ServiceHost;
        public int Port => WorkDefinition.ServicePort;
        public System.Guid SessionId => WorkDefinition.SessionId;
    }
}
