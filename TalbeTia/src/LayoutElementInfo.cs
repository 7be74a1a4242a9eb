namespace TalbeTia {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;
	using GartaDex;

	/// <summary>
	/// Encapsulates information about an element defined in a layout.
	/// </summary>
	internal class LayoutElementInfo {

		#region Public Constants

		/// <summary>
		/// The namespace in which all Jet Snippet XML resides.
		/// </summary>
		public const string XmlSnippetNamespace = "http://www.vendor.example/snippets";

		/// <summary>
		/// The start element to indicate the start of this type in the XElement.
		/// </summary>
		private const string XmlStartElement = "layoutElement";

		/// <summary>
		/// The xml attribute to hold the value of this element
		/// </summary>
		private const string XmlValueAttribute = "value";

		/// <summary>
		/// The xml element to hold the reference Ids of this element
		/// </summary>
		private const string XmlReferenceIdsElement = "referenceIds";

		/// <summary>
		/// The xml element to hold an individual reference Id value
		/// </summary>
		private const string XmlReferenceIdElement = "referenceId";

		#endregion Public Constants

		/// <summary>
		/// Gets the value that is being added to the report.
		/// </summary>
		public string Value { get; private set; }

		/// <summary>
		/// Gets or sets the composite Snippet that defines the tabular layout of the data to be added to the
		/// report relative to the cell address that specifies the upper most left hand corner of the
		/// data to be rendered into the Excel report.
		/// </summary>
		public Location Location { get; set; }

		/// <summary>
		/// Gets a collection of one or more integers that identify one or more reference nodes that
		/// are defined explicitly in the layout.
		/// </summary>
		public ReferenceIdCollection ReferenceIds { get; private set; }

		private FormatInfo myFormat;

		/// <summary>
		/// Gets or sets the Format to apply to the cell element.
		/// </summary>
		public FormatInfo Format {
			// The format is created on first read, so callers never see null, even after setting
			// it to null.
			get { return myFormat ?? (myFormat = new FormatInfo()); }
			set { myFormat = value; }
		}

		/// <summary>
		/// Initializes a new instance of the LayoutElementInfo class.
		/// </summary>
		/// <param name="value">The value for the cell.</param>
		/// <param name="location">The location for the cell.</param>
		public LayoutElementInfo(string value, Location location) :
			this(value, location, new ReferenceIdCollection()) {
		}

		/// <summary>
		/// Initializes a new instance of the LayoutElementInfo class.
		/// </summary>
		/// <param name="value">The display value of the cell.</param>
		/// <param name="location">The location of the cell.</param>
		/// <param name="referenceIds">The reference IDs that this value should track.</param>
		public LayoutElementInfo(string value, Location location, IEnumerable<int> referenceIds) {
			// A null value is stored as empty, so Equals and GetHashCode use Value without a null
			// check.
			if (value == null) {
				value = String.Empty;
			}
			Value = value;
			Location = location;
			// LoadXml replaces this default through its object initializer, which runs after the
			// constructor.
			Format = new FormatInfo();

			ReferenceIds = new ReferenceIdCollection(referenceIds);
		}

		/// <summary>
		/// Loads a layout element from an XML location 
		/// </summary>
		/// <param name="element">The XML element to use to load the layout</param>
		/// <returns>The loaded layout element</returns>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		public static LayoutElementInfo LoadXml(XElement element) {
			if (element == null) {
				throw new ArgumentNullException("element");
			}

			// A missing value attribute loads as an empty string.
			string value = String.Empty;
			XAttribute valueAttribute = element.Attribute(XmlValueAttribute);
			if (valueAttribute != null) {
				value = valueAttribute.Value;
			}

			Location location = Location.LoadXml(element.Element(XName.Get("location", XmlSnippetNamespace)));

			// The referenceIds element is required: without it Element returns null and this
			// throws NullReferenceException. Each id must be an integer or int.Parse throws
			// FormatException. An empty referenceIds element gives an empty list.
			List<int> referenceIds = new List<int>(
				element.Element(XName.Get(XmlReferenceIdsElement, XmlSnippetNamespace)).Elements(
				XName.Get(XmlReferenceIdElement, XmlSnippetNamespace)).Select(
				referenceIdElement => int.Parse(referenceIdElement.Value)));

			// A missing format element reaches FormatInfo.LoadXml as null, which throws
			// ArgumentNullException.
			return new LayoutElementInfo(value, location, referenceIds) {
				Format = FormatInfo.LoadXml(element.Element(XName.Get(FormatInfo.XmlStartElement, XmlSnippetNamespace)))
			};
		}

		/// <summary>
		/// Returns an XElement that contains this layout element.
		/// </summary>
		/// <returns>An XElement that contains this layout element.</returns>
		public XElement ToElement() {
			XElement element = new XElement(XName.Get(XmlStartElement, XmlSnippetNamespace),
				new XAttribute(XmlValueAttribute, Value),
				Location.ToElement(),
				new XElement(XName.Get(XmlReferenceIdsElement, XmlSnippetNamespace),
					(from id in ReferenceIds
					 select new XElement(XName.Get(XmlReferenceIdElement, XmlSnippetNamespace),
					 id))),
					Format.ToElement());
			return element;
		}

		/// <summary>
		/// Determines whether the specified <see cref="LayoutElementInfo"/> is equal to this <see cref="LayoutElementInfo"/>.
		/// </summary>
		/// <param name="obj">The object to compare with the current <see cref="LayoutElementInfo"/>.</param>
		/// <returns> <c>true</c> if the specified object is equal to the current <see cref="LayoutElementInfo"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj) {
			// If parameter is null return false.
			if ((obj == null) || GetType() != obj.GetType()) {
				return false;
			}

			LayoutElementInfo elementLayoutInfo = (LayoutElementInfo)obj;

			// ReferenceIds are not compared, so two elements that differ only in their reference
			// ids are equal.
			if (!Value.IsEquivalentTo(elementLayoutInfo.Value)) {
				return false;
			}

			if (!Location.Equals(elementLayoutInfo.Location)) {
				return false;
			}

			if (!Format.Equals(elementLayoutInfo.Format)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode() {
			// Hashes the same three members that Equals compares, and ReferenceIds are left out
			// here too.
			return 0
				^ Value.GetHashCode()
				^ Location.GetHashCode()
				^ Format.GetHashCode();
		}
	}
}
