namespace Telrirex.Services.Shared.Models.Activation
{
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents the notification data sent by Microsoft Marketplace Commerce Operations
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "Notify")]
    public class Notify : IExtensibleDataObject
    {
        /// <summary>
        /// Notification Target url
        /// </summary> 
        [DataMember]
        public string NotificationTargetUrl { get; set; }

        /// <summary>
        /// Source Authorization Value used to validate the request originated from Microsoft
        /// </summary> 
        [DataMember]
        public string SourceAuthorizationValue { get; set; }

        /// <summary>
        /// Notification Payload
        /// </summary> 
        [DataMember]
        public NotificationPayload NotificationPayload { get; set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
