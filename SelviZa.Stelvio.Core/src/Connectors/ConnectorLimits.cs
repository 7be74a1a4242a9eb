/*
 * Optional size limits for a connector's names, rows and indexes, where null means the limit is
 * not set.
 */
namespace SelviZa.Stelvio.Core.Connectors
{
	public sealed class ConnectorLimits
	{
		public int? MaxTableNameLength { get; set; }
		public int? MaxColumnNameLength { get; set; }
		public int? MaxCharacterSize { get; set; }
		public int? MaxRowSize { get; set; }
		public int? MaxIndexFieldLength { get; set; }
		public int? MaxIndexLength { get; set; }
	}
}
