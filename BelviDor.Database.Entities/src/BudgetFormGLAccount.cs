/*
 * Joins a budget form to a dimension value by their ids, with an Index for that account entry.
 */
using System;

namespace BelviDor.Database.Entities
{
    public class BudgetFormGLAccount
    {
        public long BudgetFormId { get; set; }
        public long DimensionValueId { get; set; }
        public int Index { get; set; }
    
        public virtual BudgetForm BudgetForm { get; set; }
        public virtual DimensionValue DimensionValue { get; set; }
    }
}
