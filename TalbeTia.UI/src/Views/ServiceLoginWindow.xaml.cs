using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Fluent;
using IdentityModel.Client;
using TalbeTia.UI.Windows;
using Telrirex.Services.Client;
using Microsoft.Web.WebView2.Core;

namespace TalbeTia.UI.Views
{
    /// <summary>
    /// Interaction logic for ServiceLoginWindow.xaml
    /// </summary>
    public partial class ServiceLoginWindow : JetWindow
    {
        private IServiceClientProviderConfigurator Configurator { get; }

        private DiscoveryDocumentResponse DiscoveryResponse { get; }

        /// <summary>
        /// Lowercased because it is compared by exact string equality against the intercepted
        /// request URI and also sent as the redirect URI.
        /// </summary>
        private string IdentityServerLoginCallback => $"{Configurator.JetHubUri}signin-oidc".ToLower();

        public ServiceLoginWindow(IServiceClientProviderConfigurator configurator)
        {
            InitializeComponent();

            Configurator = configurator;

            // Endpoints for authorize, token and end-session all come from this single discovery
            // response fetched at construction.
            DiscoveryResponse = IdentityServerClient.GetDiscoveryResponse(Configurator.JetHubUri);
        }

        public void SignIn()
        {
            // Initialization is started and not awaited, so it continues on the dispatcher while
            // ShowDialog runs the modal loop.
            InitializeWebViewAndNavigate();
            ShowDialog();
        }

        public void SignOut()
        {
            //Request Connect.Logout.
            var requestUri = new RequestUrl(DiscoveryResponse.EndSessionEndpoint);
            // The stored identity token is sent as the id_token_hint, so it must still be set here
            // and cleared only afterwards.
            var endSessionUri = requestUri.CreateEndSessionUrl(Configurator.IdentityToken);
            using (var client = new HttpClient())
            {
                // Running on the thread pool and blocking on Result keeps the continuation off the
                // UI synchronization context, which a direct wait on the UI thread would block.
                var t = Task.Run(async () => await client.GetAsync(endSessionUri));
                _ = t.Result;
            }

            Configurator.IdentityToken = null;
            Configurator.RefreshToken = null;
            Configurator.Save();
        }

        /// <summary>
        /// Callback for the form_post response. The HTTP Post is intercepted by the CoreWebView2.
        /// 1) Authorization code is extracted from the Post.
        /// 2) The identify and refresh token is retrieved using the authorization code.
        /// 3) The dialog will be closed with the Result True 
        /// </summary>
        /// <param name="sender"><see cref="CoreWebView2"/></param>
        /// <param name="e">Interception of the Jet Hub callback (form_post)</param>
        private async void WebView_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Every request passes through the handler because of the "*" filter, so only a
            // request whose URI exactly equals the lowercased callback and carries a body (the
            // form_post) is handled; all others continue untouched.
            if (!e.Request.Uri.ToString().Equals(IdentityServerLoginCallback) || e.Request.Content == null) 
                return;
            
            //1) Authorization code is extracted from the Post.
            string body;
            using (var ms = new MemoryStream())
            {
                await e.Request.Content.CopyToAsync(ms);
                ms.Position = 0;
                body = Encoding.UTF8.GetString(ms.ToArray());
            }

            // The body is the form-encoded post from the hub; AuthorizeResponse parses the code
            // and other fields from it.
            var authorizeResponse = new AuthorizeResponse(body);
            
            //2) The identify and refresh token is retrieved using the authorization code.
            var tokenResponse = await RequestAuthorizationCode(authorizeResponse.Code);

            Configurator.IdentityToken = tokenResponse.IdentityToken;
            Configurator.RefreshToken = tokenResponse.RefreshToken; 
            Configurator.Save();

            //3) The dialog will be closed with the Result True 
            DialogResult = !tokenResponse.IsError;
            //Clear everything for next Login
            await WebView.CoreWebView2.Profile.ClearBrowsingDataAsync();
            // Runs after browsing data is cleared so the next sign-in starts without the previous
            // session's cookies.
            WebView.Stop(); //Cancel all outstanding operations.
            Close();
        }

        private async Task InitializeWebViewAndNavigate()
        {
            try
            {
                await InitializeCoreWebView2();
                NavigateToLoginPage();
            }
            catch
            {
                // Falls back to initializing through the dispatcher when direct initialization or
                // navigation throws.
                await InvokeCoreWebView2();
            }
        }

        private async Task InitializeCoreWebView2()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); 
            // Persistent WebView2 user data folder under the roaming application data directory;
            // its browsing data is cleared after each sign-in.
            var userData = Path.Combine(appData, "Northwind Tools\\AddInWebView2Cache");
            var options = new CoreWebView2EnvironmentOptions(
                "--disable-features=RendererCodeIntegrity"); 

            //Initialize WebView
            var env = await CoreWebView2Environment.CreateAsync(null, userData, options);
            await WebView.EnsureCoreWebView2Async(env);
        }

        /// <summary>
        /// Invoke CoreWebView2 on a seperate thread.
        /// Once the CoreWebView2 is initialized, the WebView is marshalled to the main (UI Thread)
        /// and then we can interact with it.
        /// </summary>
        private async Task InvokeCoreWebView2()
        {
            await InitializeCoreWebView2FromThread();
            await Dispatcher.InvokeAsync(() =>
            {
                NavigateToLoginPage();
                return Task.CompletedTask;
            });
        }

        private void NavigateToLoginPage()
        {
            WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false; //Disable Alerts
            // Registering for all resource contexts ensures the top-level form_post to the
            // callback raises WebResourceRequested.
            WebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            WebView.CoreWebView2.WebResourceRequested += WebView_WebResourceRequested;

            // With form_post the hub posts the code and identity token to the callback URI, where
            // WebView_WebResourceRequested intercepts them; a fresh nonce is generated for each
            // navigation.
            var authorizeUrl = new RequestUrl(DiscoveryResponse.AuthorizeEndpoint).CreateAuthorizeUrl(
                clientId: Configurator.ClientId,
                responseType: "code id_token",
                scope: "openid profile upn groups wan offline_access email api-ids",
                redirectUri: IdentityServerLoginCallback,
                responseMode: "form_post",
                nonce: Guid.NewGuid().ToString("N"));

            WebView.CoreWebView2.Navigate(authorizeUrl);
        }

        /// <summary>
        /// Sometimes intitialized off an alternate thread for legacy applications (e.g. to add additional command line arguments).
        /// </summary>
        private async Task InitializeCoreWebView2FromThread()
        {
            var tcs = new TaskCompletionSource<object>();
            // Dispatcher.InvokeAsync with an async lambda completes at the lambda's first await,
            // so the TaskCompletionSource is what actually waits for initialization to finish or
            // fail.
            await Dispatcher.InvokeAsync(async () => //Use dispatcher to execute this in the main thread (UI).
            {
                try
                {
                    await InitializeCoreWebView2();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            
            try
            {
                await tcs.Task;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                throw;
            }
        }

        private async Task<TokenResponse> RequestAuthorizationCode(string authorizationCode)
        {
            using var tokenClient = new HttpClient();

            var data = new Dictionary<string, string>
            {
                { "scope", "openid profile upn groups wan offline_access email api-ids" }
            };

            return await tokenClient.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest()
            {
                ClientId = Configurator.ClientId,
                Address = DiscoveryResponse.TokenEndpoint,
                Code = authorizationCode,
                RedirectUri = IdentityServerLoginCallback //Acts as a unique identifier.
            });
        }
    }
}
