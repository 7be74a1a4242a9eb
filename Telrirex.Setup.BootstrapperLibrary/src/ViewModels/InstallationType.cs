/*
 * Enumerates which components to install; Unknown, as value zero, is the default.
 */
using System.Reflection;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal enum InstallationType
    {
        Unknown,
        ClientComponents,
        ServerComponents,
        AllComponents,
    }
}
