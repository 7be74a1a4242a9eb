/*
 * Budget entity linking an owner, a data source and collections of forms, periods, users,
 * structure nodes, scheduled notifications and dimensions. The references and collections are
 * virtual, so Entity Framework can lazy-load them through proxies.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class BudgetEntity
    {
        /// <summary>
        /// Starts every collection as an empty HashSet so code can add to a new budget without null
        /// checks; a HashSet ignores a second Add of an element it already holds as equal.
        /// </summary>
        public BudgetEntity()
        {
            this.BudgetForms = new HashSet<BudgetForm>();
            this.Periods = new HashSet<BudgetPeriod>();
            this.Users = new HashSet<UserEntity>();
            this.BudgetStructureNodes = new HashSet<BudgetStructureNode>();
            this.BudgetScheduledNotifications = new HashSet<BudgetScheduledNotification>();
            this.Dimensions = new HashSet<Dimension>();
        }
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so a budget may have no owner, while DataSourceId below is always required.
        /// </summary>
        public Nullable<long> OwnerId { get; set; }
        public string Company { get; set; }
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public bool Removed { get; set; }
        public long DataSourceId { get; set; }

        public virtual UserEntity Owner { get; set; }
        public virtual ICollection<BudgetForm> BudgetForms { get; set; }
        public virtual ICollection<BudgetPeriod> Periods { get; set; }
        public virtual ICollection<UserEntity> Users { get; set; }
        public virtual ICollection<BudgetStructureNode> BudgetStructureNodes { get; set; }
        public virtual ICollection<BudgetScheduledNotification> BudgetScheduledNotifications { get; set; }
        public virtual DataSource DataSource { get; set; }
        public virtual ICollection<Dimension> Dimensions { get; set; }
    }
}
