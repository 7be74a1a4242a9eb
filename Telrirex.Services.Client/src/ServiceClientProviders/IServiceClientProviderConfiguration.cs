/*
 * Describes where a service client connects, by host and port, and under which session identifier.
 */
using Telrirex.Services.Shared;
using System;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    internal interface IServiceClientProviderConfiguration
    {
        string Host { get; }
        int Port { get; }
        Guid SessionId { get; }
    }
}
