// Stand-in for SelviZa.Stelvio.Auth.Grpc.Client (outside code): the client that asks the
// connector's sign-in configuration service which identity provider to use. That service is
// not available here, so asking for the configuration fails.
using System;
using System.IO.Abstractions;
using System.Threading.Tasks;
using SelviZa.Stelvio.Auth.Client.B2C;
using SelviZa.Stelvio.Auth.Common;

namespace SelviZa.Stelvio.Auth.Grpc.Client
{
    /// <summary>The identity providers a connector accepts; null when not offered.</summary>
    public class ServiceAuthConfig
    {
        public Auth0Config Auth0 { get; set; }
        public B2CConfig B2C { get; set; }
    }

    public interface IServiceAuthConfigProvider
    {
        Task<ServiceAuthConfig> GetConfigAsync();
    }

    public class ServiceAuthConfigProvider : IServiceAuthConfigProvider
    {
        public ServiceAuthConfigProvider(IFileSystem fileSystem, string host, int port, bool useSsl, string trustStore)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; }
        public int Port { get; }

        public Task<ServiceAuthConfig> GetConfigAsync()
        {
            throw new NotSupportedException($"The sign-in configuration service of {Host}:{Port} is not available.");
        }
    }
}
