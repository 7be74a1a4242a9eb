/*
 * Serializable service-wide permission settings with one flag, set through the constructor.
 * ExtensionData keeps members this type does not know when data is read and written back.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "ServicePermissionsSettings")]
    public class ServicePermissionsSettings : IExtensibleDataObject
    {
        [DataMember]
        public bool OnlyAdminsCanChangeFolders { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        public ServicePermissionsSettings(bool onlyAdminsCanChangeFolders)
        {
            OnlyAdminsCanChangeFolders = onlyAdminsCanChangeFolders;
        }
    }
}
