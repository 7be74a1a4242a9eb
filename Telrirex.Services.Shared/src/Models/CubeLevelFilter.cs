/*
 * A node in a dimension filter tree, holding a value, an optional level name and child nodes for
 * the level below. Equality and hashing descend through the children, and children are compared in
 * order.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "CubeLevelFilter", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	[KnownType(typeof(RelativeDateFilter))]
	internal class CubeLevelFilter : IExtensibleDataObject
	{
		private Collection<CubeLevelFilter> myChildren;

		/// <summary>
		/// Empty or null values throw, so Value is never empty on an instance built through this
		/// constructor.
		/// </summary>
		public CubeLevelFilter(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException(@"value");
			}

			this.Value = value;
		}

		[DataMember(Name = "value")]
		public string Value { get; private set; }

		/// <summary>
		/// Created on first access, so it is never null. CubeDimensionFilter counts it to tell leaf
		/// nodes apart from branch nodes.
		/// </summary>
		[DataMember(Name = "children")]
		public Collection<CubeLevelFilter> Children => this.myChildren ?? (this.myChildren = new Collection<CubeLevelFilter>());

		[DataMember(Name = "level")]
		public string Level { get; set; }

		/// <summary>
		/// Carries undeclared members, which CubeDimensionFilter inspects after deserialization to
		/// find relative date filters.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		public override bool Equals(object obj)
		{
			// The runtime types must match exactly. A RelativeDateFilter never equals a plain
			// CubeLevelFilter with the same values.
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			var other = (CubeLevelFilter)obj;
			if (this.Value != other.Value)
			{
				return false;
			}
			if (this.Children.Count != other.Children.Count)
			{
				return false;
			}

			if (this.Children.Where((t, i) => !t.Equals(other.Children[i])).Any())
			{
				return false;
			}
			if (this.Level != other.Level)
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			var hash = 0;
			hash ^= this.Value == null ? 0 : this.Value.GetHashCode();
			foreach (var filter in this.Children.Where(filter => filter != null))
			{
				hash ^= filter.GetHashCode();
			}
			hash ^= this.Level == null ? 0 : this.Level.GetHashCode();

			return hash;
		}
	}
}
