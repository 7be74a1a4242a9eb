namespace TalbeTia {
	using System;
	using System.Text.RegularExpressions;
	using System.Xml.Linq;
	using GartaDex;

	/// <summary>
	/// Encapsulates a named location defined in a layout.
	/// </summary>
	internal class NamedLocation {
		#region Public Constants

		/// <summary>
		/// The start element to indicate the start of this type in the XElement.
		/// </summary>
		public const string XmlStartElement = "namedLocation";

		#endregion

		#region XML Element and Attribute Names

		private const string XmlNameAttribute = "name";
		private const string XmlAddressModeAttribute = "addressMode";
		private const string XmlIsSheetLocalAttribute = "isSheetLocal";

		#endregion XML Element and Attribute Names

		private string myName;

		/// <summary>
		/// Gets or sets the name of the defined named location.
		/// </summary>
		public string Name {
			// Never returns null, since an unset name reads as empty. The setter always scrubs, so
			// assigning a null or blank name throws ArgumentNullException.
			get { return myName ?? (myName = String.Empty); }
			set { myName = ScrubName(value); }
		}

		/// <summary>
		/// Gets or sets the composite Snippet that defines the tabular layout of the data to be
		/// added to the report relative to the cell address that specifies the upper most left
		/// hand corner of the data to be rendered into the Excel report.
		/// </summary>
		public Location Location { get; set; }

		/// <summary>
		/// Gets or sets the address mode in which the cell address that specifies the upper most
		/// left hand corner of the data to be rendered should be interpreted: relative or
		/// absolute.
		/// </summary>
		public AddressMode AddressMode { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Name is sheet local true or workbook global
		/// </summary>
		public bool IsSheetLocal { get; set; }

		/// <summary>
		/// Gets the <see cref="NamedLocation"/> that was encapsulated in xml.
		/// </summary>
		/// <param name="element">The element containing the xml definition for the <see cref="NamedLocation"/>.</param>
		/// <returns>The <see cref="NamedLocation"/> that was encapsulated in xml.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		public static NamedLocation LoadXml(XElement element) {
			if (element == null) {
				throw new ArgumentNullException("element");
			}
			NamedLocation namedLocation = new NamedLocation();
			// The name and addressMode attributes are required, and a missing one throws
			// NullReferenceException. The loaded name goes through ScrubName again via the setter.
			namedLocation.Name = element.Attribute(XmlNameAttribute).Value;

			// Add a sheet local attribute
			XAttribute sheetLocalAttribute = element.Attribute(XmlIsSheetLocalAttribute);
			if (sheetLocalAttribute != null) {
				// Boolean.Parse, unlike the TryParse used in FormatInfo, throws FormatException on
				// any text other than true or false.
				namedLocation.IsSheetLocal = Boolean.Parse(sheetLocalAttribute.Value);
			}

			namedLocation.AddressMode =
				EnumUtility.GetValueFromName<AddressMode>(element.Attribute(XmlAddressModeAttribute).Value);
			namedLocation.Location = Location.LoadXml(element.Element((XNamespace)LayoutElementInfo.XmlSnippetNamespace + "location"));
			return namedLocation;
		}

		/// <summary>
		/// Scrubs a name and makes sure that it conforms to Excel naming conventions.
		/// </summary>
		/// <param name="name">The name to scrub</param>
		/// <returns>The scrubbed name that conforms to the Excel naming conventions</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <c>null</c>.</exception>
		public static string ScrubName(string name) {
			String prefix = String.Empty;
			if (String.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(XmlNameAttribute);
			}
			// Names Excel could read as a number or a cell reference get a leading underscore.
			// This covers names that start with a digit ("3Q" becomes "_3Q"), a lone R or C, an
			// R1C1 reference ("r2c3" becomes "_r2c3") and an A1 reference with up to three letters
			// ("AB12" becomes "_AB12").
			if (Regex.IsMatch(name, "^\\d+.?") || (name.Length == 1 && (name.ToUpperInvariant() == "R" || name.ToUpperInvariant() == "C")) || Regex.IsMatch(name, @"^[Rr]\d+[Cc]\d+$") || Regex.IsMatch(name, @"^[A-Za-z]{1,3}\d+$")) {
				prefix = "_";
			} else if (name.StartsWith("\\")) {
				// A leading backslash is kept and only the rest is scrubbed, so a lone backslash
				// comes back unchanged.
				prefix = "\\";
				name = name.Substring(1);
			}
			// Any character other than a letter, digit, dot or underscore becomes an underscore,
			// so "Sales 2019-Q1" becomes "Sales_2019_Q1".
			string scrubbedName = prefix + Regex.Replace(name, @"[^\p{L}\d\._]", "_");

			// A range name can only be 255 characters long, so be sure to cut it off if longer.
			if (scrubbedName.Length > 255) {
				return scrubbedName.Substring(0, 255);
			}

			return scrubbedName;
		}

		/// <summary>
		/// Converts the NamedLocation to an XElement
		/// </summary>
		/// <returns>Returns the NamedLocation as an XElement</returns>
		public XElement ToElement() {
			return new XElement(
				 (XNamespace)LayoutElementInfo.XmlSnippetNamespace + XmlStartElement,
				 new XAttribute(XmlNameAttribute, Name),
				 new XAttribute(XmlIsSheetLocalAttribute, IsSheetLocal.ToString()),
				 new XAttribute(XmlAddressModeAttribute, AddressMode.ToString()),
				 Location.ToElement()
			);
		}

		/// <summary>
		/// Determines whether the specified <see cref="NamedLocation"/> is equal to this <see cref="NamedLocation"/>.
		/// </summary>
		/// <param name="obj">The object to compare with the current <see cref="NamedLocation"/>.</param>
		/// <returns> <c>true</c> if the specified object is equal to the current <see cref="NamedLocation"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj) {
			// If parameter is null return false.
			if ((obj == null) || GetType() != obj.GetType()) {
				return false;
			}

			NamedLocation namedLocation = (NamedLocation)obj;

			// Only the name is compared. Location, address mode and sheet scope are ignored, so
			// two entries with the same name are equal.
			if (!Name.IsEquivalentTo(namedLocation.Name)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode() {
			return Name.GetHashCode();
		}
	}
}
