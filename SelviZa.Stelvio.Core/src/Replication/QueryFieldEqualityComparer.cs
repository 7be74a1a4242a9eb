/*
 * Compares field mappings while ignoring case in both the source and target names, so
 * "CustomerId"→"ID" equals "customerid"→"id".
 */
using System;
using System.Collections.Generic;

namespace SelviZa.Stelvio.Core.Replication
{
    public class QueryFieldEqualityComparer : IEqualityComparer<QueryField>
    {
        public bool Equals(QueryField x, QueryField y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return string.Equals(x.SourceName, y.SourceName, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(x.TargetName, y.TargetName, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(QueryField obj)
        {
            if (obj == null)
            {
                return 0;
            }

            unchecked
            {
                // Lowercasing before hashing keeps the hash in line with the case-insensitive
                // Equals, so "ID" and "id" both hash as "id". A null name contributes 0.
                var hashCode = obj.SourceName != null ? obj.SourceName.ToLowerInvariant().GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (obj.TargetName != null ? obj.TargetName.ToLowerInvariant().GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
