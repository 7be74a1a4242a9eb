/*
 * Plain entity for a message on a budget form assignment, with scalar ids beside virtual
 * references to the assignment and the poster.
 */
using System;

namespace BelviDor.Database.Entities
{
    public class BudgetComment
    {
        public long Id { get; set; }
        public long AssignmentId { get; set; }
        /// <summary>
        /// Nullable, so a comment can exist without a linked poster.
        /// </summary>
        public Nullable<long> PosterId { get; set; }
        public string PosterName { get; set; }
        public string Message { get; set; }
        public System.DateTime PostedDate { get; set; }
        public int MessageType { get; set; }
    
        public virtual BudgetFormAssignment Assignment { get; set; }
        public virtual UserEntity Poster { get; set; }
    }
}
