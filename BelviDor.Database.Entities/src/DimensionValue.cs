/*
 * Holds one value of a dimension, with a code, text, an index and a totaling string. It forms a
 * tree through ParentId, Parent and Children. Set membership goes through DimensionSetValues, and
 * the value also links to budget forms and their GL accounts.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class DimensionValue
    {
        public DimensionValue()
        {
            this.BudgetFormGLAccounts = new HashSet<BudgetFormGLAccount>();
            // Starting every collection empty lets a new value gain children and links before it
            // is saved.
            this.Children = new HashSet<DimensionValue>();
            this.BudgetForms = new HashSet<BudgetForm>();
            this.DimensionSetValues = new HashSet<DimensionSetValue>();
        }

        public long Id { get; set; }
        public long DimensionId { get; set; }
        public string Code { get; set; }
        public string Value { get; set; }
        public Nullable<long> ParentId { get; set; }
        public int Index { get; set; }
        public string Totaling { get; set; }
        /// <summary>
        /// Marks a value as removed while its row and the links to it stay in place.
        /// </summary>
        public bool Removed { get; set; }
    
        public virtual Dimension Dimension { get; set; }
        public virtual ICollection<BudgetFormGLAccount> BudgetFormGLAccounts { get; set; }
        public virtual ICollection<DimensionValue> Children { get; set; }
        public virtual DimensionValue Parent { get; set; }
        public virtual ICollection<BudgetForm> BudgetForms { get; set; }
        public virtual ICollection<DimensionSetValue> DimensionSetValues { get; set; }
    }
}
