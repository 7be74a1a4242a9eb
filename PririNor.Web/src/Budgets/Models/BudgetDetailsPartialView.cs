/*
 * Names the partial views and work tabs of budget details.
 */
namespace PririNor.Web.Areas.Budgets.Models
{
  public enum BudgetDetailsPartialView
  {
    Overview,
    Workflow,
    Templates
  }

  public enum BudgetDetailsWorkTab
  {
    Structure,
    Workflow,
    Users
  }
}
