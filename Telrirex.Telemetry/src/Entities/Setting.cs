/*
 * Holds one setting row for the context's Settings set as a category, name and value triple, tied
 * to a user through UserId rather than to a session.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class Setting
    {
        public System.Guid Id { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid UserId { get; set; }
        public string EventVersion { get; set; }
    }
}
