/*
 * Holds one data source row for the context's DataSources set: a byte Type and an int count, tied
 * to a session.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class DataSource
    {
        public System.Guid Id { get; set; }
        public byte Type { get; set; }
        public int DataSourceCount { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
        public string EventVersion { get; set; }
    }
}
