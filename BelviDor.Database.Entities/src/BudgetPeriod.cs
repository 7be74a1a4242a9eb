/*
 * Named, dated period of a budget, with Type and Index codes, and the budget numbers and staging
 * numbers recorded against it.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class BudgetPeriod
    {
        /// <summary>
        /// Both collections start as empty HashSets, so a new period can take numbers without null
        /// checks.
        /// </summary>
        public BudgetPeriod()
        {
            this.BudgetNumbers = new HashSet<BudgetNumber>();
            this.StagingNumbers = new HashSet<BudgetFormStagingNumber>();
        }
        public long Id { get; set; }
        public long BudgetId { get; set; }
        public short Type { get; set; }
        public short Index { get; set; }
        public string Name { get; set; }
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }

        public virtual ICollection<BudgetNumber> BudgetNumbers { get; set; }
        public virtual ICollection<BudgetFormStagingNumber> StagingNumbers { get; set; }
        public virtual BudgetEntity Budget { get; set; }
    }
}
