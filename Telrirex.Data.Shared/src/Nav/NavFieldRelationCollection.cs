using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using GartaDex;


namespace Telrirex.Data.Shared.Nav
{
	/// <summary>
	/// Represents a collection of field relations.
	/// </summary>
	[DataContract]
	[KnownType(typeof(NavFieldRelation))]
	[Obfuscation(Exclude = true)]
	internal class NavFieldRelationCollection : CollectionBase<NavFieldRelation>
	{
		private const string XmlFieldRelationsElement = "fieldRelations";

		/// <summary>
		/// Occurs when the field on the application object's side of the relation is loaded.
		/// </summary>
		public event EventHandler<LoadRelatedFieldEventArgs> LoadRelatedField;

		/// <summary>
		/// Instantiates a new instance of the NavFieldRelationCollection which is an empty field relations collection.
		/// </summary>
		public NavFieldRelationCollection()
			: base()
		{
		}

		/// <summary>
		/// Instantiates a new instance of the NavFieldRelationCollection containing the provided field relations.
		/// </summary>
		/// <param name="fieldRelations">The field relations to be loded into the collection.</param>
		public NavFieldRelationCollection(IEnumerable<NavFieldRelation> fieldRelations)
			: base(fieldRelations)
		{
			// Relations given here are subscribed so their load requests bubble up through this
			// collection's event.
			if (fieldRelations != null)
			{
				foreach (NavFieldRelation navFieldRelation in fieldRelations)
				{
					if (navFieldRelation != null)
					{
						navFieldRelation.LoadRelatedField += new EventHandler<LoadRelatedFieldEventArgs>(NavFieldRelation_LoadRelatedField);
					}
				}
			}
		}

		/// <summary>
		/// Loads the XML into a new NavFieldRelationCollection. The XML is a representation of the object's field relations.
		/// </summary>
		/// <param name="element">The XML containing the object details.</param>
		/// <param name="fieldName">Optional name of the field that's the parent of this ones.</param>
		/// <returns>A new NavFieldRelationCollection containing field relations details contained in the XML.</returns>
		public static NavFieldRelationCollection LoadXml(XmlElement element, string fieldName = "")
		{
			NavFieldRelationCollection fieldRelations = new NavFieldRelationCollection();
			if (element != null && element.Name == XmlFieldRelationsElement)
			{
				// GetElementsByTagName searches all descendants, not only direct children, so
				// nested fieldRelation elements are also loaded.
				foreach (XmlElement fieldRelationElement in element.GetElementsByTagName(NavFieldRelation.XmlFieldRelationElement))
				{
					fieldRelations.Add(NavFieldRelation.LoadXml(fieldRelationElement, fieldName));
				}
			}

			return fieldRelations;
		}

		/// <summary>
		/// Adds a field relation to the collection.
		/// </summary>
		/// <param name="field">The field of the relation.</param>
		/// <param name="relatedField">The field that the first one is related to.</param>
		public void Add(string field, string relatedField)
		{
			this.Add(new NavFieldRelation(field, relatedField));
		}

		/// <summary>
		/// Add a field relation to the collection
		/// </summary>
		/// <param name="item">The field relation to add.</param>
		public override void Add(NavFieldRelation item)
		{
			// Null and relations equal to one already held are skipped, and only added relations
			// get the handler, so a duplicate never subscribes twice.
			if (item != null && !base.Contains(item))
			{
				item.LoadRelatedField += new EventHandler<LoadRelatedFieldEventArgs>(NavFieldRelation_LoadRelatedField);
				base.Add(item);
			}
		}

		/// <summary>
		/// Attach or re-attach NavFieldRelation OnLoadRelatedField delegate.
		/// </summary>
		public void HandleRelatedFieldLoad()
		{
			// Each call adds the handler again without removing it, so calling this twice makes
			// one load raise the event twice.
			foreach (NavFieldRelation navFieldRelation in this)
			{
				navFieldRelation.LoadRelatedField += new EventHandler<LoadRelatedFieldEventArgs>(NavFieldRelation_LoadRelatedField);
			}
		}

		/// <summary>
		/// Sorts the field relations on the related field.
		/// </summary>
		public void Sort()
		{
			// Sorting reads RelatedField on every relation, which can raise the load event for
			// each unresolved one.
			this.List.Sort(
				delegate(NavFieldRelation r1, NavFieldRelation r2)
				{
					// A null related field on the left side throws NullReferenceException.
					return r1.RelatedField.CompareTo(r2.RelatedField);
				});
		}

		/// <summary>
		/// Writes a collection of NavFieldRelation to an Xml.
		/// </summary>
		/// <param name="writer">The XmlWriter where to write the Xml.</param>
		public void WriteXml(XmlWriter writer)
		{
			if (writer != null && this.Count > 0)
			{
				writer.WriteStartElement(XmlFieldRelationsElement);
				foreach (var fieldRelation in this)
				{
					fieldRelation.WriteXml(writer);
				}
				writer.WriteEndElement();
			}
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
		/// Handles the LoadRelatedField event of a navFieldRelation control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A LoadRelatedFieldEventArgs that contains the event data.</param>
		private void NavFieldRelation_LoadRelatedField(object sender, LoadRelatedFieldEventArgs e)
		{
			// The collection passes on the same event args, so a handler on this collection sets
			// the value the relation stores.
			OnLoadRelatedField(e);
		}

		/// <summary>
		/// Get the Hash code for this object.
		/// </summary>
		/// <returns>Hash code for this object.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
