namespace Telrirex.Data
{
	/// <summary>
	/// Indicates the state of the DataSource.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	internal enum DataSourceState
	{
		/// <summary>
		/// The data source is open.
		/// </summary>
		Open,
		/// <summary>
		/// The data source is closed
		/// </summary>
		Closed
	}
}
