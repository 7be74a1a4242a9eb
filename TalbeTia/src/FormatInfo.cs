namespace TalbeTia {
	using System;
	using System.Drawing;
	using GartaDex;
	using System.Xml.Linq;

	/// <summary>
	/// Encapsulates the format properties for a spreadsheet cell.
	/// </summary>
	internal class FormatInfo {

		#region Public Constants

		/// <summary>
		/// The start element to indicate the start of this type in the XElement.
		/// </summary>
		public const string XmlStartElement = "format";

		#endregion

		#region XML Element and Attribute Names

		private const string XmlBackgroundColorElement = "backgroundColor";
		private const string XmlForegroundColorElement = "foregroundColor";
		private const string XmlBoldAttribute = "bold";
		private const string XmlItalicsAttribute = "italics";
		private const string XmlIndentAttribute = "indent";
		private const string XmlNumberFormatAttribute = "numberFormat";
		private const string XmlCustomNumberFormatAttribute = "customNumberFormat";
		private const string XmlHorizontalAlignmentAttribute = "horizontalAlignment";
		private const string XmlFontSizeAttribute = "fontSize";

		#endregion XML Element and Attribute Names

		/// <summary>
		/// Gets or sets the background color of the cell.
		/// </summary>
		public Color BackgroundColor { get; set; }

		/// <summary>
		/// Gets or sets the foreground color of the cell.
		/// </summary>
		public Color ForegroundColor { get; set; }

		/// <summary>
		/// Gets or sets whether the cell is bold.
		/// </summary>
		public bool Bold { get; set; }

		/// <summary>
		/// Gets or sets whether the cell is italics.
		/// </summary>
		public bool Italics { get; set; }

		/// <summary>
		/// Gets or sets the number of tabs to indent.
		/// </summary>
		public int Indent { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="NumberFormats">number format</see> of the cell.
		/// </summary>
		public NumberFormats NumberFormat { get; set; }

		/// <summary>
		/// Gets or sets the custom <see cref="NumberFormats">number format</see> of the cell.
		/// </summary>
		public string CustomNumberFormat { get; set; }

		/// <summary>
		/// Gets or sets the horizontal alignment of the cell.
		/// </summary>
		public HorizontalAlignments HorizontalAlignment { get; set; }

		/// <summary>
		/// Gets or sets the font size of the cell. If the font size is not set (0), then the default font size is used.
		/// </summary>
		public double FontSize { get; set; }

		/// <summary>
		/// Gets or sets the borders of the cell
		/// </summary>
		public BorderCollection Borders { get; set; }

		/// <summary>
		/// Initializes a new instance of the FormatInfo class.
		/// </summary>
		public FormatInfo() {
			// These defaults are also what LoadXml keeps for any attribute or child element that
			// is missing or fails to parse. Changing one here changes how partial XML loads.
			BackgroundColor = Color.White;
			ForegroundColor = Color.Black;
			Bold = false;
			Italics = false;
			Indent = 0;
			NumberFormat = NumberFormats.General;
			HorizontalAlignment = HorizontalAlignments.General;
			CustomNumberFormat = String.Empty;
			// Zero means no explicit size, so the cell keeps the default font size.
			FontSize = 0;
			// A new format starts with no borders. The two-argument constructor adds all four
			// sides.
			Borders = new BorderCollection();
		}

		/// <summary>
		/// Constructor to create a layout element with the requested cell borders
		/// </summary>
		/// <param name="borders">The requested borders for the cell</param>
		/// <param name="borderColor">Requested border color</param>
		public FormatInfo(bool borders, Color borderColor)
			: this() {
			// When borders is false the collection stays empty and borderColor is ignored.
			if (borders) {
				Borders.Add(new BorderInfo(BorderIndex.Left, borderColor));
				Borders.Add(new BorderInfo(BorderIndex.Top, borderColor));
				Borders.Add(new BorderInfo(BorderIndex.Right, borderColor));
				Borders.Add(new BorderInfo(BorderIndex.Bottom, borderColor));
			}
		}

		/// <summary>
		/// Gets the <see cref="FormatInfo"/> that was encapsulated in xml.
		/// </summary>
		/// <param name="element">The element containing the xml definition for the <see cref="FormatInfo"/>.</param>
		/// <returns>The <see cref="FormatInfo"/> that was encapsulated in xml.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		public static FormatInfo LoadXml(XElement element) {
			if (element == null) {
				throw new ArgumentNullException("element");
			}

			// Start from the defaults so each attribute below overrides only when it is present
			// and valid.
			FormatInfo format = new FormatInfo();

			// Parse the bold attribute
			XAttribute boldAttribute = element.Attribute(XmlBoldAttribute);
			if (boldAttribute != null) {
				bool bold;
				// TryParse rather than Parse, so a value such as "yes" leaves Bold false instead
				// of failing the whole load.
				if (bool.TryParse(boldAttribute.Value, out bold)) {
					format.Bold = bold;
				}
			}

			// Parse the italics attribute
			XAttribute italicsAttribute = element.Attribute(XmlItalicsAttribute);
			if (italicsAttribute != null) {
				bool italics;
				if (bool.TryParse(italicsAttribute.Value, out italics)) {
					format.Italics = italics;
				}
			}

			// Parse the indent attribute
			XAttribute indentAttribute = element.Attribute(XmlIndentAttribute);
			if (indentAttribute != null) {
				int indent;
				// A non-integer indent such as "2.5" leaves Indent at 0.
				if (int.TryParse(indentAttribute.Value, out indent)) {
					format.Indent = indent;
				}
			}

			// Parse the number format attribute
			XAttribute numberFormatAttribute = element.Attribute(XmlNumberFormatAttribute);
			if (numberFormatAttribute != null) {
				format.NumberFormat = EnumUtility.GetValueFromName<NumberFormats>(numberFormatAttribute.Value);
			}

			// Parse the custom number format attribute
			XAttribute customNumberFormatAttribute = element.Attribute(XmlCustomNumberFormatAttribute);
			if (customNumberFormatAttribute != null) {
				format.CustomNumberFormat = customNumberFormatAttribute.Value;
			}

			// Parse the Horizontal Alignment attribute
			XAttribute HorizontalAlignmentAttribute = element.Attribute(XmlHorizontalAlignmentAttribute);
			if (HorizontalAlignmentAttribute != null) {
				format.HorizontalAlignment = EnumUtility.GetValueFromName<HorizontalAlignments>(HorizontalAlignmentAttribute.Value);
			}

			// Parse the font size attribute
			XAttribute fontSizeAttribute = element.Attribute(XmlFontSizeAttribute);
			if (fontSizeAttribute != null) {
				double fontSize;
				// Parsed with the current culture, the same culture ToElement uses when it writes
				// FontSize.ToString().
				if (double.TryParse(fontSizeAttribute.Value, out fontSize)) {
					format.FontSize = fontSize;
				}
			}

			// Parse the background color
			XElement backgroundElement = element.Element((XNamespace)LayoutElementInfo.XmlSnippetNamespace + XmlBackgroundColorElement);
			if (backgroundElement != null) {
				format.BackgroundColor = ColorExtensions.LoadXml(backgroundElement);
			}

			// Parse the foreground color
			XElement foregroundElement = element.Element((XNamespace)LayoutElementInfo.XmlSnippetNamespace + XmlForegroundColorElement);
			if (foregroundElement != null) {
				format.ForegroundColor = ColorExtensions.LoadXml(foregroundElement);
			}

			// Parse the border colors
			XElement borders = element.Element((XNamespace)LayoutElementInfo.XmlSnippetNamespace + "borders");
			if (borders != null) {
				format.Borders = BorderCollection.LoadXml(borders);
			}

			return format;
		}

		/// <summary>
		/// Copies every format property onto this instance. A null formatToCopy throws
		/// NullReferenceException at the first line.
		/// </summary>
		public void Copy(FormatInfo formatToCopy) {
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
		/// Gets an <see cref="XElement"/> that encapsulates the <see cref="FormatInfo"/>.
		/// </summary>
		/// <returns>An <see cref="XElement"/> that encapsulates the <see cref="FormatInfo"/>.</returns>
		public XElement ToElement() {
			// Every attribute is written even when it holds its default, so LoadXml reads back the
			// same values.
			XElement formatElement = new XElement((XNamespace)LayoutElementInfo.XmlSnippetNamespace + XmlStartElement,
				new XAttribute(XmlBoldAttribute, Bold),
				new XAttribute(XmlItalicsAttribute, Italics),
				new XAttribute(XmlIndentAttribute, Indent),
				new XAttribute(XmlNumberFormatAttribute, NumberFormat.ToString()),
				new XAttribute(XmlCustomNumberFormatAttribute, CustomNumberFormat),
				new XAttribute(XmlHorizontalAlignmentAttribute, HorizontalAlignment.ToString()),
				new XAttribute(XmlFontSizeAttribute, FontSize.ToString()),
				BackgroundColor.ToElement(XmlBackgroundColorElement, LayoutElementInfo.XmlSnippetNamespace),
				ForegroundColor.ToElement(XmlForegroundColorElement, LayoutElementInfo.XmlSnippetNamespace),
				Borders.ToElement());

			return formatElement;
		}

		/// <summary>
		/// Determines whether the specified <see cref="FormatInfo"/> is equal to this <see cref="FormatInfo"/>.
		/// </summary>
		/// <param name="obj">The object to compare with the current <see cref="FormatInfo"/>.</param>
		/// <returns> <c>true</c> if the specified object is equal to the current <see cref="FormatInfo"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj) {
			// If parameter is null return false.
			if ((obj == null) || GetType() != obj.GetType()) {
				return false;
			}

			FormatInfo formatInfo = (FormatInfo)obj;

			// Color's == also compares whether a color is named, so Color.White and the same ARGB
			// value built from numbers are unequal under ==. Colors here go through EquivalentTo
			// instead.
			if (!BackgroundColor.EquivalentTo(formatInfo.BackgroundColor)) {
				return false;
			}

			if (!ForegroundColor.EquivalentTo(formatInfo.ForegroundColor)) {
				return false;
			}

			if (Bold != formatInfo.Bold) {
				return false;
			}

			if (Italics != formatInfo.Italics) {
				return false;
			}

			if (Indent != formatInfo.Indent) {
				return false;
			}

			if (NumberFormat != formatInfo.NumberFormat) {
				return false;
			}

			if (HorizontalAlignment != formatInfo.HorizontalAlignment) {
				return false;
			}

			if (CustomNumberFormat != formatInfo.CustomNumberFormat) {
				return false;
			}

			if (FontSize != formatInfo.FontSize) {
				return false;
			}
			if (!Borders.Equals(formatInfo.Borders)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode() {
			// XOR of the member hashes, where equal contributions cancel. For example, Bold and
			// Italics both true give 1 ^ 1 = 0, the same as both false.
			return 0
				^ BackgroundColor.ToArgb().GetHashCode()
				^ ForegroundColor.ToArgb().GetHashCode()
				^ Bold.GetHashCode()
				^ Italics.GetHashCode()
				^ Indent.GetHashCode()
				^ NumberFormat.GetHashCode()
				^ HorizontalAlignment.GetHashCode()
				^ CustomNumberFormat.GetHashCode()
				^ FontSize.GetHashCode()
				^ Borders.GetHashCode();
		}
	}
}
