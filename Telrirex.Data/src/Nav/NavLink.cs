/*
 * Pairs a required field with an optional link field. The pair is written as an XML element with
 * field numbers as attributes, and the class defines value equality over both fields.
 */
using System;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Nav
{    
    internal class NavLink
    {
        private const string XmlFieldAttribute = "field";
        private const string XmlLinkFieldAttribute = "linkField";

        public NavFieldInfo Field { get; private set; }
        public NavFieldInfo LinkField { get; private set; }

        /// <summary>
        /// Only field is checked; linkField may be null. The exception's parameter name comes from
        /// the attribute constant, whose text matches the parameter name.
        /// </summary>
        public NavLink(NavFieldInfo field, NavFieldInfo linkField)
        {
            if (field == null)
            {
                throw new ArgumentNullException(XmlFieldAttribute);
            }

            Field = field;
            LinkField = linkField;
        }

        public XElement ToElement(string name, string namespaceName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException(nameof(namespaceName));
            }

            // The link field attribute is written only when LinkField is not null.
            return new XElement(XName.Get(name, namespaceName),
                                new XAttribute(XmlFieldAttribute, Field.Number),
                                LinkField == null ? null : new XAttribute(XmlLinkFieldAttribute, LinkField.Number));
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            NavLink link = (NavLink)obj;
            // Links are equal when their fields match and their link fields are either both null
            // or both set and equal. The XOR is true when exactly one link field is null, so
            // negating it rejects that case before LinkField.Equals is reached.
            return Field.Equals(link.Field) && !(LinkField == null ^ link.LinkField == null) && (LinkField == null || LinkField.Equals(link.LinkField));
        }

        public override int GetHashCode()
        {
            // A null link field contributes 0, which keeps the hash consistent with Equals.
            return 0 ^ Field.GetHashCode() ^ (LinkField == null ? 0 : LinkField.GetHashCode());
        }
    }
}
