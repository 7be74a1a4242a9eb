/*
 * Defines the shared query pipeline for the data sources, with the store-specific work left to
 * subclasses through abstract methods. ExecuteQuery checks that the source is open and that the
 * query fits the source's capabilities. It then tries to answer from the lazily built
 * LocalDataSource, using a cloned query whose table and field identifiers have been rewritten to
 * schema names. Otherwise it turns query filters into string filters by running their subqueries,
 * and dispatches on the query type. The local source gets missing table data back through two
 * event handlers, which call ExecuteQuery here. Subquery results are cached per company until
 * ClearQueryFilterCache runs, and company lists are cached per filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Telrirex.Data.Local;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Local;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Data
{
    /// <summary>
    /// Subclasses supply Open, Close and the Query* primitives. Everything else here routes,
    /// validates, converts and caches around those primitives.
    /// </summary>
    internal abstract class JetDataSource :
        IJetDataSource, IDisposable
    {
        #region Implement IJetDataSource

        #region Properties

        /// <summary>
        /// Holds the capability flags (SupportsCompanies, SupportsLinks, SupportsFlowFields and so
        /// on) that ValidateQuery, GetCompanies, OpenCompany and ExecuteQuery check before doing
        /// any work.
        /// </summary>
        public DataSourceInfo Info { get; protected set; }
        public virtual DataSourceSchema Schema { get { return mySchema; } }

        /// <summary>
        /// VerifyConnectionOpen and Dispose read this value. Only the Closed value blocks queries;
        /// subclasses change it through the protected setter.
        /// </summary>
        public virtual DataSourceState State
        {
            get { return myState; }
            protected set { myState = value; }
        }
        /// <summary>
        /// The base version reports an empty company and ignores assignments, so
        /// GetQueryFilterCache keeps a single bucket unless a subclass overrides this.
        /// </summary>
        public virtual string CurrentCompany { get { return string.Empty; } protected set { } }

        public CalcFieldDelegate CalcFieldDelegate { get; set; }
        /// <summary>
        /// Set by Dispose(bool) and cleared again by Reopen.
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Built on first access under a lock, with a second null check inside the lock so that
        /// concurrent callers share one instance. Dispose sets the field back to null, so any later
        /// access builds a fresh local source.
        /// </summary>
        protected LocalDataSource LocalDataSource
        {
            get
            {
                if (myLocalDataSource == null)
                {
                    lock (LocalDataSourceLock)
                    {
                        if (myLocalDataSource == null)
                        {
                            // The delegate lets the local source compare literal filter values
                            // with this class's type-aware comparison rules.
                            myLocalDataSource = new LocalDataSource(
                                new LocalDataSourceInfo(Info.Name, Info.MaxFilterLength),
                                new TryCompareLiteralFiltersDelegate(TryCompareLiteralFilters));
                            // These subscriptions make the local source pull table rows and
                            // primary keys through this data source. Dispose removes them before
                            // disposing the local source.
                            myLocalDataSource.PrefetchTableData += LocalDataSource_PrefetchTableData;
                            myLocalDataSource.PrefetchTablePrimaryKeys += LocalDataSource_PrefetchTablePrimaryKeys;
                        }
                    }
                }

                return myLocalDataSource;
            }
        }

        /// <summary>
        /// The outer key is the current company. The inner dictionary maps a subquery's hash code
        /// to the result ConvertQueryFilters got for it.
        /// </summary>
        protected LargeDictionary<string, LargeDictionary<int, object>> QueryFilterCache { get; private set; }

        /// <summary>
        /// A new impersonator is created whenever none is cached or Info.NeedForceImpersonation is
        /// set; in the second case every access builds a new one. It uses the configured domain and
        /// credentials only when Info.ShouldImpersonate is true.
        /// </summary>
        protected WindowsUserImpersonator Impersonator
        {
            get
            {
                if (myImpersonator == null || Info.NeedForceImpersonation)
                {
                    lock (ImpersonatorLock)
                    {
                        myImpersonator = Info.ShouldImpersonate
                            ? new WindowsUserImpersonator(Info.ImpersonationDomain, Info.ImpersonationUsername, Info.ImpersonationPassword)
                            : new WindowsUserImpersonator();
                    }
                }

                return myImpersonator;
            }
        }

        protected bool QueryCanceled { get; set; }

        private object ImpersonatorLock { get; } = new object();
        /// <summary>
        /// Keyed by the company filter after a null or empty filter has been turned into "*".
        /// Nothing in this class clears it, so a loaded list stays for the life of the instance.
        /// </summary>
        private LargeDictionary<string, string[]> CompanyFilterCache { get; } = new LargeDictionary<string, string[]>();
        private object LocalDataSourceLock { get; } = new object();

        #endregion // Properties

        #region Private Variables

        private readonly DataSourceSchema mySchema;
        private DataSourceState myState;
        private LocalDataSource myLocalDataSource;
        private WindowsUserImpersonator myImpersonator;

        #endregion // Private Variables

        /// <summary>
        /// The state starts as Closed, so VerifyConnectionOpen rejects every ExecuteQuery call
        /// until the state leaves Closed.
        /// </summary>
        protected JetDataSource(DataSourceInfo info, DataSourceSchema schema)
        {
            Info = info;
            myState = DataSourceState.Closed;
            mySchema = schema;
            QueryFilterCache = new LargeDictionary<string, LargeDictionary<int, object>>();
        }

        /// <summary>
        /// Drops the cached instance without disposing it, so the next Impersonator access builds a
        /// new one.
        /// </summary>
        protected void ResetImpersonator()
        {
            myImpersonator = null;
        }

        #region Abstract methods

        public abstract void Open();
        public abstract void Close();

        protected abstract string[] LoadCompanies(string companyFilter);
        protected abstract int QueryCount(ITableQuery query);
        protected abstract double QuerySum(IListQuery query);
        protected abstract object[] QueryValues(ILimitableQuery query);
        protected abstract object[] QueryRecords(ILimitableQuery query);
        protected abstract object QueryValue(IIndexableQuery query);
        protected abstract object QueryRecord(IIndexableQuery query);
        protected abstract object QueryField(RecordKey key, string field, StringFilterCollection flowFilters);
        protected abstract object[,] QueryLookup(ILimitableQuery query);

        #endregion // Abstract methods

        #region Companies

        /// <summary>
        /// Opens the configured default company on the local source only; the cast means
        /// DefaultCompany must hold a string or null.
        /// </summary>
        public virtual void OpenCompany()
        {
            LocalDataSource.OpenCompany((string)Info.DefaultCompany);
        }

        /// <summary>
        /// A null or empty company is always passed through. A named company is rejected when the
        /// source does not support companies.
        /// </summary>
        public virtual void OpenCompany(string company)
        {
            if (!string.IsNullOrEmpty(company) && !Info.SupportsCompanies)
            {
                throw new CompaniesNotSupportedException();
            }

            LocalDataSource.OpenCompany(company);
        }

        /// <summary>
        /// A NoDataSource is rejected before the capability check. Otherwise this is the "*" form
        /// of the filtered overload, so both calls share one cache entry.
        /// </summary>
        public string[] GetCompanies()
        {
            if (this is NoDataSource) throw new NoDataSourceException();
            if (Info.SupportsCompanies)
            {
                return GetCompanies("*");
            }

            throw new CompaniesNotSupportedException();
        }

        public string[] GetCompanies(string companyFilter)
        {
            if (this is NoDataSource) throw new NoDataSourceException();
            if (!Info.SupportsCompanies)
            {
                throw new CompaniesNotSupportedException();
            }

            // Null and empty filters share the "*" cache entry with the parameterless overload.
            if (string.IsNullOrEmpty(companyFilter))
            {
                companyFilter = "*";
            }
 
            // The factory runs LoadCompanies and sorts the names with the default string comparer.
            // The cache is keyed by the filter text, so "A*" and "a*" are separate entries.
            return CompanyFilterCache.TryAdd(companyFilter, () => 
                LoadCompanies(companyFilter).OrderBy(x=>x).ToArray());
        }
        #endregion // Companies

        #region Misc

        /// <summary>
        /// Clears the disposed flag and opens again only from the Closed state. It does not rebuild
        /// what Dispose released: the local source is rebuilt lazily on its next access.
        /// </summary>
        public void Reopen()
        {
            if (Disposed) Disposed = false; 

            if (State == DataSourceState.Closed)
            {
                Open();
            }
        }

        /// <summary>
        /// The order matters. The open and capability checks run first. Text and image results skip
        /// the local cache. Empty array filters short-circuit. The local source is tried before
        /// query filters are turned into string filters, and the remote primitive is tried last.
        /// </summary>
        public virtual object ExecuteQuery(IQuery query)
        {
            JetLogger.Instance.Log();
            try
            {
                VerifyConnectionOpen();
                ValidateQuery(query);

                // Text and image results never go to the local source. Their query filters are
                // still expanded, then QueryString produces the result, which is empty in the base
                // class.
                if (query.ResultType == ResultTypes.Text || query.ResultType == ResultTypes.Image)
                {
                    ConvertQueryFilters(query.QueryFilters, query.StringFilters);
                    return QueryString(query);
                }

                // An array filter with no values can match nothing, so a default result is
                // returned without touching the store. For example, a Count query with an empty
                // array filter returns 0.
                if (query.ArrayFilters.Any(a => a.Value.Length == 0))
                {
                    return GetDefaultValue(query);
                }
                // The local path works on a converted clone, so the caller's query is left
                // unchanged. Its query filters are converted as subqueries during prefetch
                // conversion instead of being expanded here.
                if ((LocalDataSource.State == DataSourceState.Open)
                    && TryConvertQueryForPrefetching(query, out IQuery convertedQuery)
                    && LocalDataSource.CanExecute(convertedQuery))
                {
                    return LocalDataSource.ExecuteQuery(convertedQuery);
                }

                // This adds the subquery results to the query's own StringFilters, so the caller's
                // query object changes before the primitive runs.
                ConvertQueryFilters(query.QueryFilters, query.StringFilters);
                switch (query.QueryType)
                {
                    case QueryTypes.Caption:
                        return QueryCaption(query);

                    case QueryTypes.Count:
                        return QueryCount(query);

                    case QueryTypes.CountUnique:
                        return QueryCountUnique(query);

                    case QueryTypes.Sum:
                        // Sum queries must be unlimited: any nonzero Limit, in either direction,
                        // throws before QuerySum runs.
                        if (query.Limit != 0)
                        {
                            throw new LimitNotSupportedException();
                        }

                        return QuerySum(query);

                    case QueryTypes.Values:
                        return QueryValues(query);

                    case QueryTypes.Records:
                        return QueryRecords(query);

                    // Both lookup kinds share one primitive; the difference between them is left
                    // to the subclass's QueryLookup.
                    case QueryTypes.Lookup:
                    case QueryTypes.FieldLookup:
                        return QueryLookup(query);

                    case QueryTypes.Value:
                        return QueryValue(query);

                    case QueryTypes.Record:
                        return QueryRecord(query);

                    case QueryTypes.Field:
                        // Field queries first try to answer from the record key's own values and
                        // fall back to the QueryField primitive (see GetFieldValue).
                        return ExecuteFieldQuery(query);
                    case QueryTypes.CubeValue:
                        // This capability is checked here and again inside QueryCubeValue, so an
                        // override of either one still enforces it.
                        if (!Info.SupportsCubeValues)
                        {
                            throw new CubeValueNotSupportedException();
                        }
                        return QueryCubeValue(query); 


                    default:
                        throw new ArgumentException(
                            string.Format("Unable to execute a query of type '{0}'.", query.QueryType));
                }
            }
            finally
            {
                // These resets run after every query, including ones that fail. Nested
                // ExecuteQuery calls made by ConvertQueryFilters reset them as well.
                ReportQueryProgress(QueryProgressType.CurrentKey, string.Empty);
                ReportQueryProgress(QueryProgressType.RecordsScanned, string.Empty);
                ReportQueryProgress(QueryProgressType.RecordsMatched, string.Empty);
                ReportQueryProgress(QueryProgressType.SqlQuery, string.Empty);
            }
        }

        /// <summary>
        /// The batch is all or nothing. It goes to the local source only when every query converts
        /// and can run there; otherwise each query runs one by one through ExecuteQuery. The
        /// result-type and query-type checks below apply only on that one-by-one path.
        /// </summary>
        public virtual object[] ExecuteQueries(IQuery[] queries)
        {
            JetLogger.Instance.Log(() => queries.Length);
            var results = new List<object>();
            // An empty array gives an empty result array without touching either source.
            if (queries.Length != 0)
            {
                if (TryConvertQueriesForPrefetching(queries, out List<IQuery> convertedQueries))
                {
                    return LocalDataSource.ExecuteQueries(convertedQueries.ToArray());
                }

                foreach (var query in queries)
                {
                    // The loop throws as soon as an unsuitable query is met, and the results
                    // gathered so far are discarded.
                    if (query.ResultType != ResultTypes.Data)
                    {
                        throw new ArgumentException("All queries called in ExecuteQueries must return data.");
                    }
                    if (query.QueryType == QueryTypes.Records || query.QueryType == QueryTypes.Values)
                    {
                        throw new ArgumentException("Queries called in ExecuteQueries cannot return records or values.");
                    }

                    results.Add(ExecuteQuery(query));
                }
            }

            return results.ToArray();
        }

        public virtual void CancelQuery()
        {
        }

        /// <summary>
        /// The company is opened before conversion, so the local source fetches under that company.
        /// A query that cannot be converted is skipped without an error.
        /// </summary>
        public virtual void PrefetchQuery(IQuery query, string company)
        {
            if (!string.IsNullOrEmpty(company))
            {
                if (!Info.SupportsCompanies)
                {
                    throw new InvalidOperationException("Companies are not supported in this data source.");
                }

                OpenCompany(company);
            }

            if (TryConvertQueryForPrefetching(query, out IQuery convertedQuery))
            {
                LocalDataSource.PrefetchQuery(convertedQuery, company);
            }
        }

        #region Local

        /// <summary>
        /// Opening or closing creates the lazy local source if it does not exist yet.
        /// </summary>
        public void OpenLocalDataSource()
        {
            LocalDataSource.Open();
        }

        public void CloseLocalDataSource()
        {
            LocalDataSource.Close();
        }
        #endregion Local

        /// <summary>
        /// Dropping every bucket makes later query filters run their subqueries again.
        /// </summary>
        public void ClearQueryFilterCache()
        {
            QueryFilterCache?.Clear();
        }
        /// <summary>
        /// Used when describing prefetched columns to the local source. Date, time and datetime
        /// share Date; decimals, big integers and durations get numeric types; binary, blob and
        /// media types get Binary; any type not listed here falls back to VarChar.
        /// </summary>
        public OleDbType GetOleDbTypeBasedOnNavFieldType(NavFieldType fieldType)
        {
            switch (fieldType)
            {
                case NavFieldType.Date:
                case NavFieldType.DateTime:
                case NavFieldType.Time:
                    return OleDbType.Date;

                case NavFieldType.Decimal:
                case NavFieldType.DecimalSqlDb:
                    return OleDbType.Decimal;

                case NavFieldType.BigInteger:
                case NavFieldType.Duration:
                    return OleDbType.BigInt;

                case NavFieldType.Binary:
                case NavFieldType.BLOB:
                case NavFieldType.Media:
                case NavFieldType.MediaSet:
                    return OleDbType.Binary;

                case NavFieldType.Boolean:
                    return OleDbType.Boolean;

                case NavFieldType.GUID:
                    return OleDbType.Guid;

                case NavFieldType.Integer:
                case NavFieldType.IntegerSqlDb:
                    return OleDbType.Integer;

                case NavFieldType.RecordID:
                case NavFieldType.TableFilter:
                    return OleDbType.VarBinary;

                default:
                    return OleDbType.VarChar;
            }
        }
        #endregion // Misc

        #region Query Methods

        /// <summary>
        /// If the first requested field is non-empty, its caption is returned, and binary fields
        /// are allowed in this lookup. Otherwise the table caption is returned.
        /// </summary>
        protected virtual string QueryCaption(IListQuery query)
        {
            TableInfo table = FindTable(query.Table);
            if (query.Fields.Count > 0 && !string.IsNullOrEmpty(query.Fields[0]))
            {
                return FindField(table, query.Fields[0], true).Caption;
            }

            return table.Caption;
        }

        protected virtual string QueryString(IQuery query)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sorting is switched off on the query itself, so the caller sees ApplyDefaultSort and
        /// SortFields changed. With no fields the result is a plain count; with one field it is the
        /// number of returned values; with two or more it is the number of returned records.
        /// </summary>
        protected virtual int QueryCountUnique(ILimitableQuery query)
        {
            // we don't want to sort since sorting is one of the things killing performance
            query.ApplyDefaultSort = false;
            query.SortFields.Clear();
            if (query.Fields.Count < 2)
            {
                return query.Fields.Count == 0 ? QueryCount(query) : QueryValues(query).Length;
            }
            else
            {
                return QueryRecords(query).Length;
            }
        }

        /// <summary>
        /// When the capability is present, the base class returns null.
        /// </summary>
        protected virtual object QueryCubeValue(IListQuery query)
        {
            if (!Info.SupportsCubeValues)
            {
                throw new InvalidOperationException("CubeValue queries are not supported by this data source.");
            }

            // NOTE: should only return null if an OLAP query somehow returns a query type of CubeValue
            return null;
        }
        #endregion // Query Methods

        /// <summary>
        /// The steps are tried in order. A field carried in the key returns its value directly. A
        /// key that covers the whole primary key goes to QueryField. Otherwise an exception is
        /// thrown, and it is the flow-filter variant when any flow filters were passed.
        /// </summary>
        protected virtual object GetFieldValue(RecordKey key, string field, StringFilterCollection flowFilters)
        {
            TableInfo tableInfo = FindTable(key.Table);
            if (TryGetValueFromKey(key, tableInfo, field, flowFilters, out object value))
            {
                return value;
            }

            if (tableInfo.PrimaryKeyMatches(key.Fields))
            {
                return QueryField(key, field, flowFilters);
            }

            if (flowFilters.Count > 0)
            {
                throw new FlowFiltersNotSupportedInFieldCacheException();
            }

            throw new FieldNotFoundInFieldCacheException(field);
        }

        /// <summary>
        /// Only without flow filters, the requested field is matched against each key field by
        /// FieldInfo equality. For example, a key holding No.=1000, asked for No., yields the
        /// parsed value of "1000" with no store access. Caption-valued entries are returned as the
        /// raw string.
        /// </summary>
        protected bool TryGetValueFromKey(RecordKey key, TableInfo tableInfo, string field, StringFilterCollection flowFilters, out object value)
        {
            FieldInfo requestedField = FindField(tableInfo, field, false);
            if (flowFilters.Count == 0)
            {
                foreach (RecordKeyField keyField in key.Fields)
                {
                    FieldInfo idField = FindField(tableInfo, keyField.Id, false);
                    if (idField.Equals(requestedField))
                    {
                        value = idField.ValueIsCaption(keyField.Value) ? keyField.Value : ParseFieldValue(requestedField, keyField.Value);
                        return true;
                    }
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Passes null as the third argument of the schema parser.
        /// </summary>
        protected virtual object ParseFieldValue(FieldInfo field, string value)
        {
            return Schema.ParseFieldValue(field, value, null);
        }

        /// <summary>
        /// Only the Closed state is rejected; any other state lets the query go on.
        /// </summary>
        protected virtual void VerifyConnectionOpen()
        {
            if (State == DataSourceState.Closed)
            {
                throw new InvalidOperationException("You must open the data source to perform this operation.");
            }
        }

        /// <summary>
        /// Virtual so that subclasses can resolve table ids their own way; the base uses the
        /// schema's indexer as it is.
        /// </summary>
        protected virtual TableInfo FindTable(string tableId)
        {
            return Schema.Tables[tableId];
        }

        /// <summary>
        /// The base ignores allowBinary and resolves the id through the table's field indexer.
        /// </summary>
        protected virtual FieldInfo FindField(TableInfo table, string fieldId, bool allowBinary)
        {
            return table.Fields[fieldId];
        }

        #region Misc

        /// <summary>
        /// Copies jagged rows into a rectangular array. Each row must have at least fieldCount
        /// entries, and extra entries are ignored. For example, 2 rows of 3 values give a [2,3]
        /// array.
        /// </summary>
        protected virtual T[,] LookupToArray<T>(IList<T[]> lookupRows, int fieldCount)
        {
            T[,] results = new T[lookupRows.Count, fieldCount];
            for (int i = 0; i < lookupRows.Count; i++)
            {
                for (int j = 0; j < fieldCount; j++)
                {
                    results[i, j] = lookupRows[i][j];
                }
            }

            return results;
        }
        #region Protected helpers

        /// <summary>
        /// Looks at the query's own key fields, then at each top-level link. Below each link it
        /// follows only the first nested link at each level, so keys set on later siblings are not
        /// seen.
        /// </summary>
        protected bool IsKeySpecified(IQuery query)
        {
            if (query.KeyFields.Count > 0)
            {
                return true;
            }

            foreach (var link in query.LinkFilters)
            {
                if (link.KeyFields.Count > 0)
                {
                    return true;
                }

                LinkFilterInfo nested = link.NestedLinks.FirstOrDefault();
                while (nested != null)
                {
                    if (nested.KeyFields.Count > 0)
                    {
                        return true;
                    }

                    nested = nested.NestedLinks.FirstOrDefault();
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the captions, not the names, of every field IsLookupField accepts, in the
        /// enumeration order orderFields selects.
        /// </summary>
        protected virtual void AddLookupFields(TableInfo table, FieldCollection fields, bool orderFields)
        {
            IEnumerator<FieldInfo> fieldEnumerator = table.Fields.GetEnumerator(orderFields);
            while (fieldEnumerator.MoveNext())
            {
                FieldInfo field = fieldEnumerator.Current;
                if (IsLookupField(field))
                {
                    fields.Add(field.Caption);
                }
            }
        }

        /// <summary>
        /// In the base class, any field the schema does not report as binary counts as a lookup
        /// field.
        /// </summary>
        protected virtual bool IsLookupField(FieldInfo field)
        {
            return !Schema.FieldIsBinary(field);
        }

        /// <summary>
        /// Gets the query type of the provided queries
        /// </summary>
        /// <param name="queries">The queries to get the query type of</param>
        protected QueryTypes GetQueryType(IQuery[] queries)
        {
            if ((queries == null) || (queries.Length == 0))
            {
                throw new ArgumentNullException("queries", "No queries provided");
            }

            // The first query fixes the expected type, and any later mismatch throws. A null or
            // empty array has already been rejected above.
            QueryTypes? queryTypes = null;
            foreach (IQuery query in queries)
            {
                if (!queryTypes.HasValue)
                {
                    queryTypes = query.QueryType;
                }
                else if (query.QueryType != queryTypes.Value)
                {
                    throw new InvalidOperationException("All queries must be of the same query type.");
                }
            }

            if (!queryTypes.HasValue)
            {
                throw new InvalidOperationException("Query type has no value.");
            }

            return queryTypes.Value;
        }

        /// <summary>
        /// Gives the empty result each query type would have produced. Count, CountUnique and Sum
        /// give 0; Records and Values give an empty array; any other type gives an empty string.
        /// </summary>
        protected object GetDefaultValue(IQuery query)
        {
            switch (query.QueryType)
            {
                case QueryTypes.Count:
                case QueryTypes.CountUnique:
                case QueryTypes.Sum:
                    return 0;

                case QueryTypes.Records:
                case QueryTypes.Values:
                    return new object[0];

                case QueryTypes.Lookup:
                    // A lookup with no fields gets the default lookup fields added to the query
                    // itself, so the empty 2-D result has the right column count. For example, 4
                    // lookup fields give an object[0,4].
                    if (query.Fields.Count == 0)
                    {
                        AddLookupFields(Schema.Tables[query.Table], query.Fields, query.OrderFields);
                    }
                    return new object[0, query.Fields.Count];

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Validates a query to be executed.
        /// </summary>
        /// <param name="query">Query to validate.</param>
        protected void ValidateQuery(IQuery query)
        {
            // The checks run in a fixed order: links, flow fields, formula fields, key
            // specification, then limit percentage. The first failing check throws.
            if (!Info.SupportsLinks && query.LinkFilters.Count > 0)
            {
                throw new LinkFiltersNotSupportedException();
            }

            ValidateFlowFields(query.FlowFields, query.QueryType);
            if (!Info.SupportsFormulaFields && query.FormulaFields.Any())
            {
                throw new FormulaFieldsNotSupportedException();
            }

            if (!Info.SupportsKeySpecification && IsKeySpecified(query))
            {
                throw new KeysNotSupportedException();
            }

            // A percentage limit needs both the capability and a Lookup query.
            if (query.LimitType == QueryLimitType.Percent)
            {
                if (!Info.SupportsLimitPercentage)
                {
                    throw new LimitPercentageNotSupportedException();
                }

                if (query.QueryType != QueryTypes.Lookup)
                {
                    throw new ArgumentException("Limiting by percentage is only valid for Lookup queries.");
                }
            }
        }

        /// <summary>
        /// Wraps the message in event arguments and raises QueryProgressReported through the
        /// overridable OnQueryProgressReported.
        /// </summary>
        protected void ReportQueryProgress(QueryProgressType progressType, string message)
        {
            var e = new QueryProgressReportedEventArgs(progressType, message);
            OnQueryProgressReported(e);
        }

        #region Prefetching
        /// <summary>
        /// Works on a clone and returns false rather than throwing, since any exception is caught.
        /// Each converter rewrites identifiers to schema names and asks the virtual hooks whether
        /// each part can be served locally. The first refusal stops the conversion.
        /// </summary>
        protected virtual bool TryConvertQueryForPrefetching(IQuery query, out IQuery convertedQuery)
        {
            convertedQuery = query.Clone();
            try
            {
                if (convertedQuery.KeyFields.Any())
                {
                    // The copy never carries key fields to the local source.
                    convertedQuery.KeyFields.Clear();
                }

                if (convertedQuery.GpGLInfo != null)
                {
                    // doesn't support GPGL queries
                    return false;
                }

                // Only data results qualify; captions and smart lookups always stay with the
                // subclass primitives.
                if ((convertedQuery.ResultType != ResultTypes.Data) || (convertedQuery.QueryType == QueryTypes.Caption) ||
                    convertedQuery.SmartLookup)
                {
                    return false;
                }

                TableInfo table;
                if (!TryConvertTableForPrefetching(convertedQuery, out table) || !IsTableValidForPrefetching(table))
                {
                    return false;
                }

                // Record queries without fields ask for the primary key. Count drops its fields
                // and asks only for the primary key. Sum adds the primary key to its fields, so
                // Sum over Amount on a table keyed by No. asks for Amount and No.
                if (convertedQuery.QueryType == QueryTypes.Record || convertedQuery.QueryType == QueryTypes.Records)
                {
                    if (convertedQuery.Fields.Count == 0)
                    {
                        convertedQuery.Fields.AddRange(table.PrimaryKey);
                    }
                }

                if (convertedQuery.QueryType == QueryTypes.Count)
                {
                    // don't need fields
                    convertedQuery.Fields.Clear();
                }
                if (convertedQuery.QueryType == QueryTypes.Sum || convertedQuery.QueryType == QueryTypes.Count)
                {
                    convertedQuery.Fields.AddRange(table.PrimaryKey);
                }
                if (!TryConvertFieldsForPrefetching(table, convertedQuery.Fields))
                {
                    return false;
                }

                FieldInfo field = null;
                // When a key is present, the first field acts as the flow-field context for string
                // filter conversion. If there are no fields, the index throws, the catch turns it
                // into false, and the query is not prefetched.
                if (convertedQuery.Key != null)
                {
                    field = FindField(table, convertedQuery.Fields[0], false);
                }

                if (!TryConvertStringFiltersForPrefetching(table, convertedQuery.StringFilters, field))
                {
                    return false;
                }

                if (!TryConvertArrayFiltersForPrefetching(table, convertedQuery.ArrayFilters))
                {
                    return false;
                }

                if (!TryConvertSortFieldsForPrefetching(table, convertedQuery.SortFields))
                {
                    return false;
                }

                // A link that cannot be converted stops prefetching.
                if (!TryConvertLinkFiltersForPrefetching(table, convertedQuery.LinkFilters))
                {
                    return false;
                }

                if (!TryConvertFlowFieldsForPrefetching(table, convertedQuery.FlowFields))
                {
                    return false;
                }

                if (!TryConvertQueryFiltersForPrefetching(table, convertedQuery.QueryFilters))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The base hooks accept everything except binary fields in IsFieldValidForPrefetching.
        /// Subclasses narrow them to match what their local source can evaluate.
        /// </summary>
        protected virtual bool IsTableValidForPrefetching(TableInfo table)
        {
            return true;
        }

        protected virtual bool IsFieldValidForPrefetching(FieldInfo field)
        {
            return !Schema.FieldIsBinary(field);
        }

        /// <summary>
        /// The default marks every flow-field filter valid and for removal, so flow-field filters
        /// are stripped from the converted copy.
        /// </summary>
        protected virtual bool IsFlowFieldFilterValidForPrefetching(FieldInfo field, FieldInfo filterField, string value,
            out bool removeFilter)
        {
            removeFilter = true;
            return true;
        }

        protected virtual bool IsFilterValidForPrefetching(FieldInfo field, string value)
        {
            return true;
        }

        protected virtual string ConvertStringFilterForPrefetching(FieldInfo field, string value)
        {
            return value;
        }

        protected virtual bool IsArrayFilterValidForPrefetching(FieldInfo field, string[] values)
        {
            return true;
        }

        protected virtual bool IsSortFieldValidForPrefetching(FieldInfo sortField)
        {
            return true;
        }

        /// <summary>
        /// Returns false at the first query that cannot be converted or run locally, leaving the
        /// list partly filled; callers only use it when the result is true.
        /// </summary>
        protected bool TryConvertQueriesForPrefetching(IQuery[] queries, out List<IQuery> convertedQueries)
        {
            convertedQueries = new List<IQuery>();
            if (LocalDataSource.State != DataSourceState.Open)
            {
                return false;
            }

            foreach (var query in queries)
            {
                if (TryConvertQueryForPrefetching(query, out IQuery convertedQuery) && LocalDataSource.CanExecute(convertedQuery))
                {
                    convertedQueries.Add(convertedQuery);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each query filter runs its subquery through ExecuteQuery, which verifies and validates
        /// it in turn. The result is cached under the subquery's hash code for the current company.
        /// A non-empty result replaces the filter's own value. For example, a subquery returning 42
        /// adds a string filter with value "42"; a null result becomes "" and the original value is
        /// kept.
        /// </summary>
        protected virtual void ConvertQueryFilters(QueryFilterCollection queryFilters, StringFilterCollection stringFilters)
        {
            foreach (QueryFilter queryFilter in queryFilters)
            {
                var filterValue = queryFilter.Value;
                var query = queryFilter.Query;
                int queryHash = query.GetHashCode();
                var queryFilterCache = GetQueryFilterCache();
                if (!queryFilterCache.TryGetValue(queryHash, out object result))
                {
                    result = ExecuteQuery(query);
                    queryFilterCache[queryHash] = result;
                }
                var converted = Convert.ToString(result);
                if (!string.IsNullOrEmpty(converted))
                {
                    filterValue = converted;
                }

                stringFilters.Add(queryFilter.Field, filterValue);
            }
        }

        protected LargeDictionary<int, object> GetQueryFilterCache()
        {
            // A null company shares the empty-string bucket.
            var company = CurrentCompany ?? string.Empty;
            if (!QueryFilterCache.TryGetValue(company, out var dic))
            {
                dic = new LargeDictionary<int, object>();
                QueryFilterCache[company] = dic;
            }
            return dic;
        }

        /// <summary>
        /// Try to compare literal filter values. 
        /// </summary>
        protected virtual bool TryCompareLiteralFilters(
            TableInfo table,
            FieldInfo field,
            string filter1,
            string filter2,
            bool filter1Quoted,
            bool filter2Quoted,
            out int result)
        {
            // The type checks run in this order: date, binary, GUID, numeric, text. A field
            // matching several is compared by the first. Binary fields and fields of no listed
            // type are never comparable.
            result = 0;
            if (Schema.FieldIsDate(field))
            {
                return TryCompareDateLiterals(filter1, filter2, out result);
            }
            if (Schema.FieldIsBinary(field))
            {
                return false;
            }
            if (Schema.FieldIsGuid(field))
            {
                return TryCompareGuidLiterals(filter1, filter2, out result);
            }
            if (Schema.FieldIsNumeric(field))
            {
                return TryCompareNumericLiterals(filter1, filter2, out result);
            }
            if (Schema.FieldIsText(field))
            {
                return TryCompareTextLiterals(filter1, filter2, filter1Quoted, filter2Quoted, out result);
            }

            return false;
        }

        /// <summary>
        /// Reports whether the whole batch falls into one of three groups: all Field, all Lookup,
        /// or all of Sum, Record and Value. For example, Sum and Value leave only the third flag
        /// true; Field then Lookup makes all three false. An empty array leaves all three true.
        /// </summary>
        protected void GetQueryTypes(IQuery[] queries, out bool areAllFieldQueries, out bool areAllSumRecordValueQueries,
            out bool areAllLookupQueries)
        {
            areAllFieldQueries = areAllSumRecordValueQueries = areAllLookupQueries = true;
            foreach (var query in queries)
            {
                if (query.QueryType == QueryTypes.Field && areAllFieldQueries)
                {
                    areAllSumRecordValueQueries = false;
                    areAllLookupQueries = false;
                }
                else if (query.QueryType == QueryTypes.Lookup && areAllLookupQueries)
                {
                    areAllSumRecordValueQueries = false;
                    areAllFieldQueries = false;
                }
                else if ((query.QueryType == QueryTypes.Sum || query.QueryType == QueryTypes.Record ||
                          query.QueryType == QueryTypes.Value) && areAllSumRecordValueQueries)
                {
                    areAllFieldQueries = false;
                    areAllLookupQueries = false;
                }
                else
                {
                    areAllFieldQueries = areAllSumRecordValueQueries = areAllLookupQueries = false;
                    break;
                }
            }
        }

        #endregion Prefetching
        #endregion // Protected helpers

        #endregion // Misc

        #region IDisposable Members

        public void Dispose()
        {
            // Finalization is suppressed because Dispose(true) has already released the managed
            // resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls do nothing once Disposed is set. With disposing set, it closes an open
        /// source, detaches the prefetch handlers before disposing the local source, and releases
        /// the impersonator. Without it, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (State == DataSourceState.Open)
                    {
                        Close();
                    }

                    if (myLocalDataSource != null)
                    {
                        myLocalDataSource.PrefetchTableData -= LocalDataSource_PrefetchTableData;
                        myLocalDataSource.PrefetchTablePrimaryKeys -= LocalDataSource_PrefetchTablePrimaryKeys;
                        myLocalDataSource.Dispose();
                    }

                    myLocalDataSource = null;
                    CalcFieldDelegate = null;
                    myImpersonator?.Dispose();
                    myImpersonator = null;
                }

                Disposed = true;
            }
        }

        #endregion // IDisposable Members
        #endregion // Implement IJetDataSource

        protected void Schema_FavoritesChanged(object sender, FavoritesChangedEventArgs e)
        {
            // A table with no parent and a field under a table are handled. Any other pair only
            // sets the changed flag.
            if (e.Parent == null && e.Child is TableInfo table)
            {
                this.UpdateTableIsFavorite(table);
            }
            else if (e.Parent is TableInfo parentTable && e.Child is FieldInfo field)
            {
                this.UpdateFieldIsFavorite(parentTable, field);
            }

            Info.FavoritesChanged = true;
        }

        #region Events
        public event EventHandler<QueryProgressReportedEventArgs> QueryProgressReported;

        /// <summary>
        /// Runs when the local source needs table rows. It opens the requested company, marks the
        /// info as a local source, and runs the query through ExecuteQuery. The result must be a
        /// 2-D array, so the request has to be lookup-shaped. It then reports the primary key and
        /// one column description per requested field.
        /// </summary>
        private void LocalDataSource_PrefetchTableData(object sender, PrefetchTableDataEventArgs e)
        {
            if (Info.SupportsCompanies)
            {
                OpenCompany(e.Company);
            }

            Info.IsLocalDatasource = true;
            e.Results = (object[,])ExecuteQuery(e.Query);

            TableInfo table = Schema.Tables[e.Query.Table];
            GetPrimaryKeys(table, e);
            e.Query.Fields.ForEach(fieldName =>
            {
                FieldInfo field = table.Fields[fieldName];
                // Each column is described by name, with the OLE DB type code mapped from the
                // field's type.
                FieldInfo fieldInfo = new FieldInfo(
                    fieldName,
                    (int)this.GetOleDbTypeBasedOnNavFieldType((NavFieldType)field.Type),
                    FieldClass.Normal);
                // The raw type value is compared directly to decide the code-field flag.
                fieldInfo.IsCodeField = field.Type == 35071;
                e.TableFields.Add(fieldInfo);
            });
        }

        /// <summary>
        /// Unlike the data handler, this one only fills in the primary key and runs no query.
        /// </summary>
        private void LocalDataSource_PrefetchTablePrimaryKeys(object sender, PrefetchTableDataEventArgs e)
        {
            if (Info.SupportsCompanies)
            {
                OpenCompany(e.Company);
            }

            TableInfo table = Schema.Tables[e.Query.Table];
            GetPrimaryKeys(table, e);
        }

        /// <summary>
        /// Raises the QueryProgressReported event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnQueryProgressReported(QueryProgressReportedEventArgs e)
        {
            QueryProgressReported?.Invoke(this, e);
        }
        #endregion // Events


        #region Private methods
        /// <summary>
        /// With no key the result is an empty string. With a key and a field, the result is that
        /// field's value. With a key but no field, the result is the key's string form.
        /// </summary>
        private object ExecuteFieldQuery(IQuery query)
        {
            if (query.Key == null)
            {
                return string.Empty;
            }

            if (query.Fields.Count > 0)
            {
                return GetFieldValue(query.Key, query.Fields[0], query.StringFilters);
            }

            return query.Key.ToString();
        }

        private void ValidateFlowFields(SpecialFieldCollection flowFields, QueryTypes queryType)
        {
            // Flow fields need both the capability and a Lookup query; with no flow fields,
            // neither is checked.
            if (flowFields.Count > 0)
            {
                if (!Info.SupportsFlowFields)
                {
                    throw new FlowFieldNotSupportedException();
                }

                if (queryType != QueryTypes.Lookup)
                {
                    throw new ArgumentException("Flow fields are only valid for Lookup queries.");
                }
            }
        }

        /// <summary>
        /// Maps primary-key ids to field names. If any of them is missing from the query's fields,
        /// the query's whole field list is used as the key instead. For example, a key of No. with
        /// requested fields Name and City reports Name and City.
        /// </summary>
        private void GetPrimaryKeys(TableInfo table, PrefetchTableDataEventArgs e)
        {
            List<string> primaryKey = new List<string>();

            table.PrimaryKey.ForEach(pk => primaryKey.Add(table.Fields[pk].Name));
            // double-check to make sure all of the primary keys are in the query's fields
            if (primaryKey.Any(pk => !e.Query.Fields.Contains(pk)))
            {
                primaryKey.Clear();
                primaryKey.AddRange(e.Query.Fields);
            }

            e.PrimaryKey = primaryKey.ToArray();
        }

        private bool TryConvertTableForPrefetching(IQuery query, out TableInfo table)
        {
            // A record key takes precedence over query.Table. Its table and field ids are
            // rewritten to schema names, and each key value must pass IsFilterValidForPrefetching.
            if (query.Key != null)
            {
                if (!Schema.Tables.TryGetSchemaObject(query.Key.Table, out table))
                {
                    return false;
                }

                query.Key.Table = table.Name;
                foreach (var key in query.Key.Fields)
                {
                    FieldInfo field = FindField(table, key.Id, false);
                    key.Id = field.Name;
                    if (!IsFilterValidForPrefetching(field, key.Value))
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (!Schema.Tables.TryGetSchemaObject(query.Table, out table))
                {
                    return false;
                }

                query.Table = table.Name;
            }

            return true;
        }

        /// <summary>
        /// When a flow field is given, the flow-field hook decides validity and removal instead of
        /// the plain filter check. The i-- after RemoveAt keeps the next filter from being skipped.
        /// For example, removing filter 0 of 2 makes the loop look at the new filter 0.
        /// </summary>
        private bool TryConvertStringFiltersForPrefetching(TableInfo table, StringFilterCollection filters, FieldInfo flowField = null)
        {
            for (int i = 0; i < filters.Count; i++)
            {
                var filter = filters[i];
                FieldInfo field = FindField(table, filter.Field, false);
                filter.Field = field.Name;
                if (flowField != null)
                {
                    if (!IsFlowFieldFilterValidForPrefetching(flowField, field, filter.Value, out bool removeFilter))
                    {
                        return false;
                    }

                    if (removeFilter)
                    {
                        filters.RemoveAt(i--);
                    }
                }
                else if (!IsFilterValidForPrefetching(field, filter.Value))
                {
                    return false;
                }
                // Only filters on fields of this raw type value pass through
                // ConvertStringFilterForPrefetching, which returns the value unchanged in the base
                // class.
                if (field.Type == 34047)
                {
                    filter.Value = ConvertStringFilterForPrefetching(FindField(table, field.Name, false), filter.Value);
                }
            }

            return true;
        }

        /// <summary>
        /// In each link, Field names a column of the linked table and Value names a column of the
        /// parent table; both must be valid for prefetching. The link's filters and flow fields
        /// resolve against the linked table. Nested links recurse with the linked table as their
        /// parent.
        /// </summary>
        private bool TryConvertLinkFiltersForPrefetching(TableInfo table, LinkFilterCollection linkFilters)
        {
            foreach (var link in linkFilters)
            {
                TableInfo linkTable;
                if (!Schema.Tables.TryGetSchemaObject(link.LinkTable, out linkTable))
                {
                    return false;
                }

                link.LinkTable = linkTable.Name;
                foreach (var linkField in link.Links)
                {
                    FieldInfo field = FindField(linkTable, linkField.Field, false);
                    FieldInfo valueField = FindField(table, linkField.Value, false);
                    if (!IsFieldValidForPrefetching(field) || !IsFieldValidForPrefetching(valueField))
                    {
                        return false;
                    }

                    linkField.Field = field.Name;
                    linkField.Value = valueField.Name;
                }

                if (!TryConvertStringFiltersForPrefetching(linkTable, link.StringFilters, null))
                {
                    return false;
                }

                foreach (var filter in link.SpecialFilters)
                {
                    FieldInfo field = FindField(linkTable, filter.Field, false);
                    if (!IsFilterValidForPrefetching(field, filter.Value))
                    {
                        return false;
                    }

                    filter.Field = field.Name;
                }

                foreach (var flowField in link.Fields)
                {
                    if (!TryConvertStringFiltersForPrefetching(linkTable, flowField.Filters, null))
                    {
                        return false;
                    }

                    FieldInfo field = FindField(linkTable, flowField.Name, false);
                    if (!IsFieldValidForPrefetching(field))
                    {
                        return false;
                    }

                    flowField.Name = field.Name;
                }

                if (!TryConvertLinkFiltersForPrefetching(linkTable, link.NestedLinks))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ids are rewritten to names in place, one entry at a time. A refusal part way through
        /// leaves earlier entries rewritten, but only on the clone.
        /// </summary>
        private bool TryConvertFieldsForPrefetching(TableInfo table, FieldCollection fields)
        {
            for (var i = 0; i < fields.Count; i++)
            {
                var field = FindField(table, fields[i], false);
                fields[i] = field.Name;
                if (!IsFieldValidForPrefetching(field))
                {
                    return false;
                }
            }

            return true;
        }

        private bool TryConvertArrayFiltersForPrefetching(TableInfo table, ArrayFilterCollection arrayFilters)
        {
            foreach (var filter in arrayFilters)
            {
                var field = FindField(table, filter.Field, false);
                filter.Field = field.Name;
                if (!IsArrayFilterValidForPrefetching(field, filter.Value))
                {
                    return false;
                }
            }

            return true;
        }

        private bool TryConvertSortFieldsForPrefetching(TableInfo table, SortFieldCollection sortFields)
        {
            foreach (var sortField in sortFields)
            {
                var field = FindField(table, sortField.Name, false);
                sortField.Name = field.Name;
                if (!IsSortFieldValidForPrefetching(field))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each flow field's own filters are checked with that field as the flow-field context, so
        /// the default hook strips them.
        /// </summary>
        private bool TryConvertFlowFieldsForPrefetching(TableInfo table, SpecialFieldCollection flowFields)
        {
            foreach (var flowField in flowFields)
            {
                FieldInfo field = FindField(table, flowField.Name, false);
                flowField.Name = field.Name;
                if (!TryConvertStringFiltersForPrefetching(table, flowField.Filters, field))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each subquery is converted recursively and replaced by its converted clone, so a query
        /// filter whose subquery cannot be prefetched blocks the whole query.
        /// </summary>
        private bool TryConvertQueryFiltersForPrefetching(TableInfo table, QueryFilterCollection queryFilters)
        {
            foreach (QueryFilter queryFilter in queryFilters)
            {
                FieldInfo field = FindField(table, queryFilter.Field, false);
                queryFilter.Field = field.Name;
                if (!IsFilterValidForPrefetching(field, queryFilter.Value))
                {
                    return false;
                }

                IQuery query;
                if (!TryConvertQueryForPrefetching(queryFilter.Query, out query))
                {
                    return false;
                }

                queryFilter.Query = query;
            }

            return true;
        }
        /// <summary>
        /// Takes table and field ids as strings, strips apostrophe quoting from both values and
        /// records whether each was quoted, then uses the typed comparison. An id that does not
        /// resolve gives false.
        /// </summary>
        private bool TryCompareLiteralFilters(
            string table,
            string field,
            string filter1,
            string filter2,
            out int result)
        {
            result = 0;
            bool filter1Quoted;
            filter1 = Unquote(filter1, out filter1Quoted);

            bool filter2Quoted;
            filter2 = Unquote(filter2, out filter2Quoted);

            TableInfo tableObject;
            FieldInfo fieldObject;
            if (!Schema.Tables.TryGetSchemaObject(table, out tableObject) ||
                !tableObject.Fields.TryGetSchemaObject(field, out fieldObject))
            {
                return false;
            }

            return TryCompareLiteralFilters(tableObject, fieldObject, filter1, filter2, filter1Quoted, filter2Quoted, out result);
        }

        private bool TryCompareDateLiterals(string filter1, string filter2, out int result)
        {
            result = 0;
            // Each side tries the ordinary date format first and the serial-number form second. If
            // either side parses in neither form, the result is false.
            if (!DateUtility.TryParseDate(filter1, out DateTime date1) && !DateUtility.TryParseSerialDate(filter1, out date1))
            {
                return false;
            }

            if (!DateUtility.TryParseDate(filter2, out DateTime date2) && !DateUtility.TryParseSerialDate(filter2, out date2))
            {
                return false;
            }

            result = DateTime.Compare(date1, date2);
            return true;
        }

        private bool TryCompareGuidLiterals(string filter1, string filter2, out int result)
        {
            result = 0;
            Guid guid1, guid2;
            if (!Guid.TryParse(filter1, out guid1) || !Guid.TryParse(filter2, out guid2))
            {
                return false;
            }

            // GUIDs are ordered by their lowercase string forms with an ordinal comparer, not by
            // Guid.CompareTo.
            result = StringComparer.Ordinal.Compare(guid1.ToString(), guid2.ToString());
            return true;
        }

        private bool TryCompareNumericLiterals(string filter1, string filter2, out int result)
        {
            result = 0;
            decimal decimal1, decimal2;
            // Both sides must parse as the same type, tried as decimal, then double, then long,
            // all with the current culture. For example, "1e3" against "999" fails as decimal
            // because of the exponent, parses as double, and gives 1.
            if (decimal.TryParse(filter1, out decimal1) && decimal.TryParse(filter2, out decimal2))
            {
                result = decimal.Compare(decimal1, decimal2);
            }
            else
            {
                double double1, double2;
                if (double.TryParse(filter1, out double1) && double.TryParse(filter2, out double2))
                {
                    result = double1.CompareTo(double2);
                }
                else
                {
                    long long1, long2;
                    if (long.TryParse(filter1, out long1) && long.TryParse(filter2, out long2))
                    {
                        result = long1.CompareTo(long2);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// An unquoted side with a wildcard is cut to its prefix before the first wildcard, and the
        /// other side is cut to that length. For example, AB* against ABCD compares AB with AB,
        /// gets 0, and returns -1. A wildcard pattern therefore sorts before the values it
        /// prefixes, and the comparison ignores case.
        /// </summary>
        private bool TryCompareTextLiterals(string filter1, string filter2, bool filter1Quoted, bool filter2Quoted, out int result)
        {
            bool hasFilter1Wildcards = (filter1.Contains("*") || filter1.Contains("?"));
            if (!filter1Quoted && hasFilter1Wildcards)
            {
                filter1 = GetWildcardComparisonString(filter1);
                if (filter2.Length > filter1.Length)
                {
                    filter2 = filter2.Substring(0, filter1.Length);
                }
            }

            bool hasFilter2Wildcards = (filter2.Contains("*") || filter2.Contains("?"));
            if (!filter2Quoted && hasFilter2Wildcards)
            {
                filter2 = GetWildcardComparisonString(filter2);
                if (filter1.Length > filter2.Length)
                {
                    filter1 = filter1.Substring(0, filter2.Length);
                }
            }

            result = StringComparer.CurrentCultureIgnoreCase.Compare(filter1, filter2);
            if ((result == 0) && hasFilter1Wildcards)
            {
                result = -1;
            }

            if ((result == 0) && hasFilter2Wildcards)
            {
                result = 1;
            }

            return true;
        }

        /// <summary>
        /// Returns the text before the first * or ?. For example, AB?C* gives AB. Callers use it
        /// only when a wildcard is present, so the int.MaxValue placeholder never reaches
        /// Substring.
        /// </summary>
        private string GetWildcardComparisonString(string filter)
        {
            int firstIndex = filter.IndexOf("*");
            if (firstIndex < 0)
            {
                firstIndex = int.MaxValue;
            }

            int otherIndex = filter.IndexOf("?");
            if (otherIndex < 0)
            {
                otherIndex = int.MaxValue;
            }

            firstIndex = Math.Min(firstIndex, otherIndex);

            return filter.Substring(0, firstIndex);
        }

        private string Unquote(string filter, out bool wasQuoted)
        {
            const char DELIMITER = '\'';
            // A value counts as quoted only when its first and last characters are both
            // apostrophes.
            wasQuoted = (filter[0] == DELIMITER) && (filter[filter.Length - 1] == DELIMITER);
            return filter.Unquote(DELIMITER);
        }
        #endregion // Private methods
    }
}
