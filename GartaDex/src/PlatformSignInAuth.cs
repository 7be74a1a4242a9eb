using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace GartaDex
{
    /// <summary>
    /// Builds the MSAL public client against the B2C authority and gets tokens through the system
    /// browser. Each request sends the product as an extra "product" query parameter.
    /// </summary>
    public class PlatformSignInAuth 
    {
        //https://learn.microsoft.com/en-us/azure/active-directory-b2c/custom-policy-developer-notes#overview-of-the-technical-profiles
        //errorUrlFragment (OAuth) - Indicates that your policy returns the errors as fragments identifier ("#") instead of query strings ("?"). This is the default flow.
        //This mechanism will not work for Excel (WinForm) 
        //--it uses cookies to share between the webview and the authentication exe, for reasons Microsoft hasn't explained
        //---it uses a anti-forgery cookie on the browser when authenticating but other browsers can still load successfully
        //---when the connection is reset, cookies are cleared and the sign in loops back to the sign in page. 
        //---it works fine when a connection is not reset but generally that's not possible
        //------pressing F12 triggers a Webview across thread operation exception
        //------putting a break test mode stops the connection reset from happening so debugging isn't helpful

        public PublicClientApplicationBuilder CreateClientBuilder(string clientId, string loginUrl, string redirectUri)
        {
            // All three values are required. Whitespace-only values are rejected before MSAL sees
            // them.
            if (string.IsNullOrWhiteSpace(clientId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(clientId));

            if (string.IsNullOrWhiteSpace(loginUrl))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(loginUrl));

            if (string.IsNullOrWhiteSpace(redirectUri))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(redirectUri));

            // https://login.microsoftonline.com/{your-tenant-id}/oauth2/v2.0/authorize?
            // response_type=code
            // &client_id=11111111-1111-1111-1111-111111111111
            // &scope=openid%20offline_access%20https%3A%2F%2Fgraph.microsoft.com%2Fuser.read
            // &redirect_uri=https%3A%2F%2Flocalhost%2Fmyapp
            // &nonce=678910

            var builder = PublicClientApplicationBuilder.Create(clientId)
                        .WithB2CAuthority(loginUrl)
                        .WithRedirectUri(redirectUri);

            // Attaches the verbose logging callback. See ApplyConnectionResetHack.
            builder = ApplyConnectionResetHack(builder);

            return builder;
        }

        public Task<AuthenticationResult> GetTokenInteractiveAsync(IPublicClientApplication client, string product, IEnumerable<string> scopes, CancellationToken cancellationToken = default)
        {
            if (client is null)
                throw new ArgumentNullException(nameof(client));

            var webViewOptions = CreateSystemWebViewOptions();
            // NoPrompt adds no prompt parameter, so the B2C policy decides what the user is shown.
            var prompt = Prompt.NoPrompt;

            // With the embedded web view off, sign-in opens the default browser and MSAL takes the
            // result from the redirect URI.
            return client.AcquireTokenInteractive(scopes)
                .WithPrompt(prompt)
                .WithExtraQueryParameters(new Dictionary<string, string>() { {"product", product} })
                .WithUseEmbeddedWebView(false)
                .WithSystemWebViewOptions(webViewOptions)
                .ExecuteAsync(cancellationToken);
        }

        //it works fine if you refresh the token 
        public async Task<AuthenticationResult> GetTokenSilentAsync(IPublicClientApplication client, string product, IEnumerable<string> scopes, bool forceRefresh, CancellationToken cancellationToken)
        {
            if (client is null)
                throw new ArgumentNullException(nameof(client));

            // Only the first cached account is used. With no cached account this returns null
            // rather than throwing, so callers must handle null.
            var accounts = (await client.GetAccountsAsync()).ToList();
            if (accounts.Count > 0)
            {
                var account = accounts[0];
                // When forceRefresh is true, cached access tokens are ignored and a new token is
                // requested from the service.
                return await client.AcquireTokenSilent(scopes, account)
                             .WithForceRefresh(forceRefresh)
                             .WithExtraQueryParameters(new Dictionary<string, string>() { { "product", product } })
                             .ExecuteAsync(cancellationToken);
            }

            return null;
        }

        private SystemWebViewOptions CreateSystemWebViewOptions()
        {
            var successHtmlTemplate = LoadEmbeddedResource("SignInSuccess.html");
            var errorHtmlTemplate = LoadEmbeddedResource("SignInError.html");

            // MSAL uses the error page as a format string that fills {0} and {1}. Doubling every
            // brace keeps style and script braces literal, e.g. "a { b }" becomes "a {{ b }}", and
            // then only the two placeholders are restored.
            errorHtmlTemplate = errorHtmlTemplate
                                .Replace("{", "{{")
                                .Replace("}", "}}")
                                .Replace("{{0}}", "{0}")
                                .Replace("{{1}}", "{1}");

            return new SystemWebViewOptions
            {
                HtmlMessageSuccess = successHtmlTemplate,
                HtmlMessageError = errorHtmlTemplate
            };
        }

        private string LoadEmbeddedResource(string resourceName)
        {
            return Extensions.GetEmbeddedResourceString(GetType(), resourceName);
        }

        //temporary hack, but fairly certain we will have to keep it because the connection resets
        //but not in Debug mode, so don't know when we would confirm the fix works
        //- and won't be certain until we're on Windows Core 3.1 and it doesn't work
        private PublicClientApplicationBuilder ApplyConnectionResetHack(PublicClientApplicationBuilder builder)
        {
            if (builder is null)
                throw new ArgumentNullException(nameof(builder));

            // The callback discards every message and sleeps 1 ms. At Verbose level MSAL calls it
            // for every message, so each one adds that pause.
            LogCallback logCallback = (level, message, containsPii) => { Thread.Sleep(1); };

            return builder.WithLogging(logCallback, LogLevel.Verbose);

        }
    }
}
