/*
 * Serializes nested link filters as one wrapper element, with each child produced recursively by
 * NavLinkFilter.ToElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Nav
{
    internal class NavLinkFilterCollection : CollectionBase<NavLinkFilter>
    {
        private const string XmlLinkFilterElement = "linkFilter";
        private const string XmlNamespace = "http://www.vendor.example/data.nav";

        public NavLinkFilterCollection()
        { }

        public NavLinkFilterCollection(IEnumerable<NavLinkFilter> linkFilters) : base(linkFilters)
        { }

        /// <summary>
        /// A null or empty name or namespaceName throws ArgumentNullException. Children are always
        /// named linkFilter in the class's constant namespace, whatever namespace the wrapper uses.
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
                List.Select(linkFilter => linkFilter.ToElement(XmlLinkFilterElement, XmlNamespace)));
        }
    }
}
