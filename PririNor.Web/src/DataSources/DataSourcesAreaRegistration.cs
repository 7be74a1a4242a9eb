/*
 * Registers the DataSources MVC area with two routes and adds a CSS bundle and a JS bundle. Both
 * routes send requests to the DataSource controller's Index action with optional tab and id
 * values. RegisterArea maps the routes first and then adds the bundles.
 */
using System.Web.Mvc;
using System.Web.Optimization;

namespace PririNor.Web.Areas.DataSources
{
    public class DataSourcesAreaRegistration : AreaRegistration
    {
        public override string AreaName => "DataSources";

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The optional {tab} segment is constrained not to match "edit", so a URL under DataSources/edit/...
            // is left for the edit route below.
            context.MapRoute(
                "DataSources",
                "DataSources/{tab}/{id}",
                new { controller = "DataSource", action = "Index", tab = UrlParameter.Optional, id = UrlParameter.Optional },
                new { tab = @"(?!edit$).*" });

            // URLs whose second segment is the word edit reach this route, because the first
            // route's constraint rejects that tab value. The tab and id values then come from the
            // segments after edit.
            context.MapRoute(
                "DataSourcesEdit",
                "DataSources/edit/{tab}/{id}",
                new { controller = "DataSource", action = "Index", tab = UrlParameter.Optional, id = UrlParameter.Optional });

            RegisterBundles();
        }

        /// <summary>
        /// Each call adds to the global BundleTable, so it depends on RegisterArea running once per
        /// application start.
        /// </summary>
        private void RegisterBundles()
        {
            BundleTable.Bundles.Add(new Bundle("~/DataSourcesCss").Include("~/dist/datasources.css"));
            BundleTable.Bundles.Add(new Bundle("~/DataSourcesJs").Include("~/dist/datasources.js"));
        }
    }
}
