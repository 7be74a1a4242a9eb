using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provide access to a collection of NamedLocations.
    /// </summary>
    internal class NamedLocationCollection : CollectionBase<NamedLocation>
    {
        #region Constants

        public const string XmlStartElement = "namedLocations";

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NamedLocationCollection()
        {
        }

        /// <summary>
        /// IEnumerable<NamedLocation> constructor.
        /// </summary>
        /// <param name="items">Initial items in the collection.</param>
        public NamedLocationCollection(IEnumerable<NamedLocation> items)
            : base(items)
        {
        }

        #endregion Constructors

        #region LoadXml

        /// <summary>
        /// Create a NamedLocationCollection from an XElement.
        /// </summary>
        /// <param name="element">Element to create from.</param>
        /// <returns>The new NamedLocationCollection.</returns>
        public static NamedLocationCollection LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            NamedLocationCollection namedLocationCollection = new NamedLocationCollection();

            // Only namedLocation children in the snippet namespace are read, and any other child
            // element is skipped.
            foreach (XElement namedLocationElement in element.Elements(
                XName.Get(NamedLocation.XmlStartElement, LayoutElementInfo.XmlSnippetNamespace)))
            {
                namedLocationCollection.Add(NamedLocation.LoadXml(namedLocationElement));
            }

            return namedLocationCollection;
        }

        #endregion LoadXml

        #region ToElement

        /// <summary>
        /// Convert a this NamedLocationCollection to an XElement.
        /// </summary>
        /// <returns>The XElement representation of this NamedLocationCollection.</returns>
        public XElement ToElement()
        {
            // Items are written in collection order.
            return
                new XElement(XName.Get(XmlStartElement, LayoutElementInfo.XmlSnippetNamespace),
                    from namedLocation in this
                    select namedLocation.ToElement());
        }

        #endregion ToElement
    }
}
