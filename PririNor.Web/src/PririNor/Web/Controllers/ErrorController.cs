/*
 * Renders error pages that can be reached without signing in; each action sets an HTTP status and
 * passes an optional message to its view.
 */
using PririNor.Web.Helpers;
using GartaDex;
using System;
using System.Web;
using System.Web.Mvc;

namespace PririNor.Web.Controllers
{
    [AllowAnonymous]
    public class ErrorController : NimbusControllerBase
    {
        public ActionResult Index(string message = null)
        {
            Response.StatusCode = 500;
            ViewBag.ErrorMessage = message;
            // The view is named here because the action is called Index.
            return View("InternalError");
        }

        public ActionResult NotFound(string message = null)
        {
            Response.StatusCode = 404;
            ViewBag.ErrorMessage = message;
            return View();
        }

        public ActionResult NotAuthorized(string message = null)
        {
            // No status code is set here, so the response keeps whatever status it already has.
            ViewBag.ErrorMessage = message;
            return View();
        }
    }
}
