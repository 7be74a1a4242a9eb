// Stand-in for the cloud connector's outside sign-in service (not available here; no identity
// provider stands behind it): it tells clients which sign-in to use (B2C, at this server), signs
// them in without asking for anything, and keeps the tokens it issued, which the DataAccess calls
// must carry.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Core.Interceptors;

namespace CloudConnectorServer
{
    internal sealed class SignInService : Interceptor
    {
        private const string SERVICE_NAME = "selviZa.stelvio.auth.SignIn";
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new ConcurrentDictionary<string, DateTime>();

        public ServerServiceDefinition Bind()
        {
            return ServerServiceDefinition.CreateBuilder()
                .AddMethod(CreateMethod("GetConfig"), (UnaryServerMethod<Empty, Struct>)GetConfig)
                .AddMethod(CreateMethod("AcquireToken"), (UnaryServerMethod<Empty, Struct>)AcquireToken)
                .Build();
        }

        /// <summary>
        /// The sign-in configuration: B2C, whose instance is this server at the address the client called.
        /// </summary>
        private static Task<Struct> GetConfig(Empty request, ServerCallContext context)
        {
            var b2c = new Struct { Fields = { ["instance"] = Value.ForString("https://" + context.Host) } };
            return Task.FromResult(new Struct { Fields = { ["b2c"] = Value.ForStruct(b2c) } });
        }

        /// <summary>
        /// Issues a new token, valid for an hour.
        /// </summary>
        private Task<Struct> AcquireToken(Empty request, ServerCallContext context)
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            var token = Convert.ToBase64String(bytes);
            _tokens[token] = DateTime.UtcNow + Lifetime;
            return Task.FromResult(new Struct
            {
                Fields = { ["access_token"] = Value.ForString(token), ["expires_in"] = Value.ForNumber(Lifetime.TotalSeconds) }
            });
        }

        public override Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
        {
            CheckToken(context);
            return continuation(request, context);
        }

        public override Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request, IServerStreamWriter<TResponse> responseStream, ServerCallContext context, ServerStreamingServerMethod<TRequest, TResponse> continuation)
        {
            CheckToken(context);
            return continuation(request, responseStream, context);
        }

        /// <summary>
        /// A call passes with "authorization: Bearer token" of a token issued here and not expired.
        /// </summary>
        private void CheckToken(ServerCallContext context)
        {
            var header = context.RequestHeaders.GetValue("authorization");
            var token = header != null && header.StartsWith("Bearer ", StringComparison.Ordinal) ? header.Substring(7) : null;
            if (token == null || !_tokens.TryGetValue(token, out var expires) || expires < DateTime.UtcNow)
            {
                throw new RpcException(new Status(StatusCode.Unauthenticated, "The call carries no valid token of this server's sign-in."));
            }
        }

        private static Method<Empty, Struct> CreateMethod(string name)
        {
            return new Method<Empty, Struct>(MethodType.Unary, SERVICE_NAME, name,
                Marshallers.Create(m => m.ToByteArray(), Empty.Parser.ParseFrom),
                Marshallers.Create(m => m.ToByteArray(), Struct.Parser.ParseFrom));
        }
    }
}
