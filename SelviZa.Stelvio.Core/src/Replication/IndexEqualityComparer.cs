/*
 * Decides whether two index definitions match by comparing their uniqueness flag and their ordered
 * field lists, passing each field to IndexFieldEqualityComparer. The hash is built from the same
 * inputs, so indices that compare equal land in the same bucket.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelviZa.Stelvio.Core.Replication
{
    public class IndexEqualityComparer : IEqualityComparer<Index>
    {
        private readonly IEqualityComparer<IndexField> _fieldEqualityComparer;

        public IndexEqualityComparer()
        {
            _fieldEqualityComparer = new IndexFieldEqualityComparer();
        }

        public bool Equals(Index x, Index y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            if (x.Unique != y.Unique)
            {
                return false;
            }

            // A null field list counts as empty, so an index with Fields null equals one with no
            // fields. Order matters, so fields (A, B) differ from (B, A).
            return (x.Fields ?? new List<IndexField>()).SequenceEqual(y.Fields ?? new List<IndexField>(), _fieldEqualityComparer);
        }

        public int GetHashCode(Index obj)
        {
            if (obj == null)
            {
                return 0;
            }

            unchecked
            {
                var hash = obj.Unique.GetHashCode();
                hash ^= obj.Fields == null ? 0 : obj.Fields.Where(component => component != null).Aggregate(hash, (current, foreignKeyComponent) => current * 397 ^ _fieldEqualityComparer.GetHashCode(foreignKeyComponent));
                // A zero result is mapped to 1, so 0 only ever comes from a null index.
                hash = hash == 0 ? 1 : hash;
                return hash;
            }
        }
    }
}
