/*
 * Serializable user record with an account name, domain, display name, domain identifier and email
 * address. Identity is the numeric Id alone, so two instances with the same Id are equal even when
 * every other field differs.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "User")]
	public class User : IExtensibleDataObject
	{
		[DataMember(Name = "id")]
		public long Id { get; set; }

		[DataMember(Name = "userName")]
		public string UserName { get; set; }

		[DataMember(Name = "domain")]
		public string Domain { get; set; }

		[DataMember(Name = "fullName")]
		public string FullName { get; set; }

		[DataMember(Name = "domainId")]
		public string DomainId { get; set; }

		[DataMember(Name = "email")]
		public string Email { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

		public User(long id, string userName, string domain, string fullName, string domainId, string emailAddress)
		{
			Id = id;
			UserName = userName;
			Domain = domain;
			// The display name falls back to the user name when none is given. For example,
			// fullName "" with userName "u1" gives FullName "u1".
			FullName = string.IsNullOrEmpty(fullName) ? userName : fullName;
			DomainId = domainId;
			Email = emailAddress;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var other = (User)obj;
			return Id == other.Id;
		}

		/// <summary>
		/// This hashes only Id, the same field Equals compares, so equal users get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
