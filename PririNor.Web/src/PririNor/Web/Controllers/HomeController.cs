/*
 * Shows the anonymous landing page, picking either a welcome message or a session-timeout message
 * and a matching button caption, after optionally switching the thread culture.
 */
using PririNor.Web.Helpers;
using GartaDex.Resources;
using GartaDex.Web;
using System;
using System.Web.Mvc;

namespace PririNor.Web.Controllers
{
    [AllowAnonymous]
    public class HomeController : NimbusControllerBase
    {
        [HttpGet]
        public ActionResult Index(string language, bool? timeout)
        {
            if (!String.IsNullOrEmpty(language))
            {
                // This runs before the resource lookups below so that they are read under the
                // requested culture.
                WebUtility.SetThreadCulture(language);
            }

            // Both null and false take the welcome branch; only timeout=true shows the timeout
            // text.
            if (timeout != true)
            {
                ViewBag.Message = String.Format(StringResources.TelrirexWebPortalWelcomeMessageV1, SessionWrapper.TelrirexHubCaption);
                ViewBag.ButtonCaption = StringResources.SignInToGetStartedCaption;
            }
            else
            {
                ViewBag.Message = StringResources.YourSessionTimedOutMessageV2;
                ViewBag.ButtonCaption = StringResources.SignInAgainCaptionV1;
            }

            return View();
        }
    }
}
