using System.Security.Cryptography;
using System.Text;

namespace SelviZa.Stelvio.Core.Security
{
    /// <summary>
    /// One-way derivations of stable secrets from known input.
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// Derives a password from the given text: the SHA-256 of its UTF-8 bytes as lower-case hex.
        /// The same input always gives the same value and the input can't be read back from it.
        /// </summary>
        public static string GenerateDbPassword(string input)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
