/*
 * Holds one row for the context's SettingStagings set, with exactly the same fields and types as
 * Setting, including a Guid Id and a UserId.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class SettingStaging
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
