/*
 * Models one node of a budget's tree. ParentId and ParentNode link a node up to its parent, and
 * ChildNodes holds its children. OrderNumber sets the node's position, and BudgetFormAssignments
 * lists the form assignments on the node.
 */
namespace BelviDor.Database.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class BudgetStructureNode
    {
        public BudgetStructureNode()
        {
            // Both collections start empty, so a new node can take children and assignments
            // without null checks.
            this.ChildNodes = new HashSet<BudgetStructureNode>();
            this.BudgetFormAssignments = new HashSet<BudgetFormAssignment>();
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public long BudgetId { get; set; }
        /// <summary>
        /// A null value leaves the node without a parent.
        /// </summary>
        public Nullable<long> ParentId { get; set; }
        public int OrderNumber { get; set; }
        public System.DateTime CreatedDate { get; set; }
    
        public virtual BudgetEntity Budget { get; set; }
        public virtual ICollection<BudgetStructureNode> ChildNodes { get; set; }
        public virtual BudgetStructureNode ParentNode { get; set; }
        public virtual ICollection<BudgetFormAssignment> BudgetFormAssignments { get; set; }
    }
}
