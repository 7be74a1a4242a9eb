using System;
using System.Threading.Tasks;
using Grpc.Core;

namespace SelviZa.Stelvio.Common.Grpc {
    public static class ChannelCredentialsExtensions {
        /// <summary>
        /// Adds a bearer token to every call made with the credentials. The token is asked for on
        /// each call.
        /// </summary>
        public static ChannelCredentials ComposeJwtCallCredentials(this ChannelCredentials credentials, Func<Task<string>> getToken) {
            if (credentials == null) throw new ArgumentNullException(nameof(credentials));
            if (getToken == null) throw new ArgumentNullException(nameof(getToken));

            var callCredentials = CallCredentials.FromInterceptor(async (context, metadata) => {
                metadata.Add("authorization", "Bearer " + await getToken().ConfigureAwait(false));
            });
            return ChannelCredentials.Create(credentials, callCredentials);
        }
    }
}
