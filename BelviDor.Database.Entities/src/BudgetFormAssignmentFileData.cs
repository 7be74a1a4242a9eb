/*
 * Raw file bytes for one assignment file, identified by FileId.
 */
namespace BelviDor.Database.Entities
{
    public class BudgetFormAssignmentFileData
    {
        public long FileId { get; set; }
        public byte[] Data { get; set; }
    
        public virtual BudgetFormAssignmentFile BudgetFormAssignmentFile { get; set; }
    }
}
