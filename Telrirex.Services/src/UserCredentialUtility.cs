/*
 * Encrypts and decrypts passwords through the string extension methods from Jet.Encryption, always
 * passing the fixed EncryptionIndex. A value round-trips only when the same salt is passed to both
 * calls.
 */
using System;
using Jet.Encryption;

namespace Telrirex.Services
{
	public static class UserCredentialUtility
	{
		private const ulong EncryptionIndex = 681391542669540257UL;

		public static string DecryptPassword(string cipher, string salt)
		{
			if (cipher == null)
			{
				throw new ArgumentNullException("cipher");
			}

			if (salt == null)
			{
				throw new ArgumentNullException("salt");
			}

			return cipher.Decrypt(salt, EncryptionIndex);
		}

		public static string EncryptPassword(string password, string salt)
		{
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}

			if (salt == null)
			{
				throw new ArgumentNullException("salt");
			}

			return password.Encrypt(salt, EncryptionIndex);
		}
	}
}
