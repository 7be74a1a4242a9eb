using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Telrirex.Setup.BootstrapperLibrary.Models
{
    /// <summary>
    /// A selectable part of the product: the bundle package whose Id is the component's name,
    /// and the packages it needs installed first.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class Component
    {
        public string Name { get; }

        public string DisplayName { get; }

        public Package Package { get; }

        public List<Package> Prerequisites { get; }

        public PackageState State => Package.State;

        public RequestState RequestedState
        {
            get { return Package.RequestedState; }
            set { Package.RequestedState = value; }
        }

        /// <summary>
        /// An older version of the package is installed and this bundle replaces it.
        /// </summary>
        public bool IsUpgrade => Package.RelatedOperation == RelatedOperation.MajorUpgrade || Package.RelatedOperation == RelatedOperation.MinorUpdate;

        /// <summary>
        /// The package was not on the machine and was requested, so this run installed it.
        /// </summary>
        public bool WasInstalled => State != PackageState.Present && RequestedState == RequestState.Present;

        public Component(string name, string displayName, IEnumerable<Package> packages, IEnumerable<Package> prerequisites)
        {
            Name = name;
            DisplayName = displayName;
            Package = packages.First(p => p.Id == name);
            Prerequisites = prerequisites?.Where(p => p != null).ToList() ?? new List<Package>();
        }
    }
}
