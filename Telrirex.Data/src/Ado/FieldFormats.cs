namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Indicates how to resolve a field name
	/// when there are several joined tables.
	/// </summary>
	internal enum FieldFormats
	{
		/// <summary>
		/// Field name only “[Field_Name]”. (i.e. is null)
		/// </summary>
        None,
		
        /// <summary>
		///  TableAlias.[Field_Name], otherwise same as “None”
		/// </summary>
        Default,

		/// <summary>
		/// DatabaseName.dbo.TableAlias.[Field_Name]
		/// </summary>
		Qualified
	}
}
