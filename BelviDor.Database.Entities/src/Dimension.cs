/*
 * Describes one dimension of a budget, with a code, a name and a flag for the main account. It
 * collects the dimension's values and the budget form dimensions that use it.
 */
namespace BelviDor.Database.Entities
{
    using System.Collections.Generic;
    
    public class Dimension
    {
        public Dimension()
        {
            this.DimensionValues = new HashSet<DimensionValue>();
            this.BudgetFormDimensions = new HashSet<BudgetFormDimension>();
        }

        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsMainAccount { get; set; }
        /// <summary>
        /// Ties the dimension to exactly one budget.
        /// </summary>
        public long BudgetId { get; set; }
    
        public virtual ICollection<DimensionValue> DimensionValues { get; set; }
        public virtual ICollection<BudgetFormDimension> BudgetFormDimensions { get; set; }
        public virtual BudgetEntity Budget { get; set; }
    }
}
