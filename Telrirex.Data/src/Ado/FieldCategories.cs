namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Categories used for building a AdoFilter expression. Specified by callers
	/// that are processing filters in a way that is aware of how to parse the underlying data format.
	/// </summary>
	internal enum FieldCategories
	{
		/// <summary>
		/// The field is a varchar, text, nvarchar or equivalent string field
		/// </summary>
		String,
		/// <summary>
		/// The field is a datetime or structured date field
		/// </summary>
		Date,
		/// <summary>
		/// The field is an integer, bigint or other non-decimal field
		/// </summary>
		Numeric,
		/// <summary>
		/// The Field is a Guid
		/// </summary>
		Guid,
		/// <summary>
		/// The field is a Boolean or bit field
		/// </summary>
		Boolean,
		/// <summary>
		/// The field is a decimal value
		/// </summary> 
		Decimal
	}
}
