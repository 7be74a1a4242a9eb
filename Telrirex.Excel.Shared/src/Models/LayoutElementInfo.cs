using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Contains information about a cell related to its layout
    /// </summary>
    internal class LayoutElementInfo
    {
        /// <summary>
        /// The namespace for the snippets (<see cref="CellSnippets"/>)
        /// </summary>
        public const string XmlSnippetNamespace = Global.TelrirexSnippetsNamespaceUri;

        /// <summary>
        /// The default element start
        /// </summary>
        private const string XmlStartElement = "layoutElement";

        /// <summary>
        /// The value attribute
        /// </summary>
        private const string XmlValueAttribute = "value";

        /// <summary>
        /// The reference ids element
        /// </summary>
        private const string XmlReferenceIdsElement = "referenceIds";

        /// <summary>
        /// The id element
        /// </summary>
        private const string XmlReferenceIdElement = "referenceId";

        #region public properties

        /// <summary>
        /// Gets the value of the cell
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; private set; }

        /// <summary>
        /// Gets the location of the cell
        /// </summary>
        /// <value>The location.</value>
        public Location Location { get; set; }

        /// <summary>
        /// Gets the references that this cell has
        /// </summary>
        /// <value>The reference ids.</value>
        public ReferenceIdCollection ReferenceIds { get; private set; }

        /// <summary>
        /// Gets or sets the format info.
        /// </summary>
        /// <value>The format.</value>
        public FormatInfo Format
        {
            // Created on first read, so Format never returns null even after it has been set to
            // null.
            get => myFormat ?? (myFormat = new FormatInfo());
            set => myFormat = value;
        }

        #endregion public properties

        private FormatInfo? myFormat;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutElementInfo"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="location">The location.</param>
        public LayoutElementInfo(string value, Location location) : this(value, location, new ReferenceIdCollection())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutElementInfo"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="location">The location.</param>
        /// <param name="referenceIds">The reference ids.</param>
        public LayoutElementInfo(string value, Location location, IEnumerable<int> referenceIds)
        {
            if (value == null)
            {
                // A null value is stored as empty, so Equals and GetHashCode can rely on Value not
                // being null.
                value = string.Empty;
            }

            Value = value;
            Location = location;
            Format = new FormatInfo();
            ReferenceIds = new ReferenceIdCollection(referenceIds);
        }

        /// <summary>
        /// Loads from XML
        /// </summary>
        /// <param name="element">The element to load from</param>
        /// <returns>A new instance of <see cref="LayoutElementInfo"/> with the loaded parameters</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static LayoutElementInfo LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            string value = string.Empty;
            XAttribute? attribute = element.Attribute(XName.Get(XmlValueAttribute));
            if (attribute != null)
            {
                value = attribute.Value;
            }

            Location location = Location.LoadXml(element.Element(
                XName.Get(Snippets.LocationElement, XmlSnippetNamespace)));

            // Throws if the referenceIds element is missing, because the null sequence reaches the
            // List constructor. A non-integer id throws from int.Parse.
            List<int> idList = new List<int>(element.Element(XName.Get(XmlReferenceIdsElement,
                    XmlSnippetNamespace))?.Elements(
                XName.Get(XmlReferenceIdElement, XmlSnippetNamespace))
                .Select(referenceIdElement =>
                int.Parse(referenceIdElement.Value))!);

            LayoutElementInfo layoutElement = new LayoutElementInfo(value, location, idList);

            // If the format element is missing, FormatInfo.LoadXml throws ArgumentNullException.
            layoutElement.Format = FormatInfo.LoadXml(element.Element(XName.Get(FormatInfo.XmlStartElement,
                XmlSnippetNamespace)));

            return layoutElement;
        }

        /// <summary>
        /// Converts to element.
        /// </summary>
        /// <returns>XElement.</returns>
        public XElement ToElement()
        {
            XElement element = new XElement(XName.Get(XmlStartElement, XmlSnippetNamespace),
                                                    new XAttribute(XmlValueAttribute, Value),
                                                    Location.ToElement(),
                                                    new XElement(XName.Get(XmlReferenceIdsElement, XmlSnippetNamespace),
                                                        this.ReferenceIds.Select(id => new XElement(
                                                            XName.Get(XmlReferenceIdElement, XmlSnippetNamespace), id))),
                                                    Format.ToElement());

            return element;
        }

        /// <summary>
        /// Determines whether the specified <see cref="LayoutElementInfo"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="LayoutElementInfo"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="LayoutElementInfo"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            LayoutElementInfo layout = ((LayoutElementInfo)obj);
            // Reference ids are left out of both equality and the hash.
            if (!Value.IsEquivalentTo(layout.Value))
            {
                return false;
            }

            if (!Location.Equals(layout.Location))
            {
                return false;
            }

            return (Format.Equals(layout.Format));
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a
        /// hash table.</returns>
        public override int GetHashCode()
        {
            return 0 ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode(Value) ^ Location.GetHashCode() ^ Format.GetHashCode();
        }
    }
}
