namespace Telrirex.Data
{
	/// <summary>
	/// Constants shared by the data sources.
	/// </summary>
	internal static class GlobalConstants
	{
		/// <summary>
		/// Key of the credentials sent in the remote data service context. The product's value is
		/// not part of this source.
		/// </summary>
		public const ulong CipherKey = 0UL;
	}
}
