/*
 * Joins a budget form to a dimension by their two ids, adding an Index and an IsColumn flag.
 */
using System;

namespace BelviDor.Database.Entities
{
    public class BudgetFormDimension
    {
        public long BudgetFormId { get; set; }
        public long DimensionId { get; set; }
        public int Index { get; set; }
        public bool IsColumn { get; set; }
    
        public virtual BudgetForm BudgetForm { get; set; }
        public virtual Dimension Dimension { get; set; }
    }
}
