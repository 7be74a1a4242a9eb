using System;
using Telrirex.Services.Shared;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GartaDex;
using Regex = GartaDex.Regex;

namespace Telrirex.Data.Shared
{
	/// <summary>
	/// Describes the information for special fields. Provides methods and properties to access and manipulate the elements.
	/// </summary>
	[DataContract]
	internal class SpecialFieldInfo : IExtensibleDataObject
	{
		#region Constants

		private const string XmlIdAttribute = "id";
		private const string XmlNameAttribute = "name";
		private const string XmlTypeAttribute = "type";
	    private const string XmlReverseSignAttribute = "reverseSign";
		private const string XmlFiltersElement = "filters";
		/// <summary>
		/// Matches "( [a] , [b] , ... )"; each bracketed argument is captured into the repeated
		/// "arg" group, e.g. "Sum([Cust],[Amt])" gives captures "Cust" and "Amt". Arguments cannot
		/// contain "]".
		/// </summary>
		public const string SpecialFieldArgPattern = @"\(\s*\[(?<arg>.*?)\](\s*,\s*\[(?<arg>.*?)\]\s*)*\)\s*";
		private const string XmlFlowFiltersElement = "flowFilters";

		/// <summary>
		/// Takes everything inside the outermost parentheses after a leading name, e.g. "Calc( 1+2
		/// )" gives formula "1+2".
		/// </summary>
		private const string FormulaFieldPattern = @"^[^(]+\(\s*(?<formula>[\s\S]*?)\s*\)\s*$";

		#endregion

		#region Fields

		[DataMember]
		private StringFilterCollection myFilters;

		#endregion
		
		#region Properties

		/// <summary>
		/// Gets the ID of the special table field.
		/// </summary>
		[DataMember]
		public string Id { get; private set; }
		/// <summary>
		/// Gets or sets the name of the special field.
		/// </summary>
		[DataMember]
		public string Name { get; set; }
		/// <summary>
		/// Gets the type of the special field.
		/// </summary>
		[DataMember]
		public SpecialFieldType Type { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the value should have its sign reversed.
        /// </summary>
        [DataMember]
        public bool ReverseSign { get; private set; }
		/// <summary>
		/// Gets the filters associated with the special field.
		/// </summary>
		public StringFilterCollection Filters
		{
			// Created lazily because deserialization does not run constructors and can leave the
			// field null.
			get { return this.myFilters ?? (this.myFilters = new StringFilterCollection()); }
		}
		/// <summary>
		/// Gets or sets the data structure that enables the data contract to add additional data to a data contract during serialization and deserialization.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SpecialFieldInfo"/> class by using the specified table ID, field ID, and field name.
		/// </summary>
		/// <param name="id">The table field ID as a string.</param>
	    /// <param name="name">The name for the special table field as a string.</param>
		/// <param name="type">The special field type.</param>
        /// <param name="reverseSign">Indicates whether the value should have its sign reversed (default=false).</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the id or name is <c>null</c> or empty.</exception>
	    public SpecialFieldInfo(string id, string name, SpecialFieldType type, bool reverseSign=false)
		{
			// The exception names are taken from the XML attribute constants, which equal "id" and
			// "name".
			if (String.IsNullOrEmpty(id))
				throw new ArgumentNullException(XmlIdAttribute);
			if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException(XmlNameAttribute);

			this.Id = id;
			this.Name = name;
			this.Type = type;
            this.ReverseSign = reverseSign;
		}
		/// <summary>
		/// Loads the data from a given XML element and returns a <see cref="SpecialFieldInfo"/> object.
		/// </summary>
		/// <param name="element">The XmlElement which contains the data to load into the object.</param>
	    /// <param name="type">The special field type.</param>
		/// <returns>Returns a <see cref="SpecialFieldInfo"/> object.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="element"/> argument is <c>null</c>.</exception>
		public static SpecialFieldInfo LoadXml(XElement element, SpecialFieldType type = SpecialFieldType.Field)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			// The constant strings only satisfy the constructor's non-empty checks; ReadXml
			// overwrites Id and Name right after.
			SpecialFieldInfo specialField = new SpecialFieldInfo(XmlIdAttribute, XmlNameAttribute, type);
			specialField.ReadXml(element);
			return specialField;
		}

