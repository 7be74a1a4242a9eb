/*
 * Records when a user last viewed an assignment, holding both ids beside virtual references to the
 * user and the assignment.
 */
using System;

namespace BelviDor.Database.Entities
{
    public class BudgetCommentView
    {
        public long UserId { get; set; }
        public long AssignmentId { get; set; }
        public System.DateTime LastViewed { get; set; }
    
        public virtual BudgetFormAssignment Assignment { get; set; }
        public virtual UserEntity User { get; set; }
    }
}
