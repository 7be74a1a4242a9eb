// Stand-in for Microsoft.Owin.Security.OpenIdConnect (Katana), which NuGet does not serve: a 401 becomes
// a redirect to the authority's authorize endpoint (IdentityServer paths), the form post back to the
// redirect URI is validated (signature, issuer, audience from the authority's discovery document, and
// the nonce cookie) before AuthorizationCodeReceived runs and the identity is signed in; a sign-out of
// this type redirects to the end-session endpoint.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Notifications;
using Microsoft.Owin.Security.OpenIdConnect;

namespace Microsoft.Owin.Security.OpenIdConnect
{
    /// <summary>
    /// Authorize and end-session requests go to fixed paths under Authority. Katana instead uses
    /// the endpoints listed in the discovery document; here that document supplies only the issuer
    /// and signing keys.
    /// </summary>
    public class OpenIdConnectAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = "OpenIdConnect";
        public string SignInAsAuthenticationType { get; set; } = "Cookies";
        public string Authority { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public string PostLogoutRedirectUri { get; set; }
        public string ResponseType { get; set; } = "code id_token";
        public string Scope { get; set; } = "openid profile";
        public OpenIdConnectAuthenticationNotifications Notifications { get; set; } = new OpenIdConnectAuthenticationNotifications();
    }

    /// <summary>
    /// Only AuthorizationCodeReceived exists. Katana also raises MessageReceived,
    /// RedirectToIdentityProvider, SecurityTokenReceived, SecurityTokenValidated and
    /// AuthenticationFailed.
    /// </summary>
    public class OpenIdConnectAuthenticationNotifications
    {
        public Func<AuthorizationCodeReceivedNotification, Task> AuthorizationCodeReceived { get; set; } = n => Task.CompletedTask;
    }

    public class OpenIdConnectAuthenticationMiddleware : OwinMiddleware
    {
        private const string Purpose = "Microsoft.Owin.Security.OpenIdConnect";
        private const string NonceCookie = "OpenIdConnect.nonce";

        public OpenIdConnectAuthenticationMiddleware(OwinMiddleware next, OpenIdConnectAuthenticationOptions options)
            : base(next)
        {
            Options = options;
            Configuration = new ConfigurationManager<OpenIdConnectConfiguration>(options.Authority.TrimEnd('/') + "/.well-known/openid-configuration",
                new OpenIdConnectConfigurationRetriever(), new HttpDocumentRetriever { RequireHttps = false });
        }

        private OpenIdConnectAuthenticationOptions Options { get; }
        private ConfigurationManager<OpenIdConnectConfiguration> Configuration { get; }

        public override async Task Invoke(IOwinContext context)
        {
            var httpContext = context.Get<HttpContextBase>(typeof(HttpContextBase).FullName);
            if (context.Request.Method == "POST" && Options.RedirectUri != null
                && string.Equals(context.Request.Path, new Uri(Options.RedirectUri).AbsolutePath, StringComparison.OrdinalIgnoreCase))
            {
                await ReceiveAsync(context, httpContext);
                return;
            }
            context.Response.OnSendingHeaders(_ => ApplyResponse(context, httpContext), null);
            await Next.Invoke(context);
        }

