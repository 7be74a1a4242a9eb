using System.Configuration;
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OpenIdConnect;
using Owin;
using PririNor.Web.App_Start;
using PririNor.Web.Areas.Accounts.Helpers;
using PririNor.Web.Helpers;

[assembly: OwinStartup(typeof(PririNor.Web.Startup))]

namespace PririNor.Web
{
    /// <summary>
    /// OWIN start-up: exceptions of the pipeline go to the error page, the signed-in user is kept
    /// in a cookie, and sign-in is OpenID Connect against the hub's identity server, whose code
    /// LoginManager turns into the portal session.
    /// </summary>
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.Use<GlobalExceptionMiddleware>();
            app.UseCookieAuthentication(new CookieAuthenticationOptions { AuthenticationType = "Cookies" });
            app.UseOpenIdConnectAuthentication(new OpenIdConnectAuthenticationOptions
            {
                AuthenticationType = "OpenIdConnect",
                SignInAsAuthenticationType = "Cookies",
                Authority = LoginManager.IdentityServerUri,
                ClientId = ConfigurationManager.AppSettings["ClientId"],
                RedirectUri = LoginManager.RedirectUri,
                PostLogoutRedirectUri = LoginManager.PostLogoutRedirectUri,
                ResponseType = "code id_token",
                Scope = "openid profile offline_access",
                Notifications = new OpenIdConnectAuthenticationNotifications
                {
                    AuthorizationCodeReceived = async notification =>
                    {
                        var loginState = await LoginManager.ExternalLoginSuccessful(notification);
                        if (loginState != LoginState.Success)
                        {
                            // A refused login keeps no session and no cookie.
                            SessionWrapper.Abandon();
                            notification.HandleResponse();
                            notification.Response.Redirect("/Error/NotAuthorized?message=" + loginState);
                        }
                    }
                }
            });
        }
    }
}
