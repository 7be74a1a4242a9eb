using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provides all information about a single layout element.
    /// </summary>
    internal class LayoutElementInfo
    {
        #region Constants

        /// <summary>
        /// Every element in a snippet document, including those of the other snippet types, lives
        /// in this namespace.
        /// </summary>
        public const string XmlSnippetNamespace = "http://www.belrotia.com/jet.snippets";
        private const string XmlStartElement = "layoutElement";
        private const string XmlValueAttribute = "value";
        private const string XmlReferenceIdsElement = "referenceIds";
        private const string XmlReferenceIdElement = "referenceId";

        #endregion Constants

        #region Properties

        /// <summary>
        /// The value of the layout element.
        /// </summary>
        public string Value { get; private set; }
        /// <summary>
        /// The location for the value.
        /// </summary>
        public Location Location { get; set; }

        private FormatInfo myFormat;

        public FormatInfo Format
        {
            // The getter creates a default format on first read if Format was set to null.
            get { return myFormat ?? (myFormat = new FormatInfo()); }
            set { myFormat = value; }
        }

        public ReferenceIdCollection ReferenceIds { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor with value and location.
        /// </summary>
        /// <param name="value">The expression.</param>
        /// <param name="location">The location of the value.</param>
        public LayoutElementInfo(string value, Location location)
            : this(value, location, new ReferenceIdCollection())
        {
        }

        /// <summary>
        /// Constructor with all properties.
        /// </summary>
        /// <param name="value">The expression.</param>
        /// <param name="location">The location of the value.</param>
        /// <param name="referenceIds">The identifiers of the references used by the value.</param>
        public LayoutElementInfo(string value, Location location, IEnumerable<int> referenceIds)
        {
            // A null value is stored as an empty string, so Value is never null.
            if (value == null)
            {
                value = string.Empty;
            }

            this.Value = value;
            this.Location = location;
            Format = new FormatInfo();
            ReferenceIds = new ReferenceIdCollection(referenceIds);
        }

        #endregion Constructors

        #region Methods

        #region LoadXml
        /// <summary>
        /// Create a LayoutElementInfo from an XElement.
        /// </summary>
        /// <param name="element">Element to create from.</param>
        /// <returns>The new LayoutElementInfo.</returns>
        public static LayoutElementInfo LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            string value = string.Empty;

            XAttribute valueAttribute = element.Attribute(XmlValueAttribute);
            if (valueAttribute != null)
            {
                value = valueAttribute.Value;
            }

            // Location.LoadXml gets the location child as it is, including null when the child is
            // missing.
            Location location =
                Location.LoadXml(element.Element(XName.Get("location", XmlSnippetNamespace)));

            // The referenceIds element is required: a missing one throws NullReferenceException,
            // and a non-integer id throws FormatException.
            var referenceIds = new List<int>(from referenceIdElement in
                element.Element(XName.Get(XmlReferenceIdsElement, XmlSnippetNamespace)).Elements
                (XName.Get(XmlReferenceIdElement, XmlSnippetNamespace))
                    select
                        Int32.Parse(referenceIdElement.Value));

            // The format set here replaces the default FormatInfo that the constructor made.
            var newLayoutElementInfo = new LayoutElementInfo(value, location, referenceIds)
            {
                Format = FormatInfo.LoadXml(element.Element(XName.Get("format", XmlSnippetNamespace)))
            };
            
            return newLayoutElementInfo;
        }

        #endregion LoadXml

        #region ToElement

        /// <summary>
        /// Convert a this LayoutElementInfo to an XElement.
        /// </summary>
        /// <returns>The XElement representation of this LayoutElementInfo.</returns>
        public XElement ToElement()
        {
            return
                new XElement(XName.Get(XmlStartElement, XmlSnippetNamespace),
                    new XAttribute(XmlValueAttribute, this.Value),
                    this.Location.ToElement(),
                    new XElement(XName.Get(XmlReferenceIdsElement, XmlSnippetNamespace),
                        from id in this.ReferenceIds
                        select
                            new XElement(XName.Get(XmlReferenceIdElement, XmlSnippetNamespace), id)),
                    this.Format.ToElement());
        }

        #endregion ToElement
        
        #region Equals

        /// <summary>
        /// Compare this to another object.
        /// </summary>
        /// <param name="obj">The object to compare this to.</param>
        /// <returns>True if the two objects are the same.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            LayoutElementInfo current = (LayoutElementInfo)obj;

            // ReferenceIds plays no part in equality or the hash code.
            if (!this.Value.IsEquivalentTo(current.Value))
            {
                return false;
            }

            if (!this.Location.Equals(current.Location))
            {
                return false;
            }

            if (!this.Format.Equals(current.Format))
            {
                return false;
            }

            return true;
        }

        #endregion Equals

        #region GetHashCode

        /// <summary>
        /// Computer hash code.
        /// </summary>
        /// <returns>The computed hash code.</returns>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Value);
            hashCode ^= this.Location.GetHashCode();
            hashCode ^= this.Format.GetHashCode();

            return hashCode;
        }

        #endregion GetHashCode

        #endregion Methods
    }
}
