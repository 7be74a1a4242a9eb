/*
 * Parses one filters item into a table, a field, an expression and the userSpecified flag.
 */
using Newtonsoft.Json.Linq;

namespace Telrirex.AI.Shared.Models
{
    public class FilterSpec
    {
        public FilterSpec(JObject obj)
        {
            TableName = (string)obj["tableName"];
            Field = (string)obj["field"];
            // Leading '=' signs are trimmed, so '=10000' and '==10000' both become '10000', which
            // is the implied equals of a plain value. A missing expression becomes empty.
            Expression = ((string)obj["expression"] ?? string.Empty).TrimStart('=');
            UserSpecified = (bool)obj["userSpecified"];
        }

        public string TableName { get; }
        public string Field { get; }
        public string Expression { get; set; }
        public bool UserSpecified { get; }
    }
}
