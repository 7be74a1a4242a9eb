using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace TalbeTia
{
	/// <summary>
	/// A collection of <see cref="BorderInfo"/> objects.
	/// </summary>
	internal class BorderCollection : CollectionBase<BorderInfo>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="BorderCollection"/>.
		/// </summary>
		public BorderCollection() : base() { }

		/// <summary>
		/// Initializes a new instance of <see cref="BorderCollection"/> from the specified collection.
		/// </summary>
		/// <param name="borders">A collection of borders.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="borders"/> is <c>null</c>.</exception>
		public BorderCollection(IEnumerable<BorderInfo> borders) : base(borders) { }

		/// <summary>
		/// Starting XName for the <see cref="BorderCollection"/> member of a <c>Cell Format Section</c>.
		/// </summary>
		public const string XmlStartElement = "borders";

		/// <summary>
		/// Initializes a new instance of <see cref="BorderCollection"/> from an <see cref="XElement"/> that is adherent to JetSchema.
		/// </summary>
		/// <param name="element">The <see cref="XElement"/> containing the serialized <see cref="BorderCollection"/> object.</param>
		/// <returns>A new instance of <see cref="BorderCollection"/> that is representative of <paramref name="element"/>.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		public static BorderCollection LoadXml(XElement element)
		{
			if (element == null) { throw new ArgumentNullException("element"); }

			var borders = new BorderCollection();

			// Only border children in the JetSchema namespace are read and other children are
			// ignored. An element with none yields an empty collection.
			foreach (var borderElement in element.Elements(XName.Get(BorderInfo.XmlStartElement, JetSchema.Namespace)))
			{
				borders.Add(BorderInfo.LoadXml(borderElement));
			}

			return borders;
		}

		/// <summary>
		/// Serializes the <see cref="BorderCollection"/> into an <see cref="XElement"/> that is adherent to JetSchema.
		/// </summary>
		/// <returns>An <see cref="XElement"/> that is reprisential of the <see cref="BorderCollection"/>.</returns>
		public XElement ToElement()
		{
			// Borders are written in collection order. An empty collection still produces an empty
			// borders element.
			return new XElement(XName.Get(XmlStartElement, JetSchema.Namespace)
				, this.Select(border => border.ToElement()));
		}
	}
}
