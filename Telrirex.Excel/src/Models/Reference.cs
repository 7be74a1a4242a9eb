using System;
using System.Xml.Linq;

using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provides all information for a reference.
    /// </summary>
    internal struct Reference
    {
        #region Constants

        public const string XmlStartElement = "reference";
        public const string XmlIdAttribute = "id";
        private const string XmlAddressModeAttribute = "addressMode";
        private const string XmlNameAttribute = "name";

        #endregion Constants

        #region Properties

        /// <summary>
        /// Reference is a struct, so setting Location on a copy leaves the original unchanged.
        /// </summary>
        private Location myLocation;

        /// <summary>
        /// The location for the named location.
        /// </summary>
        public Location Location
        {
            get
            {
                return myLocation;
            }
            set
            {
                myLocation = value;
            }
        }

        private AddressMode myAddressMode;

        /// <summary>
        /// The address mode for the named location.
        /// </summary>
        public AddressMode AddressMode
        {
            get
            {
                return myAddressMode;
            }
        }

        private string myName;

        /// <summary>
        /// Name of the named location.
        /// </summary>
        public string Name
        {
            get
            {
                return myName;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="location">The referenced location.</param>
        /// <param name="addressMode">The address mode of the reference.</param>
        public Reference(Location location, AddressMode addressMode)
        {
            myName = string.Empty;
            myLocation = location;
            myAddressMode = addressMode;
        }

        /// <summary>
        /// A named reference gets a default Location and Relative mode.
        /// </summary>
        public Reference(string name)
        {
            myName = name;
            myLocation = new Location();
            myAddressMode = AddressMode.Relative;
        }

        #endregion Constructors

        #region LoadXml
        /// <summary>
        /// Create a Reference from an XElement.
        /// </summary>
        /// <param name="element">Element to create from.</param>
        /// <returns>The new Reference.</returns>
        public static Reference LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // The location, addressMode and name parts are all required in the XML, even for a
            // named reference.
            Location location = Location.LoadXml(element.Element(XName.Get("location", LayoutElementInfo.XmlSnippetNamespace)));

            AddressMode addressMode = EnumUtility.GetValueFromName<AddressMode>(
                element.Attribute(XmlAddressModeAttribute).Value);

            string name = element.Attribute(XmlNameAttribute).Value;

            // A non-empty name takes precedence, and the loaded location and address mode are then
            // discarded.
            if(!string.IsNullOrEmpty(name))
                return new Reference(name);

            return new Reference(location, addressMode);
        }

        #endregion LoadXml

        #region ToElement

        /// <summary>
        /// Convert a this NamedReference to an XElement.
        /// </summary>
        /// <returns>The XElement representation of this NamedReference.</returns>
        public XElement ToElement(int id)
        {            
            // The id is passed in by the caller because it belongs to the ReferenceCache key, not
            // to the reference.
            return
                new XElement(XName.Get(XmlStartElement, LayoutElementInfo.XmlSnippetNamespace),
                    new XAttribute(XmlIdAttribute, id),
                    new XAttribute(XmlNameAttribute, Name),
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

            Reference current = (Reference)obj;

            if (!this.Location.Equals(current.Location))
            {
                return false;
            }

            if (this.AddressMode != current.AddressMode)
            {
                return false;
            }

            if (this.Name != current.Name)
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

            hashCode ^= this.Location.GetHashCode();
            hashCode ^= this.AddressMode.GetHashCode();
            // This throws NullReferenceException on a default(Reference), whose Name is null.
            hashCode ^= this.Name.GetHashCode();

            return hashCode;
        }

        #endregion GetHashCode
    }
}
