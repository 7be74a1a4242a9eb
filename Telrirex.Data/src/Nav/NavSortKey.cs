namespace Telrirex.Data.Nav
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents the value pair of sort field and value.
    /// </summary>
    internal class NavSortKey : IComparable<NavSortKey>
    {
        /// <summary>
        /// Order of entries is priority order: the first pair decides unless its values tie.
        /// </summary>
        private List<KeyValuePair<NavSortInfo, IComparable>> SortKeys { get; set; }

        private IComparer<string> CodeComparer { get; set; }

        private bool CanBeEqual { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavSortKey" /> class.
        /// </summary>
        /// <param name="sortCodesAsText">Sort codes as text.</param>
        public NavSortKey(bool sortCodesAsText = false, bool canBeEqual = false)
        {
            // Code fields use NavCodeComparer unless sortCodesAsText asks for plain ordinal-free
            // default string comparison.
            this.CodeComparer = sortCodesAsText ? (IComparer<string>)Comparer<string>.Default : (IComparer<string>)new NavCodeComparer();
            this.CanBeEqual = canBeEqual;
            this.SortKeys = new List<KeyValuePair<NavSortInfo, IComparable>>();
        }

        /// <summary>
        /// Call AddValue in the same field order on every key that will be compared, since
        /// CompareTo pairs entries by position.
        /// </summary>
        public void AddValue(NavSortInfo sortField, IComparable value)
        {
            if (sortField == null)
            {
                throw new ArgumentNullException("sortField");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var pair = new KeyValuePair<NavSortInfo, IComparable>(sortField, value);
            this.SortKeys.Add(pair);
        }

        private int CompareKeys(KeyValuePair<NavSortInfo, IComparable> sortKey1, KeyValuePair<NavSortInfo, IComparable> sortKey2)
        {
            // Values of different types only compare when one is an empty string, which sorts
            // first; e.g. "" against 5 gives -1.
            if (sortKey1.Value.GetType() != sortKey2.Value.GetType())
            {
                if ((sortKey1.Value is string) && ((string)Convert.ToString(sortKey1.Value) == string.Empty))
                {
                    return -1;
                }
                if ((sortKey2.Value is string) && ((string)Convert.ToString(sortKey2.Value) == string.Empty))
                {
                    return 1;
                }
                // Any other type mismatch cannot be ordered.
                throw new ArgumentException("The field values are not of the same type and cannot be compared.");
            }
            // The cast assumes code fields always hold strings.
            if (sortKey1.Key.Field.Type == NavFieldType.Code || sortKey1.Key.Field.Type == NavFieldType.OemCode)
            {
                // We need special sorting for codes in NAV due to strange behaviour by the server.
                return this.CodeComparer.Compare((string)(sortKey1.Value), (string)(sortKey2.Value));
            }
            else
            {
                // Otherwise we just use a simple comparison.
                return sortKey1.Value.CompareTo(sortKey2.Value);
            }
        }

        public int CompareTo(NavSortKey other)
        {
            // Keys built from different sort clauses cannot be ordered.
            if (this.SortKeys.Count != other.SortKeys.Count)
            {
                throw new ArgumentException("The lists of sort fields must be of the same length in order to perform a comparison.");
            }
            var result = 0;

            for (int i = 0; i < SortKeys.Count; i++)
            {
                var sortKey1 = this.SortKeys[i];
                var sortKey2 = other.SortKeys[i];

                // Entries at the same position must refer to the same sort field and direction.
                if (!sortKey1.Key.Equals(sortKey2.Key))
                {
                    throw new ArgumentException("The sort fields must be identical in order to perform a comparison.");
                }

                // Compare sorting keys.
                result = this.CompareKeys(sortKey1, sortKey2);

                /* X={1,1,1} Y={1,2,3}
                 * For instance if we have two sort keys X and Y, the first sort key in both X and Y is the same {1}
                 * then we continue to the second sort key and see that X is lower than Y (1 < 2), we break because 
                 * we now know that X should be located before Y and return -1 */
                if (sortKey1.Key.Descending)
                {
                    // Reverse sort order.
                    result = -result;
                }
                // The first differing field decides; later fields are only tie-breakers.
                if (result != 0)
                {
                    return result;
                }
            }

            // Unless CanBeEqual is set, full ties return -1 so no two keys compare equal, which
            // keeps duplicates in sorted containers that reject equal keys.
            return this.CanBeEqual ? result : -1;
        }

        /// <summary>
        /// Uses the same field-by-field comparison as CompareTo but ignores CanBeEqual, so ties are
        /// equal here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var other = (NavSortKey)obj;
            if (this.SortKeys.Count != other.SortKeys.Count)
            {
                return false;
            }

            for (int i = 0; i < SortKeys.Count; i++)
            {
                var sortKey1 = this.SortKeys[i];
                var sortKey2 = other.SortKeys[i];

                if (!sortKey1.Key.Equals(sortKey2.Key))
                {
                    return false;
                }

                if (CompareKeys(sortKey1, sortKey2) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// XOR makes the hash independent of field order; ignoring direction is acceptable because
        /// Equals also needs equal Keys.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;
            foreach (var sortKey in this.SortKeys)
            {
                // We don't want the hash changed because of different sort directions.
                hashCode ^= sortKey.Key.GetHashCode();

                // We xor with null sometimes, and obviously this doesn't get us an object so dont mess with it.
                if (sortKey.Value != null)
                {
                    // Code values equal under NavCodeComparer but differing as strings may hash
                    // differently.
                    hashCode ^= sortKey.Value.GetHashCode();
                }
            }

            return hashCode;
        }
    }
}
