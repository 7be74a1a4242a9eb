/*
 * Records an operation by a user at a timestamp and collects the budget numbers tied to it. The
 * collection starts empty.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class Operation
    {
        public Operation()
        {
            this.BudgetNumbers = new HashSet<BudgetNumber>();
        }
    
        public long Id { get; set; }
        public long UserId { get; set; }
        public System.DateTime Timestamp { get; set; }
    
        public virtual ICollection<BudgetNumber> BudgetNumbers { get; set; }
    }
}
