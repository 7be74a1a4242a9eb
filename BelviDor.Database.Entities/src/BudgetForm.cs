/*
 * Form within a budget, holding a template flag plus collections of GL accounts, assignments, form
 * dimensions, Excel forms and dimension values.
 */
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class BudgetForm
    {
        /// <summary>
        /// Empty HashSets keep each of the five collections non-null on a new form, so items can be
        /// added straight away.
        /// </summary>
        public BudgetForm()
        {
            this.GLAccounts = new HashSet<BudgetFormGLAccount>();
            this.Assignments = new HashSet<BudgetFormAssignment>();
            this.FormDimensions = new HashSet<BudgetFormDimension>();
            this.ExcelForms = new HashSet<BudgetExcelForm>();
            this.DimensionValues = new HashSet<DimensionValue>();
        }
        public long Id { get; set; }
        public long BudgetId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Only a flag; nothing in this class acts on it.
        /// </summary>
        public bool IsTemplate { get; set; }

        public virtual BudgetEntity Budget { get; set; }
        public virtual ICollection<BudgetFormGLAccount> GLAccounts { get; set; }
        public virtual ICollection<BudgetFormAssignment> Assignments { get; set; }
        public virtual ICollection<BudgetFormDimension> FormDimensions { get; set; }
        public virtual ICollection<BudgetExcelForm> ExcelForms { get; set; }
        public virtual ICollection<DimensionValue> DimensionValues { get; set; }
    }
}
