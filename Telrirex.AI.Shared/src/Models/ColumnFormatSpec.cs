/*
 * Parses one fontFormats or numberFormats item into read-only field and format strings, which are
 * null when a key is missing.
 */
using Newtonsoft.Json.Linq;

namespace Telrirex.AI.Shared.Models
{
    public class ColumnFormatSpec
    {
        public ColumnFormatSpec(JObject obj)
        {
            Field = (string)obj["field"];
            Format = (string)obj["format"];
        }

        public string Field { get; }
        public string Format { get; }
    }
}
