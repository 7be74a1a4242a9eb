/*
 * Treats two index fields as equal when they have the same runtime type and share name, length and
 * sort order. The hash mixes those same three values, so it agrees with Equals.
 */
using System.Collections.Generic;

namespace SelviZa.Stelvio.Core.Replication
{
    public class IndexFieldEqualityComparer : IEqualityComparer<IndexField>
    {
        public bool Equals(IndexField x, IndexField y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null))
            {
                return false;
            }

            if (ReferenceEquals(y, null))
            {
                return false;
            }

            // An instance of a subclass never equals a plain IndexField, even when every value
            // matches.
            if (x.GetType() != y.GetType())
            {
                return false;
            }

            // Names compare ordinally and case-sensitively, so "Id" and "ID" count as different
            // fields.
            return (x.FieldName == y.FieldName) && (x.Length == y.Length) && x.SortOrder == y.SortOrder;
        }

        public int GetHashCode(IndexField obj)
        {
            if (obj == null)
            {
                return 0;
            }

            unchecked
            {
                var hashCode = (obj.FieldName != null ? obj.FieldName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ obj.Length.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) obj.SortOrder;
                return hashCode;
            }
        }
    }
}
