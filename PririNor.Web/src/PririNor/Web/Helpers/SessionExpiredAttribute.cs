using System.Net;
using System.Web.Mvc;
using System.Web.Routing;

namespace PririNor.Web.Helpers
{
    /// <summary>
    /// A signed-in request whose session no longer holds the login (a new session, or one that
    /// timed out) is ended: Ajax calls get 401, pages go to the logout action with the time-out flag.
    /// </summary>
    public class SessionExpiredAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var httpContext = filterContext.HttpContext;
            if (httpContext.Request.IsAuthenticated && (httpContext.Session == null || SessionWrapper.IdentityToken == null))
            {
                if (httpContext.Request.IsAjaxRequest())
                {
                    httpContext.Response.TrySkipIisCustomErrors = true;
                    filterContext.Result = new HttpStatusCodeResult(HttpStatusCode.Unauthorized);
                }
                else
                {
                    filterContext.Result = new RedirectToRouteResult(new RouteValueDictionary(new
                    {
                        area = "Accounts",
                        controller = "Account",
                        action = "Logout",
                        isSessionTimeout = true
                    }));
                }
                return;
            }
            base.OnActionExecuting(filterContext);
        }
    }
}
