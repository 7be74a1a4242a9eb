namespace Telrirex.Telemetry.Entities
{
    using System;
    
    /// <summary>
    /// SessionId is a short here, unlike the Guid session ids on other tables, so it cannot hold a
    /// session Guid.
    /// </summary>
    public class DragDrop
    {
        public System.Guid Id { get; set; }
        public string Item { get; set; }
        public string EventVersion { get; set; }
        public System.DateTime EventDate { get; set; }
        public short SessionId { get; set; }
        public byte Success { get; set; }
        public string ActionType { get; set; }
        public string ResultType { get; set; }
    }
}
