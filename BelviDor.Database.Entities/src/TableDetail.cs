/*
 * Describes one table of a data source, identified by DataSourceId and a table Number. It carries
 * the table's name, form ids, details text and field details. FieldDetails starts empty in the
 * constructor.
 */
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class TableDetail
    {
        public TableDetail()
        {
            FieldDetails = new HashSet<FieldDetail>();
        }

        public long DataSourceId { get; set; }

        public int Number { get; set; }

        public string Name { get; set; }

        public string LookupFormId { get; set; }

        public string DrilldownFormId { get; set; }

        public string Details { get; set; }

        public virtual DataSource DataSource { get; set; }

        public virtual ICollection<FieldDetail> FieldDetails { get; set; }
    }
}
