/*
 * Defines two direction values, Previous and Next, with underlying values 0 and 1.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Telrirex.ReportWizard.ViewModels
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [Obfuscation(Exclude = false)]
    public enum Direction { Previous, Next }
}
