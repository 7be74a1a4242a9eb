using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;


namespace GartaDex
{
    /// <summary>
    /// Extension methods related to the process class.
    /// </summary>
    internal static class ProcessExtensions
    {
        /// <summary>
        /// Gets a value indicating whether or not the given process is 64-bit.
        /// </summary>
        public static bool Is64Bit(this Process process)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            if (!Environment.Is64BitOperatingSystem)
                return false;

            // Under WOW64 a process is 32-bit running on a 64-bit OS; any other process on a
            // 64-bit OS is 64-bit.
            if(!WinApi.IsWow64Process(process.Handle, out bool isWow64))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            
            return !isWow64;
        }
    }
}
