/*
 * Describes a query against a data source: its type, table and schema, the fields to return,
 * several filter, sort and join collections, record limits and a set of flags, all marked for data
 * contract serialization. Collection properties create their collection on first read, so callers
 * can add to them without null checks. Equals and GetHashCode go through those same properties, so
 * a collection that was never touched and an empty one count as alike. Clone builds a new
 * QueryInfo and copies the settings in a fixed order, because the RecordNumber setter also writes
 * Limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Describes a query against a data source.
    /// </summary>
    [DataContract]
    internal class QueryInfo : IQuery, ILimitableQuery, IListQuery, ITableQuery, IFilteredQuery, IIndexableQuery, IExtensibleDataObject
    {
        /// <summary>
        /// NotifyInterval falls back to this value whenever the stored interval is zero.
        /// </summary>
        private const ushort DefaultNotifyInterval = 10;

        [DataMember]
        private ResultTypes myResultType;

        [DataMember]
        private QueryTypes myQueryType;

        [DataMember]
        private string myTable;

        [DataMember]
        private string mySchema;

        [DataMember]
        private FieldCollection myFields;

        [DataMember]
        private StringFilterCollection myStringFilters;

        [DataMember]
        private ArrayFilterCollection myArrayFilters;

        [DataMember]
        private QueryFilterCollection myQueryFilters;

        [DataMember]
        private SortFieldCollection mySortFields;

        [DataMember]
        private LinkFilterCollection myLinkFilters;

        [DataMember]
        private FieldCollection myKeyFields;

        /// <summary>
        /// Holds the absolute value written through Limit, or whatever the serialized data
        /// supplied.
        /// </summary>
        [DataMember]
        private int myLimit;

        [DataMember]
        private Services.Shared.Models.QueryLimitType myLimitType;

        /// <summary>
        /// May hold a negative value until ScanLimit is read, which resets it to zero.
        /// </summary>
        [DataMember]
        private int myScanLimit;

        /// <summary>
        /// May be negative; Clone writes it directly so that Limit is not touched.
        /// </summary>
        [DataMember]
        private int myRecordNumber;

        [DataMember]
        private RecordKey myKey;

        [DataMember]
        private bool myApplyDefaultSort;

        [DataMember]
        private bool myRequireBinaryData;

        [DataMember]
        private bool myEnablePreCacheJoins;

        [DataMember]
        private SpecialFieldCollection myFlowFields;

        [DataMember]
        private SpecialFieldCollection myFormulaFields;

        [DataMember]
        private FieldCollection myMeasures;

        [DataMember]
        private TableJoinCollection myJoinTables;

        /// <summary>
        /// Starts true for constructed instances; the data contract serializer does not run field
        /// initializers, so a deserialized instance takes this value only from the data.
        /// </summary>
        [DataMember]
        private bool myCalculateFlowFields = true;

        /// <summary>
        /// Same as above; a zero left here after deserialization is replaced by the default when
        /// NotifyInterval is first read.
        /// </summary>
        [DataMember]
        private ushort myNotifyInterval = DefaultNotifyInterval;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryInfo"/> class.
        /// </summary>
        /// <param name="queryType">The query type.</param>
        public QueryInfo(QueryTypes queryType)
        {
            myQueryType = queryType;
            // Default sort is on for every constructor, since they all chain to this one.
            myApplyDefaultSort = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryInfo"/> class for a table.
        /// </summary>
        /// <param name="queryType">The query type.</param>
        /// <param name="table">The table.</param>
        public QueryInfo(QueryTypes queryType, string table)
            : this(queryType)
        {
            myTable = table;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryInfo"/> class for a record key and a field.
        /// </summary>
        /// <param name="queryType">The query type.</param>
        /// <param name="key">The record key.</param>
        /// <param name="field">The field.</param>
        public QueryInfo(QueryTypes queryType, RecordKey key, string field)
            : this(queryType, string.Empty, field)
        {
            // The table stays empty in this form; the chained constructors have already added the
            // field to Fields before the key is stored.
            myKey = key;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryInfo"/> class for a table and a field.
        /// </summary>
        /// <param name="queryType">The query type.</param>
        /// <param name="table">The table.</param>
        /// <param name="field">The field.</param>
        public QueryInfo(QueryTypes queryType, string table, string field)
            : this(queryType, table)
        {
            // Goes through the Fields property, which creates the collection if this is its first
            // use.
            Fields.Add(field);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryInfo"/> class for a table and a set of fields.
        /// </summary>
        /// <param name="queryType">The query type.</param>
        /// <param name="table">The table.</param>
        /// <param name="fields">The fields.</param>
        public QueryInfo(QueryTypes queryType, string table, IEnumerable<string> fields)
            : this(queryType, table)
        {
            // Sets the field directly to a collection built from the given names, rather than
            // adding them through the lazy getter.
            myFields = new FieldCollection(fields);
        }

        public bool ApplyDefaultSort
        {
            get { return myApplyDefaultSort; }
            set { myApplyDefaultSort = value; }
        }

        public bool RequireBinaryData
        {
            get { return myRequireBinaryData; }
            set { myRequireBinaryData = value; }
        }

        public bool CalculateFlowFields
        {
            get { return myCalculateFlowFields; }
            set { myCalculateFlowFields = value; }
        }

        public bool EnablePreCacheJoins
        {
            get { return myEnablePreCacheJoins; }
            set { myEnablePreCacheJoins = value; }
        }

        public ResultTypes ResultType
        {
            get { return myResultType; }
            set { myResultType = value; }
        }

        public QueryTypes QueryType
        {
            get { return myQueryType; }
            set { myQueryType = value; }
        }

        public string Table
        {
            // A null table, whether set by a caller or left by deserialization, reads as empty and
            // the empty string is then stored, so Equals and GetHashCode never see null here.
            get { return myTable ?? (myTable = string.Empty); }
            set { myTable = value; }
        }

        public FieldCollection Fields
        {
            // Created on first read and kept; each collection property below follows the same
            // pattern.
            get { return myFields ?? (myFields = new FieldCollection()); }
        }

        [DataMember]
        public bool OrderFields { get; set; }

        public StringFilterCollection StringFilters
        {
            get { return myStringFilters ?? (myStringFilters = new StringFilterCollection()); }
        }

        public ArrayFilterCollection ArrayFilters
        {
            get { return myArrayFilters ?? (myArrayFilters = new ArrayFilterCollection()); }
        }

        public SortFieldCollection SortFields
        {
            get { return mySortFields ?? (mySortFields = new SortFieldCollection()); }
        }

        public LinkFilterCollection LinkFilters
        {
            get { return myLinkFilters ?? (myLinkFilters = new LinkFilterCollection()); }
        }

        public SpecialFieldCollection FlowFields
        {
            get { return myFlowFields ?? (myFlowFields = new SpecialFieldCollection()); }
        }

        public SpecialFieldCollection FormulaFields
        {
            get { return myFormulaFields ?? (myFormulaFields = new SpecialFieldCollection()); }
        }

        public FieldCollection KeyFields
        {
            get { return myKeyFields ?? (myKeyFields = new FieldCollection()); }
        }

        /// <summary>
        /// Gets or sets the record limit. Negative values are stored as their absolute value.
        /// </summary>
        public int Limit
        {
            get { return myLimit; }
            // Example: setting -25 stores 25. int.MinValue has no positive counterpart, so
            // Math.Abs throws OverflowException for it.
            set { myLimit = Math.Abs(value); }
        }

        public Services.Shared.Models.QueryLimitType LimitType
        {
            get { return myLimitType; }
            set { myLimitType = value; }
        }

        /// <summary>
        /// Gets or sets the scan limit. Negative values are read as zero.
        /// </summary>
        public int ScanLimit
        {
            get
            {
                // The field itself is overwritten on read, so a stored -3 and a stored 0 both come
                // back as 0 and compare equal in Equals.
                if (myScanLimit < 0)
                {
                    myScanLimit = 0;
                }

                return myScanLimit;
            }
            set { myScanLimit = value; }
        }

        /// <summary>
        /// Gets or sets the record number. Zero is treated as one, and a positive value also sets the limit.
        /// </summary>
        public int RecordNumber
        {
            get { return myRecordNumber; }
            set
            {
                // Zero is moved to 1 before the positive check below, so it also sets Limit to 1.
                if (value == 0)
                {
                    value = 1;
                }

                // Example: setting 5 sets Limit to 5 and stores 5; setting -2 stores -2 and leaves
                // Limit as it was.
                if (value > 0)
                {
                    Limit = value;
                }

                myRecordNumber = value;
            }
        }

        public ushort NotifyInterval
        {
            get
            {
                // The default is written back to the field, so setting 0 amounts to asking for
                // DefaultNotifyInterval.
                if (myNotifyInterval == 0)
                {
                    myNotifyInterval = DefaultNotifyInterval;
                }

                return myNotifyInterval;
            }
            set { myNotifyInterval = value; }
        }

        public RecordKey Key
        {
            get { return myKey; }
            set { myKey = value; }
        }

        public string Schema
        {
            get { return mySchema ?? (mySchema = string.Empty); }
            set { mySchema = value; }
        }

        [DataMember]
        public GpGLInfo GpGLInfo { get; set; }

        public QueryFilterCollection QueryFilters
        {
            get { return myQueryFilters ?? (myQueryFilters = new QueryFilterCollection()); }
        }

        public NotifyDelegate NotifyDelegate { get; set; }

        [DataMember]
        public bool SmartLookup { get; set; }

        [DataMember]
        public bool IncludeDuplicates { get; set; }

        public FieldCollection Measures
        {
            get { return myMeasures ?? (myMeasures = new FieldCollection()); }
        }

        [DataMember]
        public bool TableIsIndexedView { get; set; }

        [DataMember]
        public bool ReturnValueCaptionPairs { get; set; }

        [DataMember]
        public bool? CacheTables { get; set; }

        public TableJoinCollection JoinTables
        {
            get { return myJoinTables ?? (myJoinTables = new TableJoinCollection()); }
        }

        public string SortRuleOverrideFunction { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Indicates if the specified query is equal to this one.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if the queries are the same, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Requires an exact type match, so a subclass instance never equals a plain QueryInfo,
            // in either direction.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var compare = (QueryInfo)obj;

            // Table and Schema are read through getters that turn null into empty, so a null table
            // equals an empty one.
            if (QueryType != compare.QueryType || Table != compare.Table || Schema != compare.Schema)
            {
                return false;
            }

            // Reading these properties on either object creates any missing collection, so Equals
            // can allocate; the result rests on each collection type's own Equals.
            if (!Fields.Equals(compare.Fields)
                || !StringFilters.Equals(compare.StringFilters)
                || !ArrayFilters.Equals(compare.ArrayFilters)
                || !QueryFilters.Equals(compare.QueryFilters)
                || !SortFields.Equals(compare.SortFields))
            {
                return false;
            }

            if (ApplyDefaultSort != compare.ApplyDefaultSort
                || RequireBinaryData != compare.RequireBinaryData
                || RecordNumber != compare.RecordNumber
                || Limit != compare.Limit
                || ScanLimit != compare.ScanLimit)
            {
                return false;
            }

            // Null-aware check: two null keys match, one null and one set do not, and two set keys
            // defer to RecordKey.Equals.
            if ((Key == null) != (compare.Key == null) || (Key != null && !Key.Equals(compare.Key)))
            {
                return false;
            }

            if (!LinkFilters.Equals(compare.LinkFilters) || !FlowFields.Equals(compare.FlowFields))
            {
                return false;
            }

            // Same null-aware pattern for GpGLInfo.
            if ((GpGLInfo == null) != (compare.GpGLInfo == null) || (GpGLInfo != null && !GpGLInfo.Equals(compare.GpGLInfo)))
            {
                return false;
            }

            if (!KeyFields.Equals(compare.KeyFields)
                || CalculateFlowFields != compare.CalculateFlowFields
                || EnablePreCacheJoins != compare.EnablePreCacheJoins
                || NotifyInterval != compare.NotifyInterval)
            {
                return false;
            }

            // Delegate.Equals treats two delegates as equal when they have the same target and
            // method list.
            if ((NotifyDelegate == null) != (compare.NotifyDelegate == null)
                || (NotifyDelegate != null && !NotifyDelegate.Equals(compare.NotifyDelegate)))
            {
                return false;
            }

            if (OrderFields != compare.OrderFields
                || !FormulaFields.Equals(compare.FormulaFields)
                || SmartLookup != compare.SmartLookup
                || !Measures.Equals(compare.Measures)
                || IncludeDuplicates != compare.IncludeDuplicates
                || LimitType != compare.LimitType
                || ReturnValueCaptionPairs != compare.ReturnValueCaptionPairs
                || TableIsIndexedView != compare.TableIsIndexedView)
            {
                return false;
            }

            // CacheTables is a nullable bool, and Nullable Equals treats two nulls as equal; the
            // string inequality operator also accepts null on either side.
            if (!CacheTables.Equals(compare.CacheTables)
                || !JoinTables.Equals(compare.JoinTables)
                || SortRuleOverrideFunction != compare.SortRuleOverrideFunction)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Combines members with XOR, reading the same properties as Equals, so the lazy
            // getters may create collections here too; RecordNumber, Limit and ScanLimit enter as
            // their plain int values, and a null member contributes 0.
            return 0
                ^ QueryType.GetHashCode()
                ^ Table.GetHashCode()
                ^ Schema.GetHashCode()
                ^ Fields.GetHashCode()
                ^ StringFilters.GetHashCode()
                ^ ArrayFilters.GetHashCode()
                ^ QueryFilters.GetHashCode()
                ^ SortFields.GetHashCode()
                ^ ApplyDefaultSort.GetHashCode()
                ^ RecordNumber
                ^ Limit
                ^ ScanLimit
                ^ LinkFilters.GetHashCode()
                ^ FlowFields.GetHashCode()
                ^ KeyFields.GetHashCode()
                ^ CalculateFlowFields.GetHashCode()
                ^ EnablePreCacheJoins.GetHashCode()
                ^ NotifyInterval.GetHashCode()
                ^ (Key != null ? Key.GetHashCode() : 0)
                ^ (GpGLInfo != null ? GpGLInfo.GetHashCode() : 0)
                ^ (NotifyDelegate != null ? NotifyDelegate.GetHashCode() : 0)
                ^ OrderFields.GetHashCode()
                ^ FlowFields.GetHashCode()
                ^ SmartLookup.GetHashCode()
                ^ Measures.GetHashCode()
                ^ IncludeDuplicates.GetHashCode()
                ^ TableIsIndexedView.GetHashCode()
                ^ IncludeDuplicates.GetHashCode()
                ^ LimitType.GetHashCode()
                ^ ReturnValueCaptionPairs.GetHashCode()
                ^ CacheTables.GetHashCode()
                ^ JoinTables.GetHashCode()
                ^ (SortRuleOverrideFunction != null ? SortRuleOverrideFunction.GetHashCode() : 0);
        }

        /// <summary>
        /// Creates a copy of this query.
        /// </summary>
        /// <returns>The copied query.</returns>
        public IQuery Clone()
        {
            // This constructor sets the query type and table and turns default sort on; the flags
            // copied next overwrite that default.
            var clone = new QueryInfo(QueryType, Table);

            // Adds the items of a cloned FieldCollection into the clone's own collection, with the
            // cast treating the Clone result as a sequence of names.
            clone.Fields.AddRange((IEnumerable<string>)Fields.Clone());
            clone.RequireBinaryData = RequireBinaryData;
            clone.ApplyDefaultSort = ApplyDefaultSort;
            clone.CalculateFlowFields = CalculateFlowFields;
            clone.EnablePreCacheJoins = EnablePreCacheJoins;
            // CopyTo writes into the clone's lazily created collection.
            ArrayFilters.CopyTo(clone.ArrayFilters);

            if (GpGLInfo != null)
            {
                clone.GpGLInfo = GpGLInfo.Clone();
            }

            if (Key != null)
            {
                clone.Key = Key.Clone() as RecordKey;
            }

            clone.KeyFields.AddRange((IEnumerable<string>)KeyFields.Clone());
            // Goes through the setter, which keeps the value unchanged because it is already
            // non-negative; the record number is then written straight to its field so this limit
            // survives.
            clone.Limit = Limit;
            // Each link filter is cloned and cast to LinkFilterInfo before it is added.
            LinkFilters.ToList().ForEach(linkFilter => clone.LinkFilters.Add(linkFilter.Clone() as LinkFilterInfo));
            // QueryFilterCollection.CopyTo clears the target, then adds each filter with the
            // result of its query's Clone.
            QueryFilters.CopyTo(clone.QueryFilters);

            // Set directly so that the limit copied above is kept.
            clone.myRecordNumber = RecordNumber;
            clone.ResultType = ResultType;
            // Reads through the getter, so a negative source value arrives as 0.
            clone.ScanLimit = ScanLimit;
            clone.Schema = Schema;
            // The getter turns a stored zero into the default before it is copied.
            clone.NotifyInterval = NotifyInterval;
            // Both queries hold the same delegate reference.
            clone.NotifyDelegate = NotifyDelegate;

            // Each filter object is added to the clone's collection as it is, not rebuilt.
            foreach (StringFilterPair stringFilter in StringFilters)
            {
                clone.StringFilters.Add(stringFilter);
            }

            // Sort fields are rebuilt from name, sum filter and sort type.
            SortFields.ToList().ForEach(sortField => clone.SortFields.Add(sortField.Name, sortField.SumFilter, sortField.SortType));
            clone.OrderFields = OrderFields;
            // Flow fields are added straight from the source collection, while formula fields and
            // measures below pass through Clone first.
            clone.FlowFields.AddRange(FlowFields);
            clone.FormulaFields.AddRange((IEnumerable<SpecialFieldInfo>)FormulaFields.Clone());
            clone.SmartLookup = SmartLookup;
            clone.Measures.AddRange((IEnumerable<string>)Measures.Clone());
            clone.IncludeDuplicates = IncludeDuplicates;
            clone.TableIsIndexedView = TableIsIndexedView;
            clone.LimitType = LimitType;
            clone.ReturnValueCaptionPairs = ReturnValueCaptionPairs;
            clone.CacheTables = CacheTables;
            // Join tables are likewise added straight from the source collection, without Clone.
            clone.JoinTables.AddRange(JoinTables);
            clone.SortRuleOverrideFunction = SortRuleOverrideFunction;

            return clone;
        }
    }
}
