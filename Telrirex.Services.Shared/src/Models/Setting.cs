namespace Telrirex.Services.Shared.Models
{
	using System;
	using System.Diagnostics;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	/// <summary>
	/// Represents a service setting
	/// </summary>
	[Obfuscation(Exclude = true)]
    [ServiceKnownType(typeof(SettingValue<>))]
    [DataContract(Name = "SettingOf", Namespace = DataContracts.SchemaNamespace)]
    [DebuggerDisplay("{Name}:{Value}")]
	internal class Setting<T> : IExtensibleDataObject
	{
		/// <summary>
		/// Name of the setting
		/// </summary>
		[DataMember]
		public string Name { get; private set; }

		/// <summary>
		/// Value of the setting
		/// </summary>
		[DataMember]
		public SettingValue<T> Value { get; set; }

		/// <summary>
		/// Whether the setting is enncrypted
		/// </summary>
		[DataMember]
		public bool IsEncrypted { get; private set; }

		/// <summary>
		/// Used by data contract serialization
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Value for <see cref="Name" /></param>
		/// <param name="value">Value for <see cref="Value" /></param>
		/// <param name="isEncrypted">Value for <see cref="IsEncrypted" /></param>
		public Setting(string name, SettingValue<T> value, bool isEncrypted = false)
		{
			// Value is checked before Name, so when both are null the error names value.
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}
			Name = name ?? throw new ArgumentNullException(nameof(name));
			Value = value;
			IsEncrypted = isEncrypted;
		}

		/// <summary>
		/// Creates a copy of the current object
		/// </summary>
		/// <returns>Copy of the current object</returns>
		public Setting<T> Clone()
		{
			// Value must be non-null here, as the constructor enforces, or the clone call throws.
			return new Setting<T>((string)Name.Clone(), Value.Clone(), IsEncrypted);
		}

		/// <summary>
		/// Compares another object to the current <see cref="Setting{T}" /> object. This method is optimized for the stored procedure tests that
		/// stream down the collection of settings.
		/// </summary>
		/// <param name="obj">Object to compare</param>
		/// <returns>True if they are equal, false if not</returns>
		public override bool Equals(object obj)
		{
			// The exact runtime type must match, so a subclass never equals its base.
			if(obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			var setting = (Setting<T>)obj;
			// Names are compared with ordinal, case-sensitive string equality.
			if(Name != setting.Name)
			{
				return false;
			}
			return Value.Equals(setting.Value) && IsEncrypted == setting.IsEncrypted;
		}

		/// <summary>
		/// Gets the hash code of the object
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			// Name and Value must not be null here, or hashing throws. Hashing a mutable Value
			// breaks hash lookups if Value is changed after the object is added.
			return 0 ^ Name.GetHashCode() ^ Value.GetHashCode() ^ IsEncrypted.GetHashCode();
		}

	}
}
