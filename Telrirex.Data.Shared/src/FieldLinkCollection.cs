/*
 * Holds field links and copies them deeply, reads them from a fieldLinks element and writes them
 * back, with each link's XML delegated to FieldLink.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

using GartaDex;

namespace Telrirex.Data.Shared
{
	[Serializable]
	[DataContract]
	internal class FieldLinkCollection : CollectionBase<FieldLink>
	{
		#region XML constants

		private const string XmlStartElement = "fieldLinks";

		#endregion XML constants

		public FieldLinkCollection()
			: base()
		{
		}
		public FieldLinkCollection(IEnumerable<FieldLink> fieldLinks)
			: base(fieldLinks)
		{
		}

		public FieldLinkCollection Clone()
		{
			FieldLinkCollection fieldLinks = new FieldLinkCollection();
			foreach (FieldLink fieldLink in this)
			{
				fieldLinks.Add(fieldLink.Clone());
			}
			return fieldLinks;
		}

		/// <summary>
		/// Appends to the existing items without clearing them first. Each child node is cast to
		/// XmlElement, so the children are expected to be elements.
		/// </summary>
		public void LoadXml(XmlElement element)
		{
			if (element != null && element.Name == XmlStartElement)
			{
				foreach (XmlNode child in element.ChildNodes)
				{
					FieldLink fieldLink = new FieldLink();
					fieldLink.LoadXml((XmlElement)child);
					Add(fieldLink);
				}
			}
		}
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(XmlStartElement);
			foreach (FieldLink fieldLink in this)
			{
				fieldLink.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
