/*
 * Extends the base authorization so a request passes only when the base check succeeds and the
 * session reports an enterprise license.
 */
using System.Web;
using System.Web.Mvc;

using PririNor.Web.Helpers;

namespace PririNor.Web.Areas.Dashboards.Helpers
{
    public class EnterpriseLicenseAuthorizeAttribute : AjaxAuthorizeAttribute
    {
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
	        if(!base.AuthorizeCore(httpContext))
	        {
	            return false;
			}

			return SessionWrapper.IsEnterpriseLicensed;
        }
   
        protected override void HandleUnauthorizedRequest(AuthorizationContext context)
        {
            // The base check passing here means the user failed only on the license, so a plain
            // page request gets a 401 without the forms-authentication redirect to login; then the
            // base handling runs.
            if (!context.HttpContext.Request.IsAjaxRequest() && base.AuthorizeCore(context.HttpContext))
            {
                context.HttpContext.Response.StatusCode = 401;
                context.HttpContext.Response.SuppressFormsAuthenticationRedirect = true;
            }

            base.HandleUnauthorizedRequest(context);
        }
    }
}
