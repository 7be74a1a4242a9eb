using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for tracking usage of compatiblity report
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class CompatibilityReportEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Gets or sets the client's version of the Excel Steaming Service
        /// </summary>
        [DataMember]
        public string ServiceVersion { get; set; }

        /// <summary>
        /// Gets or sets the client's current version of Excel.
        /// </summary>
        [DataMember]
        public string ClientVersion { get; set; }

        /// <summary>
        /// Gets enum for Sku representation for the Jet component generating this event.
        /// </summary>
        [DataMember]
        public byte ClientSku { get; set; }

        /// <summary>
        /// Gets or sets the Guid for the user session
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates compatibility tool was used
        /// </summary>
        /// <param name="serviceVersion">Excel Steaming Service version number</param>
        /// <param name="clientVersion">Version of client excel</param>
        /// <param name="clientSku">Name of client sku as referenced in ClientSkuExtensions.</param> 
        public CompatibilityReportEvent(string serviceVersion, string clientVersion, string clientSku) : base(EventType.CompatibilityReport)
        {
            // Version strings are passed through unparsed, so their format is whatever the caller
            // supplies.
            ServiceVersion = serviceVersion;
            ClientVersion = clientVersion;
            // The SKU name is matched exactly and case-sensitively; any unlisted name, including
            // null, is sent as the Unknown value.
            ClientSku = EncodeClientSku(clientSku);
        }
    }
}
