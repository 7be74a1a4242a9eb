/*
 * Staging amount for one assignment, dimension set and period, with a Submitted flag, an optional
 * cell formula string and a ChangedLastBatch flag.
 */
namespace BelviDor.Database.Entities
{
    public class BudgetFormStagingNumber
    {
        public long Id { get; set; }
        public long AssignmentId { get; set; }
        public long DimensionSetId { get; set; }
        /// <summary>
        /// decimal keeps amounts exact in base 10.
        /// </summary>
        public decimal Amount { get; set; }
        public bool Submitted { get; set; }
        public long PeriodId { get; set; }
        public string CellFormula { get; set; }
        public bool ChangedLastBatch { get; set; }

        public virtual BudgetFormAssignment Assignment { get; set; }
        public virtual DimensionSet DimensionSet { get; set; }
        public virtual BudgetPeriod Period { get; set; }
    }
}
