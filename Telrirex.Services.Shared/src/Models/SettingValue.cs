/*
 * Wraps a setting value and its scope in a serializable generic container. Implicit conversions
 * let it stand in for a bare T and back, and values created that way take the report-specific
 * scope. Equality and hashing depend on Value alone, so two settings that differ only in Scope
 * compare equal. Clone copies the value through a public parameterless Clone method found by
 * reflection, when T has one.
 */
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "SettingValueOf")]
	internal class SettingValue<T> : IExtensibleDataObject, ISerializableProperty<T>
	{
		[DataMember]
		public T Value { get; set; }

		[DataMember]
		public SettingScope Scope { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

		public SettingValue()
			: this(default(T), SettingScope.ReportSpecific)
		{
		}

		public SettingValue(T value, SettingScope scope = SettingScope.ReportSpecific)
		{
			Value = value;
			Scope = scope;
		}

		/// <summary>
		/// The copy shares the same Value when T has no public parameterless Clone or when Value is
		/// null. It also shares it when Clone returns null or returns an object whose runtime type
		/// is not exactly T, for example a subclass.
		/// </summary>
		public SettingValue<T> Clone()
		{
			var newValue = Value;

			var cloneMethodInfo = typeof(T).GetMethod("Clone", BindingFlags.Public | BindingFlags.Instance, null,
				new System.Type[0], new ParameterModifier[0]);

			if ((cloneMethodInfo != null) && (Value != null))
			{
				var clonedValue = cloneMethodInfo.Invoke(Value, new object[0]);

				if (clonedValue != null && clonedValue.GetType() == typeof(T))
				{
					newValue = (T)clonedValue;
				}
			}

			return new SettingValue<T>(newValue, Scope);
		}

		/// <summary>
		/// A null wrapper converts to default(T) instead of throwing.
		/// </summary>
		public static implicit operator T(SettingValue<T> settingValue)
		{
			return settingValue != null ? settingValue.Value : default(T);
		}

		public static implicit operator SettingValue<T>(T setting)
		{
			return new SettingValue<T> {Value = setting, Scope = SettingScope.ReportSpecific};
		}

		public static bool operator ==(SettingValue<T> setting1, SettingValue<T> setting2)
		{
			// Two null references are equal, and a null left side never equals a non-null right
			// side.
			if (ReferenceEquals(setting1, null))
				return ReferenceEquals(setting2, null);
			return setting1.Equals(setting2);
		}

		public static bool operator !=(SettingValue<T> setting1, SettingValue<T> setting2)
		{
			return !(setting1 == setting2);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			var other = (SettingValue<T>) obj;

			if (Value == null)
				return other.Value == null;

			return Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			// A null Value hashes to 0, which matches Equals treating two null values as equal.
			if (Value == null)
				return 0;

			return Value.GetHashCode();
		}

		public override string ToString()
		{
			if (Value == null)
				return string.Empty;

			return Value.ToString();
		}
	}
}
