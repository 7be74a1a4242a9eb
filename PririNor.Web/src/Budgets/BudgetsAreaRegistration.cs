using System.Web.Mvc;

namespace PririNor.Web.Areas.Budgets {

    /// <summary>Registers Budgets area mvc routes.</summary>
    public class BudgetsAreaRegistration : AreaRegistration {
        /// <summary>Gets area name.</summary>
        public override string AreaName => "Budgets";

        /// <summary>Registers area routes in the system routing table.</summary>
        /// <param name="context">The encapsulated information for registering area.</param>
        public override void RegisterArea(AreaRegistrationContext context) {
            // Exact path "Budgets" with no parameters, so the overview needs no action segment; it
            // maps to the Budget controller's Budgets action.
            context.MapRoute("Budgets", "Budgets", new {controller = "Budget", action = "Budgets"});
            // Action segment has no default, so "Budget" alone does not match; id may be omitted.
            context.MapRoute("Budget", "Budget/{action}/{id}", new {controller = "Budget", id = UrlParameter.Optional});
        }
    }
}
