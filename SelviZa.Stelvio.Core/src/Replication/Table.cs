/*
 * Describes a table's structure: fields, virtual fields, indices, primary key and extra
 * properties, plus flags for incremental support, deleted-record support and insert-only.
 */
using System.Collections.Generic;

namespace SelviZa.Stelvio.Core.Replication
{
    public class Table
    {
        /// <summary>
        /// Every collection starts empty rather than null, although the setters still allow
        /// replacing them.
        /// </summary>
        public Table()
        {
            Fields = new List<Field>();
            VirtualFields = new List<Field>();
            Indices = new List<Index>();
            PrimaryKey = new List<PrimaryKeyField>();
            AdditionalProperties = new Dictionary<string, object>();
        }

        public IDictionary<string, object> AdditionalProperties { get; set; }
        public (string StartFieldName, string EndFieldName) DateRangeFields { get; set; }
        public List<Field> Fields { get; set; }
        public List<Field> VirtualFields { get; set; }
        public List<Index> Indices { get; set; }
        public string Name { get; set; }
        public List<PrimaryKeyField> PrimaryKey { get; set; }
        public bool SupportsDeletedRecords { get; set; }
        public bool SupportsIncremental { get; set; }
        public bool InsertOnly { get; set; }
    }
}
