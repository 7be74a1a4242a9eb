/*
 * Parses the grouped report's options object. Each setting gets a default when its key is missing,
 * so the collections are never null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Telrirex.AI.Shared.Models
{
    public class GroupingOptions
    {
        public GroupingOptions(JObject obj)
        {
            // Missing flags default to false, and limitPerGroup defaults to 0, which the schema
            // defines as no per-group limit.
            HideDetails = obj["hideDetails"]?.Value<bool>() ?? false;
            ShowGrandTotal = obj["showGrandTotal"]?.Value<bool>() ?? false;
            LimitPerGroup = obj["limitPerGroup"]?.Value<int>() ?? 0;
            ShowSubtotals = obj["showSubtotals"]?.Value<bool>() ?? false;
            // A key that is missing or is not an array yields an empty list. Each sort or
            // aggregate element is cast to JObject, so every element must be an object.
            Sort = (((JToken)(obj["sort"]) as JArray)?.Cast<JObject>()
                .Select(o => new SortSpec(o)).ToList()) ?? new List<SortSpec>();
            SubtotalFields = ((obj["subtotalFields"] as JArray)?.Values<string>().ToList()) ?? new List<string>();
            Aggregates = ((obj["aggregates"] as JArray)?.Cast<JObject>()
                              .Select(o => new AggregateSpec(o)).ToList()) ?? new List<AggregateSpec>();
        }

        public bool HideDetails { get; }
        public bool ShowGrandTotal { get; }
        public IReadOnlyList<SortSpec> Sort { get; }
        public int LimitPerGroup { get; }
        public bool ShowSubtotals { get; }
        public IReadOnlyList<string> SubtotalFields { get; }
        public IReadOnlyList<AggregateSpec> Aggregates { get; }
    }
}
