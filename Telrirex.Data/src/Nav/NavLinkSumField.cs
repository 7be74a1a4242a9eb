/*
 * A link field whose value is a numeric sum. It adds an optional filter key and its filters to the
 * base XML element.
 */
using System;
using System.Xml.Linq;

namespace Telrirex.Data.Nav
{
    internal class NavLinkSumField : NavLinkField
    {
        private const string XmlFiltersElement = "filters";
        private const string XmlKeyElement = "key";

        private NavStringFilterCollection myFilters;

        public override object Value
        {
            get { return Sum; }
            // Any assigned value is converted to double: a string is parsed, null becomes 0, and a
            // value that cannot be converted throws.
            set { Sum = Convert.ToDouble(value); }
        }

        public double Sum { get; set; }
        /// <summary>
        /// The collection is created on first access, so this property never returns null and the
        /// filters element is always written.
        /// </summary>
        public NavStringFilterCollection Filters => myFilters ?? (myFilters = new NavStringFilterCollection());
        public NavKeyFieldCollection FilterKey { get; set; }

        public NavLinkSumField(string id, NavFieldInfo field) : base(id, field) { }

        public override XElement ToElement(string name, string namespaceName)
        {
            XElement result = base.ToElement(name, namespaceName);

            // The key element is written only when a filter key has been set. The filters element
            // always follows it.
            if (FilterKey != null)
            {
                result.Add(FilterKey.ToElement(XmlKeyElement, "http://www.belrotia.com/jet.data.nav"));
            }

            result.Add(Filters.ToElement(XmlFiltersElement, "http://www.belrotia.com/jet.data.nav"));
            return result;
        }
    }
}
