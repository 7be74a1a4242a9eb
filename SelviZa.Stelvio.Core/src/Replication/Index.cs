using System.Collections.Generic;

namespace SelviZa.Stelvio.Core.Replication
{
    /// <summary>
    /// An index of a table: its name, whether it is unique and its fields in key order.
    /// </summary>
    public class Index
    {
        public Index(string name)
        {
            Name = name;
        }

        public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
        public List<IndexField> Fields { get; set; } = new List<IndexField>();
        public string Name { get; set; }
        public bool Unique { get; set; }
    }
}
