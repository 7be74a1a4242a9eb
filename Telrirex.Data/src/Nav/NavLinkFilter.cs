/*
 * Describes one link to a table: its table id, key, string filters, links, link fields, optional
 * dimension relation, and nested link filters that form a tree. It is a data contract with short
 * member names. Its recursive methods walk Fields first and then NestedLinks depth first, so one
 * call covers the whole tree. SetFieldValues moves link-field values into a NavRecord, and
 * ToElement writes the tree as XML.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Nav
{
    [DataContract(Namespace = JetData.JetDataNamespace)]
    internal class NavLinkFilter
    {
        private const string XmlTableAttribute = "table";
        private const string XmlInclusiveAttribute = "inclusive";
        private const string XmlHasSumFieldsAttribute = "hasSumFields";
        private const string XmlMatchesBlanksAttribute = "matchesBlanks";
        private const string XmlDimValueFieldAttribute = "dimValueField";

        private const string XmlKeyElement = "key";
        private const string XmlLinksElement = "links";
        private const string XmlFiltersElement = "filters";
        private const string XmlLinkFieldsElement = "linkFields";
        private const string XmlNestedLinksElement = "nestedLinks";

        private const string XmlNamespace = "http://www.vendor.example/data.nav";

        /// <summary>
        /// These back Filters, Fields and Links and are created on first read, so those properties
        /// never return null.
        /// </summary>
        private NavStringFilterCollection myFilters;
        private NavLinkFieldCollection myFields;
        private NavLinkCollection myLinks;

        [DataMember(Name = "tid")]
        public int TableId { get; private set; }
        [DataMember(Name = "h"), ReadOnlyOutput]
        public int TableHandle { get; set; }
        [DataMember(Name = "fs")]
        public NavStringFilterCollection Filters => myFilters ?? (myFilters = new NavStringFilterCollection());
        [DataMember(Name = "ls")]
        public NavLinkCollection Links => myLinks ?? (myLinks = new NavLinkCollection());
        [DataMember(Name = "flds")]
        public NavLinkFieldCollection Fields => myFields ?? (myFields = new NavLinkFieldCollection());
        [DataMember(Name = "k")]
        public NavKey Key { get; set; }
        [DataMember(Name = "mb")]
        public bool MatchesBlanks { get; set; }
        [DataMember(Name = "inc")]
        public bool IsInclusive { get; private set; }
        [DataMember(Name = "dimr")]
        public NavDimRelation DimRelation { get; set; }
        /// <summary>
        /// Unlike the lazily created collections, this one is set by the constructor and can be
        /// replaced by any caller.
        /// </summary>
        [DataMember(Name = "nls")]
        public NavLinkFilterCollection NestedLinks { get; set; }

        public NavLinkFilter(int tableId) : this(tableId, false) { }

        /// <summary>
        /// tableId must be positive; zero or a negative value throws ArgumentException before any
        /// state is set.
        /// </summary>
        public NavLinkFilter(int tableId, bool isInclusive)
        {
            if (tableId <= 0)
            {
                throw new ArgumentException("The tableId argument must be greater than 0.");
            }

            TableId = tableId;
            IsInclusive = isInclusive;
            NestedLinks = new NavLinkFilterCollection();
        }

        /// <summary>
        /// With no fieldClass, any NavLinkSumField anywhere in the tree counts. With a class given,
        /// only sum fields whose Field.Class matches count. Nested filters are searched only when
        /// none of this filter's own fields matched.
        /// </summary>
        public bool HasSumFields(NavFieldClass? fieldClass = null)
        {
            return Fields.Any(f => f is NavLinkSumField && 
                (!fieldClass.HasValue || f.Field.Class == fieldClass.Value)) || 
                NestedLinks.Any(nestedLink => nestedLink.HasSumFields(fieldClass));
        }

        /// <summary>
        /// Sets the Value of every link field in the tree to null and leaves the fields themselves
        /// in place.
        /// </summary>
        public void ClearFieldValues()
        {
            foreach (var linkField in Fields)
            {
                linkField.Value = null;
            }
            foreach (var nestedLink in NestedLinks)
            {
                nestedLink.ClearFieldValues();
            }
        }

        /// <summary>
        /// Returns the first field whose Id matches. It checks this filter's own fields before
        /// descending into each nested filter in order, and field stays null when nothing matches.
        /// </summary>
        public bool TryFindLinkField(string id, out NavFieldInfo field)
        {
            field = null;
            foreach (var fld in Fields)
            {
                if (fld.Id == id)
                {
                    field = fld.Field;
                    return true;
                }
            }
            foreach (var nestedLink in NestedLinks)
            {
                if (nestedLink.TryFindLinkField(id, out field))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes each link field's value into the record under a LinkField-class NavFieldInfo
        /// built from the field's Id, storing an empty string for null. It then clears the value,
        /// so a second call without new values writes empty strings. Nested filters are handled
        /// recursively.
        /// </summary>
        public void SetFieldValues(NavRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }
            foreach (var linkField in Fields)
            {
                var fi = new NavFieldInfo(linkField.Id, NavFieldClass.LinkField);
                record[fi] = linkField.Value ?? string.Empty;
                linkField.Value = null;
            }
            foreach (var nestedLink in NestedLinks)
            {
                nestedLink.SetFieldValues(record);
            }
        }

        /// <summary>
        /// The table and inclusive attributes are always written, but hasSumFields appears only
        /// when true. MatchesBlanks is written only together with dimValueField when a DimRelation
        /// exists. Key fields, links, filters, link fields and nested links follow as child
        /// elements in that order.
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

            var element = new XElement(XName.Get(name, namespaceName), 
                new XAttribute(XmlTableAttribute, TableId),
                new XAttribute(XmlInclusiveAttribute, IsInclusive));

            if (HasSumFields())
            {
                element.Add(new XAttribute(XmlHasSumFieldsAttribute, true));
            }

            if (DimRelation != null)
            {
                element.Add(new XAttribute(XmlMatchesBlanksAttribute, MatchesBlanks),
                    new XAttribute(XmlDimValueFieldAttribute, DimRelation.ValueField.Number));
            }
           
            if (Key != null)
            {
                element.Add(Key.Fields.ToElement(XmlKeyElement, XmlNamespace));
            }
            
            element.Add(Links.ToElement(XmlLinksElement, XmlNamespace),
                Filters.ToElement(XmlFiltersElement, XmlNamespace),
                Fields.ToElement(XmlLinkFieldsElement, XmlNamespace),
                NestedLinks.ToElement(XmlNestedLinksElement, XmlNamespace));

            return element;
        }

        /// <summary>
        /// Requires the same runtime type and matching TableId, IsInclusive, MatchesBlanks, Key,
        /// DimRelation and the four collections, using each collection's own Equals. The XOR checks
        /// reject cases where one side is null and the other is not, while two nulls match.
        /// TableHandle is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (NavLinkFilter)obj;
            if (TableId != other.TableId)
            {
                return false;
            }

            if (IsInclusive != other.IsInclusive)
            {
                return false;
            }

            if (MatchesBlanks != other.MatchesBlanks)
            {
                return false;
            }

            if ((Key == null) ^ (other.Key == null))
            {
                return false;
            }
            if (Key != null && !Key.Equals(other.Key))
            {
                return false;
            }

            if ((DimRelation == null) ^ (other.DimRelation == null))
            {
                return false;
            }

            if (DimRelation != null && !DimRelation.Equals(other.DimRelation))
            {
                return false;
            }

            if (!Filters.Equals(other.Filters))
            {
                return false;
            }

            if (!Links.Equals(other.Links))
            {
                return false;
            }
          
            if (!Fields.Equals(other.Fields))
            {
                return false;
            }

            if (!NestedLinks.Equals(other.NestedLinks))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the same members that Equals compares, with a null Key or DimRelation
        /// contributing 0, and also leaves TableHandle out.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ TableId.GetHashCode() ^ IsInclusive.GetHashCode() ^ MatchesBlanks.GetHashCode() ^
                   Filters.GetHashCode() ^ Links.GetHashCode() ^ Fields.GetHashCode() ^ 
                   NestedLinks.GetHashCode() ^ (Key == null ? 0 : Key.GetHashCode()) ^
                   (DimRelation == null ? 0 : DimRelation.GetHashCode());
        }
    }
}
