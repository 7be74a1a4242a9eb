using System;
using System.Runtime.Serialization;

namespace Telrirex.Data.Shared
{
	/// <summary>
	/// Provides a pair object that represents a sort field data and type.
	/// </summary>
	[DataContract]
	internal class SortField : IExtensibleDataObject
	{
		#region Properties

		/// <summary>
		/// Gets the name of the sort field.
		/// </summary>
		[DataMember]
		public string Name { get; set; }
        /// <summary>
        /// Used to specify a sum filter.
        /// </summary>
        [DataMember]
        public string SumFilter { get; set; }
		/// <summary>
		/// Gets the type of the sort field.
		/// </summary>
		[DataMember]
		public SortTypes SortType { get; private set; }
		/// <summary>
		/// Gets or sets the data structure that enables the data contract to add additional data to a data contract during serialization and deserialization.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SortField"/> class by using the specified name and sort field type.
		/// </summary>
		/// <param name="name">The name of the sort field.</param>
		/// <param name="sortType">The type of the sort field.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="name"/> argument is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentException">Thrown when the <paramref name="name"/> argument is empty.</exception>
		public SortField(string name, SortTypes sortType)
		{
			// The null check comes first so a null name yields ArgumentNullException rather than
			// ArgumentException.
			if (name == null)
				throw new ArgumentNullException("name");
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("The sort field name cannot be empty.", "name");

			this.Name = name;
			this.SortType = sortType;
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
			if (obj == null || this.GetType() != obj.GetType())
                return false;
			
			SortField sortField = (SortField)obj;

			// Name comparison is ordinal and case-sensitive, and SumFilter is not part of
			// equality, so two fields differing only in SumFilter compare equal.
			return this.Name.Equals(sortField.Name) && this.SortType.Equals(sortField.SortType);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>Returns a hash code for the current object.</returns>
		public override int GetHashCode()
		{
			int hashCode = 0;
			// XOR keeps the hash order-independent; GetHashCode matches Equals by using only Name
			// and SortType.
			hashCode ^= this.Name.GetHashCode();
			hashCode ^= this.SortType.GetHashCode();
   
			return hashCode;
		}

		#endregion
	}
}
