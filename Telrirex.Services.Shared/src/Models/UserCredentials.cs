/*
 * Holds a domain, user name and password in encrypted form. Each property's setter encrypts and
 * its getter decrypts with the same EncryptionIndex, so only the ciphertext fields are serialized.
 * The setters are private, so the values are fixed by the constructor.
 */
using Telrirex.Encryption;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[Obfuscation(Exclude = false, Feature = "stringencryption")]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "UserCredentials")]
	public class UserCredentials
	{
		private const ulong EncryptionIndex = 8473381918655084273;

		[DataMember] private string myDomain;
		[DataMember] private string myUsername;
		[DataMember] private string myPassword;

		public string Domain
		{
			get
			{
				// A null field, which can occur after deserialization without this member, reads
				// back as null instead of being decrypted.
				return myDomain?.Decrypt(EncryptionIndex);
			}
			private set
			{
				// Null input is stored as the encrypted empty string, so a constructed instance
				// never holds a null field.
				myDomain = (value ?? string.Empty).Encrypt(EncryptionIndex);
			}
		}

		public string Username
		{
			get
			{
				return myUsername?.Decrypt(EncryptionIndex);
			}
			private set
			{
				myUsername = (value ?? string.Empty).Encrypt(EncryptionIndex);
			}
		}

		public string Password
		{
			get
			{
				return myPassword?.Decrypt(EncryptionIndex);
			}
			private set
			{
				myPassword = (value ?? string.Empty).Encrypt(EncryptionIndex);
			}
		}

		public UserCredentials(string domain, string username, string password)
		{
			Domain = domain;
			Username = username;
			Password = password;
		}
	}
}
