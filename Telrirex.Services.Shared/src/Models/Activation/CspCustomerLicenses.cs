namespace Telrirex.Services.Shared.Models.Activation
{
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents CSP license information in the response
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "CspCustomerLicenses")]
    public class CspCustomerLicenses
    {
        /// <summary>
        ///  array of licenseinfo/
        /// </summary> 
        [DataMember]
        public CspLicenseInfo[] Items { get; set; }

        /// <summary>
        /// Used by data contract serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
