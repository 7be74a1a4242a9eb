using System;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Contains reference information about a location referred to in a formula
    /// </summary>
    internal struct Reference
    {
        /// <summary>
        /// The label used when writing out to xml
        /// </summary>
        public const string XmlStartElement = "reference";

        /// <summary>
        /// The identifier attribute for element
        /// </summary>
        public const string XmlIdAttribute = "id";

        private const string XmlAddressModeAttribute = "addressMode";
        private const string XmlNameAttribute = "name";

        private Location myLocation;

        /// <summary>
        /// Only Location can be changed after construction; as the type is a struct, the setter
        /// changes a copy unless it is called on a variable.
        /// </summary>
        public Location Location { get => myLocation; set => myLocation = value; }
        public AddressMode AddressMode { get; }
        public string Name { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Reference"/> struct.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="addressMode">The address mode.</param>
        public Reference(Location location, AddressMode addressMode)
        {
            // An empty name marks a location reference. LoadXml relies on this to choose a
            // constructor.
            Name = string.Empty;
            myLocation = location;
            AddressMode = addressMode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Reference"/> struct.
        /// </summary>
        /// <param name="name">The name.</param>
        public Reference(string name)
        {
            this.Name = name;
            this.myLocation = default;
            // A named reference gets a default location and Relative mode, whatever the XML held.
            this.AddressMode = AddressMode.Relative;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Reference"/> struct with a relative location.
        /// </summary>
        /// <param name="location">The location.</param>
        public Reference(Location location) : this(location, AddressMode.Relative)
        {
        }

        /// <summary>
        /// Loads from XML
        /// </summary>
        /// <param name="element">The element to load from</param>
        /// <returns>A new instance of <see cref="Reference"/> with the loaded parameters</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static Reference LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            Location location = Location.LoadXml(element.Element(
                XName.Get(Snippets.LocationElement, Global.TelrirexSnippetsNamespaceUri)));
            // Both attributes are required: a missing one throws NullReferenceException when its
            // value is read.
            AddressMode addressMode = EnumUtility.GetValueFromName<AddressMode>(
                element.Attribute(XName.Get(XmlAddressModeAttribute)).Value);
            string name = element.Attribute(XName.Get(XmlNameAttribute)).Value;

            // A non-empty name wins over the location and mode, which are then discarded.
            if (string.IsNullOrEmpty(name))
            {
                return new Reference(location, addressMode);
            }

            return new Reference(name);
        }

        /// <summary>
        /// Converts to element.
        /// </summary>
        /// <param name="id">The identifier of the reference that this represents.</param>
        /// <returns>XElement.</returns>
        public XElement ToElement(int id)
        {
            // The id lives only in the XML. It is not stored on the struct and LoadXml does not
            // read it back.
            XElement element = new XElement(XName.Get(XmlStartElement, Global.TelrirexSnippetsNamespaceUri),
                new XAttribute(XmlIdAttribute, id),
                new XAttribute(XmlNameAttribute, this.Name),
                new XAttribute(XmlAddressModeAttribute, this.AddressMode.ToString()),
                Location.ToElement());
            return element;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Reference"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Reference"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="Reference"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }

            Reference reference = (Reference)obj;
            if (!Location.Equals(reference.Location))
            {
                return false;
            }

            if (this.AddressMode != reference.AddressMode)
            {
                return false;
            }

            if (Name != reference.Name)
                return false;
            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            return 0 ^ Location.GetHashCode() ^ this.AddressMode.GetHashCode() ^ Name.GetHashCode();
        }
    }
}
