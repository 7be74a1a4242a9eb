/*
 * Abstract base for report visuals, holding identity, type, title, position, size, stacking order
 * and owning page for serialization. The KnownType list lets the serializer restore the listed
 * subclasses from a VisualBase reference. Equals needs identical runtime types and compares only
 * Id, Title, VisualType and PageId, so moving or resizing a visual does not change equality.
 * ToString renders the object as JSON.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[KnownType(typeof(DataVisualBase))]
	[KnownType(typeof(ImageVisual))]
	[KnownType(typeof(TextVisual))]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "VisualBase")]
	[DebuggerDisplay("{GetType().ToString(),nq}")]
	internal abstract class VisualBase : IExtensibleDataObject
	{
		[DataMember(Name = "id")]
		public Guid Id { get; set; }

		/// <summary>
		/// The subclass constructor sets this through the private setter.
		/// </summary>
		[DataMember(Name = "visualType")]
		public virtual VisualType VisualType { get; private set; }

		[DataMember(Name = "title")]
		public string Title { get; set; }

		[DataMember(Name = "titleVisible")]
		public bool TitleVisible { get; set; }

		[DataMember(Name = "top")]
		public int Top { get; set; }

		[DataMember(Name = "left")]
		public int Left { get; set; }

		[DataMember(Name = "height")]
		public int Height { get; set; }

		[DataMember(Name = "width")]
		public int Width { get; set; }

		[DataMember(Name = "zIndex")]
		public int ZIndex { get; set; }

		[DataMember(Name = "pageId")]
		public Guid PageId { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

		protected VisualBase(VisualType visualType)
		{
			VisualType = visualType;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var other = (VisualBase)obj;

			if (Id != other.Id)
			{
				return false;
			}

			if (Title != other.Title)
			{
				return false;
			}

			if (VisualType != other.VisualType)
			{
				return false;
			}

			if (PageId != other.PageId)
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			// Null and empty titles both hash to 0 even though Equals treats them as different,
			// which only adds a hash collision.
			return 0 ^ Id.GetHashCode() ^ (string.IsNullOrEmpty(Title) ? 0 : Title.GetHashCode()) ^ PageId.GetHashCode();
		}

		public override string ToString()
		{
			return JsonUtility.ToJson(this);
		}
	}
}
