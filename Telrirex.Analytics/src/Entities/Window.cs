/*
 * Row for one window in a session. Its Type, OpenDuration and Cancelled match the fields of
 * WindowEvent, but Cancelled is a byte here instead of a bool.
 */
using System;

namespace Telrirex.Analytics.Entities
{
    public partial class Window
    {
        public System.Guid Id { get; set; }
        public string Type { get; set; }
        public int OpenDuration { get; set; }
        public byte Cancelled { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; } 
	    public string EventVersion { get; set; }
	}
}
