using System;
using System.Runtime.InteropServices;
using System.Security;


namespace GartaDex
{
    /// <summary>
    /// Class that provides extension methods for SecureString class
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Converts a SecureString to unsecured/plain text string
        /// </summary>
        /// <param name="secureString">A string to be unsecured.</param>
        /// <returns>An unsecured string</returns>
        public static string ConvertToUnsecureString(this SecureString secureString)
        {
            if (secureString == null)
                throw new ArgumentNullException(@"secureString");

            var unmanagedString = IntPtr.Zero;
            try
            {
                // Allocated in unmanaged memory and zeroed before freeing, but the returned
                // managed string stays in memory until collected.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // Also runs if the allocation failed; in that case the pointer is still zero.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Converts the give string to SecureString.
        /// </summary>
        /// <param name="unsecureString">A string to be secured</param>
        /// <returns>A secured string as SecureString</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static SecureString ConvertToSecureString(this string unsecureString)
        {
            if (unsecureString == null)
                throw new ArgumentNullException(@"unsecureString");

            var securedString = new SecureString();
            foreach (var c in unsecureString)
            {
                securedString.AppendChar(c);
            }
            // Read-only so callers cannot append to or clear the returned value.
            securedString.MakeReadOnly();
            return securedString;
        }
    }
}
