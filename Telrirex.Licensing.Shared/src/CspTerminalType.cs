using System.Reflection;

namespace Telrirex.Licensing.Shared
{
    /// <summary>
    /// Keys of the CSP entries in an activation token's licensed features. All is the entry that
    /// covers every terminal, and carries the CSP expiry and unlicensed reason.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal enum CspTerminalType
    {
        All
    }
}
