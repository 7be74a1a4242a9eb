using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Provides an easier way to create NavQueryService queries.
    /// </summary>
    internal class NavWebServiceQuery
    {
        #region XML markup fields

        /// <summary>
        /// The string constant for the query element name.
        /// </summary>
        public const string XmlQueryElement = @"query";

        /// <summary>
        /// These are attribute names in the query XML; renaming one changes the message the service
        /// receives.
        /// </summary>
        private const string XmlTableAttribute            = @"table";
        private const string XmlLimitAttribute            = @"limit";
        private const string XmlScanLimitAttribute        = @"scan";
        private const string XmlSkipToRecordAttribute     = @"skipToRecord";
        private const string XmlSkipToRecordKeyPosnAttribute = @"skipToRecordKeyPosn";
        private const string XmlCalculateFlowFieldsAttribute = @"calculateFlowFields";
        private const string XmlPreCacheJoinsAttribute = @"preCacheJoins";
        private const string XmlPageSizeAttribute         = @"pageSize";

        private const string XmlKeyElement = @"key";
        private const string XmlFieldsElement = @"fields";
        private const string XmlFiltersElement = @"filters";
        private const string XmlLinkFiltersElement = @"linkFilters";

        private const string XmlIncludeDuplicatesAttribute = @"includeDuplicates";
        private const string XmlQueryIdAttribute = @"queryId";
        private const string XmlMaxRequestDurationAttribute = @"maxRequestDuration";
        #endregion

        #region Public interface
        /// <summary>
        /// Number of the table to query against.
        /// </summary>
        public int Table { get; private set; }

        /// <summary>
        ///  A collection of the fields that, when added together, serve
        ///  as the primary key for the query.
        /// </summary>
        public NavKeyFieldCollection FilterKey { get; private set; }

        /// <summary>
        /// The collection of fields to be read in the query.
        /// </summary>
        public NavFieldCollection Fields { get; private set; }

        /// <summary>
        /// The collection of filters to be applied to the query.
        /// </summary>
        public NavStringFilterCollection Filters { get; private set; }

        /// <summary>
        /// The collection of link filters for retrieving flow filters
        /// where one or more filter is a linked filter.
        /// </summary>
        public NavLinkFilterCollection LinkFilters { get; set; }

        /// <summary>
        /// The number of records to read.  If property is left
        /// at zero the entire table will be read.  Default value
        /// is zero.
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Limits the number of records to iterate through. Defaults
        /// to zero which means unlimited.
        /// </summary>
        public int ScanLimit { get; set; }

        /// <summary>
        /// The record number to skip to before starting to read records.
        /// For example, if SkipToRecord is 3, then NavQueryService.Read
        /// will skip to the third record in the result set before beginning
        /// Read.  Defaults to zero meaning go to the first record.
        /// </summary>
        public int SkipToRecord { get; set; }
        
        /// <summary>
        /// The encoded value of the key which determines the position to start reading from.
        /// </summary>
        public string SkipToRecordKeyPosn { get; set; }

        /// <summary>
        /// Determines whether NavQueryService.Read will calculate FlowFields
        /// automatically, default value is true.
        /// </summary>
        public bool CalculateFlowFields { get; set; }

        /// <summary>
        /// Determines whether joins used in linkfilters will be cached if matching against the value in the join table
        /// </summary>
        public bool PreCacheJoins { get; set; }

        /// <summary>
        /// The maximum number of records that can be returned by a single
        /// call to NavQueryService.Read()
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Instructs the service to include all records without checking for duplicates
        /// </summary>
        public bool IncludeDuplicates { get; set; }

        /// <summary>
        /// Included a user-specified or auto-generated GUID
        /// </summary>
        public Guid QueryId { get; set; }

        /// <summary>
        /// Adds a maximum duration to a request.
        /// </summary>
        public int MaxRequestDuration { get; set; }

        /// <summary>
        /// Initializes a new instance of the NavWebServiceQuery class.
        /// </summary>
        /// <param name="table">The number of the table to read</param>
        /// <param name="filterKey">Collection of fields serving as the key for query</param>
        public NavWebServiceQuery(int table, IEnumerable<NavFieldInfo> filterKey)
        {
            // The parameter name passed is the "table" attribute constant, which matches the
            // argument name.
            if (table <= 0)
            {
                throw new ArgumentOutOfRangeException(XmlTableAttribute,
                    "The table argument must be greater than 0.");
            }

            if (filterKey == null)
            {
                throw new ArgumentNullException(nameof(filterKey));
            }

            // The key is copied into a new collection when the query is built and cannot be
            // replaced afterwards; Fields and Filters start empty and are filled through their
            // getters.
            this.FilterKey = new NavKeyFieldCollection(filterKey);

            this.Table = table;
            this.Fields = new NavFieldCollection();
            this.Filters = new NavStringFilterCollection();
            this.LinkFilters = new NavLinkFilterCollection();

            // These two defaults to true are why ToElement checks them the opposite way from the
            // other flags.
            this.CalculateFlowFields = true;
            this.PreCacheJoins = true;
        }

        /// <summary>
        /// Returns an NavQueryOperation element that represents the data in
        /// the query object.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="namespaceName">The namespace name of the element.</param>
        public XElement ToElement(string name, string namespaceName)
        {
            // Empty strings are rejected too, though they are reported with ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException(nameof(namespaceName));
            }

            // The Guid is never generated here, so a caller must assign QueryId before every
            // ToElement or ToString.
            if( QueryId == default(Guid) )
            {
                throw new InvalidOperationException("The QueryId must be set.");
            }

            // Child elements always use NavConstants.XmlNavNamespace, even when the root element is
            // given a different namespace.
            XElement element = new XElement(XName.Get(name, namespaceName),
                new XAttribute(XmlTableAttribute, this.Table),
                this.FilterKey.ToElement(XmlKeyElement, NavConstants.XmlNavNamespace),
                this.Fields.ToElement(XmlFieldsElement, NavConstants.XmlNavNamespace),
                this.Filters.ToElement(XmlFiltersElement, NavConstants.XmlNavNamespace)
                );
            // Link filters are left out of the XML when the collection is empty, but key, fields
            // and filters are always written, even if empty.
            if (this.LinkFilters.Count > 0)
            {
                element.Add(this.LinkFilters.ToElement(XmlLinkFiltersElement, NavConstants.XmlNavNamespace));
            }

            if (this.Limit > 0)
            {
                element.Add(new XAttribute(XmlLimitAttribute, this.Limit));
            }
            if (this.ScanLimit > 0)
            {
                element.Add(new XAttribute(XmlScanLimitAttribute, this.ScanLimit));
            }
            // Any non-zero value is written, negative values included, while Limit, ScanLimit and
            // PageSize must be positive to appear.
            if (this.SkipToRecord != 0)
            {
                element.Add(new XAttribute(XmlSkipToRecordAttribute, this.SkipToRecord));
            }
            if (this.SkipToRecordKeyPosn != null && this.SkipToRecordKeyPosn != "")
            {
                element.Add(new XAttribute(XmlSkipToRecordKeyPosnAttribute, this.SkipToRecordKeyPosn));
            }
            // The attribute appears only when turned off, because absence corresponds to the
            // default of true.
            if (this.CalculateFlowFields == false)
            {
                element.Add(new XAttribute(XmlCalculateFlowFieldsAttribute, this.CalculateFlowFields));
            }
            // Unlike CalculateFlowFields, this is written when true and left out when false, so
            // setting it false only removes the attribute.
            if (this.PreCacheJoins == true)
            {
                element.Add(new XAttribute(XmlPreCacheJoinsAttribute, this.PreCacheJoins));
            }
            if (this.PageSize > 0)
            {
                element.Add(new XAttribute(XmlPageSizeAttribute, this.PageSize));
            }

            if( this.IncludeDuplicates )
            {
                element.Add( new XAttribute( XmlIncludeDuplicatesAttribute, this.IncludeDuplicates ) );
            }

            if (this.MaxRequestDuration != 0)
            {
                element.Add(new XAttribute(XmlMaxRequestDurationAttribute, this.MaxRequestDuration));
            }

            element.Add(new XAttribute(XmlQueryIdAttribute, this.QueryId));

            return element;
        }

        /// <summary>
        /// Returns a string representation of the NavWebServiceQuery
        /// as a NAV xml message constructed from the object model.
        /// </summary>
        public override string ToString()
        {
            // ToString builds the XML again on each call and throws the same exception when
            // QueryId is unset.
            return this.ToElement(XmlQueryElement, NavConstants.XmlNavNamespace).ToString();
        }
        #endregion
    }
}