		/// <summary>
		/// Parses a link field into table name and name components.
		/// </summary>
		/// <param name="field">The string to parse as a link field.</param>
        /// <param name="tableName">Returns the name of the linked table as a string.</param>
		/// <returns>Returns a special field info object for the link field.</returns>
		/// <exception cref="ArgumentNullException">Thrown if the <paramref name="field"/> argument is <c>null</c>.</exception>
		/// <exception cref="LinkFieldMissingTableException">Thrown if the <paramref name="field"/> argument does not include a table name.</exception>
		/// <exception cref="LinkFieldMissingFieldException">Thrown if the <paramref name="field"/> argument does not include a field name.</exception>
		public static SpecialFieldInfo ParseLinkField(string field, out string tableName)
		{
			if (String.IsNullOrEmpty(field))
				throw new ArgumentNullException("field");

			// Regex.Match is unanchored, so text before the first "(" is ignored.
			Match fieldMatch = Regex.Match(field, SpecialFieldArgPattern);
			if (!fieldMatch.Success)
				throw new InvalidLinkFieldSyntaxException(field);

			// A link field takes exactly two arguments, table and field; more is reported as
			// unsupported filters rather than bad syntax.
			if (fieldMatch.Groups["arg"].Captures.Count > 2)
				throw new InvalidFiltersForLinkFieldException();

            if (fieldMatch.Groups["arg"].Captures.Count < 2)
                throw new InvalidLinkFieldSyntaxException(field);

			tableName = fieldMatch.Groups["arg"].Captures[0].Value;
			if (String.IsNullOrEmpty(tableName))
				throw new LinkFieldMissingTableException();

			string name = fieldMatch.Groups["arg"].Captures[1].Value;
			if (String.IsNullOrEmpty(name))
				throw new LinkFieldMissingFieldException();

			// The whole original string becomes the Id, while Name is just the field part.
			return new SpecialFieldInfo(field, name, SpecialFieldType.Field);
        }

		/// <summary>
		/// Parses a link sum into table and field components.
		/// </summary>
		/// <param name="field">The string to parse as a link sum.</param>
		/// <param name="primaryTable">The primary table in the report.</param>
		/// <param name="linkSumTable">The link sum table.</param>
		/// <returns>Returns a <see cref="SpecialFieldInfo"/> object for the link sum.</returns>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="field"/> argument is <c>null</c> or empty.</exception>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="primaryTable"/> argument is <c>null</c> or empty.</exception>
		/// <exception cref="LinkSumMissingTableException">Thrown when the <paramref name="field"/> argument does not include a table name.</exception>
		/// <exception cref="LinkSumMissingFieldException">Thrown when the <paramref name="field"/> argument does not include a field name.</exception>
		/// <exception cref="LinkSumNotAllowedOnPrimaryTableException">Thrown when the <paramref name="field"/> argument specifies the primary table name.</exception>
		public static SpecialFieldInfo ParseLinkSum(string field, string primaryTable, out string linkSumTable)
		{
			if (String.IsNullOrEmpty(field))
				throw new ArgumentNullException("field");
			if (String.IsNullOrEmpty(primaryTable))
				throw new ArgumentNullException("primaryTable");

			Match fieldMatch = Regex.Match(field, SpecialFieldArgPattern);
            if (!fieldMatch.Success)
                throw new InvalidLinkSumSyntaxException(field);

			// A successful match always has at least one capture, so index 0 is safe here.
			linkSumTable = fieldMatch.Groups["arg"].Captures[0].Value;

			if (String.IsNullOrEmpty(linkSumTable))
				throw new LinkSumMissingTableException(field);
			// The primary-table check comes before the field-count check, so "Sum([Primary])"
			// reports the primary-table error.
			if (primaryTable.IsEquivalentTo(linkSumTable))
				throw new LinkSumNotAllowedOnPrimaryTableException();
			if (fieldMatch.Groups["arg"].Captures.Count < 2)
				throw new LinkSumMissingFieldException(field);

			string name = fieldMatch.Groups["arg"].Captures[1].Value;
			if (String.IsNullOrEmpty(name))
				throw new LinkSumMissingFieldException(field);

			SpecialFieldInfo info = new SpecialFieldInfo(field, name, SpecialFieldType.Sum);
			// Arguments after the first two come in filter field/value pairs, e.g.
			// "[T],[F],[Year],[2020]" adds filter Year=2020; an odd trailing argument throws.
			for (int i = 2; i < fieldMatch.Groups["arg"].Captures.Count; i += 2)
			{
				string filterField = fieldMatch.Groups["arg"].Captures[i].Value;
				if (fieldMatch.Groups["arg"].Captures.Count <= i + 1)
					throw new SpecialFieldMissingFilterException(field, filterField);
				string filterValue = fieldMatch.Groups["arg"].Captures[i + 1].Value;
				// Filters.Add rejects an empty field or value with its own exceptions.
				info.Filters.Add(filterField, filterValue);
			}
			return info;
		}

