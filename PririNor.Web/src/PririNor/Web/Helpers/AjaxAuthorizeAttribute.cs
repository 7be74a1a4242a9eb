using System.Net;
using System.Web.Mvc;

namespace PririNor.Web.Helpers
{
    /// <summary>
    /// Authorizes like the standard attribute, but an Ajax request that is refused gets a plain 401
    /// instead of the sign-in redirect, so the page script can react to it.
    /// </summary>
    public class AjaxAuthorizeAttribute : AuthorizeAttribute
    {
        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            if (filterContext.HttpContext.Request.IsAjaxRequest())
            {
                filterContext.HttpContext.Response.SuppressFormsAuthenticationRedirect = true;
                filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
                filterContext.Result = new HttpStatusCodeResult(HttpStatusCode.Unauthorized);
                return;
            }
            base.HandleUnauthorizedRequest(filterContext);
        }
    }

    /// <summary>
    /// Only administrators of the signed-in session pass.
    /// </summary>
    public class AdminAuthorizeAttribute : AjaxAuthorizeAttribute
    {
        protected override bool AuthorizeCore(System.Web.HttpContextBase httpContext)
        {
            return base.AuthorizeCore(httpContext) && SessionWrapper.CurrentUser?.IsAdmin == true;
        }
    }
}
