using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Telrirex.Excel.Models;
using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provides all information for a named lcoation
    /// </summary>
    internal class NamedLocation
    {
        #region Constants

        public const string XmlStartElement = "namedLocation";
        private const string XmlNameAttribute = "name";
        private const string XmlAddressModeAttribute = "addressMode";
        private const string XmlIsSheetLocalAttribute = "isSheetLocal";

        #endregion Constants

        #region Properties

        private string myName;
        /// <summary>
        /// The name of the named location.
        /// </summary>
        public string Name 
        { 
            get
            {
                // A name that was never set reads as an empty string rather than null.
                return myName ?? (myName = string.Empty);
            }
            set
            {
                // Every assigned name goes through ScrubName, so a null or blank value throws.
                myName = ScrubName(value); 
            }
        }

        /// <summary>
        /// The location for the named location.
        /// </summary>
        public Location Location { get; set; }

        /// <summary>
        /// The address mode for the named location.
        /// </summary>
        public AddressMode AddressMode { get; set; }

        /// <summary>
        /// Is the named location local to its sheet.
        /// </summary>
        public bool IsSheetLocal { get; set; }

        #endregion Properties

        #region LoadXml

        /// <summary>
        /// Create a NamedLocation from an XElement.
        /// </summary>
        /// <param name="element">Element to create from.</param>
        /// <returns>The new NamedLocation.</returns>
        public static NamedLocation LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            NamedLocation namedLocation = new NamedLocation();

            // The name and addressMode attributes are required; when either is missing this throws
            // NullReferenceException.
            namedLocation.Name = element.Attribute(XmlNameAttribute).Value;
            XAttribute isSheetLocalAttribute = element.Attribute(XmlIsSheetLocalAttribute);
            if (isSheetLocalAttribute != null)
            {
                // bool.Parse throws FormatException on anything other than true or false.
                namedLocation.IsSheetLocal = bool.Parse(isSheetLocalAttribute.Value);
            }

            namedLocation.AddressMode = EnumUtility.GetValueFromName<AddressMode>(
                element.Attribute(XmlAddressModeAttribute).Value);

            namedLocation.Location 
                = Location.LoadXml(element.Element(XName.Get("location", LayoutElementInfo.XmlSnippetNamespace)));

            return namedLocation;
        }

        #endregion LoadXml

        public static string ScrubName(string name)
        {
            string beginningSpecialChars = string.Empty;
            // The exception reports the XML attribute name "name" as the parameter name.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(XmlNameAttribute);
            }

            // Names that could be read as a number, a lone R or C, an R1C1 address, or an A1 style
            // address such as "AB12" get a leading underscore.
            if (Regex.IsMatch(name, @"^\d+.?") || (name.Length == 1 && (name.ToUpperInvariant() == "R" || name.ToUpperInvariant() == "C")) || Regex.IsMatch(name, @"^[Rr]\d+[Cc]\d+$") || Regex.IsMatch(name, @"^[A-Za-z]{1,3}\d+$"))
            {
                beginningSpecialChars = "_";
            }
            else if (name.StartsWith(@"\"))
            {
                // A leading backslash is kept as it is and stripped before the replacement, so it
                // is not turned into an underscore.
                beginningSpecialChars = @"\";
                name = name.Substring(1);
            }
            // If there was a character replaced (including if it was the starting _),  return the string with that character
            // Matches to characters in all languages, digits, periods, AND underscores (which is also a valid character)
            string scrubbedName = beginningSpecialChars + Regex.Replace(name, @"[^\p{L}\d\._]", "_");

            // Cell names can only be 255 characters long.
            if (scrubbedName.Length > 255)
                return scrubbedName.Substring(0, 255);

            return scrubbedName;
        }
        #region ToElement

        /// <summary>
        /// Convert a this NamedREference to an XElement.
        /// </summary>
        /// <returns>The XElement representation of this NamedReference.</returns>
        public XElement ToElement()
        {
            return
                new XElement(XName.Get(XmlStartElement, LayoutElementInfo.XmlSnippetNamespace),
                    new XAttribute(XmlNameAttribute, Name),
                    new XAttribute(XmlIsSheetLocalAttribute, IsSheetLocal.ToString()),
                    new XAttribute(XmlAddressModeAttribute, AddressMode.ToString()),
                    Location.ToElement());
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

            NamedLocation current = (NamedLocation)obj;

            // Equality and the hash code depend on Name alone; Location, AddressMode and
            // IsSheetLocal are ignored.
            if (!this.Name.IsEquivalentTo(current.Name))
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
            return this.Name.GetHashCode();
        }

        #endregion GetHashCode
    }
}
