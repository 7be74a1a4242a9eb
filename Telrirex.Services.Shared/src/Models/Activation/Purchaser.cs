namespace Telrirex.Services.Shared.Models.Activation
{
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a Purchaser entity data coming from the Marketplace REST API
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "Purchaser")]
    public class Purchaser : IExtensibleDataObject
    {
        /// <summary>
        /// Purchaser Identity information
        /// </summary> 
        [DataMember]
        public string IdentityType { get; set; }

        /// <summary>
        /// Purchaser Identity Id
        /// </summary> 
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Purchaser Role
        /// </summary> 
        [DataMember]
        public string Role { get; set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
