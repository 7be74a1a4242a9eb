/*
 * Decides whether two query definitions match by comparing the script, delete flag, mode, table
 * and target names and filter-sharing flag, plus the field and filter lists element by element in
 * order. The hash walks these members in the same order and mixes each one in by multiplying by
 * 397 and applying XOR, so queries that compare equal produce equal hashes.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelviZa.Stelvio.Core.Replication
{
    public sealed class QueryEqualityComparer : IEqualityComparer<Query>
    {
        /// <summary>
        /// The field and filter comparers are created once per comparer and reused for every
        /// element comparison.
        /// </summary>
        private readonly QueryFieldEqualityComparer _fieldComparer = new QueryFieldEqualityComparer();
        private readonly FilterConditionEqualityComparer _filterComparer = new FilterConditionEqualityComparer();

        public bool Equals(Query x, Query y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null)
            {
                return false;
            }

            if (y == null)
            {
                return false;
            }

            // Script and names compare ordinally and case-sensitively, while fields inside the
            // list compare case-insensitively through QueryFieldEqualityComparer.
            // DeleteUsingExistingNumberOfDaysBack is not part of the comparison.
            return x.CommandScript == y.CommandScript &&
                   x.DeleteUsingExisting == y.DeleteUsingExisting &&
                   x.Fields.SequenceEqual(y.Fields, _fieldComparer) &&
                   x.Mode == y.Mode &&
                   x.TableName == y.TableName &&
                   x.TargetName == y.TargetName &&
                   x.ApplyRebuildFilterToIncremental == y.ApplyRebuildFilterToIncremental &&
                   x.RebuildFilter.SequenceEqual(y.RebuildFilter, _filterComparer) &&
                   x.IncrementalFilter.SequenceEqual(y.IncrementalFilter, _filterComparer);
        }

        public int GetHashCode(Query obj)
        {
            var hash = obj.CommandScript != null ? obj.CommandScript.GetHashCode() : 0;
            // unchecked lets the repeated multiplication wrap around instead of throwing on
            // overflow, for example when the running hash is already near int.MaxValue.
            unchecked
            {
                hash = hash * 397 ^ obj.DeleteUsingExisting.GetHashCode();
                // A null list entry contributes 0 but still shifts the hash, so [a, null] and [a]
                // usually hash differently.
                foreach (var queryField in obj.Fields)
                {
                    hash = hash * 397 ^ (queryField != null ? _fieldComparer.GetHashCode(queryField) : 0);
                }

                hash = hash * 397 ^ obj.Mode?.GetHashCode() ?? 0;
                hash = hash * 397 ^ (obj.TableName != null ? obj.TableName.GetHashCode() : 0);
                hash = hash * 397 ^ (obj.TargetName != null ? obj.TargetName.GetHashCode() : 0);

                hash = hash * 397 ^ obj.ApplyRebuildFilterToIncremental.GetHashCode();
                foreach (var filterCondition in obj.RebuildFilter)
                {
                    hash = hash * 397 ^ (filterCondition != null ? _filterComparer.GetHashCode(filterCondition) : 0);
                }

                foreach (var filterCondition in obj.IncrementalFilter)
                {
                    hash = hash * 397 ^ (filterCondition != null ? _filterComparer.GetHashCode(filterCondition) : 0);
                }
            }

            return hash;
        }
    }
}
