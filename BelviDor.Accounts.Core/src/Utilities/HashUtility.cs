/*
 * Derives password hashes with Rfc2898DeriveBytes (PBKDF2, HMAC-SHA1 with this constructor) at
 * 32000 iterations and 24 bytes of output, and compares a recomputed hash against a stored one.
 * GenerateSalt draws 24 random bytes. Both salts and hashes travel as strings made by UTF-8
 * decoding the raw bytes, and Hash re-encodes the salt string to bytes before deriving.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BelviDor.Accounts.Core.Utilities
{
    public static class HashUtility
    {
        private const int SaltSize = 24;
        private const int HashSize = 24;
        private const int Iterations = 32000;

        public static string GenerateSalt()
        {
            using (var csp = new RNGCryptoServiceProvider())
            {
                var saltBytes = new byte[SaltSize];
                csp.GetBytes(saltBytes);

                return Encoding.UTF8.GetString(saltBytes);
            }
        }

        public static string Hash(string input, string salt)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentException(nameof(input));
            }
            if (salt == null || salt.Length == 0)
            {
                throw new ArgumentException(nameof(salt));
            }

            var saltBytes = Encoding.UTF8.GetBytes(salt);
            using (var pbkd = new Rfc2898DeriveBytes(input, saltBytes, Iterations))
            {
                var hashBytes = pbkd.GetBytes(HashSize);
                return Encoding.UTF8.GetString(hashBytes);
            }
        }

        public static bool IsPasswordMatch(string password, string salt, string passwordHash)
        {
            var hashString = Hash(password, salt);
            // This is plain string equality. A null or empty password or salt throws from Hash
            // rather than producing false.
            return hashString == passwordHash;
        }
    }
}
