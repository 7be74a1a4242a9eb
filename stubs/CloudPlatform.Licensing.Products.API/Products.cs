// Stand-in for the platform's generated Products API gRPC client (not in the solution, not served
// by NuGet): the three calls the solution makes, over a real gRPC channel. The service and field
// numbers follow the platform's naming; no server is reachable here to check them against.
using Grpc.Core;

namespace CloudPlatform.Licensing.Products.API.Generated.V1
{
    public static class Products
    {
        private const string ServiceName = "insight.licensing.products.v1.Products";

        private static Method<TRequest, TResponse> CreateMethod<TRequest, TResponse>(string name, Google.Protobuf.MessageParser<TRequest> requestParser, Google.Protobuf.MessageParser<TResponse> responseParser)
            where TRequest : class, Google.Protobuf.IMessage<TRequest>
            where TResponse : class, Google.Protobuf.IMessage<TResponse>
        {
            return new Method<TRequest, TResponse>(MethodType.Unary, ServiceName, name,
                Marshallers.Create<TRequest>(m => Google.Protobuf.MessageExtensions.ToByteArray(m), requestParser.ParseFrom),
                Marshallers.Create<TResponse>(m => Google.Protobuf.MessageExtensions.ToByteArray(m), responseParser.ParseFrom));
        }

        private static readonly Method<GetUsersRequestDto, GetUsersResponseDto> GetUsersMethod =
            CreateMethod("GetUsers", GetUsersRequestDto.Parser, GetUsersResponseDto.Parser);

        private static readonly Method<GetUserPermissionsRequestDto, GetUserPermissionsResponseDto> GetPermissionsMethod =
            CreateMethod("GetPermissions", GetUserPermissionsRequestDto.Parser, GetUserPermissionsResponseDto.Parser);

        private static readonly Method<GetApplicationLicensesRequestDto, GetApplicationLicensesResponseDto> GetApplicationLicensesMethod =
            CreateMethod("GetApplicationLicenses", GetApplicationLicensesRequestDto.Parser, GetApplicationLicensesResponseDto.Parser);

        /// <summary>
        /// Only these three async calls taking headers, deadline and token exist here; the
        /// generated client also has blocking versions, overloads that take CallOptions, and a
        /// constructor taking a CallInvoker.
        /// </summary>
        public class ProductsClient : ClientBase<ProductsClient>
        {
            public ProductsClient(ChannelBase channel) : base(channel)
            {
            }

            protected ProductsClient(ClientBaseConfiguration configuration) : base(configuration)
            {
            }

            public AsyncUnaryCall<GetUsersResponseDto> GetUsersAsync(GetUsersRequestDto request, Metadata headers = null, System.DateTime? deadline = null, System.Threading.CancellationToken cancellationToken = default)
            {
                return CallInvoker.AsyncUnaryCall(GetUsersMethod, null, new CallOptions(headers, deadline, cancellationToken), request);
            }

            public AsyncUnaryCall<GetUserPermissionsResponseDto> GetPermissionsAsync(GetUserPermissionsRequestDto request, Metadata headers = null, System.DateTime? deadline = null, System.Threading.CancellationToken cancellationToken = default)
            {
                return CallInvoker.AsyncUnaryCall(GetPermissionsMethod, null, new CallOptions(headers, deadline, cancellationToken), request);
            }

            public AsyncUnaryCall<GetApplicationLicensesResponseDto> GetApplicationLicensesAsync(GetApplicationLicensesRequestDto request, Metadata headers = null, System.DateTime? deadline = null, System.Threading.CancellationToken cancellationToken = default)
            {
                return CallInvoker.AsyncUnaryCall(GetApplicationLicensesMethod, null, new CallOptions(headers, deadline, cancellationToken), request);
            }

            protected override ProductsClient NewInstance(ClientBaseConfiguration configuration)
            {
                return new ProductsClient(configuration);
            }
        }
    }
}
