/*
 * Restricts budgeting actions to requests that pass the standard MVC authorization and whose
 * session reports a budgeting licence.
 */
using System.Web;
using System.Web.Mvc;
using PririNor.Web.Helpers;

namespace PririNor.Web.Areas.Budgets.Helpers
{
    public class BudgetingAuthorizeAttribute : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            if (!base.AuthorizeCore(httpContext))
            {
                return false;
            }
            return SessionWrapper.IsBudgetingLicensed;
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext context)
        {
            // Unauthenticated requests and licensed but denied ones get the base handling;
            // authenticated users without the licence get 404 Not Found.
            if (SessionWrapper.IsBudgetingLicensed || !context.HttpContext.Request.IsAuthenticated)
            {
                base.HandleUnauthorizedRequest(context);
            }
            else
            {
                context.Result = new HttpNotFoundResult();
            }
        }
    }
}
