/*
 * Row for a machine's system details tied to a user: OS, Jet and Excel versions, region, bitness
 * and MachineId.
 */
using System; 
 
namespace Telrirex.Analytics.Entities 
{ 
    public partial class SystemInfo 
    { 
        public System.Guid Id { get; set; } 
        public string OSVersion { get; set; } 
        public string JetVersion { get; set; } 
        public string Region { get; set; } 
        /// <summary>
        /// Same byte type as SystemInfoEvent.Bitness.
        /// </summary>
        public byte Bitness { get; set; } 
        public System.DateTime EventDate { get; set; } 
        public System.Guid UserId { get; set; } 
        public string MachineId { get; set; } 
	    public string EventVersion { get; set; }
	    public string ExcelVersion { get; set; }
    } 
}
