/*
 * Holds the display settings for one cell format: colors, bold, italics, indent, number format,
 * alignment, font size and borders. LoadXml starts from the constructor's defaults and overrides
 * only what the element supplies, while ToElement writes every setting, so each value it writes is
 * there for LoadXml to read back. Equals and GetHashCode compare colors by channel values. Copy
 * pulls every setting from another instance and rebuilds its borders through XML.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provides all information for a formats settings.
    /// </summary>
    internal class FormatInfo
    {
        #region Constants

        /// <summary>
        /// ToElement names its root with this, but LoadXml reads whatever element it is handed and
        /// never checks the name.
        /// </summary>
        public const string XmlStartElement = "format";

        // Children element
        private const string XmlBackgroundColorElement = "backgroundColor";
        /// <summary>
        /// Both colors are child elements in the snippet namespace, read and written through
        /// ColorExtensions.
        /// </summary>
        private const string XmlForegroundColorElement = "foregroundColor";

        // Attributes
        private const string XmlBoldAttribute = "bold";
        /// <summary>
        /// Each of these attribute names is used by both LoadXml and ToElement, so changing one
        /// changes the stored format in both directions.
        /// </summary>
        private const string XmlItalicsAttribute = "italics";
        private const string XmlIndentAttribute = "indent";
        private const string XmlNumberFormatAttribute = "numberFormat";
        private const string XmlCustomNumberFormatAttribute = "customNumberFormat";
        private const string XmlHorizontalAlignmentAttribute = "horizontalAlignment";
        private const string XmlFontSizeAttribute = "fontSize";

        #endregion Constants

        #region Properties

        /// <summary>
        /// Background color.
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Foreground color.
        /// </summary>
        public Color ForegroundColor { get; set; }

        /// <summary>
        /// Is text bold?
        /// </summary>
        public bool Bold { get; set; }

        /// <summary>
        /// Is text italic?
        /// </summary>
        public bool Italics { get; set; }

        /// <summary>
        /// Indent.
        /// </summary>
        public int Indent { get; set; }

        /// <summary>
        /// The number format.
        /// </summary>
        public NumberFormats NumberFormat { get; set; }

        /// <summary>
        /// If NumberFormats.UserDefined this is the user defined format.
        /// </summary>
        public string CustomNumberFormat { get; set; }

        /// <summary>
        /// Horizontal alignment.
        /// </summary>
        public HorizontalAlignments HorizontalAlignment { get; set; }

        /// <summary>
        /// Font size.
        /// </summary>
        public double FontSize { get; set; }

        /// <summary>
        /// Starts as an empty collection; LoadXml replaces it only when a borders child exists, and
        /// Copy rebuilds it from the source's XML.
        /// </summary>
        public BorderCollection Borders { get; set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FormatInfo()
        {
            // LoadXml keeps these defaults for any missing attribute or child element, and for
            // bool, int or double attributes whose text fails to parse.
            BackgroundColor = Color.White;
            ForegroundColor = Color.Black;
            Bold = false;
            Italics = false;
            Indent = 0;
            NumberFormat = NumberFormats.General;
            HorizontalAlignment = HorizontalAlignments.General;
            // Empty rather than null, so ToElement can build its attribute (XAttribute rejects a
            // null value) and GetHashCode can call GetHashCode on it.
            CustomNumberFormat = string.Empty;
            FontSize = 0;
            this.Borders = new BorderCollection();
        }

        /// <summary>
        /// With borders true, adds left, top, right and bottom borders in the given color, each
        /// with style None and weight Thin from BorderInfo's two-argument constructor. With false,
        /// borderColor is ignored and Borders stays empty.
        /// </summary>
        public FormatInfo(bool borders, Color borderColor)
            : this()
        {
            if (borders)
            {
                Borders.Add(new BorderInfo(BorderIndex.Left, borderColor));
                Borders.Add(new BorderInfo(BorderIndex.Top, borderColor));
                Borders.Add(new BorderInfo(BorderIndex.Right, borderColor));
                Borders.Add(new BorderInfo(BorderIndex.Bottom, borderColor));
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Create a FormatInfo from an XElement.
        /// </summary>
        /// <param name="element">Element to create from.</param>
        /// <returns>The new FormatInfo.</returns>
        public static FormatInfo LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            FormatInfo formatInfo = new FormatInfo();

            XAttribute boldAttribute = element.Attribute(XmlBoldAttribute);
            if (boldAttribute != null)
            {
                bool temp;
                // bool.TryParse ignores case, so both "True" and the "true" that ToElement writes
                // parse; any other text leaves Bold false.
                if (bool.TryParse(boldAttribute.Value, out temp))
                {
                    formatInfo.Bold = temp;
                }
            }

            XAttribute italicsAttribute = element.Attribute(XmlItalicsAttribute);
            if (italicsAttribute != null)
            {
                bool temp;
                if (bool.TryParse(italicsAttribute.Value, out temp))
                {
                    formatInfo.Italics = temp;
                }
            }

            XAttribute indentAttribute = element.Attribute(XmlIndentAttribute);
            if (indentAttribute != null)
            {
                int temp;
                // An unparsable indent such as "2.5" leaves Indent at 0.
                if (int.TryParse(indentAttribute.Value, out temp))
                {
                    formatInfo.Indent = temp;
                }
            }

            XAttribute numberFormatAttribute = element.Attribute(XmlNumberFormatAttribute);
            if (numberFormatAttribute != null)
            {
                // The enum is stored by name, matching the NumberFormat.ToString() that ToElement
                // writes.
                formatInfo.NumberFormat = EnumUtility.GetValueFromName<NumberFormats>(numberFormatAttribute.Value);
            }

            XAttribute customNumberFormatAttribute = element.Attribute(XmlCustomNumberFormatAttribute);
            if (customNumberFormatAttribute != null)
            {
                // Taken verbatim, even when NumberFormat isn't UserDefined.
                formatInfo.CustomNumberFormat = customNumberFormatAttribute.Value;
            }

            XAttribute horizontalAlignmentAttribute = element.Attribute(XmlHorizontalAlignmentAttribute);
            if (horizontalAlignmentAttribute != null)
            {
                formatInfo.HorizontalAlignment = EnumUtility.GetValueFromName<HorizontalAlignments>(horizontalAlignmentAttribute.Value);
            }

            XAttribute fontSizeAttribute = element.Attribute(XmlFontSizeAttribute);
            if (fontSizeAttribute != null)
            {
                double temp;
                // Double.TryParse here and FontSize.ToString() in ToElement both use the current
                // culture, so a size such as 10.5 reads back as the same number under the culture
                // that wrote it.
                if (Double.TryParse(fontSizeAttribute.Value, out temp))
                {
                    formatInfo.FontSize = temp;
                }
            }

            XElement backgroundColorElement = element.Element(XName.Get(XmlBackgroundColorElement, LayoutElementInfo.XmlSnippetNamespace));
            if (backgroundColorElement != null)
            {
                // ColorExtensions.LoadXml defaults any missing channel, so an empty
                // backgroundColor element yields opaque black, not the white default.
                formatInfo.BackgroundColor = ColorExtensions.LoadXml(backgroundColorElement);
            }

            XElement foregroundColorElement = element.Element(XName.Get(XmlForegroundColorElement, LayoutElementInfo.XmlSnippetNamespace));
            if (foregroundColorElement != null)
            {
                formatInfo.ForegroundColor = ColorExtensions.LoadXml(foregroundColorElement);
            }

            XElement bordersElemnt = element.Element(XName.Get("borders", LayoutElementInfo.XmlSnippetNamespace));
            if (bordersElemnt != null)
                formatInfo.Borders= BorderCollection.LoadXml(bordersElemnt);

            return formatInfo;
        }

        /// <summary>
        /// Copy this to an existing FormatInfo
        /// </summary>
        /// <param name="formatToCopy">The FormatInfo to copy to.</param>
        public void Copy(FormatInfo formatToCopy)
        {
            // Values flow from formatToCopy into this instance; a null argument throws
            // NullReferenceException here, before anything is changed.
            this.BackgroundColor = formatToCopy.BackgroundColor;
            this.Bold = formatToCopy.Bold;
            this.ForegroundColor = formatToCopy.ForegroundColor;
            this.HorizontalAlignment = formatToCopy.HorizontalAlignment;
            this.Indent = formatToCopy.Indent;
            this.Italics = formatToCopy.Italics;
            this.NumberFormat = formatToCopy.NumberFormat;
            this.CustomNumberFormat = formatToCopy.CustomNumberFormat;
            this.FontSize = formatToCopy.FontSize;
            // Borders are rebuilt by writing the source's collection to XML and loading it back,
            // instead of assigning the same collection reference. The color and scalar values
            // above are plain copies.
            this.Borders = BorderCollection.LoadXml(formatToCopy.Borders.ToElement());
        }

        /// <summary>
        /// Convert a this FormatInfo to an XElement.
        /// </summary>
        /// <returns>The XElement representation of this FormatInfo.</returns>
        public XElement ToElement()
        {
            // Every property is written, defaults included. Attributes come first, then the
            // background, foreground and borders children, but LoadXml finds each one by name and
            // doesn't depend on that order.
            return
                new XElement(XName.Get(XmlStartElement, LayoutElementInfo.XmlSnippetNamespace),
                    new XAttribute(XmlBoldAttribute, this.Bold),
                    new XAttribute(XmlItalicsAttribute, this.Italics),
                    new XAttribute(XmlIndentAttribute, this.Indent),
                    new XAttribute(XmlNumberFormatAttribute, this.NumberFormat.ToString()),
                    new XAttribute(XmlCustomNumberFormatAttribute, this.CustomNumberFormat),
                    new XAttribute(XmlHorizontalAlignmentAttribute, this.HorizontalAlignment.ToString()),
                    new XAttribute(XmlFontSizeAttribute, this.FontSize.ToString()),
                    this.BackgroundColor.ToElement(XmlBackgroundColorElement, LayoutElementInfo.XmlSnippetNamespace),
                    this.ForegroundColor.ToElement(XmlForegroundColorElement, LayoutElementInfo.XmlSnippetNamespace),
                    this.Borders.ToElement()
                );
        }

        /// <summary>
        /// Compare this to another object.
        /// </summary>
        /// <param name="obj">The object to compare this to.</param>
        /// <returns>True if the two objects are the same.</returns>
        public override bool Equals(object obj)
        {
            // The exact type check means an instance of a derived class never equals a FormatInfo,
            // and vice versa.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            FormatInfo current = (FormatInfo)obj;

            // Colors match by ARGB channels through EquivalentTo, which is why GetHashCode hashes
            // ToArgb rather than the Color itself.
            if (!this.BackgroundColor.EquivalentTo(current.BackgroundColor))
            {
                return false;
            }

            if (!this.ForegroundColor.EquivalentTo(current.ForegroundColor))
            {
                return false;
            }

            if (this.Bold != current.Bold)
            {
                return false;
            }

            if (this.Italics != current.Italics)
            {
                return false;
            }

            if (this.Indent != current.Indent)
            {
                return false;
            }

            if (this.NumberFormat != current.NumberFormat)
            {
                return false;
            }

            if (this.HorizontalAlignment != current.HorizontalAlignment)
            {
                return false;
            }

            // The != operator compares ordinally and case-sensitively, so "mmm" and "MMM" count as
            // different formats.
            if (CustomNumberFormat != current.CustomNumberFormat)
            {
                return false;
            }

            if (FontSize != current.FontSize)
            {
                return false;
            }

            if (!Borders.Equals(current.Borders))
                return false;

            return true;
        }

        /// <summary>
        /// Return the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Fields are combined by XOR, which ignores order and cancels equal terms. Bold and
            // Italics both true give 1 ^ 1 = 0, the same as both false, and swapping the two
            // colors keeps the hash; Equals still tells these apart.
            int hashCode = 0;

            hashCode ^= this.BackgroundColor.ToArgb().GetHashCode();
            hashCode ^= this.ForegroundColor.ToArgb().GetHashCode();
            hashCode ^= this.Bold.GetHashCode();
            hashCode ^= this.Italics.GetHashCode();
            hashCode ^= this.Indent.GetHashCode();
            hashCode ^= this.NumberFormat.GetHashCode();
            hashCode ^= this.HorizontalAlignment.GetHashCode();
            // String hashing is case-sensitive, consistent with the != test in Equals, and needs
            // CustomNumberFormat to be non-null.
            hashCode ^= this.CustomNumberFormat.GetHashCode();
            hashCode ^= this.FontSize.GetHashCode();
            hashCode ^= this.Borders.GetHashCode();

            return hashCode;
        }

        #endregion Methods
    }
}
