/*
 * Registers the Settings area routes: a bare Settings path that opens the Setting controller's
 * General action, plus Setting/ and Localization/ paths that take an optional action and id.
 */
using System.Web.Mvc;

namespace PririNor.Web.Areas.Settings
{
	public class SettingsAreaRegistration : AreaRegistration
	{
		#region Properties

		public override string AreaName => "Settings";

		#endregion

		#region Methods

		public override void RegisterArea(AreaRegistrationContext context)
		{
			context.MapRoute("Settings", "Settings", new { controller = "Setting", action = "General" });
			context.MapRoute("Setting", "Setting/{action}/{id}", new { controller = "Setting", action = UrlParameter.Optional, id = UrlParameter.Optional });
			context.MapRoute("Localization", "Localization/{action}/{id}", new { controller = "Localization", action = UrlParameter.Optional, id = UrlParameter.Optional });
		}

		#endregion
	}
}
