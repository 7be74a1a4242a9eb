/*
 * Sender or recipient of a message, given either as a name and address or as a user id alone.
 * Equality and hashing use Address and UserId but never Name.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation(Exclude = true)]
	[DataContract(
		Namespace = RequestInfo.JetServiceNamespace,
		Name = "EmailAddress")]
	public class EmailAddress : IExtensibleDataObject
	{
		#region Properties

		[DataMember]
		public long UserId { get; private set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Address { get; set; }

		#endregion
		#region Constructors

		/// <summary>
		/// This form leaves UserId at 0.
		/// </summary>
		public EmailAddress(string name, string address)
		{
			this.Name = name;
			this.Address = address;
		}

		/// <summary>
		/// Ids below 1 are rejected, and this form leaves Name and Address null.
		/// </summary>
		public EmailAddress(long userId)
		{
			if(userId < 1L)
			{
				throw new ArgumentOutOfRangeException(paramName: nameof(userId));
			}

			this.UserId = userId;
		}

		#endregion
		#region IExtensibleDataObject

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion
		#region Equality Methods

		public override bool Equals(object obj)
		{
			if(obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			EmailAddress other = (EmailAddress)obj;

			// Address is compared case-insensitively with the invariant culture, a null address
			// matches only null, and then UserId must match. Two entries that differ only in Name,
			// or only in the letter case of Address, are therefore equal.
			if(this.Address == null)
			{
				if(other.Address != null)
				{
					return false;
				}
			}
			else if(!this.Address.Equals(other.Address, StringComparison.InvariantCultureIgnoreCase))
			{
				return false;
			}

			if(this.UserId != other.UserId)
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			// Uses the same case-insensitive comparer as Equals, so addresses that differ only in
			// case hash alike.
			return 0 +
					this.UserId.GetHashCode() + 
					(this.Address == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Address));
		}

		#endregion
	}
}
