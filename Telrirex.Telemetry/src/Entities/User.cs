/*
 * Holds one user row for the context's Users set, keyed by a Guid Id with an AccountId string.
 */
namespace Telrirex.Telemetry.Entities
{
    using System;
    
    public class User
    {
        public System.Guid Id { get; set; }
        public System.DateTime EventDate { get; set; }
        public string EventVersion { get; set; }
        public string AccountId { get; set; }
    }
}