        private async Task ReceiveAsync(IOwinContext context, HttpContextBase httpContext)
        {
            var form = httpContext.Request.Form;
            var message = new OpenIdConnectMessage(form.AllKeys.Select(k => new KeyValuePair<string, string[]>(k, form.GetValues(k))));
            if (!string.IsNullOrEmpty(message.Error) || string.IsNullOrEmpty(message.IdToken))
            {
                // A failed or empty response throws here rather than first going to an
                // AuthenticationFailed notification as in Katana.
                throw new InvalidOperationException("OpenID Connect sign-in failed: " + (message.Error ?? "no id_token"));
            }
            var configuration = await Configuration.GetConfigurationAsync(CancellationToken.None);
            var principal = new JwtSecurityTokenHandler().ValidateToken(message.IdToken, new TokenValidationParameters
            {
                ValidIssuer = configuration.Issuer,
                ValidAudience = Options.ClientId,
                IssuerSigningKeys = configuration.SigningKeys
            }, out var token);
            var nonce = Unprotect(httpContext.Request.Cookies[NonceCookie]?.Value);
            if (nonce == null || nonce != ((JwtSecurityToken)token).Payload.Nonce)
            {
                throw new InvalidOperationException("OpenID Connect sign-in failed: the nonce does not match.");
            }
            httpContext.Response.Cookies.Add(new HttpCookie(NonceCookie, string.Empty) { Expires = DateTime.UtcNow.AddDays(-1) });
            // State holds only the protected path and query of the challenged request, so
            // properties set at the challenge do not survive the round trip. Katana protects the
            // whole AuthenticationProperties into state.
            var properties = new AuthenticationProperties { RedirectUri = Unprotect(message.State) ?? "/" };
            var identity = new ClaimsIdentity(principal.Claims, Options.SignInAsAuthenticationType);
            var notification = new AuthorizationCodeReceivedNotification(context, Options)
            {
                Code = message.Code,
                ProtocolMessage = message,
                JwtSecurityToken = (JwtSecurityToken)token,
                AuthenticationTicket = new AuthenticationTicket(identity, properties)
            };
            await Options.Notifications.AuthorizationCodeReceived(notification);
            if (notification.HandledResponse)
            {
                return;
            }
            context.Authentication.SignIn(properties, identity);
            context.Response.Redirect(properties.RedirectUri);
        }

        private void ApplyResponse(IOwinContext context, HttpContextBase httpContext)
        {
            var revoke = context.Authentication.AuthenticationResponseRevoke;
            if (revoke?.AuthenticationTypes.Contains(Options.AuthenticationType) == true)
            {
                revoke.Properties.Dictionary.TryGetValue("id_token_hint", out var idTokenHint);
                context.Response.Redirect(new OpenIdConnectMessage
                {
                    IssuerAddress = Options.Authority.TrimEnd('/') + "/connect/endsession",
                    IdTokenHint = idTokenHint,
                    PostLogoutRedirectUri = Options.PostLogoutRedirectUri
                }.CreateLogoutRequestUrl());
            }
            else if (context.Response.StatusCode == 401 && !httpContext.Response.SuppressFormsAuthenticationRedirect)
            {
                var nonce = Guid.NewGuid().ToString("N");
                httpContext.Response.Cookies.Add(new HttpCookie(NonceCookie, Protect(nonce)) { HttpOnly = true, Secure = httpContext.Request.IsSecureConnection });
                context.Response.Redirect(new OpenIdConnectMessage
                {
                    IssuerAddress = Options.Authority.TrimEnd('/') + "/connect/authorize",
                    ClientId = Options.ClientId,
                    RedirectUri = Options.RedirectUri,
                    ResponseType = Options.ResponseType,
                    ResponseMode = "form_post",
                    Scope = Options.Scope,
                    Nonce = nonce,
                    State = Protect(context.Request.Uri.PathAndQuery)
                }.CreateAuthenticationRequestUrl());
            }
        }

        private static string Protect(string value) => HttpServerUtility.UrlTokenEncode(MachineKey.Protect(System.Text.Encoding.UTF8.GetBytes(value), Purpose));

        private static string Unprotect(string value)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? null : System.Text.Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(value), Purpose));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Microsoft.Owin.Security.Notifications
{
    public class AuthorizationCodeReceivedNotification
    {
        public AuthorizationCodeReceivedNotification(IOwinContext context, OpenIdConnectAuthenticationOptions options)
        {
            OwinContext = context;
            Options = options;
        }

        public IOwinContext OwinContext { get; }
        public IOwinResponse Response => OwinContext.Response;
        public OpenIdConnectAuthenticationOptions Options { get; }
        public string Code { get; set; }
        public OpenIdConnectMessage ProtocolMessage { get; set; }
        public JwtSecurityToken JwtSecurityToken { get; set; }
        public AuthenticationTicket AuthenticationTicket { get; set; }
        public bool HandledResponse { get; private set; }

        /// <summary>Stops the middleware: the notification has written the response itself.</summary>
        public void HandleResponse() => HandledResponse = true;
    }
}

namespace Owin
{
    public static class OpenIdConnectAuthenticationExtensions
    {
        public static IAppBuilder UseOpenIdConnectAuthentication(this IAppBuilder app, OpenIdConnectAuthenticationOptions options) => app.Use(typeof(OpenIdConnectAuthenticationMiddleware), options);
    }
}
