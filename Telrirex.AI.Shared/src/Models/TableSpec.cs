/*
 * Parses one tables item into its table name and its list of field names.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Telrirex.AI.Shared.Models
{
    public class TableSpec
    {
        public TableSpec(JObject obj)
        {
            TableName = (string)obj["tableName"];
            // Fields must be present, because ToObject is called on that key directly.
            Fields = obj["fields"].ToObject<List<string>>();
        }

        public string TableName { get; }
        public List<string> Fields { get; set; }
    }
}
