/*
 * Holds string-valued filters and serializes them to XML. ToElement builds an element with the
 * given name and namespace, containing one fixed-name child per filter in list order, each
 * produced by the filter's own ToElement. Both the name and the namespace must be non-empty, or
 * ArgumentNullException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Nav
{
	internal class NavStringFilterCollection : CollectionBase<NavFilterInfo<string>>
	{
		private const string XmlFilterElement = "filter";

		public NavStringFilterCollection()
		{
		}

		public NavStringFilterCollection(IEnumerable<NavFilterInfo<string>> filters) : base(filters)
		{
		}

		public XElement ToElement(string name, string namespaceName)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (!string.IsNullOrEmpty(namespaceName))
			{
				return new XElement(
					XName.Get(name, namespaceName),
					from filter in List
					select filter.ToElement(XmlFilterElement, "http://schemas.example/data.nav"));
			}
			else
			{
				throw new ArgumentNullException("namespaceName");
			}
		}
	}
}
