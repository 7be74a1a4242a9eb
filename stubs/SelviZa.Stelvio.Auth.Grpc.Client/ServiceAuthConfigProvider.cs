// Stand-in for SelviZa.Stelvio.Auth.Grpc.Client (outside code): the client that asks the
// connector's sign-in configuration service which identity provider to use. The cloud connector
// stand-in answers it.
using System.IO.Abstractions;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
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
        private static readonly Method<Empty, Struct> GetConfig = new Method<Empty, Struct>(MethodType.Unary,
            "selviZa.stelvio.auth.SignIn", "GetConfig",
            Marshallers.Create(m => m.ToByteArray(), Empty.Parser.ParseFrom),
            Marshallers.Create(m => m.ToByteArray(), Struct.Parser.ParseFrom));

        private readonly IFileSystem _fileSystem;
        private readonly bool _useSsl;
        private readonly string _trustStore;

        public ServiceAuthConfigProvider(IFileSystem fileSystem, string host, int port, bool useSsl, string trustStore)
        {
            _fileSystem = fileSystem;
            Host = host;
            Port = port;
            _useSsl = useSsl;
            _trustStore = trustStore;
        }

        public string Host { get; }
        public int Port { get; }

        /// <summary>
        /// Asks the connector at Host:Port, over TLS with the trust store when one is named.
        /// </summary>
        public async Task<ServiceAuthConfig> GetConfigAsync()
        {
            var credentials = !_useSsl ? ChannelCredentials.Insecure
                : string.IsNullOrEmpty(_trustStore) ? new SslCredentials() : new SslCredentials(_fileSystem.File.ReadAllText(_trustStore));
            var channel = new Channel(Host, Port, credentials);
            try
            {
                var config = await new DefaultCallInvoker(channel).AsyncUnaryCall(GetConfig, null, new CallOptions(), new Empty());
                var b2c = config.Fields.TryGetValue("b2c", out var value) ? value.StructValue : null;
                return new ServiceAuthConfig { B2C = b2c == null ? null : new B2CConfig { Instance = b2c.Fields["instance"].StringValue } };
            }
            finally
            {
                await channel.ShutdownAsync();
            }
        }
    }
}
