using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Replication
{
    /// <summary>
    /// One condition of a query filter: field, operator and the value as text.
    /// </summary>
    [DataContract(Namespace = "stelvio")]
    public class FilterCondition
    {
        [DataMember]
        public FilterComparisonOperator ComparisonOperator { get; set; }

        [DataMember]
        public string FieldName { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// Field names compare case-insensitively, values exactly.
    /// </summary>
    public sealed class FilterConditionEqualityComparer : IEqualityComparer<FilterCondition>
    {
        public bool Equals(FilterCondition x, FilterCondition y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.ComparisonOperator == y.ComparisonOperator &&
                   string.Equals(x.FieldName, y.FieldName, StringComparison.OrdinalIgnoreCase) &&
                   x.Value == y.Value;
        }

        public int GetHashCode(FilterCondition obj)
        {
            unchecked
            {
                var hash = obj.ComparisonOperator.GetHashCode();
                hash = hash * 397 ^ (obj.FieldName?.ToLowerInvariant().GetHashCode() ?? 0);
                return hash * 397 ^ (obj.Value?.GetHashCode() ?? 0);
            }
        }
    }
}
