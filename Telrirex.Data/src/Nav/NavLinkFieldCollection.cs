/*
 * Serializes link fields as one wrapper element holding one child per field, in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Nav
{
    internal class NavLinkFieldCollection : CollectionBase<NavLinkField>
    {
        private const string XmlLinkFieldElement = "linkField";
        private const string XmlLinkSumElement = "linkSum";
        private const string XmlNamespace = "http://www.vendor.example/data.nav";

        public NavLinkFieldCollection()
        { }

        public NavLinkFieldCollection(IEnumerable<NavLinkField> linkFields) : base(linkFields)
        { }

        /// <summary>
        /// A null or empty argument throws ArgumentNullException. Each child's name depends on the
        /// field's runtime type: a NavLinkSumField becomes linkSum and any other field becomes
        /// linkField. Both use the class's constant namespace, not namespaceName.
        /// </summary>
        public XElement ToElement(string name, string namespaceName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException("namespaceName");
            }

            return new XElement(XName.Get(name, namespaceName),
                List.Select(linkField => linkField.ToElement(
                    linkField is NavLinkSumField ? XmlLinkSumElement : XmlLinkFieldElement,
                    XmlNamespace)));
        }
    }
}
