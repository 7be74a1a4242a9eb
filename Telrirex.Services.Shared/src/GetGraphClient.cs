/*
 * Signs a user in interactively with the Microsoft identity platform, then downloads a file's
 * content through the Microsoft Graph shares endpoint. The constructor reads the application id
 * from the environment. AuthenticateGraphClient must succeed before GetStream, because it builds
 * the Graph client that GetStream checks for. Both public methods block on async work and report
 * success as a bool, while errors inside are logged and turned into null or false. The downloaded
 * stream is kept in newStream and disposed along with this object.
 */
using GartaDex;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Telrirex.Services.Shared
{
    public class GetGraphClient : IDisposable
    {

        /// <summary>
        /// Requested together at interactive sign-in; the Files scopes let the token read files the
        /// signed-in user can reach.
        /// </summary>
        private static readonly string[] scopes = { "Files.Read", "Files.Read.All", "openid", "profile", "User.Read", "email" };
        private static readonly string MSGraphURL = "https://graph.microsoft.com/v1.0/";
        /// <summary>
        /// The organizations authority limits sign-in to work or school accounts.
        /// </summary>
        private static readonly string MSAuthorityURL = "https://login.microsoftonline.com/organizations/";

        private GraphServiceClient frameworkGraphClient;

        public string ClientId { get; set; }
        public Stream newStream { get; set; } 

        /// <summary>
        /// If the environment lookup fails, ClientId keeps its default of null.
        /// </summary>
        public GetGraphClient()
        {
            if (EnvironmentUtility.TryGetMicrosoft365ApplicationId(out string applicationId))
            {
                ClientId = applicationId;
            }
        }

        /// <summary>
        /// Returns true only when a Graph client exists and the download produced a non-null
        /// stream. Before a successful AuthenticateGraphClient it returns false without touching
        /// newStream.
        /// </summary>
        public bool GetStream(string workbookPath)
        {
            if (frameworkGraphClient != null)
            {
                // Blocks the calling thread until the download finishes; running it through
                // Task.Run keeps the awaited work off the caller's context.
                newStream = Task.Run(async () =>
                {
                    return (await GetFileStream(workbookPath));
                }).Result;

                return (newStream != null);
            }
            return false;
        }

        public bool AuthenticateGraphClient() 
        {
            if (ClientId != "")
            {
                AuthenticationResult authResult = null;
                
                authResult = Task.Run(async () =>
                {
                    return (await Authenticate(ClientId));
                }).Result;

                // A null result means sign-in threw and was already logged, so the method falls
                // through to false.
                if (authResult != null) { return CallGraph(authResult.AccessToken); }
            }

            return false;
        }

        private async Task<Stream> GetFileStream(string fileAbsoluteUrl)
        {
            Stream newGetFileStream = null;

            try
            {
                // Graph shares expect the URL as unpadded base64url with a "u!" prefix. For
                // example, "ab" encodes to "YWI=", which becomes "u!YWI".
                var base64Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileAbsoluteUrl));
                var encodedUrl = "u!" + base64Value.TrimEnd('=').Replace('/', '_').Replace('+', '-');
                newGetFileStream = await frameworkGraphClient.Shares[encodedUrl].DriveItem.Content.GetAsync();
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex, "GetFileStream()");
            }

            return newGetFileStream;

        }

        /// <summary>
        /// Builds a new public client on every call and shows an interactive prompt for all scopes.
        /// Any exception, including a cancelled prompt, is logged and yields null.
        /// </summary>
        private async Task<AuthenticationResult> Authenticate(string clientId, string accountId="")
        {

            try
            {
                PublicClientApplication clientApplication = (PublicClientApplication)PublicClientApplicationBuilder.Create(clientId)
                                                                                  .WithAuthority(MSAuthorityURL, true)
                                                                                  .WithDefaultRedirectUri()
                                                                                  .Build();

                AuthenticationResult authenticationResult = await clientApplication.AcquireTokenInteractive(scopes)
                                                                                  .ExecuteAsync().ConfigureAwait(false);

                accountId = authenticationResult?.Account?.HomeAccountId?.Identifier;

                return authenticationResult;

            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex, "Authenticate()");

            }

            return null;
        }

        private bool CallGraph(string accessToken)
        {

            try
            {
                // The bearer token is set as a default header, so every request the Graph client
                // sends carries it.
                var httpClient = new System.Net.Http.HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", accessToken);
                frameworkGraphClient = new GraphServiceClient(httpClient, null, MSGraphURL);

                return true;

            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex, "CallGraph()");
            }
            return false;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the disposing path releases newStream; the references are cleared either way, and
        /// disposedValue turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    newStream?.Dispose();
                }

                frameworkGraphClient = null;
                ClientId = null;

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
