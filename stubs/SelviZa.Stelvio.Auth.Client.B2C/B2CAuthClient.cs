// Stand-in for the B2C sign-in client of the outside sign-in library SelviZa.Stelvio.Auth.Client
// (not served by NuGet). No B2C tenant or browser is at hand: it signs in at the sign-in service
// that the configuration names as instance (the cloud connector stand-in's), which asks for nothing
// and hands out a token. Failures come back as a token that carries the error.
using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using SelviZa.Stelvio.Auth.Common;

namespace SelviZa.Stelvio.Auth.Client.B2C
{
    public class B2CAuthClient : IAuthClient
    {
        private static readonly Method<Empty, Struct> AcquireToken = new Method<Empty, Struct>(MethodType.Unary,
            "selviZa.stelvio.auth.SignIn", "AcquireToken",
            Marshallers.Create(m => m.ToByteArray(), Empty.Parser.ParseFrom),
            Marshallers.Create(m => m.ToByteArray(), Struct.Parser.ParseFrom));

        private readonly AuthClientInitializeConfig _clientConfig = new AuthClientInitializeConfig();
        private readonly Func<B2CConfig> _getConfig;

        public B2CAuthClient(Func<B2CConfig> getConfig)
        {
            _getConfig = getConfig ?? throw new ArgumentNullException(nameof(getConfig));
        }

        public string Product { get; set; }

        public void Initialize(Action<AuthClientInitializeConfig> configureConfig)
        {
            configureConfig?.Invoke(_clientConfig);
        }

        /// <summary>
        /// Signs in over TLS, trusting the certificates that gRPC trusts by default.
        /// </summary>
        public async Task<AuthToken> AcquireTokenAsync(CancellationToken cancellationToken)
        {
            try
            {
                var instance = new Uri((_getConfig() ?? throw new InvalidOperationException("Auth config is null.")).Instance);
                var channel = new Channel(instance.Host, instance.Port, new SslCredentials());
                try
                {
                    var result = await new DefaultCallInvoker(channel).AsyncUnaryCall(AcquireToken, null, new CallOptions(cancellationToken: cancellationToken), new Empty());
                    return new AuthToken
                    {
                        AccessToken = result.Fields["access_token"].StringValue,
                        ExpirationDate = DateTime.Now.AddSeconds(result.Fields["expires_in"].NumberValue)
                    };
                }
                finally
                {
                    await channel.ShutdownAsync();
                }
            }
            catch (Exception ex)
            {
                return new AuthToken { ErrorMessage = ex.Message, Exception = ex };
            }
        }

        /// <summary>
        /// Nothing is kept here; the token provider drops its token.
        /// </summary>
        public Task<bool> LogoutAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
