using System;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provide border information.
    /// </summary>
    internal class BorderInfo
    {
        #region Constants

        public const string XmlStartElement = "border";
        private const string XmlIndexAttribute = "index";
        private const string XmlStyleAttribute = "style";
        private const string XmlWeightAttribute = "weight";
        private const string XmlColorElement = "color";

        #endregion Constants

        #region Properties

        /// <summary>
        /// Index of the border line.
        /// </summary>
        public BorderIndex Index { get; set; }

        /// <summary>
        /// The line style.
        /// </summary>
        public BorderStyle Style { get; set; }

        /// <summary>
        /// The weight of the border line.
        /// </summary>
        public BorderWeight Weight { get; set; }

        /// <summary>
        /// The border color.
        /// </summary>
        public Color Color { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BorderInfo()
            : this(BorderIndex.Left, System.Drawing.Color.Black)
        {
        }

        /// <summary>
        /// Constructor with border index and border color.
        /// </summary>
        /// <param name="index">Index of the border line.</param>
        /// <param name="color">The border color.</param>
        public BorderInfo(BorderIndex index, System.Drawing.Color color)
            : this(index, BorderStyle.None, BorderWeight.Thin, color)
        {
        }

        /// <summary>
        /// Constructor with border index, border style, border weight and border color.
        /// </summary>
        /// <param name="index">Index of the border line.</param>
        /// <param name="style">Style of the border line.</param>
        /// <param name="weight">Weight of the border line.</param>
        /// <param name="color">The border color.</param>
        public BorderInfo(BorderIndex index, BorderStyle style, BorderWeight weight, System.Drawing.Color color)
        {
            Index = index;
            Style = style;
            Weight = weight;
            Color = color;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Create a BorderInfo from an XElement.
        /// </summary>
        /// <param name="element">Element to create from.</param>
        /// <returns>The new BorderInfo.</returns>
        public static BorderInfo LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Start from the defaults (left edge, no line style, thin weight, black) so any
            // attribute or child missing from the XML keeps its default value.
            BorderInfo borderInfo = new BorderInfo();

            // Index is an attribute
            XAttribute indexAttribute = element.Attribute(XmlIndexAttribute);
            if (indexAttribute != null)
            {
                // The index, style and weight attributes are written by ToElement as enum names,
                // so they are read back through EnumUtility by name.
                borderInfo.Index = EnumUtility.GetValueFromName<BorderIndex>(indexAttribute.Value);
            }

            // Style is an attribute
            XAttribute styleAttribute = element.Attribute(XmlStyleAttribute);
            if (styleAttribute != null)
            {
                borderInfo.Style = EnumUtility.GetValueFromName<BorderStyle>(styleAttribute.Value);
            }

            // Weight is an attribute
            XAttribute weightAttribute = element.Attribute(XmlWeightAttribute);
            if (weightAttribute != null)
            {
                borderInfo.Weight = EnumUtility.GetValueFromName<BorderWeight>(weightAttribute.Value);
            }

            // Color is an element
            XElement colorElement = element.Element(XName.Get(BorderInfo.XmlColorElement, LayoutElementInfo.XmlSnippetNamespace));
            if (colorElement != null)
            {
                borderInfo.Color = ColorExtensions.LoadXml(colorElement);
            }

            return borderInfo;
        }

        /// <summary>
        /// Convert a this BorderInfo to an XElement.
        /// </summary>
        /// <returns>The XElement representation of this BorderInfo.</returns>
        public XElement ToElement()
        {
            // The attribute and child names here must match the ones LoadXml reads, or a saved
            // border will not load back the same way.
            return
                new XElement(XName.Get(BorderInfo.XmlStartElement, LayoutElementInfo.XmlSnippetNamespace),
                    new XAttribute(XmlIndexAttribute, this.Index),
                    new XAttribute(XmlStyleAttribute, this.Style),
                    new XAttribute(XmlWeightAttribute, this.Weight),
                    this.Color.ToElement(BorderInfo.XmlColorElement, LayoutElementInfo.XmlSnippetNamespace)
                );
        }

        /// <summary>
        /// Compare this to another object.
        /// </summary>
        /// <param name="obj">The object to compare this to.</param>
        /// <returns>True if the two objects are the same.</returns>
        public override bool Equals(object obj)
        {
            // The exact-type check keeps a subclass instance from ever comparing equal to a plain
            // BorderInfo.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            BorderInfo current = (BorderInfo)obj;

            if (this.Index != current.Index)
            {
                return false;
            }

            if (this.Style != current.Style)
            {
                return false;
            }

            if (this.Weight != current.Weight)
            {
                return false;
            }

            // Colors are compared by their ARGB channels only, so a named color and an ARGB color
            // with the same channel values count as equal.
            if (!this.Color.EquivalentTo(current.Color))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compute the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The fields are combined with XOR, so two borders that differ only in which fields
            // swap values can share a hash code.
            int hashCode = 0;

            hashCode ^= this.Index.GetHashCode();
            hashCode ^= this.Style.GetHashCode();
            hashCode ^= this.Weight.GetHashCode();
            // ToArgb keeps the hash equal for colors that EquivalentTo treats as equal.
            hashCode ^= this.Color.ToArgb().GetHashCode();

            return hashCode;
        }

        #endregion Methods
    }
}
