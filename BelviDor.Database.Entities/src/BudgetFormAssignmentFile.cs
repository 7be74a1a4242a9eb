/*
 * File attached to an assignment, storing only its name here while the content lives in the
 * related BudgetFormAssignmentFileData.
 */
namespace BelviDor.Database.Entities
{
    public class BudgetFormAssignmentFile
    {
        public long Id { get; set; }
        public long AssignmentId { get; set; }
        public string Name { get; set; }
    
        public virtual BudgetFormAssignment BudgetFormAssignment { get; set; }
        public virtual BudgetFormAssignmentFileData BudgetFormAssignmentFileData { get; set; }
    }
}
