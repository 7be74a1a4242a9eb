/*
 * Parses one joins item into the left and right table and field names that link two tables; a
 * missing key leaves null.
 */
using Newtonsoft.Json.Linq;

namespace Telrirex.AI.Shared.Models
{
    public class JoinSpec
    {
        public JoinSpec(JObject obj)
        {
            LeftTable = (string)obj["leftTable"];
            LeftField = (string)obj["leftField"];
            RightTable = (string)obj["rightTable"];
            RightField = (string)obj["rightField"];
        }

        public string LeftTable { get; }
        public string LeftField { get; }
        public string RightTable { get; }
        public string RightField { get; }
    }
}
