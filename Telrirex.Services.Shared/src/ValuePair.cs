using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared
{
	/// <summary>
	/// A member key with the value shown for it, e.g. a cube member's unique name and its caption
	/// or formatted value. Two pairs are equal when both parts are equal.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "ValuePair", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class ValuePair : IExtensibleDataObject
	{
		public ValuePair(string value, object displayValue)
		{
			Value = value;
			DisplayValue = displayValue;
		}

		[DataMember(Name = "value")]
		public string Value { get; set; }

		[DataMember(Name = "displayValue")]
		public object DisplayValue { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as ValuePair;
			return other != null && Value == other.Value && Equals(DisplayValue, other.DisplayValue);
		}

		public override int GetHashCode()
		{
			return (Value?.GetHashCode() ?? 0) ^ (DisplayValue?.GetHashCode() ?? 0);
		}
	}
}
