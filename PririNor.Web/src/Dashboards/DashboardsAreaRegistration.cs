/*
 * Registers the Dashboards MVC area with two routes that both send requests to
 * DashboardController.
 */
using System.Web.Mvc;

namespace PririNor.Web.Areas.Dashboards
{
    public class DashboardsAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Dashboards";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Dashboards",
                "Dashboards",
                new { Controller = "Dashboard", Action = "Dashboards" }
            );

            // Matches paths like Dashboard/Dashboards/5, with the action taken from the second
            // segment and an optional id; the bare Dashboards path is matched by the route
            // registered above.
            context.MapRoute(
                "Dashboard",
                "Dashboard/{action}/{id}",
                new { Controller = "Dashboard", Action = UrlParameter.Optional, id = UrlParameter.Optional }
            );
        }
    }
}
