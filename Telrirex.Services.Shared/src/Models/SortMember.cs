/*
 * Serializable pairing of a member name with a sort direction, compared by value, so entries with
 * the same member and direction are equal.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "SortMember")]
	internal class SortMember : IExtensibleDataObject
	{
		[DataMember(Name = "member")]
		public string Member { get; set; }

		[DataMember(Name = "sortDirection")]
		public SortDirection SortDirection { get; set; }
		public ExtensionDataObject ExtensionData { get; set; }

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var other = (SortMember)obj;
			return string.Equals(Member, other.Member) && SortDirection.Equals(other.SortDirection);
		}

		public override int GetHashCode()
		{
			// Combines both fields that Equals compares. A null Member contributes 0, matching
			// string.Equals treating two nulls as equal.
			return 0 ^ SortDirection.GetHashCode() ^ (Member != null ? Member.GetHashCode() : 0);
		}
	}
}
