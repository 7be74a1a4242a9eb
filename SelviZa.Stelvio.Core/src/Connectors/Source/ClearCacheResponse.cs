namespace SelviZa.Stelvio.Core.Connectors.Source
{
	/// <summary>
	/// The cache stores here return this with Message left null.
	/// </summary>
	public class ClearCacheResponse
	{
		/// <summary>
		/// A message explaining the reason for success / failure.
		/// </summary>
		public string Message { get; set; }
	}
}
