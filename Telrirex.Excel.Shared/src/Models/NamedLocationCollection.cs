using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Contains a collection of <see cref="NamedLocation"/> objects
    /// </summary>
    internal class NamedLocationCollection : CollectionBase<NamedLocation>
    {
        /// <summary>
        /// The label used when writing out to xml
        /// </summary>
        public const string XmlStartElement = "namedLocations";

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedLocationCollection"/> class.
        /// </summary>
        public NamedLocationCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedLocationCollection"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        public NamedLocationCollection(IEnumerable<NamedLocation> items) : base(items)
        {
        }

        /// <summary>
        /// Loads from an XML element.
        /// </summary>
        /// <param name="element">The element from which to load.</param>
        /// <returns>NamedLocationCollection.</returns>
        public static NamedLocationCollection LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            NamedLocationCollection namedLocations = new NamedLocationCollection();
            foreach (var namedLocationElement in element.Elements(
                XName.Get(NamedLocation.XmlStartElement, Global.TelrirexSnippetsNamespaceUri)))
            {
                // Each child is scrubbed through the Name setter, so a nameless entry makes the
                // whole load throw.
                namedLocations.Add(NamedLocation.LoadXml(namedLocationElement));
            }

            return namedLocations;
        }

        /// <summary>
        /// Converts to an XElement object.
        /// </summary>
        /// <returns>An XElement object that represents this collection of named locations.</returns>
        public XElement ToElement()
        {
            // Entries are written in collection order, and an empty collection writes an empty
            // element.
            return new XElement(XName.Get(XmlStartElement, Global.TelrirexSnippetsNamespaceUri),
                                        this.Select(namedLocation => namedLocation.ToElement()));
        }
    }
}
