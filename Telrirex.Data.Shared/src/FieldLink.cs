/*
 * Pairs a field id with a foreign field id and round-trips that pair through a fieldLink element
 * with fieldId and foreignFieldId children. The default constructor uses empty strings, so
 * equality and hashing start with non-null ids.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

using GartaDex;

namespace Telrirex.Data.Shared
{
	[Serializable]
	[DataContract]
	internal class FieldLink
	{
		#region XML constants

		private const string XmlStartElement = "fieldLink";
		private const string XmlFieldIdElement = "fieldId";
		private const string XmlForeignFieldIdElement = "foreignFieldId";

		#endregion XML constants

		#region Properties

		[DataMember]
		public string FieldId { get; set; }
		[DataMember]
		public string ForeignFieldId { get; set; }

		#endregion Properties

		public FieldLink()
			: this(string.Empty, string.Empty)
		{
		}
		public FieldLink(string fieldId, string foreignFieldId)
		{
			FieldId = fieldId;
			ForeignFieldId = foreignFieldId;
		}

		public FieldLink Clone()
		{
			return new FieldLink(FieldId, ForeignFieldId);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			FieldLink link = (FieldLink)obj;
			// Compares both ids through the IsEquivalentTo extension.
			return FieldId.IsEquivalentTo(link.FieldId) && ForeignFieldId.IsEquivalentTo(link.ForeignFieldId);
		}
		public override int GetHashCode()
		{
			// Upper-cases both ids, so ids that differ only in letter case hash alike.
			return 0 ^ FieldId.ToUpper().GetHashCode() ^ ForeignFieldId.ToUpper().GetHashCode();
		}

		public void LoadXml(XmlElement element)
		{
			// Elements with any other name are ignored. Unknown children are skipped, and a
			// missing child leaves its current value in place.
			if (element != null && element.Name == XmlStartElement)
			{
				foreach (XmlNode child in element.ChildNodes)
				{
					switch (child.Name)
					{
						case XmlFieldIdElement:
							FieldId = child.InnerText;
							break;
						case XmlForeignFieldIdElement:
							ForeignFieldId = child.InnerText;
							break;
					}
				}
			}
		}
		public void WriteXml(XmlWriter writer)
		{
			if (writer != null)
			{
				writer.WriteStartElement(XmlStartElement);
				writer.WriteElementString(XmlFieldIdElement, FieldId);
				writer.WriteElementString(XmlForeignFieldIdElement, ForeignFieldId);
				writer.WriteEndElement();
			}
		}
	}
}
