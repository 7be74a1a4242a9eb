/*
 * Holds the raw bytes of one Excel form, identified by ExcelFormId.
 */
namespace BelviDor.Database.Entities
{
    public class BudgetExcelFormData
    {
        public long ExcelFormId { get; set; }
        public byte[] Bytes { get; set; }
    
        public virtual BudgetExcelForm ExcelForm { get; set; }
    }
}
