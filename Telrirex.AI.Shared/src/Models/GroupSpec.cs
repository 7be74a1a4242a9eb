/*
 * Parses one groups item into the table and field to group by; a missing key leaves null.
 */
using Newtonsoft.Json.Linq;

namespace Telrirex.AI.Shared.Models
{
    public class GroupSpec
    {
        public GroupSpec(JObject obj)
        {
            TableName = (string)obj["tableName"];
            Field = (string)obj["field"];
        }

        public string TableName { get; }
        public string Field { get; }
    }
}
