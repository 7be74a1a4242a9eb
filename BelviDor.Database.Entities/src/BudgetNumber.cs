/*
 * Amount change for an assignment, dimension set and period, tied to an Operation and marked
 * Approved or not.
 */
namespace BelviDor.Database.Entities
{
    public class BudgetNumber
    {
        public long Id { get; set; }
        public long DimensionSetId { get; set; }
        public long OperationId { get; set; }
        /// <summary>
        /// decimal, so values such as 0.1 sum exactly in base 10.
        /// </summary>
        public decimal DeltaAmount { get; set; }
        public long AssignmentId { get; set; }
        public long PeriodId { get; set; }
        public bool Approved { get; set; }
    
        public virtual DimensionSet DimensionSet { get; set; }
        public virtual Operation Operation { get; set; }
        public virtual BudgetFormAssignment Assignment { get; set; }
        public virtual BudgetPeriod Period { get; set; }
    }
}
