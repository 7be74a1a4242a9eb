/*
 * Common base for every telemetry event. Each instance carries an identity and an event type, and
 * serialization also emits the fixed version and product strings. The KnownType list lets the
 * data-contract serializer handle the derived types wherever the base type is declared. Equality
 * and hashing rest only on Id and EventType, and EncodeClientSku turns a SKU name into a byte code
 * for derived events.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Telemetry.Models
{
    [DataContract]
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
    [Obfuscation(Exclude = true)]
    public abstract class EventModelBase
    {
        private const string product = "Telrirex Reports";
        private const string Version = "2.0";

        [DataMember]
        public Guid Id { get; }

        [DataMember]
        public EventType EventType { get; }

        [DataMember]
        public string EventVersion => Version;    // Force the version to be semantic

        [DataMember]
        public string Product => product;    // Force the product to be consistent

        [DataMember]
        public static string UserID { get; set; }

        /// <summary>
        /// Assigns a fresh random Guid, so every event built through this constructor is distinct.
        /// </summary>
        public EventModelBase(EventType type)
        {
            Id = Guid.NewGuid();
            EventType = type;
        }

        /// <summary>
        /// Lets a caller reuse an existing identifier. RunEvent does this with the run id, so the
        /// event's Id matches the id used elsewhere for that run.
        /// </summary>
        public EventModelBase(Guid id, EventType type)
        {
            Id = id;
            EventType = type;
        }

        protected byte EncodeClientSku(string clientSku)
        {
            // The match against the three names is exact and case-sensitive. For example,
            // "essentials" in lower case falls to Unknown.
            switch (clientSku)
            {
                case "Essentials":
                    return Convert.ToByte(ClientSKU.JetEssentials);
                case "Admin Console":
                    return Convert.ToByte(ClientSKU.JetAdministrationConsole);
                case "Mobile Client":
                    return Convert.ToByte(ClientSKU.JetMobileService);
                default:
                    return Convert.ToByte(ClientSKU.Unknown);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            EventModelBase model = obj as EventModelBase;

            if (model == null)
            {
                return false;
            }

            // Two events with the same Id but different types are not equal.
            return Id == model.Id && EventType == model.EventType;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() + EventType.GetHashCode();
        }
    }
}
