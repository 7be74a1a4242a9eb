/*
 * Holds one function row for the context's Functions set, tied to a run through RunId rather than
 * to a session, with the function, total and maximum result counts as ints.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Function
    {
        public System.Guid Id { get; set; }
        public byte Type { get; set; }
        public string What { get; set; }
        public byte DataSourceType { get; set; }
        public string PrimaryTable { get; set; }
        public int FunctionCount { get; set; }
        public int TotalResultCount { get; set; }
        public int MaxResultCount { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid RunId { get; set; }
        public string EventVersion { get; set; }
    }
}
