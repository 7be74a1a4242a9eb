namespace Telrirex.Services.Shared.Models
{
	#region Using Directives

	using System;
	using System.Diagnostics;
	using System.Reflection;
	using System.Runtime.Serialization;

	#endregion

	[Obfuscation(Exclude = true)]
	[DebuggerDisplay("{Name} ({DisplayName}) - {Type}")]
	[DataContract(Name = "LookupValue", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class LookupValue : IExtensibleDataObject
	{
		#region Constructors

		/// <summary>
		/// Type defaults to String and Parent to null, so two-argument calls compare equal only to
		/// values with no parent.
		/// </summary>
		public LookupValue(string name, string displayName, LookupValueType type = LookupValueType.String,
			string parent = null)
		{
			Name = name;
			DisplayName = displayName;
			Type = type;
			Parent = parent;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>. </param><filterpriority>2</filterpriority>
		public override bool Equals(object obj)
		{
			LookupValue lookupValue = obj as LookupValue;

			// Parent is compared with the string operator, so two null parents count as equal.
			return
				lookupValue != null &&
				Name == lookupValue.Name &&
				DisplayName == lookupValue.DisplayName &&
				Type == lookupValue.Type &&
				Parent == lookupValue.Parent;
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
			// Name and DisplayName are hashed without null checks, so a null Name or DisplayName
			// throws here even though Equals accepts them; only Parent may be null. XOR is
			// order-independent, so swapping Name and DisplayName gives the same hash.
			return 0 ^
					Name.GetHashCode() ^
					DisplayName.GetHashCode() ^
					Type.GetHashCode() ^
					(Parent != null ? Parent.GetHashCode() : 0);
		}

		#endregion

		#region Properties

		[DataMember]
		public string Name { get; private set; }

		[DataMember]
		public string DisplayName { get; private set; }

		[DataMember]
		public LookupValueType Type { get; private set; }

		[DataMember]
		public string Parent { get; private set; }

		#endregion

		#region Implementation of IExtensibleDataObject

		/// <summary>
		/// Gets or sets the structure that contains extra data.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Runtime.Serialization.ExtensionDataObject"/> object that contains data that is not recognized as belonging to the data contract.
		public ExtensionDataObject ExtensionData { get; set; }

		#endregion
	}
}
