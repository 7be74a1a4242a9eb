namespace Telrirex.Services.Shared.Models.Activation
{
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents CSP license information in the response
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "CspLicenseInfo")]
    public class CspLicenseInfo
    {
        /// <summary>
        /// Beneficiary Details
        /// </summary> 
        [DataMember]
        public Beneficiary Beneficiary { get; set; }

        /// <summary>
        /// Purchaser Details
        /// </summary> 
        [DataMember]
        public Purchaser Purchaser { get; set; }

        /// <summary>
        /// Total License Units
        /// </summary> 
        [DataMember]
        public int TotalCount { get; set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
