namespace Telrirex.Data
{
	/// <summary>
	/// Names shared by the data contracts of the data engine.
	/// </summary>
	internal static class JetData
	{
		/// <summary>
		/// The XML namespace of the data engine's data contracts.
		/// </summary>
		public const string JetDataNamespace = "http://www.belrotia.com/jet.data";
	}
}
