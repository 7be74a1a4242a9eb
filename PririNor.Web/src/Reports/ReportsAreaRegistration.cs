using System.Web.Mvc;

namespace PririNor.Web.Areas.Reports
{
    /// <summary>
    /// A class that registers the Reports area and all of its' routes.
    /// </summary>
    public class ReportsAreaRegistration : AreaRegistration
    {
        #region Public Properties

        /// <summary>
        /// Gets the area's name.
        /// </summary>
        public override string AreaName
        {
            get { return "Reports"; }
        }

        /// <summary>
        /// Registers all routes in the Reports area.
        /// </summary>
        /// <param name="context">The routing context.</param>
        public override void RegisterArea(AreaRegistrationContext context)
        {
            // Only this route passes an explicit controller namespace, so for the literal Reports
            // URL, controller lookup is limited to that namespace.
            context.MapRoute("Reports", "Reports", new { controller = "Report", action = "Reports" }, new[] { "PririNor.Web.Areas.Reports.Controllers" });

            context.MapRoute("ScheduledTasks", "ScheduledTasks", new { controller = "ScheduledTask", action = "ScheduledTasks" });

            // The id segment is optional, so both Report/{action} and Report/{action}/{id} reach
            // the Report controller.
            context.MapRoute("Report", "Report/{action}/{id}",
                new { controller = "Report", id = UrlParameter.Optional });

            context.MapRoute("ScheduledTask", "ScheduledTask/{action}/{id}",
                new { controller = "ScheduledTask", id = UrlParameter.Optional });

            context.MapRoute("Upload", "Upload/{action}/{id}", new { controller = "Upload", id = UrlParameter.Optional });
        }

        #endregion
    }
}
