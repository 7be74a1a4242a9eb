using System.Reflection;

namespace PririNor.Web.Areas.Budgets.Models
{
    /// <summary>
    /// A view model that reduces the size of a budget structure node
    /// into a smaller transfer object that is used to pass the node's identifier 
    /// and order number back from the client instead.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BudgetStructureNodeOrderNumberViewModel
    {
        /// <summary>
        /// Gets or sets the budget structure node identifier.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the budget structure node's order number.
        /// </summary>
        public int OrderNumber { get; set; }
    }
}
