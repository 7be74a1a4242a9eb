/*
 * Event data for a replaced table: TableId holds the old id and NewTableId the new one.
 */
using System;

using GartaDex;

namespace Telrirex.Data.Shared
{
	internal class TableReplacedEventArgs : TablesChangedEventArgs
	{
		public string NewTableId { get; private set; }

		public TableReplacedEventArgs(string table, string newTable)
			: base(table, CollectionChangedActions.Replace)
		{
			NewTableId = newTable;
		}
	}
}
