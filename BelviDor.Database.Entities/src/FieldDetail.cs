/*
 * Describes one field of a table in a data source, identified by data source, table number and
 * field number. It has a name and a calc formula, plus its relations and the places the field is
 * used.
 */
namespace BelviDor.Database.Entities
{
    using System.Collections.Generic;
    
    public class FieldDetail
    {
        public FieldDetail()
        {
            this.FieldRelations = new HashSet<FieldRelation>();
            this.UsedFields = new HashSet<UsedField>();
        }

        public long DataSourceId { get; set; }
        public int TableNumber { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string CalcFormula { get; set; }

        public virtual TableDetail TableDetail { get; set; }
        public virtual ICollection<FieldRelation> FieldRelations { get; set; }
        public virtual ICollection<UsedField> UsedFields { get; set; }
    }
}
