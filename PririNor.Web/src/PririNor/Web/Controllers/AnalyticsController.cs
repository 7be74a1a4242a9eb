/*
 * Passes a clicked target from the browser to the shared analytics manager and returns no content.
 */
using PririNor.Web.Helpers;
using System.Reflection;
using System.Web.Mvc;

namespace PririNor.Web.Controllers
{
    [Obfuscation(Exclude = true)]
    public class AnalyticsController : Controller
    {
        public void LogClick(string target)
        {
            WebAnalyticsManager.Instance.LogClick(target);
        }
    }
}
