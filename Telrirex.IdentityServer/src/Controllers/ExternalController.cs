/*
 * Finishes sign-ins that land in the external cookie and turns them into the IdentityServer
 * session. Challenge sends the browser to the aad scheme with the return URL in the authentication
 * properties. Callback reads that cookie back and gets a JetPrincipal, either straight from a form
 * principal or through the login director with Graph claims. It then signs the session in and
 * drops the external cookie; a refused Office 365 user is sent to link a Windows account or back
 * to the login page with the error.
 */
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer4;
using IdentityServer4.Services;
using Telrirex.IdentityServer.DomainManagement;
using Telrirex.IdentityServer.Exceptions;
using Telrirex.IdentityServer.Extensions;
using GartaDex;
using GartaDex.Identity;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Telrirex.IdentityServer.Controllers
{
    /// <summary>
    /// Finishes a sign-in that ended in the external cookie: a Jet principal from the login form, or
    /// an Office 365 user coming back from the "aad" scheme, whom the accounts service must know.
    /// </summary>
    [AllowAnonymous]
    public class ExternalController : Controller
    {
        /// <summary>
        /// Key of the return URL in the authentication properties, carried through the provider
        /// round trip from Challenge to Callback.
        /// </summary>
        private const string ReturnUrlItem = "callback_returnUrl";
        private const string Office365Provider = "aad";

        private readonly IIdentityServerInteractionService myInteraction;
        private readonly IConfiguration myConfiguration;
        private readonly ILoginDirector myLoginDirector;
        private readonly ILogger<ExternalController> myLogger;

        public ExternalController(IIdentityServerInteractionService interaction, IConfiguration configuration, ILoginDirector loginDirector,
            ILogger<ExternalController> logger)
        {
            myInteraction = interaction;
            myConfiguration = configuration;
            myLoginDirector = loginDirector;
            myLogger = logger;
        }

        // GET /External/Challenge?provider=aad&returnUrl=...
        [HttpGet]
        public IActionResult Challenge(string provider, string returnUrl)
        {
            // Any other provider is refused by an exception, and so is aad while Office 365 is not
            // configured and its scheme was never added.
            if (provider != Office365Provider || !myConfiguration.IsOffice365Configured())
            {
                throw new InvalidProviderException(provider);
            }

            // The handler comes back to Callback once the provider is done; the caller's return
            // URL rides along in Items.
            var props = new AuthenticationProperties
            {
                RedirectUri = Url.Action(nameof(Callback)),
                Items = { { ReturnUrlItem, returnUrl } }
            };
            return Challenge(props, provider);
        }

        // GET /External/Callback
        [HttpGet]
        public async Task<IActionResult> Callback()
        {
            // A missing or failed result means no external sign-in is pending, so the user starts
            // over at the login form.
            var result = await HttpContext.AuthenticateAsync(IdentityServerConstants.ExternalCookieAuthenticationScheme);
            if (result?.Succeeded != true)
            {
                return RedirectToAction("Login", "Account");
            }

            result.Properties.Items.TryGetValue(ReturnUrlItem, out string returnUrl);

            JetPrincipal principal;
            try
            {
                principal = await GetJetPrincipalAsync(result);
            }
            catch (LoginException ex)
            {
                myLogger.LogWarning("External sign-in refused: {0}", ex.Message);
                // An Office 365 user unknown to a Windows installation may link a Windows account.
                if (ex.Type == LoginExceptionType.InvalidJstUser && !IsJetPrincipal(result.Principal)
                    && myConfiguration.GetAuthenticationType() == ServiceAuthenticationType.Windows)
                {
                    // The Office 365 login name goes into the properties, and the cookie is signed
                    // in again so that the changed Items are written back for the link page.
                    result.Properties.Items["link_windows_account"] = new MicrosoftGraphClaimsResolver(result.Properties.GetTokenValue("access_token")).GetLoginUsername();
                    await HttpContext.SignInAsync(IdentityServerConstants.ExternalCookieAuthenticationScheme, result.Principal, result.Properties);
                    return RedirectToAction("LinkWindowsAccount", "Account", new { returnUrl });
                }

                // On any other refusal the external cookie is cleared before the login page shows
                // the message and type.
                await HttpContext.SignOutAsync(IdentityServerConstants.ExternalCookieAuthenticationScheme);
                return RedirectToAction("Login", "Account", new { returnUrl, errorMessage = ex.Message, type = ex.Type });
            }

            // The Jet principal's claims become the IdentityServer session; sub and idp are its own.
            var user = new IdentityServerUser(principal.Subject)
            {
                IdentityProvider = principal.FindFirst("idp").Value,
                AdditionalClaims = principal.Claims.Where(c => c.Type != "sub" && c.Type != "idp").ToList()
            };
            // The default scheme is signed in first, so the session exists before the external
            // cookie is dropped.
            await HttpContext.SignInAsync(user.CreatePrincipal());
            await HttpContext.SignOutAsync(IdentityServerConstants.ExternalCookieAuthenticationScheme);

            // The return URL is followed only when the interaction service accepts it; otherwise
            // the user goes to the site root.
            return Redirect(myInteraction.IsValidReturnUrl(returnUrl) ? returnUrl : "/");
        }

        /// <summary>
        /// The access token is present because the aad scheme saves its tokens; the culture cookie
        /// is passed on to the login flow.
        /// </summary>
        private async Task<JetPrincipal> GetJetPrincipalAsync(AuthenticateResult result)
        {
            if (IsJetPrincipal(result.Principal))
            {
                return new JetPrincipal(result.Principal);
            }

            var resolver = new MicrosoftGraphClaimsResolver(result.Properties.GetTokenValue("access_token"));
            return await myLoginDirector.ExecuteLoginFlow(resolver, ServiceAuthenticationType.Office365, Request.Cookies["CultureCookie"]);
        }

        /// <summary>
        /// The login form signs in a Jet principal, which carries the user's uuid.
        /// </summary>
        private static bool IsJetPrincipal(ClaimsPrincipal principal)
        {
            return principal.HasClaim(c => c.Type == "uid");
        }
    }
}
