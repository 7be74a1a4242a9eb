/*
 * Abstract ordered store of field and value filter pairs; subclasses decide through Add how pairs
 * are created. Removal, copying, lookup, equality and enumeration all work on the shared pair
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Data.Shared
{
	[DataContract]
	public abstract class FilterCollectionBase<T> : System.Collections.Generic.IEnumerable<FilterPair<T>>, IExtensibleDataObject
	{
		[DataMember]
		private List<FilterPair<T>> myFilterPairs;

		public abstract void Add(string filterField, T filterValue);

		public int Count
		{
			get { return FilterPairs.Count; }
		}
		public FilterPair<T> this[int index]
		{
			get
			{
				return FilterPairs[index];
			}
		}
		/// <summary>
		/// Returns the value of the first pair whose field matches exactly, or default(T) when none
		/// matches.
		/// </summary>
		public T this[string field]
		{
			get
			{
				foreach (FilterPair<T> filterPair in myFilterPairs)
				{
					if (filterPair.Field == field)
					{
						return filterPair.Value;
					}
				}
				return default(T);
			}
		}
		protected List<FilterPair<T>> FilterPairs
		{
			get { return myFilterPairs; }
			set { myFilterPairs = value; }
		}

		public ExtensionDataObject ExtensionData { get; set; }

		protected FilterCollectionBase()
		{
			myFilterPairs = new List<FilterPair<T>>();
		}

		public virtual void Remove(FilterPair<T> filterPair)
		{
			FilterPairs.Remove(filterPair);
		}
		public virtual void RemoveAt(int index)
		{
			FilterPairs.RemoveAt(index);
		}
		/// <summary>
		/// Clears the target and then re-adds each pair through the target's own Add, so the
		/// target's rules for adding apply.
		/// </summary>
		public virtual void CopyTo(FilterCollectionBase<T> filterCollection)
		{
			filterCollection.Clear();
			foreach (FilterPair<T> filterPair in FilterPairs)
			{
				filterCollection.Add(filterPair.Field, filterPair.Value);
			}
		}
		public void Clear()
		{
			FilterPairs.Clear();
		}

		/// <summary>
		/// Requires the same concrete type and count, and every pair of the other must be contained
		/// here according to FilterPair's Equals; order is ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			FilterCollectionBase<T> filter = (FilterCollectionBase<T>)obj;
			return Count == filter.Count && filter.All(delegate(FilterPair<T> row)
			{
				return FilterPairs.Contains(row);
			});
		}
		/// <summary>
		/// XOR of the pair hashes, so order does not affect the result.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			foreach (FilterPair<T> filterPair in FilterPairs)
			{
				hashCode ^= filterPair.GetHashCode();
			}
			return hashCode;
		}

		public System.Collections.Generic.IEnumerator<FilterPair<T>> GetEnumerator()
		{
			return FilterPairs.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
