/*
 * Column-for-column copy of SystemInfo, Guid Id included, exposed separately as
 * JetAnalyticsEntities.SystemInfoStagings.
 */
using System; 
 
namespace Telrirex.Analytics.Entities 
{ 
    public partial class SystemInfoStaging 
    { 
        public System.Guid Id { get; set; } 
        public string OSVersion { get; set; } 
        public string JetVersion { get; set; } 
        public string Region { get; set; } 
        public byte Bitness { get; set; } 
        public System.DateTime EventDate { get; set; } 
        public System.Guid UserId { get; set; } 
        public string MachineId { get; set; } 
	    public string EventVersion { get; set; }
	    /// <summary>
	    /// ExcelVersion also appears on SystemInfoEvent, while that event's Engine has no column
	    /// here.
	    /// </summary>
	    public string ExcelVersion { get; set; }
    } 
}
