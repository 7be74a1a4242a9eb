/*
 * Enumerates the states an installation can be in; Pending, the first member, is the default value
 * zero.
 */
using System.Reflection;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal enum InstallationState
    {
        Pending,
        InProgress,
        Complete,
        Failed,
        Canceled,
        UpToDate,
        OneClickUnsupported,
        ExcelNotInstalled,
    }
}
