namespace Telrirex.PlatformIntegration.Repositories.Abstractions
{
   using System;
   using System.IO;
   using System.Net;
   using System.Net.Http;
   using System.Threading.Tasks;
   using Grpc.Core;
   using Grpc.Net.Client;
   using Grpc.Net.Client.Web;
   using Telrirex.PlatformIntegration.Models.Configs;
   using Telrirex.PlatformIntegration.Models.ProductApi;
   using SslCredentials = Grpc.Core.SslCredentials;

   /// <summary>
   /// Base Repository, that is inherited by each Repository in the system.
   /// </summary>
   /// <seealso cref="IRepository" />
   public abstract class Repository : IRepository
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="Repository"/> class.
      /// </summary>
      /// <param name="configurationVariables">The configuration variables.</param>
      protected Repository(ICloudConfigurationVariables configurationVariables)
      {
         ConfigurationVariables = configurationVariables ?? throw new ArgumentNullException(nameof(configurationVariables));
      }

      /// <summary>
      /// Gets the configuration variables.
      /// </summary>
      /// <value>The configuration variables.</value>
      public ICloudConfigurationVariables ConfigurationVariables { get; private set; }

      /// <inheritdoc />
      public ChannelBase CreateGrpcChannel()
      {
         // Without a request there is no token, so calls on this channel go unauthenticated.
         return this.CreateGrpcChannel(null);
      }

      public ChannelBase CreateGrpcChannel(BaseRequest request = null)
      {
         return this.CreateGrpcChannelBase(request);
      }

      /// <summary>
      /// Creates a gRPC channel that uses gRPC-Web to work on netfx platforms.
      /// </summary>
      private ChannelBase CreateGrpcChannelBase(BaseRequest request = null)
      {
         // An explicit AccessToken wins. An empty one falls back to the token inside
         // AuthenticationResult.
         var token = string.IsNullOrEmpty(request?.AccessToken) ? request?.AuthenticationResult?.AccessToken : request!.AccessToken;
         // A request that carries no usable token is rejected, but a null request is allowed and
         // gets a channel without an authorization header.
         if (request != null && token == null)
         {
            throw new InvalidOperationException("No accessToken provided while trying to create Product API GrpcChannel");
         }

         var resUri = this.ConfigurationVariables.ProductApiUri;
         var uri = new Uri(resUri);

         var tokenInterceptor = new AsyncAuthInterceptor(
             (authUri, metadata) =>
             {
                // The header is added only when a token exists, so a channel built without a
                // request sends no authorization metadata.
                if (token != null)
                {
                   metadata.Add("authorization", $"Bearer {token}");
                }

                return Task.CompletedTask;
             });

         // Initialize environment variable grpc_proxy if present in system proxy.
         // This is equal to assigning --address paramter in gprcCLI.exe
         if (Environment.GetEnvironmentVariable("grpc_proxy") == null)
         {
            // Get the default proxy if any
            // https://stackoverflow.com/questions/11959179/webrequest-getsystemwebproxy-returns-defaultwebproxy-after-httpwebrequest
            IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
            if (!(systemProxy is null))
            {
               Uri uriProxy = systemProxy.GetProxy(uri);
               if (!(uriProxy is null) && uriProxy.AbsoluteUri != uri.AbsoluteUri)
               {
                  // This sets a process-wide variable that stays in place for every later channel
                  // in the process.
                  Environment.SetEnvironmentVariable("grpc_proxy", uriProxy.AbsoluteUri);
               }
            }
         }

         // gRPC-Web over HttpClientHandler is used because .NET Framework lacks the HTTP/2 support
         // that plain gRPC needs.
         return GrpcChannel.ForAddress(resUri, new GrpcChannelOptions
         {
            HttpHandler = new GrpcWebHandler(new HttpClientHandler
            {
            }),
            Credentials = ChannelCredentials.Create(new SslCredentials(), CallCredentials.FromInterceptor(tokenInterceptor))
         });
      }
   }
}
