namespace Telrirex.Services.Shared.Models.Activation
{
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents the notification payload information
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "NotificationPayload")]
    public class NotificationPayload : IExtensibleDataObject
    {
        /// <summary> 
        /// Beneficiry determines who is benefitting from the service. 
        /// </summary> 
        [DataMember]
        public Beneficiary Beneficiary { get; set; }

        /// <summary>
        ///  Purchaser is the entity making the payment (e.g. Partner, Organization, User Cost Center).
        /// </summary> 
        [DataMember]
        public Purchaser Purchaser { get; set; }

        /// <summary>
        ///  Product ID information
        /// </summary> 
        [DataMember]
        public Product Product { get; set; }

        /// <summary>
        ///  Event Type (e.g. Renew, Update, Suspend, Cancel)
        /// </summary> 
        [DataMember]
        public string EventType { get; set; }

        /// <summary>
        /// Transaction Type 
        /// </summary>
        [DataMember]
        public string TransactionType { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
