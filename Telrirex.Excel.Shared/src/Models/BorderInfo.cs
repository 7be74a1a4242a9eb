using GartaDex;
using System;
using System.Drawing;
using System.Xml.Linq;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Contains the information necessary to make a border (except for the range).
    /// </summary>
    internal class BorderInfo
    {
        /// <summary>
        /// The label used when writing out to xml
        /// </summary>
        public const string XmlStartElement = "border";

        /// <summary>
        /// Gets or sets the object's Border index.
        /// </summary>
        /// <value>The object's Border index.</value>
        public BorderIndex Index { get; set; }

        /// <summary>
        /// Gets or sets the object's Border style.
        /// </summary>
        /// <value>The border style.</value>
        public BorderStyle Style { get; set; }

        /// <summary>
        /// Gets or sets the object's BorderWieght.
        /// </summary>
        /// <value>The border weight.</value>
        public BorderWeight Weight { get; set; }

        /// <summary>
        /// Gets or sets the object's color.
        /// </summary>
        /// <value>The color.</value>
        public System.Drawing.Color Color { get; set; }

        /// <summary>
        /// The XML index attribute
        /// </summary>
        private const string XmlIndexAttribute = "index";

        /// <summary>
        /// The XML style attribute
        /// </summary>
        private const string XmlStyleAttribute = "style";

        /// <summary>
        /// The XML weight attribute
        /// </summary>
        private const string XmlWeightAttribute = "weight";

        /// <summary>
        /// The XML color element
        /// </summary>
        private const string XmlColorElement = "color";

        /// <summary>
        /// Constructs a new BorderInfo
        /// </summary>
        public BorderInfo() : this(BorderIndex.Left, System.Drawing.Color.Black) { }

        /// <summary>
        /// Constructs a new BorderInfo
        /// </summary>
        /// <param name="index">Border index</param>
        /// <param name="color">Color of the border</param>
        public BorderInfo(BorderIndex index, System.Drawing.Color color) : this(index, BorderStyle.None,
            BorderWeight.Thin, color) { }

        /// <summary>
        /// Constructs a new BorderInfo
        /// </summary>
        /// <param name="index">Border index</param>
        /// <param name="style">Border style</param>
        /// <param name="weight">Weight of the border</param>
        /// <param name="color">Color of the border</param>
        public BorderInfo(BorderIndex index, BorderStyle style, BorderWeight weight, System.Drawing.Color color)
        {
            Index = index;
            Style = style;
            Weight = weight;
            Color = color;
        }

        /// <summary>
        /// Loads from XML
        /// </summary>
        /// <param name="element">The element to load from</param>
        /// <returns>A new instance of <see cref="BorderInfo"/> with the loaded parameters</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static BorderInfo LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Starts from the defaults of Left, None, Thin and Black, so any missing attribute
            // keeps its default.
            BorderInfo border = new BorderInfo();

            // Attributes are read without a namespace, while the color child element is read in
            // the snippets namespace; ToElement writes them the same way.
            XAttribute? attribute = element.Attribute(XName.Get(XmlIndexAttribute));
            if (attribute != null)
            {
                border.Index = EnumUtility.GetValueFromName<BorderIndex>(attribute.Value);
            }

            attribute = element.Attribute(XName.Get(XmlStyleAttribute));
            if (attribute != null)
            {
                border.Style = EnumUtility.GetValueFromName<BorderStyle>(attribute.Value);
            }

            attribute = element.Attribute(XName.Get(XmlWeightAttribute));
            if (attribute != null)
            {
                border.Weight = EnumUtility.GetValueFromName<BorderWeight>(attribute.Value);
            }

            XElement? colorElement = element.Element(XName.Get(XmlColorElement, Global.TelrirexSnippetsNamespaceUri));
            if (colorElement != null)
            {
                border.Color = ColorExtensions.LoadXml(colorElement);
            }

            return border;
        }

        /// <summary>
        /// Converts to element.
        /// </summary>
        /// <returns>XElement.</returns>
        public XElement ToElement()
        {
            // Enums are written by their names, which is the form that LoadXml parses back.
            XElement element = new XElement(XName.Get(XmlStartElement, Global.TelrirexSnippetsNamespaceUri),
                                                    new XAttribute(XmlIndexAttribute, Index),
                                                    new XAttribute(XmlStyleAttribute, Style),
                                                    new XAttribute(XmlWeightAttribute, Weight),
                                                    Color.ToElement(XmlColorElement, Global.TelrirexSnippetsNamespaceUri));

            return element;
        }

        /// <summary>
        /// Determines whether the specified <see cref="BorderInfo"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="BorderInfo"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="BorderInfo"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            BorderInfo border = (BorderInfo)obj;
            if (Index != border.Index)
            {
                return false;
            }

            if (Style != border.Style)
            {
                return false;
            }

            if (Weight != border.Weight)
            {
                return false;
            }

            // Colors are compared by ARGB components only, so a named color and an unnamed color
            // with the same values count as equal.
            if (!Color.EquivalentTo(border.Color))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a
        /// hash table.</returns>
        public override int GetHashCode()
        {
            // ToArgb keeps the hash equal for colors that are equal under EquivalentTo.
            return 0 ^
                Index.GetHashCode() ^
                Style.GetHashCode() ^
                Weight.GetHashCode() ^
                Color.ToArgb().GetHashCode();
        }
    }
}
