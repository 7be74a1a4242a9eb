/*
 * Records a used field by data source, table number and field number, with a link to its
 * FieldDetail.
 */
namespace BelviDor.Database.Entities
{
    public class UsedField
    {
        public long DataSourceId { get; set; }

        public int TableNumber { get; set; }

        public int FieldNumber { get; set; }

        public string Field { get; set; }

        public virtual FieldDetail FieldDetail { get; set; }
    }
}
