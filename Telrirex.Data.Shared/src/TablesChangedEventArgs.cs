/*
 * Event data that names the affected table id, null for a clear, together with the change action.
 */
using GartaDex;

namespace Telrirex.Data.Shared
{
	internal class TablesChangedEventArgs : CollectionChangedEventArgs
	{
		public string TableId { get; private set; }

		public TablesChangedEventArgs(string tableId, CollectionChangedActions action)
			: base(action)
		{
			TableId = tableId;
		}
	}
}
