namespace Telrirex.Services.Shared.Models.Activation
{
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents product information in the notification payload
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "Product")]
    public class Product : IExtensibleDataObject
    {
        /// <summary>
        /// Product ID
        /// </summary> 
        [DataMember]
        public string ProductID { get; set; }
        
        /// <summary>
        ///  SKU ID
        /// </summary> 
        [DataMember]
        public string SkuID { get; set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
