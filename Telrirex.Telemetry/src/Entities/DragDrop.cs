namespace Telrirex.Telemetry.Entities
{
    using System;
    
    /// <summary>
    /// SessionId is the Guid of the session, as on the other tables.
    /// </summary>
    public class DragDrop
    {
        public System.Guid Id { get; set; }
        public string Item { get; set; }
        public string EventVersion { get; set; }
        public System.DateTime EventDate { get; set; }
        public System.Guid SessionId { get; set; }
        public byte Success { get; set; }
        public string ActionType { get; set; }
        public string ResultType { get; set; }
    }
}
