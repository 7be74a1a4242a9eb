namespace Telrirex.Data
{
	/// <summary>
	/// Indicates the type of progress being reported
	/// on the current query. The back-end uses this information
	/// to determined how to effectively communicate the progress
	/// to the user.
	/// </summary>
	internal enum QueryProgressType
	{
		/// <summary>
		/// The SQL being sent to SQL server is being reported.
		/// </summary>
		SqlQuery,
        
		/// <summary>
		/// The decimal index of the current record being
		/// matched against the filters is being reported.
		/// </summary>
		CurrentKey,
        
		/// <summary>
		/// The count of the records that match the filters
		/// is being reported.
		/// </summary>
		RecordsMatched,
		
		/// <summary>
		/// The count of the total records encountered in the
		/// filter scan is being reported.
		/// </summary>
		RecordsScanned
	}
}
