/*
 * Registers the ReportsApp MVC area. It maps three routes that all resolve controllers from the
 * area's Controllers namespace, then adds its CSS and JS bundles.
 */
using System.Web.Mvc;
using System.Web.Optimization;

namespace PririNor.Web.Areas.ReportsApp
{
    public class ReportsAppAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get { return "ReportsApp"; }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // A two-segment URL such as ReportsApp/42 opens Report/Index with id 42. A
            // three-segment URL skips this route and reaches DefaultAction.
            context.MapRoute("ReportsApp", "ReportsApp/{id}", new { controller = "Report", action = "Index", id = UrlParameter.Optional }, new string[1] { "PririNor.Web.Areas.ReportsApp.Controllers" });
            // This route uses the ReportApp prefix, so ReportApp/Export/5 maps to the Report
            // controller's Export action with id 5.
            context.MapRoute("ReportsAppAction", "ReportApp/{action}/{id}", new { controller = "Report", id = UrlParameter.Optional }, new string[1] { "PririNor.Web.Areas.ReportsApp.Controllers" });
            context.MapRoute("DefaultAction", "ReportsApp/{controller}/{action}/{id}", new { id = UrlParameter.Optional }, new string[1] { "PririNor.Web.Areas.ReportsApp.Controllers" });

            RegisterBundles();
        }

        private void RegisterBundles()
        {
            // Plain Bundle instances add no minification transform to the dist files.
            BundleTable.Bundles.Add(new Bundle("~/ReportsCss").Include("~/dist/reports.css"));
            BundleTable.Bundles.Add(new Bundle("~/ReportsJs").Include("~/dist/reports.js"));
        }
    }
}
