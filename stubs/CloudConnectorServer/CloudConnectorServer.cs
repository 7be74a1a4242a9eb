// Stand-in for the cloud connector's DataAccess server (outside service, not available here): it
// serves the DataAccess gRPC calls and the health check from a SQLite database on loopback, and
// the stand-in sign-in service whose tokens the DataAccess calls must carry.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Health.V1;
using Grpc.HealthCheck;
using SelviZa.Stelvio.Reporting.Common.Grpc;
using SelviZa.Stelvio.Reporting.Grpc.Common;

namespace CloudConnectorServer
{
    /// <summary>
    /// A running server; dispose it to stop it.
    /// </summary>
    public sealed class CloudConnectorServer : IDisposable
    {
        private readonly Server _server;

        private CloudConnectorServer(Server server, int port)
        {
            _server = server;
            Port = port;
        }

        /// <summary>The port the server listens on.</summary>
        public int Port { get; }

        /// <summary>
        /// Starts serving the SQLite database at <paramref name="databasePath" /> over TLS on
        /// 127.0.0.1. Port 0 takes a free port.
        /// </summary>
        public static CloudConnectorServer Start(string databasePath, int port, string certificatePem, string privateKeyPem)
        {
            UseArm64NativeLibrary();
            var dataAccess = new SqliteDataAccess(databasePath);
            var signIn = new SignInService();
            var health = new HealthServiceImpl();
            health.SetStatus(ServiceNames.DATA_ACCESS, HealthCheckResponse.Types.ServingStatus.Serving);

            var credentials = new SslServerCredentials(new[] { new KeyCertificatePair(certificatePem, privateKeyPem) });
            var server = new Server
            {
                Services = { BindDataAccess(dataAccess).Intercept(signIn), signIn.Bind(), Health.BindService(health) },
                Ports = { new ServerPort("127.0.0.1", port, credentials) }
            };
            server.Start();

            foreach (var boundPort in server.Ports)
            {
                port = boundPort.BoundPort;
            }

            return new CloudConnectorServer(server, port);
        }

        public void Dispose()
        {
            _server.ShutdownAsync().Wait();
        }

        /// <summary>
        /// Grpc.Core's .NET Framework build looks only for its x86 and x64 native libraries; on
        /// ARM64 it is pointed at the arm64 one copied beside this assembly. This has to happen
        /// before the first use of gRPC in the process.
        /// </summary>
        private static void UseArm64NativeLibrary()
        {
            var library = Path.Combine(Path.GetDirectoryName(typeof(CloudConnectorServer).Assembly.Location), "libgrpc_csharp_ext.arm64.so");
            if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64 && File.Exists(library) &&
                Environment.GetEnvironmentVariable("GRPC_CSHARP_EXT_OVERRIDE_LOCATION") == null)
            {
                Environment.SetEnvironmentVariable("GRPC_CSHARP_EXT_OVERRIDE_LOCATION", library);
            }
        }

        private static ServerServiceDefinition BindDataAccess(SqliteDataAccess dataAccess)
        {
            return ServerServiceDefinition.CreateBuilder()
                .AddMethod(CreateMethod(MethodType.ServerStreaming, "ExecuteReader", QueryRequest.Parser, QueryResult.Parser),
                    (ServerStreamingServerMethod<QueryRequest, QueryResult>)dataAccess.ExecuteReader)
                .AddMethod(CreateMethod(MethodType.Unary, "ExecuteNonQuery", NonQueryRequest.Parser, NonQueryResult.Parser),
                    (UnaryServerMethod<NonQueryRequest, NonQueryResult>)dataAccess.ExecuteNonQuery)
                .AddMethod(CreateMethod(MethodType.Unary, "ExecuteScalar", QueryRequest.Parser, ScalarValue.Parser),
                    (UnaryServerMethod<QueryRequest, ScalarValue>)dataAccess.ExecuteScalar)
                .AddMethod(CreateMethod(MethodType.Unary, "GetDatabaseMetadata", Empty.Parser, DatabaseMetadata.Parser),
                    (UnaryServerMethod<Empty, DatabaseMetadata>)dataAccess.GetDatabaseMetadata)
                .AddMethod(CreateMethod(MethodType.ServerStreaming, "GetSchema", GetSchemaRequest.Parser, QueryResult.Parser),
                    (ServerStreamingServerMethod<GetSchemaRequest, QueryResult>)dataAccess.GetSchema)
                .Build();
        }

        private static Method<TRequest, TResponse> CreateMethod<TRequest, TResponse>(MethodType type, string name,
            MessageParser<TRequest> requestParser, MessageParser<TResponse> responseParser)
            where TRequest : class, IMessage<TRequest>
            where TResponse : class, IMessage<TResponse>
        {
            return new Method<TRequest, TResponse>(type, ServiceNames.DATA_ACCESS, name,
                Marshallers.Create(m => m.ToByteArray(), requestParser.ParseFrom),
                Marshallers.Create(m => m.ToByteArray(), responseParser.ParseFrom));
        }
    }
}
