/*
 * Records that one field of a table relates to another table and field, both given by name as
 * strings.
 */
namespace BelviDor.Database.Entities
{
    public class FieldRelation
    {
        public long DataSourceId { get; set; }
        public int TableNumber { get; set; }
        public int FieldNumber { get; set; }
        public string RelatedTable { get; set; }
        public string RelatedField { get; set; }
    
        public virtual FieldDetail FieldDetail { get; set; }
    }
}
