/*
 * Serializes a collection of NavLink objects as one wrapper element whose children each come from
 * NavLink.ToElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Nav
{
    internal class NavLinkCollection : CollectionBase<NavLink>
    {
        private const string XmlLinkElement = "link";
        private const string XmlNamespace = "http://www.vendor.example/data.nav";

        public NavLinkCollection()
        { }

        public NavLinkCollection(IEnumerable<NavLink> links) : base(links)
        { }

        /// <summary>
        /// Both arguments are required, and an empty string also throws ArgumentNullException. The
        /// wrapper takes the given name and namespace, but every child is named link in the class's
        /// own constant namespace.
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
                List.Select(link => link.ToElement(XmlLinkElement, XmlNamespace)));
        }
    }
}
