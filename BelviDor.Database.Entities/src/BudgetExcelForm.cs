/*
 * Named Excel form attached to a budget form, with its binary content kept in a separate
 * BudgetExcelFormData entity.
 */
namespace BelviDor.Database.Entities
{
    public class BudgetExcelForm
    {
        public long Id { get; set; }
        public long FormId { get; set; }
        public string Name { get; set; }

        public virtual BudgetForm BudgetForm { get; set; }
        public virtual BudgetExcelFormData Data { get; set; }
    }
}
