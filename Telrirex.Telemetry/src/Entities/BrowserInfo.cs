/*
 * Holds one browser row for the context's BrowserInformation set, tied to a session by SessionId;
 * unlike Session or Setting, UserId here is nullable, so a row may have no user.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class BrowserInfo
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Region { get; set; }
        public byte IsUserAdmin { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
        public string EventVersion { get; set; }
        public Nullable<System.Guid> UserId { get; set; }
    }
}
