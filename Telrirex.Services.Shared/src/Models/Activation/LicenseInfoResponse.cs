/*
 * Data-contract wrapper that carries one string payload back to the caller. ExtensionData keeps
 * members the contract does not know, so they survive a round trip.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models.Activation
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "LicenseInfoResponse", Namespace = CommonConstants.DataContractNamespace)]
    public class LicenseInfoResponse : IExtensibleDataObject
    {
        [DataMember]
        public string Data { get; private set; }

        public ExtensionDataObject ExtensionData { get; set; }

        public LicenseInfoResponse(string data)
        {
            Data = data;
        }
    }
}
