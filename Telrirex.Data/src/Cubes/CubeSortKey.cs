using System;
using System.Collections.Generic;

namespace Telrirex.Data.Cubes
{
	
	internal class CubeSortKey : IComparable<CubeSortKey>
	{

        private List<KeyValuePair<CubeSortInfo, IComparable>> SortKeys { get; set; }
		
		public CubeSortKey()
		{
			SortKeys = new List<KeyValuePair<CubeSortInfo, IComparable>>();
		}
		
		public void AddValue(CubeSortInfo sortField, IComparable value)
		{
			if (sortField == null)
				throw new ArgumentNullException("sortField");
			if (value == null)
				throw new ArgumentNullException("value");
			var sortKey = new KeyValuePair<CubeSortInfo, IComparable>(sortField, value);
			SortKeys.Add(sortKey);
		}

        public int CompareTo(CubeSortKey other)
        {
            // Keys must be built from the same sort-field list in the same order.
            if (SortKeys.Count != other.SortKeys.Count)
                throw new ArgumentException("The lists of sort fields must be of the same length in order to perform a comparison.");

            for (int i = 0; i < SortKeys.Count; i++)
            {
                var thisSortKey = SortKeys[i];
                var otherSortKey = other.SortKeys[i];
                if (!thisSortKey.Key.Equals(otherSortKey.Key))
                    throw new ArgumentException("The sort fields must be identical in order to perform a comparison.");

                int results = CompareKeys(thisSortKey, otherSortKey);
                if (thisSortKey.Key.Descending)
                    results = -results;
                if (results != 0)
                    return results;
            }

            // Keys equal in every sort field compare equal.
            return 0;
        }

        // Compares the the two sortKeys for their ordinal location to determine equality or custom sorting relationship (>= <).
        // Used when sorting members for a table.
        private int CompareKeys(KeyValuePair<CubeSortInfo, IComparable> sortKey1, KeyValuePair<CubeSortInfo, IComparable> sortKey2)
        {
            // Check for differing types, the only ones that could be differing are strings with empty space, which is smaller,
            // or non-string left side, which means the right side is smaller. Otherwise, it is just bad data in the system.
            if (sortKey1.Value.GetType() != sortKey2.Value.GetType())
            {
                // An empty string sorts before a value of any other type; any other mix of types
                // throws.
                if (sortKey1.Value is string && Convert.ToString(sortKey1.Value) == string.Empty)
                    return -1;
                else if (sortKey2.Value is string && Convert.ToString(sortKey2.Value) == string.Empty)
                    return 1;
                else
                    throw new ArgumentException("The field values are not of the same type and cannot be compared.");
            }

            return sortKey1.Value.CompareTo(sortKey2.Value);
        }
    }
}
