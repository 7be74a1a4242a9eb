/*
 * An anonymous POST passes the culture name unchecked to LoginManager.SetCurrentCulture, then
 * answers with a bare 200 and no body, so a script caller only needs the status.
 */
using System.Net;
using System.Web.Mvc;
using PririNor.Web.Areas.Accounts.Helpers;
using PririNor.Web.Controllers;

namespace PririNor.Web.Areas.Settings.Controllers
{
    /// <summary>
    /// Localization/{action}: the portal's language is the session's culture.
    /// </summary>
    [AllowAnonymous]
    public class LocalizationController : NimbusControllerBase
    {
        [HttpPost]
        public ActionResult SetCulture(string culture)
        {
            LoginManager.SetCurrentCulture(culture);
            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }
    }
}
