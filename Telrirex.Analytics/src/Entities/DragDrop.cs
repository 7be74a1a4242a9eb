/*
 * Row for one drag-and-drop action, with its item, action and result types and a byte Success
 * value, queried through JetAnalyticsEntities.DragDrops.
 */
using System;

namespace Telrirex.Analytics.Entities
{
	public partial class DragDrop
	{
		public System.Guid Id { get; set; }
		public string Item { get; set; }
		public string EventVersion { get; set; }
		public System.DateTime EventDate { get; set; }
		public short SessionId { get; set; }
		public byte Success { get; set; }
		public string ActionType { get; set; }
		public string ResultType { get; set; }
	}
}
