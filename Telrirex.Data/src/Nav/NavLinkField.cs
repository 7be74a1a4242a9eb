/*
 * An identified reference to a field that carries a settable value. It serializes as an element
 * holding the id and the field number. Its identity is the id alone, compared without regard to
 * case.
 */
using System;
using System.Xml.Linq;

namespace Telrirex.Data.Nav
{    
    internal class NavLinkField
    {
        private const string XmlIdAttribute = "id";
        private const string XmlFieldAttribute = "field";

        public string Id { get; private set; }
        public NavFieldInfo Field { get; private set; }
        public virtual object Value { get; set; }

        /// <summary>
        /// Both arguments are required, and an empty id is rejected the same way as a null one.
        /// </summary>
        public NavLinkField(string id, NavFieldInfo field)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(XmlIdAttribute);
            }
            if (field == null)
            {
                throw new ArgumentNullException(XmlFieldAttribute);
            }

            Id = id;
            Field = field;
        }

        /// <summary>
        /// Value is not written. The sum-field subclass extends the element by calling this method
        /// first.
        /// </summary>
        public virtual XElement ToElement(string name, string namespaceName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException(nameof(namespaceName));
            }

            return new XElement(XName.Get(name, namespaceName), new XAttribute(XmlIdAttribute, Id),   
                                new XAttribute(XmlFieldAttribute, Field.Number));
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            NavLinkField linkField = (NavLinkField)obj;
            // Field and Value are ignored here, so link fields with ids Total and TOTAL are equal
            // even if they point at different fields.
            return Id.Equals(linkField.Id, StringComparison.CurrentCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Upper-casing the id gives ids that differ only by case the same hash, matching the
            // case-insensitive Equals.
            return Id.ToUpper().GetHashCode();
        }
    }
}
