using System.Linq;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Shared
{
	/// <summary>
	/// Provides an enumerator object that contains record key fields. Record key fields can then be used to pinpoint a record within a table.
	/// Provides methods and properties to access and manipulate the collection.
	/// </summary>
	[DataContract]
	internal class RecordKeyFieldCollection : CollectionBase<RecordKeyField>
	{
		#region Methods

		/// <summary>
		/// Inserts a record key into the end of record key collection.
		/// </summary>
		/// <param name="fieldId">The ID of the record key field to append to the collection as a string.</param>
		/// <param name="fieldValue">The value of the record key field to append to the collection as a string.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown if <paramref name="fieldValue"/> argument is <c>null</c>.
		/// </exception>
		public void Add(string fieldId, string fieldValue)
		{
			// The value goes in as the display string only; the locale-independent data stays
			// null.
			Add(new RecordKeyField(fieldId, fieldValue));
		}
	    /// <summary>
	    /// Inserts a field into the end of field collection.
	    /// </summary>
	    /// <param name="fieldId">The field to append to the collection as a string.</param>
	    /// <exception cref="System.ArgumentNullException">
	    /// Thrown if <paramref name="fieldId"/> argument is <c>null</c>.
	    /// </exception>
	    public void Add(string fieldId)
	    {
	        Add(new RecordKeyField(fieldId,null));
	    }
	    /// <summary>
		/// Inserts a record key into the end of record key collection.
		/// </summary>
		/// <param name="fieldId">The ID of the record key field to append to the collection as a string.</param>
		/// <param name="fieldValue">The value of the record key field to append to the collection as a string.</param>
		/// <param name="fieldData">An object that provides a locale-independent of the field value data.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown if <paramref name="fieldValue"/> argument is <c>null</c>.
		/// </exception>
		public void Add(string fieldId, string fieldValue, object fieldData)
		{
			Add(new RecordKeyField(fieldId, fieldValue, fieldData));
		}
		/// <summary>
		/// Generates a collection of string filters from the record key field collection.
		/// </summary>
		/// <returns>Returns a collection of string filters generated from the record key field collection.</returns>
		public StringFilterCollection ToStringFilters()
		{
			// Each key field becomes an equality-style string filter with all three flags off, in
			// collection order.
			StringFilterCollection filters = new StringFilterCollection();
			// A null key value passes through unchecked here, since the pair is built directly
			// instead of through the validating Add overloads.
			this.Select(field => new StringFilterPair(field.Id, field.Value, false, false, false))
				.ForEach(filters.Add);
			return filters;
		}

		#endregion

		#region Overrides of ReadOnlyCollectionBase

		/// <summary>
		/// Converts the collection elements into a string representation.
		/// </summary>
		/// <returns>Returns a comma-delimited string representing the collection element data.</returns>
		public override string ToString()
		{
			// Joins the elements' own string forms, so the output format follows the element
			// ToString, for example "a=1,b=2" only if each pair prints that way.
			return this.Join(",");
		}

		#endregion
	}
}