		/// <summary>
		/// Parses a flow field into its components.
		/// </summary>
		/// <param name="field">The string to parse as a flow field.</param>
		/// <returns>Returns a <see cref="SpecialFieldInfo"/> object for the flow field.</returns>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="field"/> argument is <c>null</c> or empty.</exception>
		/// <exception cref="FlowFieldMissingFieldException">Thrown when the <paramref name="field"/> argument does not include a field name.</exception>
		public static SpecialFieldInfo ParseFlowField(string field)
		{
			if (String.IsNullOrEmpty(field))
				throw new ArgumentNullException("field");

			Match fieldMatch = Regex.Match(field, SpecialFieldArgPattern);
			if (!fieldMatch.Success)
				throw new InvalidFlowFieldSyntaxException(field);

			string name = fieldMatch.Groups["arg"].Captures[0].Value;
			if (String.IsNullOrEmpty(name))
				throw new FlowFieldMissingFieldException(field);

			SpecialFieldInfo info = new SpecialFieldInfo(field, name, SpecialFieldType.FlowField);
			// Flow fields have no table argument, so filter pairs start at index 1, e.g.
			// "([Qty],[Loc],[A])" adds Loc=A.
			for (int i = 1; i < fieldMatch.Groups["arg"].Captures.Count; i += 2)
			{
				string filterField = fieldMatch.Groups["arg"].Captures[i].Value;
				if (String.IsNullOrEmpty(filterField))
					throw new MissingFlowFilterFieldException(field);
				if (fieldMatch.Groups["arg"].Captures.Count <= i + 1)
					throw new SpecialFieldMissingFilterException(field, filterField);
				string filterValue = fieldMatch.Groups["arg"].Captures[i + 1].Value;
				if (String.IsNullOrEmpty(filterValue))
					throw new SpecialFieldMissingFilterException(field, filterField);
				info.Filters.Add(filterField, filterValue);
			}
			return info;
		}

        /// <summary>
        /// Parses a formula field into its components.
        /// </summary>
        /// <param name="field">The string to parse as a formula field.</param>
        /// <returns>Returns a <see cref="SpecialFieldInfo"/> object for the formula field.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="field"/> argument is <c>null</c> or empty.</exception>
        /// <exception cref="InvalidFormulaSyntaxException">Thrown when the <paramref name="field"/> argument is not a properly formed formula field.</exception>
        /// <exception cref="FormulaFieldMissingFormulaException">Thrown when the <paramref name="field"/> argument does not include a formula.</exception>
        public static SpecialFieldInfo ParseFormulaField(string field)
        {
            if (string.IsNullOrEmpty(field))
                throw new ArgumentNullException("field");

            var match = Regex.Match(field, FormulaFieldPattern);
            if (!match.Success)
                throw new InvalidFormulaSyntaxException(field);

            string formula = match.Groups["formula"].Value;
            if (string.IsNullOrEmpty(formula))
                throw new FormulaFieldMissingFormulaException(field);

            // Formulas are stored with a leading "=", so "1+2" becomes "=1+2" and "=1+2" is left
            // as is.
            if (!formula.StartsWith("="))
                formula = "=" + formula;

            return new SpecialFieldInfo(field, formula, SpecialFieldType.Field);
        }

