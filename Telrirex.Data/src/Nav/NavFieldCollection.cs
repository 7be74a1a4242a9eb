/*
 * Serialises the fields into an XML element named by the caller, with one field child per field.
 * Its id attribute holds the field name for link and dimension fields and the field number
 * otherwise. Flow fields with at least one flow filter get a nested flowfilters element that lists
 * each filter's field number and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
	internal class NavFieldCollection : CollectionBase<NavFieldInfo>
	{
		private const string XmlFieldElement = "field";
		private const string XmlFieldIdAttribute = "id";
		private const string XmlFlowFiltersElement = "flowfilters";
		private const string XmlFlowFilterElement = "flowfilter";
		private const string XmlFieldAttribute = "field";
		private const string XmlFilterValueAttribute = "value";

		#region Constructors

		public NavFieldCollection()
		{

		}

		public NavFieldCollection(IEnumerable<NavFieldInfo> fields)
			: base(fields)
		{

		}
		#endregion

		#region Methods

		/// <summary>
		/// Both arguments must be non-empty; the child elements use a fixed namespace rather than
		/// namespaceName.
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
			from field in List
			select new XElement(XName.Get(XmlFieldElement, "http://www.belrotia.com/jet.data.nav"),
					new XAttribute(XmlFieldIdAttribute, GetFieldId(field)),
					FlowFiltersToElement(field)));
		}

		private object GetFieldId(NavFieldInfo field)
		{
			if (field.Class == NavFieldClass.LinkField || field.Class == NavFieldClass.Dimension)
			{
				return field.Name;
			}
			return field.Number;
		}

		private XElement FlowFiltersToElement(NavFieldInfo field)
		{
			NavFlowFieldInfo flowField = field as NavFlowFieldInfo;
			if (flowField == null || flowField.FlowFilters.Count <= 0)
			{
				// Returning null makes the XElement constructor skip this content, so fields
				// without flow filters get no flowfilters child.
				return null;
			}

			return new XElement(XName.Get(XmlFlowFiltersElement, "http://www.belrotia.com/jet.data.nav"),
				from flowFilter in flowField.FlowFilters
				select new XElement(XName.Get(XmlFlowFilterElement, "http://www.belrotia.com/jet.data.nav"),
					new XAttribute(XmlFieldAttribute, flowFilter.Field.Number),
					new XAttribute(XmlFilterValueAttribute, flowFilter.Value)));
		}
		#endregion
	}
}
