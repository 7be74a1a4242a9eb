/*
 * Compares table definitions by case-insensitive name, by fields in order, and by the incremental
 * and deleted-record flags. Primary keys are compared as well when a key comparer is given. The
 * hash code follows the same parts, so tables that compare equal should hash the same. Subclasses
 * extend both through the paired TableSpecific hooks.
 */
namespace SelviZa.Stelvio.Core.Replication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TableEqualityComparer<T> : IEqualityComparer<T>
        where T : Table
    {
        private readonly IEqualityComparer<Field> _fieldEqualityComparer;
        private readonly IEqualityComparer<PrimaryKeyField> _primaryKeyEqualityComparer;

        /// <summary>Creates a new instance of TableEqualityComparer class.</summary>
        /// <param name="fieldEqualityComparer">fieldEqualityComparer is required</param>
        /// <param name="primaryKeyEqualityComparer">primaryKeyEqualityComparer is optional (not needed for replication table compare as primary key table cannot be specified for joins)</param>
        public TableEqualityComparer(IEqualityComparer<Field> fieldEqualityComparer, IEqualityComparer<PrimaryKeyField> primaryKeyEqualityComparer = null)
        {
            _fieldEqualityComparer = fieldEqualityComparer ?? throw new ArgumentNullException(nameof(fieldEqualityComparer));
            // With no key comparer, primary keys take no part in equality or hashing.
            _primaryKeyEqualityComparer = primaryKeyEqualityComparer; // May be null, according to specs
        }

        public bool Equals(T x, T y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;

            // Field order counts: the same fields in a different order are unequal.
            return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase) &&
                   x.Fields.SequenceEqual(y.Fields, _fieldEqualityComparer) &&
                   x.SupportsIncremental == y.SupportsIncremental &&
                   x.SupportsDeletedRecords == y.SupportsDeletedRecords &&
                   TableSpecificEquals(x, y);
        }

        public virtual int GetHashCode(T obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                // The name is lowercased so names differing only in case start from the same hash,
                // matching the case-insensitive name check in Equals.
                var hashCode = obj.Name?.ToLowerInvariant().GetHashCode() ?? 0;
                if (obj.Fields != null)
                {
                    foreach (var field in obj.Fields)
                    {
                        // Example: a name hash h with one field hash f gives (h*397)^f. Each flag
                        // then folds in as (hash*397)^1 for true or ^0 for false.
                        hashCode = (hashCode * 397) ^ _fieldEqualityComparer.GetHashCode(field);
                    }
                }

                hashCode = (hashCode * 397) ^ obj.SupportsIncremental.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.SupportsDeletedRecords.GetHashCode();
                hashCode = TableSpecificGetHashCode(hashCode, obj);

                // A result of 0 is mapped to 1, keeping 0 only for a null table.
                hashCode = hashCode == 0 ? 1 : hashCode;

                return hashCode;
            }
        }

        /// <summary>
        /// A subclass overriding this must also override TableSpecificGetHashCode so equal tables
        /// still hash the same.
        /// </summary>
        protected virtual bool TableSpecificEquals(T x, T y)
        {
            return _primaryKeyEqualityComparer == null || x.PrimaryKey.SequenceEqual(y.PrimaryKey, _primaryKeyEqualityComparer);
        }

        protected virtual int TableSpecificGetHashCode(int currentHashCode, T obj)
        {
            var hashCode = currentHashCode;
            if (_primaryKeyEqualityComparer != null && obj.PrimaryKey != null)
            {
                foreach (var primaryKeyField in obj.PrimaryKey)
                {
                    hashCode = (hashCode * 397) ^ _primaryKeyEqualityComparer.GetHashCode(primaryKeyField);
                }
            }

            return hashCode;
        }
    }
}
