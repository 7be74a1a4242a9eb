using System;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Contains the location and the name of a location
    /// </summary>
    internal class NamedLocation
    {
        /// <summary>
        /// The label used when writing out to xml
        /// </summary>
        public const string XmlStartElement = "namedLocation";

        #region XML property names

        /// <summary>
        /// The XML name attribute
        /// </summary>
        private const string XmlNameAttribute = "name";

        /// <summary>
        /// The XML address mode attribute
        /// </summary>
        private const string XmlAddressModeAttribute = "addressMode";

        /// <summary>
        /// The XML sheet relative to all sheets attribute
        /// </summary>
        private const string XmlIsSheetLocalAttribute = "isSheetLocal";

        #endregion XML property names

        #region public properties

        /// <summary>
        /// Gets or sets the object's name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get => myName ?? (myName = string.Empty); set => myName = ScrubName(value); }

        /// <summary>
        /// Gets or sets the Location
        /// </summary>
        /// <value>The location.</value>
        public Location Location { get; set; }

        /// <summary>
        /// Gets or sets the address mode
        /// </summary>
        /// <value>The address mode.</value>
        public AddressMode AddressMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NamedLocation" /> is on sheet only.
        /// </summary>
        /// <value><c>true</c> if this instance is only for the sheet, <c>false</c> for the entire workbook.</value>
        public bool IsSheetLocal { get; set; }

        #endregion public properties

        /// <summary>
        /// Null until a name is set; the getter turns that into an empty string.
        /// </summary>
        private string? myName;

        /// <summary>
        /// Loads from XML
        /// </summary>
        /// <param name="element">The element to load from</param>
        /// <returns>A new instance of <see cref="NamedLocation"/> with the loaded parameters</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static NamedLocation LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            NamedLocation namedLocation = new NamedLocation();

            namedLocation.Name = element.Attribute(XName.Get(XmlNameAttribute))?.Value;

            XAttribute? attribute = element.Attribute(XName.Get(XmlIsSheetLocalAttribute));
            if (attribute != null)
            {
                // bool.Parse throws on anything other than true or false, in any case; missing
                // means false.
                namedLocation.IsSheetLocal = bool.Parse(attribute.Value);
            }

            XAttribute? addressModeAttribute = element.Attribute(XName.Get(XmlAddressModeAttribute));
            XElement locationElement = element.Element(XName.Get(Snippets.LocationElement,
                Global.TelrirexSnippetsNamespaceUri));

            // A missing addressMode attribute passes null to EnumUtility.
            namedLocation.AddressMode =
                EnumUtility.GetValueFromName<AddressMode>(addressModeAttribute?.Value);
            namedLocation.Location = Location.LoadXml(locationElement);

            return namedLocation;
        }


        /// <summary>
        /// Checks the name string to determine if it is a valid Excel name.
        /// If it is not valid, then we correct it.
        /// </summary>
        /// <param name="name">The string to check.</param>
        /// <returns>An Excel valid name string.</returns>
        public static string ScrubName(string name)
        {
            string leadingCharacters = string.Empty;

            // Empty and whitespace names throw, so the Name setter and LoadXml both reject a
            // missing name.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(XmlNameAttribute);
            }

            // Prefixes "_" to names that start with a digit, are a lone R or C, or look like an
            // R1C1 or A1 address. For example "AB12" becomes "_AB12".
            if (Regex.IsMatch(name, @"^\d+.?") ||
                (name.Length == 1 &&
                 (name.ToUpperInvariant() == "R" || name.ToUpperInvariant() == "C")) ||
                Regex.IsMatch(name, @"^[Rr]\d+[Cc]\d+$") ||
                Regex.IsMatch(name, @"^[A-Za-z]{1,3}\d+$"))
            {
                leadingCharacters = "_";
            }
            else if (name.StartsWith("\\"))
            {
                // A leading backslash is kept as is, and only the rest of the name is scrubbed.
                leadingCharacters = "\\";
                name = name.Substring(1);
            }

            //http://stackoverflow.com/questions/25400518/why-is-c-sharp-regex-treating-a-as-a-special-character
            string newName = leadingCharacters + Regex.Replace(name, @"[^\p{L}\d\._]", "_");

            // 255 is the length limit here; the prefix counts toward it, so a long name loses
            // characters at the end.
            if (newName.Length > 255)
            {
                return newName.Substring(0, 255);
            }

            return newName;
        }

        /// <summary>
        /// Converts to element.
        /// </summary>
        /// <returns>XElement.</returns>
        public XElement ToElement()
        {
            XElement element = new XElement(XName.Get(XmlStartElement, Global.TelrirexSnippetsNamespaceUri),
                                            new XAttribute(XmlNameAttribute, Name),
                                            new XAttribute(XmlIsSheetLocalAttribute, IsSheetLocal.ToString()),
                                            new XAttribute(XmlAddressModeAttribute, AddressMode.ToString()),
                                            Location.ToElement());

            return element;
        }

        /// <summary>
        /// Determines whether the specified <see cref="NamedLocation"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="NamedLocation"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="NamedLocation"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            NamedLocation namedLocation = (NamedLocation)obj;
            // Equality and the hash depend only on the name; location and mode are ignored. The
            // hash is case-sensitive, so it only fits an equivalence that is case-sensitive as
            // well.
            return Name.IsEquivalentTo(namedLocation.Name);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }
}
