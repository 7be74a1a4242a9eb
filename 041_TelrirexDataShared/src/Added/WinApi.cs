using System.Runtime.InteropServices;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Windows calls used by this assembly. LogonUser exists on Windows only.
    /// </summary>
    internal static class WinApi
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out SafeTokenHandle phToken);
    }
}
