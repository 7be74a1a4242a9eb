/*
 * Round-trips a secret through DPAPI: the text is UTF-8 encoded, protected for the given scope
 * with no extra entropy and stored as Base64, and unprotecting reverses each step. Failures come
 * back as false with a null out value, so callers need no try/catch.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Telrirex.IdentityServer.Configuration
{
    /// <summary>
    /// Protects a secret with DPAPI (Windows only), as Base64 text that can stay in appsettings.xml.
    /// The Try methods return false when the text cannot be protected or unprotected.
    /// </summary>
    public static class ClientSecretHelper
    {
        public static bool TryLocalMachineProtect(string secret, out string protectedSecret)
        {
            // LocalMachine scope lets any account on the same machine unprotect the result, but
            // not another machine.
            return TryProtect(secret, DataProtectionScope.LocalMachine, out protectedSecret);
        }

        public static bool TryLocalMachineUnprotect(string protectedSecret, out string secret)
        {
            return TryUnprotect(protectedSecret, DataProtectionScope.LocalMachine, out secret);
        }

        public static bool TryCurrentUserUnprotect(string protectedSecret, out string secret)
        {
            // CurrentUser data unprotects only for the Windows account that protected it.
            return TryUnprotect(protectedSecret, DataProtectionScope.CurrentUser, out secret);
        }

        private static bool TryProtect(string secret, DataProtectionScope scope, out string protectedSecret)
        {
            protectedSecret = null;
            // A null secret is refused, but an empty one is protected normally.
            if (secret == null)
            {
                return false;
            }

            try
            {
                protectedSecret = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(secret), null, scope));
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private static bool TryUnprotect(string protectedSecret, DataProtectionScope scope, out string secret)
        {
            secret = null;
            // Empty or null text is refused before decoding.
            if (string.IsNullOrEmpty(protectedSecret))
            {
                return false;
            }

            try
            {
                // Bad Base64 throws FormatException; data from another scope, user or machine, or
                // altered bytes, throw CryptographicException; both give false.
                secret = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedSecret), null, scope));
                return true;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                return false;
            }
        }
    }
}
