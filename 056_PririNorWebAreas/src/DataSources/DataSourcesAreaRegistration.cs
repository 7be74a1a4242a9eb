using System.Web.Mvc;
using System.Web.Optimization;

namespace PririNor.Web.Areas.DataSources
{
    public class DataSourcesAreaRegistration : AreaRegistration
    {
        public override string AreaName => "DataSources";

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The optional {tab} segment also matches "edit", so a URL under DataSources/edit/...
            // is taken by this first route before the edit route below is tried.
            context.MapRoute(
                "DataSources",
                "DataSources/{tab}/{id}",
                new { controller = "DataSource", action = "Index", tab = UrlParameter.Optional, id = UrlParameter.Optional });

            context.MapRoute(
                "DataSourcesEdit",
                "DataSources/edit/{tab}/{id}",
                new { controller = "DataSource", action = "Index", tab = UrlParameter.Optional, id = UrlParameter.Optional });

            // Bundles are added to the global table once per area registration, which runs at
            // application start.
            RegisterBundles();
        }

        private void RegisterBundles()
        {
            BundleTable.Bundles.Add(new Bundle("~/DataSourcesCss").Include("~/dist/datasources.css"));
            BundleTable.Bundles.Add(new Bundle("~/DataSourcesJs").Include("~/dist/datasources.js"));
        }
    }
}
