/*
 * Row for one run in a session, with its Type code, its RunDuration and byte values for Cancelled
 * and Scheduled. Function rows carry a RunId of the same Guid type.
 */
using System;

namespace Telrirex.Analytics.Entities
{
    public partial class Run
    {
        public System.Guid Id { get; set; }
        public byte Type { get; set; }
        public int RunDuration { get; set; }
        public byte Cancelled { get; set; }
        public byte Scheduled { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
	    public string EventVersion { get; set; }
    }
}
