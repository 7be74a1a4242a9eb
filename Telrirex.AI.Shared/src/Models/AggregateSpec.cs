/*
 * Parses one aggregates item from a JObject. Missing keys give null, and title falls back to a
 * label key when it is absent.
 */
using Newtonsoft.Json.Linq;

namespace Telrirex.AI.Shared.Models
{
    public class AggregateSpec
    {
        public AggregateSpec(JObject obj)
        {
            Field = (string)obj["field"];
            Function = (string)obj["function"];
            Title = (string)obj["title"] ?? (string)obj["label"];
        }

        public string Field { get; set; }
        public string Function { get; set; }
        public string Title { get; set; }
    }
}
