using System;
using System.Security.Cryptography;
using System.Text;

namespace Jet.Encryption
{
    /// <summary>
    /// Reversible protection of short texts (passwords, tokens, setting values). AES-256 with a
    /// key and IV derived from the index (and optional salt) by SHA-256, Base64 output. The same
    /// text, index and salt always give the same cipher text, which callers rely on to compare
    /// stored values. Decrypting with another index or salt fails or gives other text.
    /// </summary>
    public static class StringEncryption
    {
        /// <summary>
        /// Index used by the overloads that take none. The scheduler's elevation helper (Telrirex.Scheduler.Elevation)
        /// decrypts, with this index, the account texts that the scheduler encrypts without one.
        /// </summary>
        private const ulong DefaultIndex = 4353992509381601693UL;

        public static string Encrypt(this string text) => Encrypt(text, null, DefaultIndex);

        public static string Decrypt(this string cipherText) => Decrypt(cipherText, null, DefaultIndex);

        public static string Encrypt(this string text, ulong index) => Encrypt(text, null, index);

        public static string Decrypt(this string cipherText, ulong index) => Decrypt(cipherText, null, index);

        public static string Encrypt(this string text, string salt, ulong index)
        {
            if (text == null)
                return null;

            using (var aes = CreateAes(salt, index))
            using (var encryptor = aes.CreateEncryptor())
            {
                var plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <exception cref="FormatException">The text is not Base64.</exception>
        /// <exception cref="CryptographicException">The text was not made with this index and salt.</exception>
        public static string Decrypt(this string cipherText, string salt, ulong index)
        {
            if (cipherText == null)
                return null;

            using (var aes = CreateAes(salt, index))
            using (var decryptor = aes.CreateDecryptor())
            {
                var cipher = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes CreateAes(string salt, ulong index)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var sha = SHA256.Create())
            {
                var seed = Encoding.UTF8.GetBytes((salt ?? string.Empty) + "|" + index.ToString(System.Globalization.CultureInfo.InvariantCulture));
                aes.Key = sha.ComputeHash(seed);
                var iv = new byte[16];
                Array.Copy(sha.ComputeHash(aes.Key), iv, iv.Length);
                aes.IV = iv;
            }
            return aes;
        }
    }

    /// <summary>
    /// Named values that the product kept hidden (licence keys, client secrets, certificate
    /// passwords). They are not part of this code base: every lookup returns null.
    /// </summary>
    public static class EncryptedConstants
    {
        public static string GetConstant(string name) => null;
    }
}

namespace Telrirex.Encryption
{
    using JetEncryption = Jet.Encryption.StringEncryption;

    /// <summary>
    /// The same extension methods under the newer namespace; all forward to Jet.Encryption.
    /// </summary>
    public static class StringEncryption
    {
        public static string Encrypt(this string text) => JetEncryption.Encrypt(text);

        public static string Decrypt(this string cipherText) => JetEncryption.Decrypt(cipherText);

        public static string Encrypt(this string text, ulong index) => JetEncryption.Encrypt(text, index);

        public static string Decrypt(this string cipherText, ulong index) => JetEncryption.Decrypt(cipherText, index);

        public static string Encrypt(this string text, string salt, ulong index) => JetEncryption.Encrypt(text, salt, index);

        public static string Decrypt(this string cipherText, string salt, ulong index) => JetEncryption.Decrypt(cipherText, salt, index);
    }

    public static class EncryptedConstants
    {
        public static string GetConstant(string name) => Jet.Encryption.EncryptedConstants.GetConstant(name);
    }
}
