using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Telrirex.Data.Shared;

namespace Telrirex.TableUI
{
	/// <summary>
	/// A table report as the Table Builder saves it as a template: the primary table, its filters,
	/// its link filters and its fields. Two templates are equal when they write the same XML.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal class TableReportInfo
	{
		private const string XmlStartElement = "tableReport";
		private const string XmlTableAttribute = "table";
		private const string XmlStringFiltersElement = "stringFilters";
		private const string XmlLinkFilterElement = "linkFilter";
		private const string XmlFieldElement = "field";
		private const string XmlHeaderAttribute = "header";
		private const string XmlTypeAttribute = "type";
		private const string XmlSpecialFieldElement = "specialField";
		private const string XmlNamespace = BelroTiaNamespaces.TalbeTia;

		public TableReportInfo(string table)
		{
			Table = table;
			Fields = new List<TableReportField>();
			StringFilters = new StringFilterCollection();
			LinkFilters = new List<LinkFilterInfo>();
		}

		public string Table { get; private set; }

		public List<TableReportField> Fields { get; private set; }

		public StringFilterCollection StringFilters { get; private set; }

		public List<LinkFilterInfo> LinkFilters { get; private set; }

		/// <summary>
		/// True when the primary table or a field on it (a flow field) is filtered; hasOptions tells
		/// whether one of those filters is a report option.
		/// </summary>
		public bool HasPrimaryTableFilters(out bool hasOptions)
		{
			return HasFilters(StringFilters, Fields.Where(f => f.Type == TableReportFieldTypes.FlowField), out hasOptions);
		}

		/// <summary>
		/// True when the link table or a link-sum field on it is filtered; hasOptions tells whether
		/// one of those filters is a report option.
		/// </summary>
		public bool HasLinkTableFilters(LinkFilterInfo linkFilter, out bool hasOptions)
		{
			return HasFilters(linkFilter.StringFilters, Fields.Where(f => f.Type == TableReportFieldTypes.LinkSum && f.Table == linkFilter.LinkTable), out hasOptions);
		}

		/// <summary>
		/// True when anything in the report is filtered; multiWayFilter tells whether a filter is a
		/// report option, which takes the title, value and lookup columns.
		/// </summary>
		public bool HasFilters(out bool multiWayFilter)
		{
			bool hasFilters = HasPrimaryTableFilters(out multiWayFilter);
			foreach (LinkFilterInfo linkFilter in LinkFilters.SelectMany(GetLinkChain))
			{
				hasFilters |= HasLinkTableFilters(linkFilter, out bool hasOptions);
				multiWayFilter |= hasOptions;
			}
			return hasFilters;
		}

		public bool HasFormulaFields()
		{
			return Fields.Any(f => f.Type == TableReportFieldTypes.FormulaField);
		}

		public void WriteXml(XmlWriter writer)
		{
			ToElement().WriteTo(writer);
		}

		public static TableReportInfo LoadXml(XmlReader reader)
		{
			XElement element = XElement.Load(reader);
			var report = new TableReportInfo(element.Attribute(XmlTableAttribute).Value);
			report.StringFilters.LoadXml(element.Element(XName.Get(XmlStringFiltersElement, XmlNamespace)));
			report.LinkFilters.AddRange(element.Elements(XName.Get(XmlLinkFilterElement, XmlNamespace)).Select(LinkFilterInfo.LoadXml));
			foreach (XElement field in element.Elements(XName.Get(XmlFieldElement, XmlNamespace)))
			{
				var type = (TableReportFieldTypes)Enum.Parse(typeof(TableReportFieldTypes), field.Attribute(XmlTypeAttribute).Value);
				XElement specialField = field.Element(XName.Get(XmlSpecialFieldElement, XmlNamespace));
				object value = specialField != null ? SpecialFieldInfo.LoadXml(specialField) : (object)field.Value;
				report.Fields.Add(new TableReportField(value, field.Attribute(XmlHeaderAttribute).Value, type, (string)field.Attribute(XmlTableAttribute)));
			}
			return report;
		}

		public XElement ToElement()
		{
			return new XElement(XName.Get(XmlStartElement, XmlNamespace),
				new XAttribute(XmlTableAttribute, Table),
				StringFilters.ToElement(XmlStringFiltersElement, XmlNamespace),
				LinkFilters.Select(l => l.ToElement(XmlLinkFilterElement, XmlNamespace)),
				Fields.Select(f => new XElement(XName.Get(XmlFieldElement, XmlNamespace),
					new XAttribute(XmlHeaderAttribute, f.Header),
					new XAttribute(XmlTypeAttribute, f.Type),
					f.Table == null ? null : new XAttribute(XmlTableAttribute, f.Table),
					f.Field is SpecialFieldInfo special ? special.ToElement(XmlSpecialFieldElement, XmlNamespace) : f.Field)));
		}

		public override bool Equals(object obj)
		{
			return obj is TableReportInfo other && XNode.DeepEquals(ToElement(), other.ToElement());
		}

		public override int GetHashCode()
		{
			return ToElement().ToString().GetHashCode();
		}

		private static bool HasFilters(StringFilterCollection tableFilters, IEnumerable<TableReportField> fields, out bool hasOptions)
		{
			var fieldFilters = fields.Select(f => f.Field).OfType<SpecialFieldInfo>().Select(s => s.Filters).ToList();
			hasOptions = tableFilters.HasReportOptions() || fieldFilters.Any(f => f.HasReportOptions());
			return tableFilters.Count > 0 || fieldFilters.Any(f => f.Count > 0);
		}

		private static IEnumerable<LinkFilterInfo> GetLinkChain(LinkFilterInfo linkFilter)
		{
			for (LinkFilterInfo link = linkFilter; link != null; link = link.NestedLinks.FirstOrDefault())
			{
				yield return link;
			}
		}
	}
}
