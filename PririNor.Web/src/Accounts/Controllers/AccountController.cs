/*
 * Handles sign-out, the post-login landing step and a session keep-alive call for the portal.
 * Logout clears the session and then either goes back home with a timeout flag, or signs out of
 * the OpenID Connect and cookie schemes and returns a 302 result. The landing form posts the
 * browser's time-zone offset and a return address, and the address is followed only if it points
 * at this site.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Controllers;
using PririNor.Web.Helpers;

namespace PririNor.Web.Areas.Accounts.Controllers
{
  public class AccountController : NimbusControllerBase
  {
    public const string LogoutRoute = "Logout";

    /// <summary>
    /// A user counts as signed in while the session holds an identity token.
    /// </summary>
    public static bool IsUserLoggedIn => SessionWrapper.IdentityToken != null;

    [HttpGet]
    [AllowAnonymous]
    public ActionResult Logout(bool isSessionTimeout = false)
    {
      SessionWrapper.Abandon();
      if (isSessionTimeout)
      {
        return RedirectToRoute("home", new { language = Thread.CurrentThread.CurrentCulture.Name, timeout = true });
      }

      var properties = new Microsoft.Owin.Security.AuthenticationProperties(new System.Collections.Generic.Dictionary<string, string> { { "id_token_hint", SessionWrapper.IdentityToken } });

      HttpContext.GetOwinContext().Authentication.SignOut(properties, "OpenIdConnect", "Cookies");

      return new HttpStatusCodeResult(HttpStatusCode.Found);
    }

    [HttpGet]
    [Authorize]
    public ActionResult Landing(string redirectUri)
    {
      return View((object)redirectUri);
    }

    [HttpPost]
    [Authorize]
    public ActionResult Landing(LandingInputViewModel model)
    {
      SessionWrapper.ClientTimezoneOffset = model.TimeZoneOffset;

      if (!IsPortalUrl(model.RedirectUri))
      {
        return RedirectToRoute("home", new { language = Thread.CurrentThread.CurrentCulture.Name });
      }

      return Redirect(model.RedirectUri);
    }

    /// <summary>
    /// Accepts app-relative paths, or absolute http or https URLs whose authority (host plus any
    /// non-default port) matches the current request, compared case-insensitively. A URL on the
    /// same host but another port therefore fails and the user lands on the home route.
    /// </summary>
    private bool IsPortalUrl(string url)
    {
      if (Url.IsLocalUrl(url))
        return true;

      Uri uri;
      return Request.Url != null
        && Uri.TryCreate(url, UriKind.Absolute, out uri)
        && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
        && string.Equals(uri.Authority, Request.Url.Authority, StringComparison.OrdinalIgnoreCase);
    }

    [Authorize]
    public ActionResult TouchUserSession()
    {
      return new HttpStatusCodeResult(HttpStatusCode.OK);
    }
  }
}
