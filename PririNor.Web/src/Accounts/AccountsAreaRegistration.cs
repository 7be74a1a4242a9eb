/*
 * Declares the Accounts area and maps two URL patterns, both to the Account controller, when MVC
 * calls RegisterArea during area registration.
 */
using System.Web.Mvc;

namespace PririNor.Web.Areas.Accounts
{
    public class AccountsAreaRegistration : AreaRegistration
    {
        #region Properties

        public override string AreaName => "Accounts";

        #endregion Properties
        #region Methods

        /// <summary>
        /// Registers routes for account related actions.
        /// </summary>
        /// <param name="context">An area route registration context.</param>
        public override void RegisterArea(AreaRegistrationContext context)
        {
            // A bare "/Logout" URL reaches the Logout action without the "Account/" prefix.
            context.MapRoute(
                "Logout",
                "Logout",
                new {controller = "Account", action = "Logout"}
            );

            // Action has no default, so "/Account" alone fails to match; "/Account/Edit/5" gives
            // action Edit, id 5.
            context.MapRoute(
                "Account",
                "Account/{action}/{id}",
                new { controller = "Account", id = UrlParameter.Optional }
            );
        }

        #endregion Methods
    }
}
