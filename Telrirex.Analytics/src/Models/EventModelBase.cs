using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Abstract base class for all Analytics events, supplies every <see cref="EventModelBase"/> with identifiers: Guid and EventType.
    /// </summary>
    [KnownType(typeof(AggregatedFunctionEvent))]
    [KnownType(typeof(BrowserInfoEvent))]
    [KnownType(typeof(ClickEvent))]
    [KnownType(typeof(CompatibilityReportEvent))]
    [KnownType(typeof(DataSourceEvent))]
    [KnownType(typeof(DataVisualEvent))]
    [KnownType(typeof(ErrorEvent))]
    [KnownType(typeof(RefreshEvent))]
    [KnownType(typeof(RunEvent))]
    [KnownType(typeof(SettingEvent))]
    [KnownType(typeof(SystemInfoEvent))]
    [KnownType(typeof(WindowEvent))]
    [KnownType(typeof(UserEvent))]
    [KnownType(typeof(SessionEvent))]
    [KnownType(typeof(DetailEvent))]
    [DataContract]
    [Obfuscation(Exclude = true)]
    public abstract class EventModelBase
    {
        /// <summary>
        /// User agent version of the Analytics args
        /// </summary>
        const string Version = "1.0";

        /// <summary>
        /// Gets the Guid associated with this Analytics event
        /// </summary>
        [DataMember]
        public Guid Id { get; }

        /// <summary>
        /// Gets the EventType of the Analytics event
        /// </summary>
        [DataMember]
        public EventType EventType { get; }

        /// <summary>
        /// Gets the version associated with this Analytics event.
        /// The version is a component of the User Agent appended with Analytics and specifies the version.
        /// </summary>
        [DataMember]
        public string EventVersion => Version;

        /// <summary>
        /// Constructor for creating an <see cref="EventModelBase"/> at runtime.  A Guid is automatically generated in this constructor
        /// </summary>
        /// <param name="type"><see cref="EventType"/> for the runtime created event</param>
        public EventModelBase(EventType type)
        {
            // Each runtime-created event gets a fresh Guid, so two otherwise identical events
            // never compare equal.
            Id = Guid.NewGuid();
            EventType = type;
        }

        /// <summary>
        /// Constructor for creating an <see cref="EventModelBase"/> from an existing Guid and event type.
        /// </summary>
        /// <param name="id">Guid for the event being created from an existing instance</param>
        /// <param name="type"><see cref="EventType"/> for the event</param>
        public EventModelBase(Guid id, EventType type)
        {
            // Reuses a caller-supplied id so related records, such as a run and its aggregated
            // functions and errors, share one identifier.
            Id = id;
            EventType = type;
        }

        /// <summary>
        /// Maps display names to SKU enum bytes; matching is exact and case-sensitive.
        /// </summary>
        protected byte EncodeClientSku(string clientSku)
        {
            switch (clientSku)
            {
                case "Admin Console":
                    return Convert.ToByte(ClientSKU.JetAdministrationConsole);
                case "Dashboard Builder":
                    return Convert.ToByte(ClientSKU.JetDashboardBuilder);
                case "Essentials":
                    return Convert.ToByte(ClientSKU.JetEssentials);
                case "Mobile Client":
                    return Convert.ToByte(ClientSKU.JetMobileService);
                // Any unmatched name, including null, falls back to Unknown rather than throwing.
                default:
                    return Convert.ToByte(ClientSKU.Unknown);
            }
        }

        /// <summary>
        /// Equality comparison for a given EventModel.  Analytics EventModels are considered equal
        /// if both the EventModel Guid and the EventType are the same.
        /// </summary>
        /// <param name="obj">The object that EventModelBase instance is being compared to</param>
        /// <returns>Boolean indicating whether or not two objects are equivalent by Guid and EventType</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            var eventObject = obj as EventModelBase;

            if (eventObject == null) { return false; }

            // Equality uses identity only; payload fields are ignored, so a changed copy with the
            // same id and type still compares equal.
            if (Id != eventObject.Id) { return false; }

            if (EventType != eventObject.EventType) { return false; }

            return true;
        }

        /// <summary>
        /// The hashcode is calculated based off the Guid and EventType hashcodes.
        /// </summary>
        public override int GetHashCode()
        {
            // Summing the two hash codes matches Equals, because equal objects share both Id and
            // EventType.
            return Id.GetHashCode() + EventType.GetHashCode();
        }
    }
}
