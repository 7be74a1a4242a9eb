using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using GartaDex;


namespace Telrirex.Data.Shared.Nav
{
	/// <summary>
	/// Represents a NAV application object field table relation.
	/// </summary>
	[DataContract]
	[Obfuscation(Exclude = true)]
	internal class NavFieldRelation : IExtensibleDataObject
	{
		public const string XmlFieldRelationElement = "fieldRelation";
		private const string XmlFieldAttribute = "field";
		private const string XmlRelatedFieldAttribute = "name";

		/// <summary>
		/// The serialized value is the backing field, so a deserialized relation keeps null here
		/// and resolves it through the event on first read.
		/// </summary>
		[DataMember]
		string myRelatedField;
		
		/// <summary>
		/// Gets the field name.
		/// </summary>
		[DataMember]
		public string Field
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the related field name.
		/// </summary>
		public string RelatedField
		{
			get
			{
				// Only null triggers the event; an empty string is kept as a real value and never
				// reloaded.
				if (myRelatedField == null)
				{
					// The event starts from an empty string, so with no handler attached the
					// related field becomes empty and stays empty.
					LoadRelatedFieldEventArgs eventArgs = new LoadRelatedFieldEventArgs(string.Empty);
					OnLoadRelatedField(eventArgs);
					myRelatedField = eventArgs.RelatedField;
				}
				return myRelatedField;
			}
		}

		/// <summary>
		/// Instantiates a new NavFieldRelation object that represents a NAV application object field table relation.
		/// </summary>
		/// <param name="field">The field name.</param>
		/// <param name="relatedField">The related field name.</param>
		public NavFieldRelation(string field, string relatedField)
		{
			Field = field;
			myRelatedField = relatedField;
		}

		/// <summary>
		/// Loads the XML into a new NavFieldRelation. The XML is a representation of the object's fields.
		/// </summary>
		/// <param name="element">The XML containing the object details.</param>
		/// <param name="fieldName">Optional name of the field that's the parent of this one.</param>
		/// <returns>A new NavFieldRelation object representing the object details contained in the XML.</returns>
		public static NavFieldRelation LoadXml(XmlElement element, string fieldName = "")
		{
			XmlAttribute fieldAttribute = element.Attributes[XmlFieldAttribute];
			// A relation element without its own field attribute takes the parent field's name,
			// which defaults to empty.
			string field = fieldAttribute != null ? XmlUtility.GetStringAttributeValue(fieldAttribute) : fieldName;
			// A missing name attribute is passed straight to GetStringAttributeValue as a null
			// attribute.
			string relatedField = XmlUtility.GetStringAttributeValue(element.Attributes[XmlRelatedFieldAttribute]);
			return new NavFieldRelation(field, relatedField);
		}
		
		/// <summary>
		/// Writes the current object's details to an XML.
		/// </summary>
		/// <param name="writer">The XmlWriter where to write the XML.</param>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(XmlFieldRelationElement);
			writer.WriteAttributeString(XmlFieldAttribute, Field);
			// Reading RelatedField here may raise LoadRelatedField, so writing can run handler
			// code.
			writer.WriteAttributeString(XmlRelatedFieldAttribute, RelatedField);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Raises the LoadRelatedField event.
		/// </summary>
		/// <param name="e">A LoadRelatedFieldEventArgs that contains the event data.</param>
		protected virtual void OnLoadRelatedField(LoadRelatedFieldEventArgs e)
		{
			if (LoadRelatedField != null)
			{
				LoadRelatedField(this, e);
			}
		}
		
		/// <summary>
		/// Occurs when the field on the application object's side of the relation is loaded.
		/// </summary>
		public event EventHandler<LoadRelatedFieldEventArgs> LoadRelatedField;

		public ExtensionDataObject ExtensionData { get; set; }


		/// <summary>
		/// Checks if the object is equal to the current one.
		/// </summary>
		/// <param name="obj">The object to compare with.</param>
		/// <returns>True if equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			NavFieldRelation compareTo = (NavFieldRelation)obj;
			if (!Field.IsEquivalentTo(compareTo.Field))
			{
				return false;
			}

			// Related fields are compared only when both sides already hold a value, so an
			// unresolved relation matches any related field with the same field name.
			if (myRelatedField != null && compareTo.myRelatedField != null)
			{
				if (!RelatedField.IsEquivalentTo(compareTo.RelatedField))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the hash code for the current object.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// Unlike Equals, this reads RelatedField and may raise the load event; Field must not
			// be null or this throws.
			return 0 ^ Field.GetHashCode() ^ (RelatedField == null ? 0 : RelatedField.GetHashCode());
		}
	}

	/// <summary>
	/// Contains information regarding the load of a related field.
	/// </summary>
	internal class LoadRelatedFieldEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the related field.
		/// </summary>
		public string RelatedField
		{
			get;
			set;
		}

		/// <summary>
		/// The parameterless constructor is private, so every instance starts with an explicit
		/// related field value.
		/// </summary>
		public LoadRelatedFieldEventArgs(string relatedField)
			: this()
		{
			RelatedField = relatedField;	
		}

		private LoadRelatedFieldEventArgs()
		{
		}
	}
}
