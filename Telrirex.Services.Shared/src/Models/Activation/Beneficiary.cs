namespace Telrirex.Services.Shared.Models.Activation
{
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an entitled user data coming from the Marketplace REST API
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "Beneficiary")]
    public class Beneficiary : IExtensibleDataObject
    {
        /// <summary>
        /// Beneficiary Identity Information
        /// </summary> 
        [DataMember]
        public string IdentityType { get; set; }

        /// <summary>
        /// Beneficiary Identity ID
        /// </summary> 
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
