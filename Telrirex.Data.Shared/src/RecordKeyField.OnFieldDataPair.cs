using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Shared
{
	/// <summary>
	/// Provides a pair object that represents a record key field ID and a value for that field.
	/// </summary>
	[DataContract]
	internal class RecordKeyField : FieldDataPair<string, object>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RecordKeyField"/> class by using the specified record key field ID, field value, and field data.
		/// </summary>
		/// <param name="fieldId">The ID of the record key field as a string.</param>
		/// <param name="fieldValue">The value of the record key field w/ in current locale as a string.</param>
		/// <param name="fieldData">An object that provides a locale-independent of the field value data.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown if the <paramref name="fieldId"/> argument is <c>null</c>.
		/// </exception>
		public RecordKeyField(string fieldId, string fieldValue, object fieldData)
			: base(fieldId, fieldValue, fieldData)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="RecordKeyField"/> class by using the specified record key field ID and value.
		/// </summary>
		/// <param name="fieldId">The ID of the record key field as a string.</param>
		/// <param name="fieldValue">The value of the record key field w/ in current locale as a string.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown if the <paramref name="fieldId"/> argument is <c>null</c>.
		/// </exception>
		public RecordKeyField(string fieldId, string fieldValue)
			: this(fieldId, fieldValue, null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="RecordKeyField"/> class by using the specified record key field.
		/// </summary>
		/// <param name="fieldId">The ID of the record key field as a string.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown if the <paramref name="fieldId"/> argument is <c>null</c>.
		/// </exception>
		public RecordKeyField(string fieldId)
			: this(fieldId, null, null)
		{
		}

		#endregion
	}
}
