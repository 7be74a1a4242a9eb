using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Telrirex.Setup.BootstrapperLibrary.Models
{
    /// <summary>
    /// One package of the bundle, with the state the engine detected and the state requested for
    /// it when planning.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class Package
    {
        public string Id { get; }

        public PackageState State { get; set; }

        public RequestState RequestedState { get; set; }

        public RelatedOperation RelatedOperation { get; set; }

        public Package(string id)
        {
            Id = id;
        }
    }
}
