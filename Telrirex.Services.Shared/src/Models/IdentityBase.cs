/*
 * Holds the id, name and identity kind shared by derived identity types, serialized under the
 * names id, name and type.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	/// <summary>
	/// Id, name and kind (user or group) shared by identities and dashboard viewers. Equality
	/// compares all three.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "IdentityBase", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	public abstract class IdentityBase : IExtensibleDataObject
	{
		protected IdentityBase(long? id, string name, IdentityType type)
		{
			Id = id;
			Name = name;
			Type = type;
		}

		[DataMember(Name = "id")]
		public long? Id { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "type")]
		public IdentityType Type { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as IdentityBase;
			// The as cast accepts every derived type, so two different subclasses with the same
			// three values are equal; a null id equals only a null id.
			return other != null && Id == other.Id && Name == other.Name && Type == other.Type;
		}

		public override int GetHashCode()
		{
			return (Id?.GetHashCode() ?? 0) ^ (Name?.GetHashCode() ?? 0) ^ Type.GetHashCode();
		}
	}
}
