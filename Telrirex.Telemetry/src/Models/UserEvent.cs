using System;
using System.Runtime.Serialization;
using Telrirex.Services.Shared;

namespace Telrirex.Telemetry.Models
{
    /// <summary>
    /// A User event is sent to Kusto for the following:
    /// - When a New user is created
    /// - When a user is deleted
    /// - When the status of the License for the user changed.
    ///   This covers switches between Community and Paid as well as changes to the End Date and the status of the license
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class UserEvent : EventModelBase
    {
        /// <summary>
        /// Type of the license - Community or paid
        /// </summary>
        [DataMember]
        public byte LicenseType { get; set; }

        /// <summary>
        /// 0 - Activated,1- Inactive and 2- Expired 
        /// </summary>
        [DataMember]
        public byte Status { get; set; }
        /// <summary>
        /// Account Id associated with the event (where applicable)
        /// </summary>
        [DataMember]
        public string AccountId { get; set; }
        
        /// <summary>
        /// The caller supplies the event id, unlike the other events, which use the base
        /// constructor without one.
        /// </summary>
        public UserEvent(Guid id, byte licenseType, byte userStatus, string accountId)
            : base(id, EventType.User)
        {
            // License type and status are raw bytes; nothing here checks that they fall in the
            // documented ranges.
            LicenseType = licenseType;
            Status = userStatus;
            AccountId = accountId;
        }
    }

    /// <summary>
    /// Client SKU that is making the connection
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ClientSKU
    {
        /// <summary>
        /// Admin console client sku
        /// </summary>
        JetAdministrationConsole,
        /// <summary>
        /// Jet Essentials client sku
        /// </summary>
        JetEssentials = 2,
        /// <summary>
        /// Jet Mobile Service client sku
        /// </summary>
        JetMobileService,
        /// <summary>
        /// Not Sure on the client sku
        /// </summary>
        Unknown
    }
}
