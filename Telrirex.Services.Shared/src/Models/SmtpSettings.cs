/*
 * Holds outgoing mail configuration for both plain SMTP and the M365 sign-in method, with the
 * chosen method in EmailMethod. The sender, user name, password and M365 secret are kept only in
 * encrypted form. The setters encrypt the plain text they receive, the getters return the stored
 * ciphertext, and the GetDecrypted methods turn it back into plain text. HasSmtpPassword and
 * M365HasSecret are serialized as computed flags, so a reader can tell whether a secret exists.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Encryption;
using Telrirex.Services.Shared.Models.Email;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "SmtpSettings")]
	public class SmtpSettings
	{
		/// <summary>
		/// These encrypted backing fields are what the serializer writes and reads, so deserialized
		/// values skip the encrypting setters.
		/// </summary>
		[DataMember] private string mySmtpFrom;
		[DataMember] private string mySmtpUsername;
		[DataMember] private string mySmtpPassword;
		[DataMember] private string myM365Secret;

		[DataMember] public string Server { get; set; }

		[DataMember] public int Port { get; set; }

		[DataMember] public int SendTimeout { get; set; }

		[DataMember] public bool UseSsl { get; set; }

		[DataMember] public string M365SenderEmail { get; set; }

		[DataMember] public string M365SignedInWith { get; set; }
		
		[DataMember] public string M365ClientID { get; set; }
		
		[DataMember] public string M365RedirectURI { get; set; }
		
		[DataMember] public string M365TenantID { get; set; }

		[DataMember] public string M365AccountId { get; set; }

		[DataMember] public EmailConfiguration.EmailMethod EmailMethod { get; set; }

		public string SmtpFrom
		{
			get { return mySmtpFrom; }
			// A null value is stored as the encrypted empty string, so the field is not null after
			// any set.
			set
			{
				if (value == null)
					value = string.Empty;
				var newValue = value.Encrypt();
				if (!newValue.Equals(mySmtpFrom))
					mySmtpFrom = newValue;
			}
		}

		public string SmtpUsername
		{
			get { return mySmtpUsername; }
			set
			{
				if (value == null)
					value = string.Empty;
				var newValue = value.Encrypt();
				if (!newValue.Equals(mySmtpUsername))
					mySmtpUsername = newValue;
			}
		}

		public string SmtpPassword
		{
			get { return mySmtpPassword; }
			set
			{
				if (value == null)
					value = string.Empty;
				var newValue = value.Encrypt();
				if (!newValue.Equals(mySmtpPassword))
					mySmtpPassword = newValue;
			}
		}

		public string M365Secret
		{
			get { return myM365Secret; }
			set
			{
				if (value == null)
					value = string.Empty;
				var newValue = value.Encrypt();
				if (!newValue.Equals(myM365Secret))
					myM365Secret = newValue;
			}
		}

		[DataMember]
		public bool HasSmtpPassword
		{
			// Decrypts on every read. A null or empty stored password gives false.
			get { return !string.IsNullOrEmpty(GetDecryptedSmtpPassword()); }
			// The empty setter lets the member be deserialized while discarding the incoming flag;
			// the value always comes from the stored password.
			private set { }
		}

		[DataMember]
		public bool M365HasSecret
		{
			get { return !string.IsNullOrEmpty(GetDecryptedO365Secret()); }
			private set { }
		}

		public ExtensionDataObject ExtensionData { get; set; }

		public SmtpSettings()
		{
		}

		/// <summary>
		/// Arguments are stored without encryption, so they must already be in encrypted form for
		/// the GetDecrypted methods to work.
		/// </summary>
		public SmtpSettings(string encryptedSmtpFrom, string encryptedSmtpUsername, string encryptedSmtpPassword, string encryptedM365Secret = "")
		{
			mySmtpFrom = encryptedSmtpFrom;
			mySmtpUsername = encryptedSmtpUsername;
			mySmtpPassword = encryptedSmtpPassword;
			myM365Secret = encryptedM365Secret;
		}

		/// <summary>
		/// Null or empty ciphertext returns an empty string instead of being decrypted.
		/// </summary>
		public string GetDecryptedSmtpFrom()
		{
			return string.IsNullOrEmpty(SmtpFrom) ? string.Empty : SmtpFrom.Decrypt();
		}

		public string GetDecryptedSmtpUsername()
		{
			return string.IsNullOrEmpty(SmtpUsername) ? string.Empty : SmtpUsername.Decrypt();
		}

		public string GetDecryptedSmtpPassword()
		{
			return string.IsNullOrEmpty(SmtpPassword) ? string.Empty : SmtpPassword.Decrypt();
		}

		public string GetDecryptedO365Secret()
		{
			return string.IsNullOrEmpty(M365Secret) ? string.Empty : M365Secret.Decrypt();
		}
	}
}
