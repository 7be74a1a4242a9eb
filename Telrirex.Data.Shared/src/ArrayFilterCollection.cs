/*
 * Holds filters whose values are string arrays as ArrayFilterPair entries and copies them into
 * another collection.
 */
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Data.Shared
{
	[DataContract]
	[KnownType(typeof(ArrayFilterPair))]
	internal class ArrayFilterCollection : FilterCollectionBase<string[]>
	{
		public override void Add(string filterField, string[] filterValue)
		{
            FilterPairs.Add(new ArrayFilterPair(filterField, filterValue));
		}

        public override void CopyTo(FilterCollectionBase<string[]> filterCollection)
	    {
	        filterCollection.Clear();
	        foreach (ArrayFilterPair fp in FilterPairs)
	        {
	            // Cloning gives the target its own array object rather than the one held here.
	            filterCollection.Add(fp.Field, (string[])fp.Value.Clone());
	        }
	    }
	}
}
