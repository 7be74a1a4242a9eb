/*
 * Per-user SMTP sender, user name and password, kept encrypted. Setters encrypt plain text,
 * getters return the stored ciphertext, and the GetDecrypted methods return plain text.
 * HasSmtpPassword is an ordinary stored flag. The constructor sets it from the encrypted password
 * it is given, even when that password is not kept.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Encryption;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "UserSmtpSettings")]
	public class UserSmtpSettings : IExtensibleDataObject
	{
		[DataMember]
		private string mySmtpFrom;

		[DataMember]
		private string mySmtpUsername;

		[DataMember]
		private string mySmtpPassword;

		public string SmtpFrom
		{
			get { return mySmtpFrom; }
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
				// Null is stored as the encrypted empty string.
				if(value == null)
					value = string.Empty;
				var newValue = value.Encrypt();
				if (!newValue.Equals(mySmtpPassword))
					mySmtpPassword = newValue;
			}
		}

		[DataMember]
		public bool HasSmtpPassword { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

		public UserSmtpSettings()
		{
		}

		/// <summary>
		/// Arguments are expected to be already encrypted. The password is stored only when
		/// setPassword is true and is left empty otherwise. HasSmtpPassword still reports whether a
		/// non-blank password was supplied that differs from the encrypted empty string.
		/// </summary>
		public UserSmtpSettings(string encryptedSmtpFrom, string encryptedSmtpUsername, string encryptedSmtpPassword, bool setPassword = false)
		{
			mySmtpFrom = encryptedSmtpFrom ?? string.Empty;
			mySmtpUsername = encryptedSmtpUsername ?? string.Empty;
			mySmtpPassword = setPassword && encryptedSmtpPassword != null ? encryptedSmtpPassword : string.Empty;
			HasSmtpPassword = !string.IsNullOrWhiteSpace(encryptedSmtpPassword) && encryptedSmtpPassword != string.Empty.Encrypt();
		}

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
	}
}
