using Telrirex.Services.Shared;
using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Internal Analytics event model for interactive report refresh/DataSource refreshes
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class RefreshEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Gets or sets the RefreshType representation for the type of the refresh
        /// </summary>
        [DataMember]
        public byte Type { get; set; }

        /// <summary>
        /// Gets or sets the duration that the refresh took to complete
        /// </summary>
        [DataMember]
        public int RefreshDuration { get; set; }

        /// <summary>
        /// Gets the numeric representation of the client sku that the run was initiated from.
        /// </summary>
        [DataMember]
        public byte ClientSku { get; set; }

        /// <summary>
        /// Gets or sets the Guid for the user session
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates a Refresh or DataSource Refresh (interactive or IREFTREE)
        /// </summary>
        /// <param name="refreshType">Type of refresh that just occured, RPT or FTREE</param>
        /// <param name="refreshDuration">Duration that the refresh took in whole milliseconds.</param>
        /// <param name="clientSku">The name of client sku as referenced in ClientSkuExtensions.</param>
        public RefreshEvent(RefreshType refreshType, int refreshDuration, string clientSku) : base(EventType.Refresh)
        {
            // Convert.ToByte throws if the enum's numeric value is above 255.
            Type = Convert.ToByte(refreshType);
            // RefreshDuration is in whole milliseconds.
            RefreshDuration = refreshDuration;
            // Unrecognized SKU names are sent as the Unknown value.
            ClientSku = EncodeClientSku(clientSku);
        }
    }
}
