using System;
using System.Security.Cryptography;
using System.Text;


namespace GartaDex
{
    /// <summary>
    /// Simple helper class used for ProtectedData API in order to perform encrypt or decrypt operations
    /// </summary>
    public static class ProtectedDataHelper
    {
        /// <summary>
        /// Protects the give string for the local machine
        /// </summary>
        /// <param name="stringToEncrypt">The string to encrypt.</param>
        /// <returns>An encrypted string</returns>
        public static string LocalMachineProtect(string stringToEncrypt)
        {
            // No entropy is passed, so any process on this machine can unprotect the result with
            // LocalMachineUnprotect.
            return Protect(stringToEncrypt, null, DataProtectionScope.LocalMachine);
        }

        /// <summary>
        /// Protects the give string for the current user
        /// </summary>
        /// <param name="stringToEncrypt">The string to encrypt.</param>
        /// <returns>An encrypted string</returns>
        public static string CurrentUserProtect(string stringToEncrypt)
        {
            // Only the same Windows user can unprotect the result, and usually only with that
            // user's profile loaded.
            return Protect(stringToEncrypt, null, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Decrypts the give string using the current local machine
        /// </summary>
        /// <param name="encryptedString">The string to decrypt.</param>
        /// <returns>A decrypted string</returns>
        public static string LocalMachineUnprotect(string encryptedString)
        {
            return Unprotect(encryptedString, null, DataProtectionScope.LocalMachine);
        }

        /// <summary>
        /// Decrypts the give string using the current user
        /// </summary>
        /// <param name="encryptedString">The string to decrypt.</param>
        /// <returns>A decrypted string</returns>
        public static string CurrentUserUnprotect(string encryptedString)
        {
            return Unprotect(encryptedString, null, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Protects the specified text using the specified Data Protection scope and optionalEntropy combination.
        /// </summary>
        /// <param name="stringToEncrypt">The String to encrypt</param>
        /// <param name="optionalEntropy">Optional entropy</param>
        /// <param name="scope">The data protection scope</param>
        /// <returns>The encrypted data</returns>
        public static string Protect(string stringToEncrypt, string optionalEntropy, DataProtectionScope scope)
        {
            // Encoded as UTF-8 and returned as Base64 so the cipher text can be stored as text; a
            // null input throws from GetBytes.
            return Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(stringToEncrypt),
                optionalEntropy != null ? Encoding.UTF8.GetBytes(optionalEntropy) : null,
                scope));
        }

        /// <summary>
        /// Unprotects the specified text using the specified Data Protection scope and optionalEntropy combination.
        /// </summary>
        /// <param name="encryptedString">The String to decrypt</param>
        /// <param name="optionalEntropy">Optional entropy</param>
        /// <param name="scope">The data protection scope</param>
        /// <returns>The decrypted data</returns>
        public static string Unprotect(string encryptedString, string optionalEntropy, DataProtectionScope scope)
        {
            // Entropy and scope must match the ones used to protect, or ProtectedData throws
            // CryptographicException; invalid Base64 throws FormatException.
            return Encoding.UTF8.GetString(
                ProtectedData.Unprotect(
                Convert.FromBase64String(encryptedString),
                optionalEntropy != null ? Encoding.UTF8.GetBytes(optionalEntropy) : null,
                scope));
        }
    }
}
