/*
 * Serves the dashboards page view, guarded by the SessionExpired filter and by
 * EnterpriseLicenseAuthorize, which also requires an enterprise license in the session.
 */
using System.Web.Mvc;
using PririNor.Web.Helpers;
using PririNor.Web.Controllers;
using PririNor.Web.Areas.Dashboards.Helpers;

namespace PririNor.Web.Areas.Dashboards.Controllers
{
    [SessionExpired]
    [EnterpriseLicenseAuthorize]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class DashboardController : NimbusControllerBase
    {
        public ActionResult Dashboards()
        {
            return View();
        }
    }
}