	    /// <summary>
	    /// Creates a shallow copy of the object.
	    /// </summary>
	    /// <returns>Returns a special field info.</returns>
	    public SpecialFieldInfo Clone()
	    {
	        // Filters are rebuilt through Add, so report-option and date flags on string filters
	        // are not copied.
	        var clone = new SpecialFieldInfo(this.Id, this.Name, this.Type, this.ReverseSign);
	        this.Filters.ForEach<StringFilterPair>(filter => clone.Filters.Add(filter.Field, filter.Value));
	        return clone;
	    }
	    /// <summary>
		/// Returns an XML element representing the filter pair.
		/// </summary>
        /// <param name="name">The element name as a string.</param>
        /// <param name="namespaceName">The element namespace as a string.</param>
		/// <returns>Returns an XML element representing the filter pair.</returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="name"/> is <c>null</c> or empty.</exception>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="namespaceName"/> is <c>null</c> or empty.</exception>
		public virtual XElement ToElement(string name, string namespaceName)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException(XmlNameAttribute);
			if (String.IsNullOrEmpty(namespaceName))
				throw new ArgumentNullException("namespaceName");

            // Flow fields write their filters under a different element name so ReadXml can tell
            // them apart.
            string filtersElement = Type == SpecialFieldType.FlowField ? XmlFlowFiltersElement : XmlFiltersElement;
		    return new XElement(XName.Get(name, namespaceName),
		                        new XAttribute(XmlIdAttribute, Id),
		                        new XAttribute(XmlNameAttribute, Name),
		                        new XAttribute(XmlTypeAttribute, Type.ToString()),
		                        new XAttribute(XmlReverseSignAttribute, ReverseSign),
		                        Filters.ToElement(filtersElement, SR.XmlNamespaceName));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes a special field from the data in the given XML element.
		/// </summary>
		/// <param name="element">The element containing the data to be loaded.</param>
		protected void ReadXml(XElement element)
		{
			// Id and name attributes are required; a missing one throws NullReferenceException.
			this.Id = element.Attribute(XmlIdAttribute).Value;
			this.Name = element.Attribute(XmlNameAttribute).Value;
            var typeAttribute = element.Attribute(XmlTypeAttribute);
            SpecialFieldType type;
            if (typeAttribute != null)
            {
                // A missing or unparseable type keeps the type passed to LoadXml.
                if (Enum.TryParse(typeAttribute.Value, out type))
                {
                    this.Type = type;
                }
            }
            var reverseSignAttribute = element.Attribute(XmlReverseSignAttribute);
            if (reverseSignAttribute != null)
            {
                bool reverseSign;
                if (Boolean.TryParse(reverseSignAttribute.Value, out reverseSign))
                {
                    this.ReverseSign = reverseSign;
                }
            }
            var flowFilters = element.Element(XName.Get(XmlFlowFiltersElement, SR.XmlNamespaceName));
            if (flowFilters != null)
            {
                this.Filters.LoadXml(flowFilters);
            }
            // If both filter elements are present, this second load clears the first, so plain
            // filters win.
            var sumFilters = element.Element(XName.Get(XmlFiltersElement, SR.XmlNamespaceName));
            if (sumFilters != null)
            {
                this.Filters.LoadXml(sumFilters);
            }
        }

		#endregion

		#region Overrides of object

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>Returns a value indicating if the specified object is equal to the current object.</returns>
		public override bool Equals(object obj)
		{
            if (obj == null || this.GetType() != obj.GetType())
                return false;
			
			SpecialFieldInfo other = (SpecialFieldInfo)obj;

			// Name is excluded from equality, so fields differing only in display name compare
			// equal.
			if (this.Id != other.Id)
				return false;

			if (this.Type != other.Type)
				return false;

		    if (this.ReverseSign != other.ReverseSign)
		        return false;

			if (!this.Filters.Equals(other.Filters))
				return false;

			return true;
		}

		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>Returns a hash code for the current object.</returns>
		public override int GetHashCode()
		{
			int hashCode = 0;
		    hashCode ^= this.Id.GetHashCode();
			hashCode ^= this.Type.GetHashCode();
		    hashCode ^= this.ReverseSign.GetHashCode();
		    // The filter hash depends on the base collection's GetHashCode and must agree with its
		    // Equals.
		    hashCode ^= this.Filters.GetHashCode();	
			return hashCode;
		}

		#endregion
	}
}
