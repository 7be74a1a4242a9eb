using GartaDex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Stores a list of borders
    /// </summary>
    internal class BorderCollection : CollectionBase<BorderInfo>
    {
        /// <summary>
        /// The label used when writing out to xml
        /// </summary>
        public const string XmlStartElement = "borders";

        /// <summary>
        /// Initializes a new instance of the <see cref="BorderCollection"/> class.
        /// </summary>
        public BorderCollection() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BorderCollection"/> class.
        /// </summary>
        /// <param name="borders">The borders to add.</param>
        public BorderCollection(IEnumerable<BorderInfo> borders) : base(borders)
        {
        }

        /// <summary>
        /// Loads from the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>BorderCollection.</returns>
        public static BorderCollection LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            BorderCollection borderCollection = new BorderCollection();
            // Only direct children in the snippets namespace are read; border elements in any
            // other namespace are skipped.
            IEnumerable<XElement> borders = element.Elements(XName.Get(BorderInfo.XmlStartElement, Global.TelrirexSnippetsNamespaceUri));
            foreach (XElement borderElement in borders)
            {
                // Order in the XML is kept, so a save and load round trip gives the same sequence.
                borderCollection.Add(BorderInfo.LoadXml(borderElement));
            }

            return borderCollection;
        }

        /// <summary>
        /// Converts to an XElement object.
        /// </summary>
        /// <returns>XElement.</returns>
        public XElement ToElement()
        {
            // An empty collection still writes an empty borders element, which loads back as an
            // empty collection.
            return new XElement(XName.Get(XmlStartElement, Global.TelrirexSnippetsNamespaceUri), this.Select(border => border.ToElement()));
        }
    }
}
