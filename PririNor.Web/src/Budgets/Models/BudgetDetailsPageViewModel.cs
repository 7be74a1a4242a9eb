using System;
using System.Reflection;

namespace PririNor.Web.Areas.Budgets.Models
{
    /// <summary>
    /// The view model for budget details node pages.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BudgetDetailsPageViewModel
    {
        /// <summary>
        /// A null budget throws ArgumentNullException. The partial view name is not checked and may
        /// be null or empty.
        /// </summary>
        public BudgetDetailsPageViewModel(BudgetViewModel budget, string partialViewName)
        {
            if (budget == null)
            {
                throw new ArgumentNullException("budget");
            }
            // Both values are read-only after construction, so the page keeps the same budget and
            // partial view for its lifetime.
            Budget = budget;
            PartialViewName = partialViewName;
        }

        /// <summary>
        /// Gets the current <see cref="BudgetViewModel"/> instance.
        /// </summary>
        public BudgetViewModel Budget { get; }

        /// <summary>
        /// Gets the partial view name.
        /// </summary>
        /// <value>The partial view's name.</value>
        public string PartialViewName { get; }
    }
}
