using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;

namespace Telrirex.Data.Shared
{
	/// <summary>
	/// Provides an enumerator object that contains sort fields. Sort fields can then be used to sort records based a specified sort type and given field data.
	/// Provides methods and properties to access and manipulate the collection.
	/// </summary>
	[DataContract]
	internal class SortFieldCollection : IEnumerable<SortField>, IExtensibleDataObject
	{
		#region Fields

		/// <summary>
		/// The dictionary itself is the serialized member, so the key for each entry must stay
		/// equal to the field's Name after deserialization.
		/// </summary>
		[DataMember]
		private Dictionary<string, SortField> mySortFields;
			
		#endregion

		#region Properties

		/// <summary>
		/// Gets the number of sort fields contained in the collection.
		/// </summary>
		public int Count { get { return SortFields.Count; } }
		/// <summary>
		/// Returns the sort field with a specified name.
		/// </summary>
		/// <param name="name">The name of the sort field to retrieve as a string.</param>
		/// <returns>Returns a sort field from the collection.</returns>
		public SortField this[string name]
		{
			// A missing name throws instead of returning null; use Contains first when absence is
			// expected.
			get
			{
				SortField queryField;
				if (!this.SortFields.TryGetValue(name, out queryField))
					throw new ArgumentOutOfRangeException("name");
				return queryField;
			}
		}
		private Dictionary<string, SortField> SortFields => mySortFields;
		/// <summary>
		/// Gets or sets the data structure that enables the data contract to add additional data to a data contract during serialization and deserialization.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SortFieldCollection"/> class.
		/// </summary>
		public SortFieldCollection()
		{
			this.mySortFields = new Dictionary<string, SortField>();
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// Inserts a sort field into the end of sort field collection.
		/// </summary>
		/// <param name="name">The name of the sort field to append to the collection as a string.</param>
		/// <param name="sortType">The type of the sort field to append to the collection.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown if the <paramref name="name"/> argument is <c>null</c>.
		/// </exception>
		/// <remarks>Only appends the sort field if the name does not already exist in the collection.</remarks>
		public void Add(string name, SortTypes sortType)
		{
			Add(name, null, sortType);
		}

        /// <summary>
        /// Inserts a sort field into the end of sort field collection.
        /// </summary>
        /// <param name="name">The name of the sort field to append to the collection as a string.</param>
        /// <param name="sumFilter">A number for the number of groups to sort on, or a field name to specify a particular field to sort on.</param>
        /// <param name="sortType">The type of the sort field to append to the collection.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if the <paramref name="name"/> argument is <c>null</c>.
        /// </exception>
        /// <remarks>Only appends the sort field if the name does not already exist in the collection.</remarks>
        public void Add(string name, string sumFilter, SortTypes sortType)
        {
            var sortField = new SortField(name, sortType)
            {
                SumFilter = sumFilter
            };
            Add(sortField);
        }

        /// <summary>
		/// Inserts a sort field into the end of sort field collection.
		/// </summary>
		/// <param name="sortField">The sort field to append to the collection as a sort field.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown if the <paramref name="sortField"/> argument is <c>null</c>.
		/// </exception>
		/// <remarks>Only appends the sort field if the name does not already exist in the collection.</remarks>
		public void Add(SortField sortField)
		{
			if (sortField == null)
				throw new ArgumentNullException("sortField");
			
			// A duplicate name is silently ignored, so the first field added for a name wins and
			// later sort types or sum filters are dropped.
			if (!this.SortFields.ContainsKey(sortField.Name))
				this.SortFields.Add(sortField.Name, sortField);
		}
		/// <summary>
		/// Removes all sort fields from the collection.
		/// </summary>
		public void Clear()
		{
			this.SortFields.Clear();
		}
		/// <summary>
		/// Determines if the query collection contains the specified sort field.
		/// </summary>
		/// <param name="field">The sort field name to search for as a string.</param>
		/// <returns>Returns a value indicating whether the sort field exists within the collection.</returns>
		public bool Contains(string field)
		{
			return this.SortFields.ContainsKey(field);
		}
		/// <summary>
		/// Removes the specified sort field from the collection.
		/// </summary>
		/// <param name="sortField">The sort field name to remove as a string.</param>
		/// <returns>Returns a value indicating whether the sort field was removed from the collection.</returns>
		public bool Remove(string sortField)
		{
			return this.SortFields.Remove(sortField);
		}

		#endregion

		#region Overrides of object

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>Returns a value indicating if the specified object is equal to the current object.</returns>
		public override bool Equals(object obj)
		{
			// Equality is by name and sort type only; enumeration order of the dictionary does not
			// matter.
			if (obj == null || this.GetType() != obj.GetType())
                return false;
			
			SortFieldCollection other = (SortFieldCollection)obj;

			// With equal counts and unique keys, finding every other entry here is enough to prove
			// both sets match.
			if (this.Count != other.Count)
				return false;

			// Each sort field must exist with the same name and sort type
			foreach (SortField sortField in other)
			{
				if (!this.SortFields.ContainsKey(sortField.Name))
					return false;
				if (!this.SortFields[sortField.Name].Equals(sortField))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>Returns a hash code for the current object.</returns>
		public override int GetHashCode()
		{
			int hashCode = 0;
			foreach (SortField sortField in this)
				hashCode ^= sortField.GetHashCode();

			return hashCode;
		}

		#endregion

		#region Implementation of IEnumerable<out SortField>

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
		public IEnumerator<SortField> GetEnumerator()
		{
			// Enumeration order is the dictionary's, which is not guaranteed to be insertion order
			// once entries are removed.
			return this.SortFields.Values.GetEnumerator();
		}

		#endregion

		#region Implementation of IEnumerable

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
