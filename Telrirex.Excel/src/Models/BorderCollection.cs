/*
 * Loads and saves a list of BorderInfo as XML. LoadXml reads each "border" child in the Literals
 * namespace in order and rejects a null element. ToElement writes them back under one "borders"
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Excel.Models
{
	internal class BorderCollection : CollectionBase<BorderInfo>
	{
		public const string XmlStartElement = "borders";

		public BorderCollection() : base()
		{ }

		public BorderCollection(IEnumerable<BorderInfo> borders) : base(borders)
		{ }

		public static BorderCollection LoadXml(XElement element)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			BorderCollection collection = new BorderCollection();

			foreach (XElement borderElement in element.Elements(XName.Get("border", Literals.XML_NAMESPACE)))
				collection.Add(BorderInfo.LoadXml(borderElement));

			return collection;
		}

		public XElement ToElement()
		{
			return new XElement(XName.Get(XmlStartElement, Literals.XML_NAMESPACE), this.Select(border => border.ToElement()));
		}
	}
}
