/*
 * Holds a field/value filter with extra flags and moves it to and from an XML element with four
 * attributes: field, value, the report-option flag and the date-filter flag. ToElement writes
 * those attributes, and LoadXml reads them back through the constructor. IsTimeFilter and
 * IsCodeFilter are not part of the XML form, so they come back false after a round trip.
 */
using System;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace GartaDex
{
    [DataContract]
	internal class StringFilterPair : FilterPair<string>
	{
        private const string XmlFieldAttribute = "field";
        private const string XmlValueAttribute = "value";
        private const string XmlIsReportOptionAttribute = "isReportOption";
        private const string XmlIsDateFilterAttribute = "isDateFilter";

		/// <summary>
		/// The data-contract member names reuse the XML attribute names, so both serialized forms
		/// label these flags the same way.
		/// </summary>
		[DataMember(Name = XmlIsReportOptionAttribute)]
        public bool IsReportOption { get; set; }

		[DataMember(Name = XmlIsDateFilterAttribute)]
		public bool IsDateFilter { get; set; }

        public bool IsTimeFilter { get; set; }

        public bool IsCodeFilter { get; set; }

		public StringFilterPair(string field, string value, bool isReportOption = false, bool isDateFilter = false, bool isCodeFilter = false) : base(field, value)
		{
			IsReportOption = isReportOption;
			IsDateFilter = isDateFilter;
			IsCodeFilter = isCodeFilter;
		}

		public static StringFilterPair LoadXml(XElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			var fieldAttr = element.Attribute(XmlFieldAttribute);
			var valueAttr = element.Attribute(XmlValueAttribute);
			var isReportOptionAttr = element.Attribute(XmlIsReportOptionAttribute);
			var isDateFilterAttr = element.Attribute(XmlIsDateFilterAttribute);

            // Every attribute must be present. Boolean.Parse accepts "true"/"false" in any case,
            // which matches what XAttribute writes for a bool.
            return new StringFilterPair(fieldAttr.Value, valueAttr.Value, Boolean.Parse(isReportOptionAttr.Value), Boolean.Parse(isDateFilterAttr.Value));
		}

		public XElement ToElement(string name, string namespaceName)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

            // A non-empty namespace is required; without one the method throws
            // ArgumentNullException even when name is valid.
            if (!string.IsNullOrEmpty(namespaceName))
            {
                return new XElement((XName.Get(name, namespaceName)),
                                    new XAttribute(XmlFieldAttribute, this.Field),
                                    new XAttribute(XmlValueAttribute, this.Value),
                                    new XAttribute(XmlIsReportOptionAttribute, this.IsReportOption),
                                    new XAttribute(XmlIsDateFilterAttribute, this.IsDateFilter));
            }

            throw new ArgumentNullException("namespaceName");
		}
	}
}
