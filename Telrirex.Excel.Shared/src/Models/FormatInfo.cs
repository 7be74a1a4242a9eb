using GartaDex;
using System;
using System.Drawing;
using System.Xml.Linq;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Contains format information for a single cell
    /// </summary>
    internal class FormatInfo
    {
        /// <summary>
        /// The label used when writing out to xml
        /// </summary>
        public const string XmlStartElement = "format";

        #region XML property names

        /// <summary>
        /// The XML background color element
        /// </summary>
        private const string XmlBackgroundColorElement = "backgroundColor";

        /// <summary>
        /// The XML foreground color element
        /// </summary>
        private const string XmlForegroundColorElement = "foregroundColor";

        /// <summary>
        /// The XML bold attribute
        /// </summary>
        private const string XmlBoldAttribute = "bold";

        /// <summary>
        /// The XML italics attribute
        /// </summary>
        private const string XmlItalicsAttribute = "italics";

        /// <summary>
        /// The XML indent attribute
        /// </summary>
        private const string XmlIndentAttribute = "indent";

        /// <summary>
        /// The number format attribute
        /// </summary>
        private const string XmlNumberFormatAttribute = "numberFormat";

        /// <summary>
        /// The custom number format attribute
        /// </summary>
        private const string XmlCustomNumberFormatAttribute = "customNumberFormat";

        /// <summary>
        /// The XML horizontal alignment attribute
        /// </summary>
        private const string XmlHorizontalAlignmentAttribute = "horizontalAlignment";

        /// <summary>
        /// The XML font size attribute
        /// </summary>
        private const string XmlFontSizeAttribute = "fontSize";

        #endregion XML property names

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public System.Drawing.Color BackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the foreground.
        /// </summary>
        /// <value>The color of the foreground.</value>
        public System.Drawing.Color ForegroundColor { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FormatInfo" /> is bold.
        /// </summary>
        /// <value><c>true</c> if bold; otherwise, <c>false</c>.</value>
        public bool Bold { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FormatInfo" /> is italics.
        /// </summary>
        /// <value><c>true</c> if italics; otherwise, <c>false</c>.</value>
        public bool Italics { get; set; }

        /// <summary>
        /// Gets the indent (in spaces).
        /// </summary>
        /// <value>The indent.</value>
        public int Indent { get; set; }

        /// <summary>
        /// Gets the number format.
        /// </summary>
        /// <value>The number format.</value>
        public NumberFormats NumberFormat { get; set; }

        /// <summary>
        /// Gets the custom number format.
        /// </summary>
        /// <value>The custom number format.</value>
        public string CustomNumberFormat { get; set; }

        /// <summary>
        /// Gets the horizontal alignment.
        /// </summary>
        /// <value>The horizontal alignment.</value>
        public HorizontalAlignments HorizontalAlignment { get; set; }

        /// <summary>
        /// Gets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        public double FontSize { get; set; }

        /// <summary>
        /// Gets the borders.
        /// </summary>
        /// <value>The borders.</value>
        public BorderCollection Borders { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatInfo" /> class.
        /// </summary>
        public FormatInfo()
        {
            // These defaults are what LoadXml keeps for any attribute or element that is missing
            // or fails to parse.
            BackgroundColor = System.Drawing.Color.White;
            ForegroundColor = System.Drawing.Color.Black;
            Bold = false;
            Italics = false;
            Indent = 0;
            NumberFormat = NumberFormats.General;
            HorizontalAlignment = HorizontalAlignments.General;
            CustomNumberFormat = string.Empty;
            // A font size of 0 is the default meaning no size was set.
            FontSize = 0;
            Borders = new BorderCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatInfo"/> class.
        /// </summary>
        /// <param name="borders">if set to <c>true</c> [borders].</param>
        /// <param name="borderColor">Color of the border.</param>
        public FormatInfo(bool borders, System.Drawing.Color borderColor)
            : this()
        {
            // All four edges get style None and weight Thin from the two-argument BorderInfo
            // constructor; only the color differs.
            if (borders)
            {
                Borders.Add(new BorderInfo(BorderIndex.Left, borderColor));
                Borders.Add(new BorderInfo(BorderIndex.Top, borderColor));
                Borders.Add(new BorderInfo(BorderIndex.Right, borderColor));
                Borders.Add(new BorderInfo(BorderIndex.Bottom, borderColor));
            }
        }

        /// <summary>
        /// Loads from XML
        /// </summary>
        /// <param name="element">The element to load from</param>
        /// <returns>A new instance of <see cref="FormatInfo"/> with the loaded parameters</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static FormatInfo LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            FormatInfo formatInfo = new FormatInfo();

            XAttribute? attribute = element.Attribute(XName.Get(XmlBoldAttribute));
            if (attribute != null)
            {
                if (bool.TryParse(attribute.Value, out bool bold))
                {
                    formatInfo.Bold = bold;
                }
            }

            attribute = element.Attribute(XName.Get(XmlItalicsAttribute));
            if (attribute != null)
            {
                if (bool.TryParse(attribute.Value, out bool italics))
                {
                    formatInfo.Italics = italics;
                }
            }

            attribute = element.Attribute(XName.Get(XmlIndentAttribute));
            if (attribute != null)
            {
                if (int.TryParse(attribute.Value, out int indent))
                {
                    formatInfo.Indent = indent;
                }
            }

            attribute = element.Attribute(XName.Get(XmlNumberFormatAttribute));
            if (attribute != null)
            {
                // Unlike the TryParse fields above, this one is handed straight to EnumUtility, so
                // an unknown name behaves however EnumUtility does.
                formatInfo.NumberFormat = EnumUtility.GetValueFromName<NumberFormats>(attribute.Value);
            }

            attribute = element.Attribute(XName.Get(XmlCustomNumberFormatAttribute));
            if (attribute != null)
            {
                formatInfo.CustomNumberFormat = attribute.Value;
            }

            attribute = element.Attribute(XName.Get(XmlHorizontalAlignmentAttribute));
            if (attribute != null)
            {
                formatInfo.HorizontalAlignment = EnumUtility.GetValueFromName<HorizontalAlignments>(attribute.Value);
            }

            attribute = element.Attribute(XName.Get(XmlFontSizeAttribute));
            if (attribute != null)
            {
                // Parses with the current culture. ToElement writes with FontSize.ToString() in
                // the current culture too, so a snippet may not load the same size on a machine
                // with another decimal separator.
                if (double.TryParse(attribute.Value, out double fontSize))
                {
                    formatInfo.FontSize = fontSize;
                }
            }

            XElement? colorElement = element.Element(XName.Get(XmlBackgroundColorElement, Global.TelrirexSnippetsNamespaceUri));
            if (colorElement != null)
            {
                formatInfo.BackgroundColor = ColorExtensions.LoadXml(colorElement);
            }

            colorElement = element.Element(XName.Get(XmlForegroundColorElement, Global.TelrirexSnippetsNamespaceUri));
            if (colorElement != null)
            {
                formatInfo.ForegroundColor = ColorExtensions.LoadXml(colorElement);
            }

            // Borders are kept empty when the element is missing.
            XElement? bordersElement = element.Element(XName.Get(BorderCollection.XmlStartElement, Global.TelrirexSnippetsNamespaceUri));
            if (bordersElement != null)
            {
                formatInfo.Borders = BorderCollection.LoadXml(bordersElement);
            }

            return formatInfo;
        }

        /// <summary>
        /// Copies the specified format.
        /// </summary>
        /// <param name="formatToCopy">The format.</param>
        public void Copy(FormatInfo formatToCopy)
        {
            BackgroundColor = formatToCopy.BackgroundColor;
            Bold = formatToCopy.Bold;
            ForegroundColor = formatToCopy.ForegroundColor;
            HorizontalAlignment = formatToCopy.HorizontalAlignment;
            Indent = formatToCopy.Indent;
            Italics = formatToCopy.Italics;
            NumberFormat = formatToCopy.NumberFormat;
            CustomNumberFormat = formatToCopy.CustomNumberFormat;
            FontSize = formatToCopy.FontSize;
            Borders = BorderCollection.LoadXml(formatToCopy.Borders.ToElement());
        }

        /// <summary>
        /// Converts to element.
        /// </summary>
        /// <returns>An XElement representing this instance.</returns>
        public XElement ToElement()
        {
            XElement element = new XElement(XName.Get(XmlStartElement, Global.TelrirexSnippetsNamespaceUri),
                                                    new XAttribute(XmlBoldAttribute, Bold),
                                                    new XAttribute(XmlItalicsAttribute, Italics),
                                                    new XAttribute(XmlIndentAttribute, Indent),
                                                    new XAttribute(XmlNumberFormatAttribute, NumberFormat.ToString()),
                                                    new XAttribute(XmlCustomNumberFormatAttribute, CustomNumberFormat),
                                                    new XAttribute(XmlHorizontalAlignmentAttribute, HorizontalAlignment.ToString()),
                                                    new XAttribute(XmlFontSizeAttribute, FontSize.ToString()),
                                                    BackgroundColor.ToElement(XmlBackgroundColorElement,
                                                        Global.TelrirexSnippetsNamespaceUri),
                                                    ForegroundColor.ToElement(XmlForegroundColorElement,
                                                        Global.TelrirexSnippetsNamespaceUri),
                                                    Borders.ToElement());

            return element;
        }

        /// <summary>
        /// Determines whether the specified <see cref="FormatInfo"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="FormatInfo"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="FormatInfo"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            FormatInfo formatInfo = (FormatInfo)obj;
            if (!BackgroundColor.EquivalentTo(formatInfo.BackgroundColor))
            {
                return false;
            }

            if (!ForegroundColor.EquivalentTo(formatInfo.ForegroundColor))
            {
                return false;
            }

            if (Bold != formatInfo.Bold)
            {
                return false;
            }

            if (Italics != formatInfo.Italics)
            {
                return false;
            }

            if (Indent != formatInfo.Indent)
            {
                return false;
            }

            if (NumberFormat != formatInfo.NumberFormat)
            {
                return false;
            }

            if (HorizontalAlignment != formatInfo.HorizontalAlignment)
            {
                return false;
            }

            if (CustomNumberFormat != formatInfo.CustomNumberFormat)
            {
                return false;
            }

            if (FontSize != formatInfo.FontSize)
            {
                return false;
            }

            // Borders are compared with CollectionBase's Equals.
            if (!Borders.Equals(formatInfo.Borders))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            return 0 ^
                BackgroundColor.ToArgb().GetHashCode() ^
                ForegroundColor.ToArgb().GetHashCode() ^
                Bold.GetHashCode() ^
                Italics.GetHashCode() ^
                Indent.GetHashCode() ^
                NumberFormat.GetHashCode() ^
                HorizontalAlignment.GetHashCode() ^
                CustomNumberFormat.GetHashCode() ^
                FontSize.GetHashCode() ^
                Borders.GetHashCode();
        }
    }
}
