/*
 * Parses one sort item into a field name and a direction string such as 'asc' or 'desc'.
 */
using Newtonsoft.Json.Linq;

namespace Telrirex.AI.Shared.Models
{
    public class SortSpec
    {
        public SortSpec(JObject obj)
        {
            Field = (string)obj["field"];
            Direction = (string)obj["direction"];
        }

        public string Field { get; }
        public string Direction { get; }
    }
}
