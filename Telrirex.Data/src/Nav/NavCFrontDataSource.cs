/*
 * Serves a query data source through a native client front object, built on the NavDataSource
 * base. Open logs in with the configured credentials, and Close frees cached record handles and
 * then the database. Most query methods follow one pattern: open a table handle and register it in
 * OpenTables, build a FilterSet, set the filter key, string filters and a sort key, scan a lazy
 * record enumerator, and close the handle and link tables in a finally block. When no client key
 * fits the sort, or array filters are present, records are sorted in memory up to the query limit.
 * Schema loading reads system tables through the front to build table, field, key, dimension and
 * closing-date metadata, and table details come from centralized metadata, an XML file or a
 * relation query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Xml;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Nav.CFront;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Keeps one front object for the life of the source, plus two lazily created maps: one from
    /// client table handles to schema tables, and one from record keys to cached records.
    /// </summary>
    internal class NavCFrontDataSource : NavDataSource
    {
        /// <summary>
        /// Raised from Dispose after the base disposal and before the front is disposed, even when
        /// the base disposal throws.
        /// </summary>
        public event EventHandler<EventArgs> Disposing;
        /// <summary>
        /// Set once in the constructor. Normal code reaches it through the TelrirexFront property,
        /// which throws after disposal. Dispose reads the field directly.
        /// </summary>
        private readonly ITelrirexFront myTelrirexFront;
        /// <summary>
        /// Maps every table handle opened by the private OpenTable overloads to its schema table,
        /// so helpers that get only a handle can find fields and keys. OpenTable adds entries and
        /// CloseTable removes them.
        /// </summary>
        private Dictionary<int, NavTableInfo> myOpenTables;
        /// <summary>
        /// Cache of records by their primary-key RecordKey. Each cached record holds its own client
        /// record handle, which FreeRecordCache frees on close. Close sets the field to null, and
        /// the OpenRecords property then creates a new empty map on next use.
        /// </summary>
        private LargeDictionary<RecordKey, NavRecord> myOpenRecords;
        /// <summary>
        /// Name of the open company. Close sets it to an empty string, and OpenCompany compares
        /// against it to avoid reopening the same company on the client.
        /// </summary>
        private string myCurrentCompany;

        public NavCFrontDataSourceInfo CFrontInfo
        {
            // The as cast gives null if Info holds some other info type, and members read through
            // CFrontInfo would then throw NullReferenceException.
            get { return Info as NavCFrontDataSourceInfo; }
            set { Info = value; }
        }

        private ITelrirexFront TelrirexFront
        {
            get
            {
                // Every call through this property checks disposal first, so any client call after
                // Dispose fails with ObjectDisposedException instead of reaching a disposed front.
                if (Disposed)
                {
                    throw new ObjectDisposedException("NavCFrontDataSource");
                }
                return myTelrirexFront;
            }
        }

        private Dictionary<int, NavTableInfo> OpenTables
        {
            // Created on first use, so a source that never opens a table never allocates the map.
            get { return myOpenTables ?? (myOpenTables = new Dictionary<int, NavTableInfo>()); }
        }

        private LargeDictionary<RecordKey, NavRecord> OpenRecords
        {
            get
            {
                // Created on first use and again after Close has set the field to null.
                if (myOpenRecords == null)
                {
                    myOpenRecords = new LargeDictionary<RecordKey, NavRecord>();
                }
                return myOpenRecords;
            }
        }

        /// <summary>
        /// Runs the client inside an app domain by default, passing true as useAppDomain to the
        /// main constructor.
        /// </summary>
        public NavCFrontDataSource(NavCFrontDataSourceInfo info)
            : this(info, true)
        { }

        public NavCFrontDataSource(NavCFrontDataSourceInfo info, bool useAppDomain)
            : base(info)
        {
            // The client version comes from the info object. A null version means no client was
            // found, and the exception reports the configured executable name and directory.
            NavVersionInfo clientVersion = info.ClientVersion;
            if (clientVersion == null)
            {
                // CFrontInfo can be read here because the base constructor has already stored info
                // as Info.
                throw new NavClientNotFoundException(CFrontInfo.ClientExeName, CFrontInfo.ClientDirectory);
            }

            // Express editions need client major version 6 or later. Every edition needs major 4
            // with build 21666 or later, or major 5 or later. For example, 4.x build 21000 is
            // rejected.
            if ((ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress) && clientVersion.MajorVersion < 6 || (clientVersion.MajorVersion < 4 || clientVersion.MajorVersion == 4 && clientVersion.Build < 21666))
            {
                throw new NavClientVersionUnsupportedException();
            }

            // GetDriverType maps the Sql server type to the SQL driver and every other server type
            // to the native driver. The front is created only after both version checks pass, so a
            // rejected client never gets a front.
            myTelrirexFront = JetFrontFactory.CreateJetFront(clientVersion, GetDriverType(info.ServerType), CFrontInfo.CFrontDirectory, CFrontInfo.CFrontTempFilesDirectory, useAppDomain);
        }

        public override string CurrentCompany
        {
            // Read by the query methods when they build record keys, so cached keys carry the
            // company they were read in.
            get { return myCurrentCompany; }
            protected set { myCurrentCompany = value; }
        }

        /// <summary>
        /// From .NET 4 onward, this attribute is required to catch AccessViolationException thrown
        /// by the native client.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public override void Open()
        {
            // Open does nothing unless the state is Closed, so calling it on an open source leaves
            // the connection as it is.
            if (State == DataSourceState.Closed)
            {
                // The message lambda reads Version from the front, so it runs the disposal check
                // when the logger evaluates it.
                TelrirexLogger.Instance.Log(() => "Database Version: " + TelrirexFront.Version);

                // The client path and the language module are set up before OpenDatabase, and the
                // state becomes Open only after OpenDatabase returns without throwing.
                TelrirexFront.SetNavisionPath(CFrontInfo.ClientDirectory, CFrontInfo.ClientExeName);

                LoadLanguageModule(CFrontInfo.ClientDirectory, CFrontInfo.LanguageModuleDirectory, Info.LCID);

                try
                {
                    // true selects the configured credentials. OpenDatabase retries once with the
                    // temporary credentials when login fails.
                    OpenDatabase(true);

                    State = DataSourceState.Open;
                }
                catch (AccessViolationException ex)
                {
                    TelrirexLogger.Instance.Log(ex);
                    // An access violation while opening is reported as an incompatible client
                    // version.
                    throw new NavClientVersionIncompatibleException();
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public override void Close()
        {
            // Close can run in any state. FreeRecordCache frees handles only when the state is
            // Open, while the database close and the resets in the outer finally run regardless.
            try
            {
                try
                {
                    FreeRecordCache();
                }
                finally
                {
                    // The database is closed even if freeing cached records fails. Access
                    // violations from either step are logged and not rethrown.
                    TelrirexFront.CloseDatabase();
                }
            }
            catch (AccessViolationException ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }

            finally
            {
                // The state is reset whether or not closing succeeded.
                CurrentCompany = string.Empty;
                // The map is dropped rather than cleared, so a later open starts with a new empty
                // cache created by the OpenRecords property.
                myOpenRecords = null;

                State = DataSourceState.Closed;

                // A full garbage collection runs on every close, including one where closing the
                // database threw.
                GC.Collect();
            }
        }

        public override void OpenCompany(string company)
        {
            // The company open before the call is read first, because CurrentCompany is compared
            // with it after base.OpenCompany has run.
            var currentCompany = CurrentCompany;
            var previouslyOpen = !string.IsNullOrEmpty(currentCompany);

            base.OpenCompany(company);

            // The client company is switched only when none was open or the name differs, as
            // compared by IsEquivalentTo.
            if (!previouslyOpen || !CurrentCompany.IsEquivalentTo(currentCompany))
            {
                // For example, with "A" open and "A" requested, no client call is made. With
                // nothing open, the client opens the company even if the name is the same.
                TelrirexFront.OpenCompany(CurrentCompany);
            }
        }

        protected override void CloseCompany()
        {
            // The base bookkeeping runs first, then the client closes its company.
            base.CloseCompany();

            TelrirexFront.CloseCompany();
        }

        protected override string[] LoadCompanies(string companyFilter)
        {
            // Listing companies needs an open database. A closed source throws instead of opening
            // itself.
            if (State == DataSourceState.Closed)
            {
                throw new InvalidOperationException("You must open the data source to perform this operation.");
            }

            // The "*" filter lists every company directly from the client. Any other filter goes
            // through the base implementation.
            return companyFilter == "*" ? TelrirexFront.GetCompanies() : base.LoadCompanies(companyFilter);
        }

        /// <summary>
        /// Counts the records matching a table query. The table opens before the try. The finally
        /// block closes it even when building the filter set throws, and closes link tables only
        /// once the filter set exists.
        /// </summary>
        protected override int QueryCount(ITableQuery query)
        {
            TelrirexLogger.Instance.Log();

            int count;
            FilterSet filters = null;
            int hTable;
            NavTableInfo table;
            // OpenTable runs before the try, so a failed open leaves no handle for the finally
            // block to close.
            hTable = OpenTable(query.Table, out table);
            try
            {
                filters = CreateFilterSet(table, query);

                // Link tables must be open before counting, because a scan evaluates link filters
                // through the handles stored on each link filter.
                OpenLinkTables(filters.LinkFilters);

                count = QueryCount(hTable, filters);
            }
            finally
            {
                CloseTable(hTable);
                if (filters != null)
                {
                    CloseLinkTables(filters.LinkFilters);
                }
                TelrirexLogger.Instance.Log(() => "Complete");
            }

            return count;
        }

        /// <summary>
        /// Sums the first query field over the matching rows. The client index sum is used when
        /// possible, and otherwise every row is read and added up.
        /// </summary>
        protected override double QuerySum(IListQuery query)
        {
            TelrirexLogger.Instance.Log();

            double sum;
            FilterSet filters = null;
            int hTable;
            NavTableInfo table;
            hTable = OpenTable(query.Table, out table);
            try
            {
                filters = CreateFilterSet(table, query);
                // The field is looked up before any filter is set, so an unknown field fails
                // before the client is touched.
                var field = FindField(table, query.Fields[0], true, false);

                bool wildcardFound;
                // SetFilters parses and applies the string filters, and reports whether any value
                // holds a wildcard, which rules out the index sum.
                SetFilters(hTable, filters.StringFilters, out wildcardFound);

                // The index sum is used only when there are no special filters, no wildcard, and a
                // usable sum key. Otherwise rows are summed in decimal and converted to double
                // once at the end.
                if (filters.HasSpecialFilters || wildcardFound || !SetSumKey(hTable, field, filters.Key, filters.StringFilters))
                {
                    // Decimal addition keeps values such as 0.1 exact. Ten rows of 0.1 therefore
                    // total exactly 1 before the single conversion to double.
                    decimal total = 0;
                    // The filter key is set only on this path. On the index path the sum key set
                    // by SetSumKey stays current.
                    SetFilterKey(hTable, filters);

                    // Link tables are opened only on the scan path, where GetRecordSet evaluates
                    // link filters row by row.
                    OpenLinkTables(filters.LinkFilters);

                    WriteProgressCurrentKey(hTable);

                    // GetRecordSet applies array, link and calc filters to every row as it scans.
                    var recordSet = GetRecordSet(hTable, filters);
                    while (recordSet.MoveNext())
                    {
                        // Reading the field goes through GetFieldData, so dimension, calc and flow
                        // fields are resolved per row before conversion.
                        var value = recordSet.Current[field];
                        try
                        {
                            total += Convert.ToDecimal(value);
                        }
                        catch (FormatException ex)
                        {
                            // A value that cannot convert to a number makes the field invalid for
                            // summing.
                            throw new InvalidSumFieldException(field.Name, ex);
                        }
                    }

                    sum = Convert.ToDouble(total);
                }

                else
                {
                    WriteProgressCurrentKey(hTable);

                    // The client adds up the field over the rows matching the current filters,
                    // using the sum key just set.
                    sum = TelrirexFront.SumFieldByIndex(hTable, field.Number);
                }
            }
            finally
            {
                CloseTable(hTable);
                if (filters != null)
                {
                    CloseLinkTables(filters.LinkFilters);
                }
                TelrirexLogger.Instance.Log(() => "Complete");
            }
            return sum;
        }

        /// <summary>
        /// Returns the values of the first query field. Values are distinct unless the field
        /// belongs to the primary key, and they are ordered by a client key when one fits and in
        /// memory otherwise.
        /// </summary>
        protected override object[] QueryValues(ILimitableQuery query)
        {
            TelrirexLogger.Instance.Log();

            FilterSet filters = null;
            int hTable;
            NavTableInfo table;
            hTable = OpenTable(query.Table, out table);
            try
            {
                filters = CreateFilterSet(table, query);
                var field = FindField(table, query.Fields[0]);
                if (query.ApplyDefaultSort)
                {
                    // With the default sort, the value field is added to the sort fields, so
                    // values come out ordered by themselves.
                    AppendFieldsToSort(filters.SortFields, new[] { field });
                }
                // The order matters. The filter key is set first, then the filters, and
                // TrySetSortKey may then switch to a sort key. If TrySetSortKey returns false, no
                // client key fits and sorting happens in memory.
                var filterKey = SetFilterKey(hTable, filters);
                SetFilters(hTable, filters.StringFilters);

                var useManualSort = !TrySetSortKey(hTable, filterKey, filters);

                OpenLinkTables(filters.LinkFilters);

                // The key is reported only after the final key has been chosen, so progress shows
                // the key the scan really uses.
                WriteProgressCurrentKey(hTable);

                // When the field is part of the primary key, every value is already distinct, so
                // deduplication is skipped.
                bool useRecordKey = ContainsPrimaryKeyFields(table, new List<NavFieldInfo>(new[] { field }));
                // A scan limit of 0 means no limit. Otherwise the scan stops after that many rows
                // have been read, matched or not.
                var records = GetRecordSet(hTable, filters, scanLimit: query.ScanLimit);
                // Both helpers stop once query.Limit values have been collected, and a limit of 0
                // or below collects everything.
                return useManualSort ? QueryValuesManualSort(records, filters, field, query.Limit, useRecordKey) : QueryValuesAutomaticSort(records, field, query.Limit, useRecordKey);
            }
            finally
            {
                CloseTable(hTable);
                if (filters != null)
                {
                    CloseLinkTables(filters.LinkFilters);
                }
                TelrirexLogger.Instance.Log(() => "Complete");
            }
        }

        /// <summary>
        /// Returns records as strings. With no fields requested a row is its record key, otherwise
        /// it is a field cache of the requested fields. Rows are deduplicated unless they carry the
        /// primary key.
        /// </summary>
        protected override object[] QueryRecords(ILimitableQuery query)
        {
            TelrirexLogger.Instance.Log();

            FilterSet filters = null;
            int hTable;
            NavTableInfo table;
            hTable = OpenTable(query.Table, out table);
            try
            {
                filters = CreateFilterSet(table, query);

                var fields = FindFields(table, query.Fields);
                // When the requested fields include the primary key, every row is already
                // distinct, so the helpers skip deduplication.
                bool containsPrimaryKeyFields = ContainsPrimaryKeyFields(table, fields);
                // An empty field list marks the default shape, where each record is returned as
                // its key string. The flag is passed on as the helpers' useRecordKey parameter.
                bool defaultFieldCache = fields.Count == 0;
                if (query.ApplyDefaultSort)
                {
                    if (defaultFieldCache)
                    {
                        // With no fields requested, the default sort follows the primary key
                        // fields so rows come back in key order.
                        AppendFieldsToSort(filters.SortFields, table.PrimaryKey.Fields.ToArray());
                    }
                    else
                    {
                        AppendFieldsToSort(filters.SortFields, fields);
                    }
                }

                var filterKey = SetFilterKey(hTable, filters);
                SetFilters(hTable, filters.StringFilters);

                // Returns false when no client key can deliver the requested order, and the
                // records are then sorted in memory.
                var useManualSort = !TrySetSortKey(hTable, filterKey, filters);

                OpenLinkTables(filters.LinkFilters);

                WriteProgressCurrentKey(hTable);

                var recordEnumerator = GetRecordSet(hTable, filters, scanLimit: query.ScanLimit);
                object[] records;

                // The manual sort collects and orders up to query.Limit records in memory. The
                // automatic path streams records in client key order and stops at the limit.
                records = useManualSort ? QueryRecordsManualSort(recordEnumerator, query.Limit, filters, defaultFieldCache, table, fields, containsPrimaryKeyFields) : QueryRecordsAutomaticSort(recordEnumerator, query.Limit, defaultFieldCache, table, fields, containsPrimaryKeyFields);

                return records;
            }
            finally
            {
                CloseTable(hTable);
                if (filters != null)
                {
                    CloseLinkTables(filters.LinkFilters);
                }
                TelrirexLogger.Instance.Log(() => "Complete");
            }
        }

        /// <summary>
        /// Returns a two-dimensional array of field values, one row per matching record. The
        /// optional smart lookup, default lookup fields, deduplication and progress notifications
        /// are handled here.
        /// </summary>
        protected override object[,] QueryLookup(ILimitableQuery query)
        {
            TelrirexLogger.Instance.Log();

            FilterSet filters = null;
            bool defaultFields = false;
            int hTable;
            NavTableInfo table;
            hTable = OpenTable(query.Table, out table);
            try
            {
                filters = CreateFilterSet(table, query);

                object[,] lookup;
                // When the smart lookup can answer the query, its result returns at once, and the
                // finally block still closes the table and any link tables.
                if (TryUseSmartLookup(query, table, filters, out lookup))
                {
                    return lookup;
                }
                // With no requested fields, default lookup fields are added to query.Fields
                // itself, so the query object is changed by this call. defaultFields is then
                // passed as the primary-key flag, which lets single-combination scans skip
                // deduplication.
                if (query.Fields.Count == 0)
                {
                    AddLookupFields(table, query.Fields, query.OrderFields);
                    defaultFields = true;
                }
                // This FindFields overload also resolves fields that refer to link filters, flow
                // fields and formula fields, so those can appear as lookup columns.
                var fields = FindFields(table, query.Fields, filters.LinkFilters, filters.FlowFields, query.FormulaFields, false, false);
                if (!defaultFields)
                {
                    // Explicit fields that include the primary key also count as unique rows.
                    defaultFields = ContainsPrimaryKeyFields(table, fields);
                }
                if (query.ApplyDefaultSort)
                {
                    AppendFieldsToSort(filters.SortFields, fields);
                }
                var filterKey = SetFilterKey(hTable, filters);
                SetFilters(hTable, filters.StringFilters);

                var useManualSort = !TrySetSortKey(hTable, filterKey, filters);

                OpenLinkTables(filters.LinkFilters);

                // includeDuplicates lets the scan yield the same record again when several
                // array-filter combinations match it.
                var records = GetRecordSet(hTable, filters, scanLimit: query.ScanLimit, includeDuplicates: query.IncludeDuplicates) ;
                object[,] lookups;
                lookups = useManualSort ? QueryLookupManualSort(query, records, table, fields, filters, defaultFields) : QueryLookupAutomaticSort(query, records, table, fields, filters, defaultFields);

                return lookups;
            }
            finally
            {
                CloseTable(hTable);
                if (filters != null)
                {
                    CloseLinkTables(filters.LinkFilters);
                }
                TelrirexLogger.Instance.Log(() => "Complete");
            }
        }

        /// <summary>
        /// Returns one field value of the record at query.RecordNumber under the query filters.
        /// Binary data is allowed only from binary fields without calc filters.
        /// </summary>
        protected override object QueryValue(IIndexableQuery query)
        {
            TelrirexLogger.Instance.Log();

            int hTable;
            NavTableInfo table;
            hTable = OpenTable(query.Table, out table);
            try
            {
                // The field is resolved before the filters are built, so an unknown field or a
                // non-binary field fails before any filter parsing.
                var field = FindField(table, query.Fields[0], false, query.RequireBinaryData);
                // Binary data is accepted only from binary fields, and not together with calc
                // filters.
                if (query.RequireBinaryData && !Schema.FieldIsBinary(field))
                {
                    throw new BinaryFieldRequiredException(field.Name);
                }

                // Filters are built after the binary checks. The calc-filter check below therefore
                // needs the finished filter set.
                var filters = CreateFilterSet(table, query);
                if (query.RequireBinaryData && filters.CalcFilters.Count > 0)
                {
                    throw new BinaryFieldNotSupportedWithCalcFiltersException();
                }
                // A missing record, or a null result, is returned as an empty string.
                return QueryRecord(query.RecordNumber, hTable, filters, r =>
                {
                    if (r == null)
                    {
                        return string.Empty;
                    }
                    return r[field];
                }) ?? string.Empty;
            }
            finally
            {
                CloseTable(hTable);
                TelrirexLogger.Instance.Log(() => "Complete");
            }
        }

        /// <summary>
        /// Returns the record at query.RecordNumber as a string, either the field cache of the
        /// requested fields or the record key when none are requested.
        /// </summary>
        protected override object QueryRecord(IIndexableQuery query)
        {
            TelrirexLogger.Instance.Log();

            int hTable;
            NavTableInfo table;
            List<NavFieldInfo> fields;
            hTable = OpenTable(query.Table, out table);
            try
            {
                // The fields are resolved first, and the lambda below captures the list to build
                // the field cache from the positioned record.
                fields = FindFields(table, query.Fields);
                var filters = CreateFilterSet(table, query);

                return QueryRecord(query.RecordNumber, hTable, filters, (NavRecord record) =>
                {
                    if (record == null)
                    {
                        return string.Empty;
                    }
                    if (fields.Count > 0)
                    {
                        return BuildFieldCache(table.Number, fields, record).ToString();
                    }
                    else
                    {
                        return record.Key.ToString();
                    }
                }) ?? string.Empty;
            }
            finally
            {
                CloseTable(hTable);
                TelrirexLogger.Instance.Log(() => "Complete");
            }
        }

        /// <summary>
        /// Reads one field from the record with the given key, which can be cached or looked up.
        /// Flow filters apply only when the field is a flow field.
        /// </summary>
        protected override object QueryField(RecordKey key, string field, StringFilterCollection flowFilters)
        {
            TelrirexLogger.Instance.Log();

            object value = null;
            int hTable;
            NavTableInfo table;
            hTable = OpenTable(key.Table, out table);
            try
            {
                // A record not cached before is opened with its own handle, freed once read.
                var cached = OpenRecords.ContainsKey(key);
                // OpenRecord returns the cached record when there is one. Otherwise it opens a
                // handle and positions it by key, and it returns null when no record has that key,
                // in which case the result stays null.
                var record = OpenRecord(hTable, key);
                if (record != null)
                {
                    // The field is resolved only after the record is found, so a missing record
                    // returns null even for an unknown field name.
                    var navField = FindField(table, field);
                    // Only flow fields need the caller's flow filters, and they are set on the
                    // record's own table handle.
                    if (navField.Class == NavFieldClass.FlowField)
                    {
                        var filters = new FilterSet();
                        ConvertStringFilters(table, flowFilters, filters);
                        ApplyNavigatorUserAccessRules(table, filters.StringFilters, filters.ArrayFilters);
                        SetFlowFilters(record.TableHandle, filters.StringFilters);
                    }
                    // The value is read before the handle is freed. Reading afterwards would go
                    // through a freed handle.
                    value = record[navField];
                    if (!cached)
                    {
                        TelrirexFront.FreeRecord(record.Handle);
                    }
                }
            }
            finally
            {
                CloseTable(hTable);
                TelrirexLogger.Instance.Log(() => "Complete");
            }

            return value;
        }

        /// <summary>
        /// Builds a drilldown URL from the client's table view of the filtered table. For drilldown
        /// queries it adds a position string that points at the key record.
        /// </summary>
        protected override string QueryString(IQuery query)
        {
            string viewData;
            string position = string.Empty;
            // Drilldown queries name their table through their key. Any other query must be a
            // table query, or the cast throws InvalidCastException.
            var tableId = query.QueryType == QueryTypes.Drilldown ? query.Key.Table : ((ITableQuery)query).Table;
            NavTableInfo table;
            var hTable = OpenTable(tableId, out table);
            var filters = CreateFilterSet(table, query);
            try
            {
                if (query.QueryType == QueryTypes.Drilldown)
                {
                    // The position is computed before special filters are converted, while the
                    // handle still has only the key lookup on it.
                    position = GetDrilldownPosition(query, hTable, table);
                }

                if (filters.HasSpecialFilters)
                {
                    ConvertSpecialDrilldownFilters(table, filters);
                }

                // Key and filters are applied to the handle so that GetTableView describes exactly
                // the filtered view.
                SetFilterKey(hTable, filters);
                SetFilters(hTable, filters.StringFilters);

                // The view string is read while the handle is open. Only the string, not the
                // handle, is used after the finally block.
                viewData = TelrirexFront.GetTableView(hTable, false);
            }
            finally
            {
                CloseTable(hTable);
            }
            // Removing the handler before adding it leaves exactly one subscription, however many
            // drilldown URLs this source builds.
            CFrontInfo.DrilldownFormRequested -= NavCFrontInfo_DrilldownFormRequested;
            CFrontInfo.DrilldownFormRequested += NavCFrontInfo_DrilldownFormRequested;
            return NavCFrontDrilldownUrlBuilder.BuildDrilldownUrl(CFrontInfo, table, CurrentCompany, viewData, position);
        }

        protected override TableInfo FindTable(string tableId)
        {
            // Looks up the schema by table id. Schema decides what happens when the id is unknown.
            return Schema.Tables[tableId];
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // A second Dispose call finds Disposed set and does nothing.
            if (!Disposed)
            {
                try
                {
                    base.Dispose(disposing);
                }
                finally
                {
                    // Listeners are told before the front is disposed, and this runs even when
                    // base disposal throws.
                    OnDisposing(new EventArgs());
                    if (disposing)
                    {
                        try
                        {
                            // The field is read directly, because the TelrirexFront property
                            // throws once Disposed is true.
                            if (myTelrirexFront != null)
                            {
                                myTelrirexFront.Dispose();
                            }
                        }
                        catch (AccessViolationException ex)
                        {
                            TelrirexLogger.Instance.Log(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the tables by scanning table 2000000038 filtered on field 1, and can read record
        /// counts from table 2000000028. The whole list is built before returning, so every client
        /// handle is released before the caller enumerates.
        /// </summary>
        protected override IEnumerator<NavTableInfo> LoadTables(out int totalCount)
        {
            bool getRecordCount = true;
            int hRecTable = 0;
            int hRecRec = 0;
            // This table and record open before the try, so if either throws, the finally block
            // below does not run for them.
            int hTable = TelrirexFront.OpenTable(2000000038);
            int hRec = TelrirexFront.OpenRecord(hTable);
            List<NavTableInfo> tables = new List<NavTableInfo>();

            // If the record-count table cannot be opened, counts are turned off. A handle of 0
            // marks it as unopened for the cleanup below.
            try
            {
                hRecTable = TelrirexFront.OpenTable(2000000028);
                hRecRec = TelrirexFront.OpenRecord(hRecTable);
            }
            catch
            {
                getRecordCount = false;
            }

            try
            {
                // Only rows whose field 1 matches "1" are listed. Field 3 gives the table number
                // and field 4 its name.
                TelrirexFront.SetFilter(hTable, 1, "1");
                if (TelrirexFront.FindRecordSet(hTable, hRec))
                {
                    do
                    {
                        uint? recordCount = null;
                        int number = (int)TelrirexFront.GetFieldData(hTable, hRec, 3);
                        string name = (string)TelrirexFront.GetFieldData(hTable, hRec, 4);
                        // Captions come from the language module by table number, not from the
                        // client row.
                        string caption = LanguageModule.GetTableCaption(number);

                        if (getRecordCount)
                        {
                            // Counts are fetched only when they will be shown or are needed to
                            // hide empty tables. The first failure turns them off for every
                            // remaining table.
                            if ((bool)Info.DisplayRecordCount || !(bool)Info.DisplayEmptyTables)
                            {
                                getRecordCount = TryGetRecordCount(hRecTable, hRecRec, number, ref recordCount);
                            }
                        }

                        var tableInfo = new NavTableInfo(number, name, caption, recordCount);
                        // A table shows its count only if counts were still being fetched when it
                        // was read. For example, if the lookup fails on the fourth table, the
                        // first three keep their display flag and the fourth and later tables do
                        // not.
                        tableInfo.DisplayRecordCount = getRecordCount && (bool)Info.DisplayRecordCount;
                        tableInfo.DropFormat = Info.DropFormat;
                        tables.Add(tableInfo);

                        // Table details are not loaded here. Each table asks for them later
                        // through this handler.
                        tableInfo.TableDetailsRequested += Table_TableDetailsRequested;
                    }
                    while (TelrirexFront.FindNextRecord(hTable, hRec));
                }
            }
            finally
            {
                TelrirexFront.FreeRecord(hRec);
                TelrirexFront.CloseTable(hTable);
                if (hRecRec != 0)
                {
                    TelrirexFront.FreeRecord(hRecRec);
                }
                if (hRecTable != 0)
                {
                    TelrirexFront.CloseTable(hRecTable);
                }
            }
            // totalCount is the size of the finished list, so it matches the number of items the
            // enumerator returns.
            totalCount = tables.Count;
            return tables.GetEnumerator();
        }

        protected override IEnumerable<DimCode> LoadDimensionCodes()
        {
            // The client reads table 348 using fields 1 and 3 and returns key and value pairs. The
            // Select projection is lazy, but the client call itself runs during this method.
            var dimCodes = TelrirexFront.GetDimCodes(348, 1, 3);
            return dimCodes.Select(dimCode => new DimCode(dimCode.Key, dimCode.Value));
        }

        protected override IEnumerable<NavGlobalDimension> LoadGlobalDimensions()
        {
            // Handles start at 0, so the finally block frees only what was actually opened when
            // OpenTable or OpenRecord throws.
            int hTable = 0;
            int hRec = 0;
            var globalDimensions = new Dictionary<string, NavGlobalDimension>();

            try
            {
                hTable = TelrirexFront.OpenTable(349);
                hRec = TelrirexFront.OpenRecord(hTable);
                // Only rows whose field 9 is not 0 are read. Field 9 becomes the map type and
                // field 1 the dimension code.
                TelrirexFront.SetFilter(hTable, 9, "<>0");
                if (TelrirexFront.FindRecordSet(hTable, hRec))
                {
                    do
                    {
                        var dimCode = (string)TelrirexFront.GetFieldData(hTable, hRec, 1);
                        var dimMapType = (int)TelrirexFront.GetFieldData(hTable, hRec, 9);

                        // Only the first row for each dimension code is kept.
                        if (!globalDimensions.ContainsKey(dimCode))
                        {
                            // The last two arguments of the global dimension are left null here.
                            var dim = new NavGlobalDimension(dimMapType, dimCode, null, null);
                            globalDimensions.Add(dimCode, dim);
                        }
                    }
                    while (TelrirexFront.FindNextRecord(hTable, hRec));
                }
            }
            finally
            {
                if (hRec != 0)
                {
                    TelrirexFront.FreeRecord(hRec);
                }
                if (hTable != 0)
                {
                    TelrirexFront.CloseTable(hTable);
                }
            }

            return globalDimensions.Values;
        }

        /// <summary>
        /// Reads the field rows of table 2000000041 for one table, building one NavFieldInfo per
        /// row with its caption from the language module and option strings for option fields.
        /// </summary>
        protected override IEnumerator<NavFieldInfo> LoadFields(NavTableInfo tableInfo, out int totalCount)
        {
            int hTable = TelrirexFront.OpenTable(2000000041);
            int hRec = TelrirexFront.OpenRecord(hTable);
            List<NavFieldInfo> fields = new List<NavFieldInfo>();

            try
            {
                // The table filter is the table number as text, so only that table's fields are
                // read.
                TelrirexFront.SetFilter(hTable, 1, tableInfo.Number.ToString());
                if (TelrirexFront.FindRecordSet(hTable, hRec))
                {
                    do
                    {
                        var number = (int)TelrirexFront.GetFieldData(hTable, hRec, 2);
                        var name = (string)TelrirexFront.GetFieldData(hTable, hRec, 4);
                        var caption = LanguageModule.GetFieldCaption(tableInfo.Number, number);
                        // The raw client values are cast straight to int and bool, so a row
                        // holding an unexpected type throws InvalidCastException and stops loading
                        // the fields.
                        var type = (NavFieldType)(int)TelrirexFront.GetFieldData(hTable, hRec, 5);
                        var fieldClass = (NavFieldClass)(int)TelrirexFront.GetFieldData(hTable, hRec, 7);
                        var fieldLength = (int)TelrirexFront.GetFieldData(hTable, hRec, 6);
                        var enabled = (bool)TelrirexFront.GetFieldData(hTable, hRec, 8);

                        var fieldInfo = new NavFieldInfo(number, name, caption, type, fieldClass, fieldLength, enabled);
                        fieldInfo.DropFormat = Info.DropFormat;

                        if (type == NavFieldType.Option)
                        {
                            // Option fields get both the client's option string and the language
                            // module's caption string, matched by table and field number.
                            fieldInfo.OptionString = TelrirexFront.GetFieldOptionString(tableInfo.Number, number);
                            fieldInfo.OptionStringCaption = LanguageModule.GetOptionStringCaption(tableInfo.Number, number);
                        }

                        fields.Add(fieldInfo);
                    }
                    while (TelrirexFront.FindNextRecord(hTable, hRec));
                }
            }
            finally
            {
                TelrirexFront.FreeRecord(hRec);
                TelrirexFront.CloseTable(hTable);
            }
            // The list is complete and the handles are released before the enumerator is returned.
            totalCount = fields.Count;
            return fields.GetEnumerator();
        }

        /// <summary>
        /// Yields the primary-key field numbers as strings. As an iterator, it opens the table on
        /// the first MoveNext, not when called, and closes it when enumeration ends or the
        /// enumerator is disposed.
        /// </summary>
        protected override IEnumerator<string> LoadPrimaryKey(int tableNumber)
        {
            var hTable = TelrirexFront.OpenTable(tableNumber);
            try
            {
                foreach (var keyField in TelrirexFront.GetPrimaryKey(hTable))
                {
                    yield return keyField.ToString();
                }
            }
            finally
            {
                TelrirexFront.CloseTable(hTable);
            }
        }

        protected override NavKey[] LoadKeys(NavTableInfo table)
        {
            NavKey[] keys;
            // The fallback runs only when the client returns the same key twice. If the fallback
            // also fails, the keys read before the repeat are returned.
            if (TryLoadKeys(table, out keys))
            {
                return keys;
            }
            NavKey[] fallbackKeys;
            if (!TryLoadKeysFallback(table, out fallbackKeys))
            {
                return keys;
            }

            return fallbackKeys;
        }

        protected override List<DateTime> LoadClosingDates(out string closingDatePrefix)
        {
            closingDatePrefix = FilterParser.ClosingDatePrefix;
            var dates = new List<DateTime>();
            // Table 50 is opened through the registering OpenTable, so
            // InitializeAccountingPeriodTable can read its fields from OpenTables.
            int hTable = OpenTable(50);
            // The first table is used unless it is empty and the schema contains the second one.
            if (TelrirexFront.CountRecords(hTable) == 0 && NavSchema.Tables.Contains(10560))
            {
                // The first handle is closed before the second table opens, so only one of the two
                // handles stays registered.
                CloseTable(hTable);
                hTable = OpenTable(10560);
            }

            // The record opens outside the try. The finally block frees it and closes whichever
            // table handle ended up in use.
            int hRec = TelrirexFront.OpenRecord(hTable);
            try
            {
                int dateFieldNumber;
                // Picks the starting-date field and sets the row filter, both chosen by the
                // table's layout.
                InitializeAccountingPeriodTable(hTable, out dateFieldNumber);

                if (TelrirexFront.FindRecordSet(hTable, hRec))
                {
                    do
                    {
                        // The cast requires the client to return a DateTime for the chosen field,
                        // or it throws InvalidCastException.
                        var date = (DateTime)TelrirexFront.GetFieldData(hTable, hRec, dateFieldNumber);
                        // The starting date of each period minus one day gives the last day of the
                        // period before it.
                        dates.Add(date.Subtract(new TimeSpan(1, 0, 0, 0))); // Subtract 1 day to get closing date
                    }
                    while (TelrirexFront.FindNextRecord(hTable, hRec));
                }

                return dates;
            }
            finally
            {
                TelrirexFront.FreeRecord(hRec);
                CloseTable(hTable);
            }
        }

        protected override bool FilterMatchesBlanks(NavTableInfo table, NavFieldInfo field, string filter)
        {
            // The client checks whether an empty string passes the filter for this field, so the
            // filter's own syntax decides what counts as blank.
            return TelrirexFront.FilterMatchesValue(table.Number, field.Number, string.Empty, filter);
        }

        /// <summary>
        /// Finds the dimension table that stores dimension values for a source table. Dimension
        /// tables themselves have none.
        /// </summary>
        protected override bool TryGetDimTable(NavTableInfo sourceTable, out NavTableInfo dimTable)
        {
            if (!IsDimensionTable(sourceTable))
            {
                // Table 96 maps to table 361 directly, without any lookup. For other tables, the
                // candidates are tried in the order shown and the first one holding a row for the
                // source table wins.
                if (sourceTable.Number == 96)
                {
                    dimTable = NavSchema.Tables[361];
                    return true;
                }
                else if (DimTableMatches(sourceTable, 355, out dimTable))
                {
                    return true;
                }
                else if (DimTableMatches(sourceTable, 352, out dimTable))
                    return true;
                else if (DimTableMatches(sourceTable, 356, out dimTable))
                    return true;
                else if (DimTableMatches(sourceTable, 357, out dimTable))
                    return true;
                else if (DimTableMatches(sourceTable, 358, out dimTable))
                    return true;
                else if (DimTableMatches(sourceTable, 359, out dimTable))
                    return true;
            }

            // Reached for dimension tables and for tables that no candidate matches.
            dimTable = null;
            return false;
        }

        /// <summary>
        /// Lazily yields pairs of account number (field 1) and totaling text (field 34) from table
        /// 15. As an iterator, nothing opens until the first MoveNext, and the handles are released
        /// when enumeration ends or the enumerator is disposed.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, string>> LoadTotalingAccounts()
        {
            int hTable = TelrirexFront.OpenTable(15);
            int hRec = TelrirexFront.OpenRecord(hTable);
            try
            {
                var table = NavSchema.Tables[15];
                var accTypeField = table.NavFields[4];
                var filters = new FilterSet();
                filters.StringFilters.Add(new NavFilterInfo<string>(accTypeField, "4", false));
                // GetFilterKey chooses the current key from a filter on field 4 with value "4".
                // The client filter set afterwards is on field 34 and keeps rows where it is not
                // blank.
                var key = GetFilterKey(filters, table);
                TelrirexFront.SetCurrentKey(hTable, key.FieldNumbers);
                TelrirexFront.SetFilter(hTable, 34, "<>''");
                if (TelrirexFront.FindRecordSet(hTable, hRec))
                {
                    do
                    {
                        string totaling = (string)TelrirexFront.GetFieldData(hTable, hRec, 34);
                        string accountNo = (string)TelrirexFront.GetFieldData(hTable, hRec, 1);

                        var item = new KeyValuePair<string, string>(accountNo, totaling);
                        yield return item;
                    }
                    while (TelrirexFront.FindNextRecord(hTable, hRec));
                }
            }
            finally
            {
                TelrirexFront.FreeRecord(hRec);
                TelrirexFront.CloseTable(hTable);
            }
        }

        private void OpenDatabase(bool firstPass)
        {
            // The first attempt uses the configured credentials. If login fails, one retry uses
            // the temporary credentials, and a second failure is rethrown.
            var userId = firstPass ? CFrontInfo.UserId.Value : CFrontInfo.TempUserId;
            var password = firstPass ? CFrontInfo.Password.Value : CFrontInfo.TempPassword;
            try
            {
                // Local connections pass the database name, native connections pass the server,
                // and SQL connections pass both. The remaining settings are the same in all three
                // cases.
                switch (CFrontInfo.ServerType.Value)
                {
                    case NavServerType.Local:
                        TelrirexFront.OpenLocalConnection(CFrontInfo.DatabaseName, ConvertNetType(CFrontInfo.NetType), CFrontInfo.CacheSize, CFrontInfo.CommitCache, Info.WindowsAuthentication, userId, password);
                        break;
                    case NavServerType.Native:
                        TelrirexFront.OpenNativeConnection(CFrontInfo.Server, ConvertNetType(CFrontInfo.NetType), CFrontInfo.CacheSize, CFrontInfo.CommitCache, Info.WindowsAuthentication, userId, password);
                        break;
                    case NavServerType.Sql:
                        TelrirexFront.OpenSqlConnection(CFrontInfo.Server, CFrontInfo.DatabaseName, ConvertNetType(CFrontInfo.NetType), CFrontInfo.CacheSize, CFrontInfo.CommitCache, Info.WindowsAuthentication, userId, password);
                        break;
                }
            }
            catch (NavLoginFailedException)
            {
                // The retry is a recursive call with firstPass false, so at most two login
                // attempts are made.
                if (firstPass)
                {
                    OpenDatabase(false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Counts matching rows on a table whose filter set is already built. Special filters need
        /// a scan that counts the yielded rows. Otherwise the client counts using only the string
        /// filters.
        /// </summary>
        private int QueryCount(int hTable, FilterSet filters)
        {
            int recordCount = 0;
            SetFilterKey(hTable, filters);

            WriteProgressCurrentKey(hTable);

            if (filters.HasSpecialFilters)
            {
                // The filters are applied here because GetRecordSet adds only the array filters on
                // top of what is already on the handle.
                SetFilters(hTable, filters.StringFilters);

                // Records are not cached, so counting rows opens no extra handles.
                var recordSet = GetRecordSet(hTable, filters);
                while (recordSet.MoveNext())
                {
                    recordCount++;
                }
            }

            else
            {
                recordCount = CountRecords(hTable, filters.StringFilters);
            }

            return recordCount;
        }

        /// <summary>
        /// Finds the record at a 1-based position under the filters and passes it to getResult.
        /// Negative positions count from the end. It returns null when the direct lookup finds
        /// nothing.
        /// </summary>
        private T QueryRecord<T>(int recordNumber, int hTable, FilterSet filters, Func<NavRecord, T> getResult) where T : class
        {
            SetFilterKey(hTable, filters);

            SetFilters(hTable, filters.StringFilters);

            // The handle must have been registered by OpenTable, or the indexer throws
            // KeyNotFoundException.
            var table = OpenTables[hTable];

            NavKey filterKey = null;
            // Manual sorting is needed when there are sort fields and either array filters are
            // present or no key covers the sort.
            bool sortRequired = filters.SortFields.Count > 0 && (filters.ArrayFilters.Count > 0 || !TryGetSortKey(table, filters.SortFields, out filterKey));
            // The sort key is set only when TryGetSortKey found one. With no sort fields the
            // filter key stays current.
            if (filterKey != null)
            {
                TelrirexFront.SetCurrentKey(hTable, filterKey.FieldNumbers);
            }

            WriteProgressCurrentKey(hTable);

            // A direct positioned lookup is possible only with no special filters and no manual
            // sort. Otherwise the record set is scanned.
            if (!filters.HasSpecialFilters && !sortRequired)
            {
                int hRec = TelrirexFront.OpenRecord(hTable);
                try
                {
                    // The client positions the record by number under the current key and filters.
                    if (TelrirexFront.FindRecord(hTable, hRec, recordNumber))
                    {
                        var key = BuildRecordKey(hTable, hRec);
                        // The record is wrapped without caching, and its handle is freed in the
                        // finally block after getResult has read it. getResult must not keep the
                        // record beyond the call.
                        return getResult(OpenRecord(hTable, hRec, key, false));
                    }
                }
                finally
                {
                    TelrirexFront.FreeRecord(hRec);
                }
            }
            else
            {
                // Special filters or manual sorting need a full scan and positional counting in
                // GetRecord.
                return GetRecord(hTable, recordNumber, filters, sortRequired, getResult);
            }

            return null;
        }

        /// <summary>
        /// Builds the position string that locates the drilldown key record. It returns an empty
        /// string when no record matches.
        /// </summary>
        private string GetDrilldownPosition(IQuery query, int hTable, NavTableInfo table)
        {
            var hRec = TelrirexFront.OpenRecord(hTable);
            try
            {
                // When the key names exactly the primary key fields, a direct key lookup is tried
                // first. Otherwise, or if that lookup fails, the key fields are applied as filters
                // and the first match is taken.
                if (table.PrimaryKeyMatches(query.Key.Fields) && FindRecord(hTable, hRec, query.Key) || FindMatchingRecord(hTable, hRec, query.Key))
                {
                    FilterSet filters = new FilterSet();
                    ConvertStringFilters(table, ((IFilteredQuery)query).StringFilters, filters);
                    // The query's flow filters are set on the table handle before the key values
                    // are read.
                    SetFlowFilters(hTable, filters.StringFilters);

                    StringBuilder position = new StringBuilder();
                    foreach (var field in table.PrimaryKey.Fields)
                    {
                        var value = GetFieldData(hTable, hRec, field);
                        // FormatKeyField renders the raw field value in the form expected inside
                        // the parentheses.
                        var filterValue = FormatKeyField(field, value);

                        position.Append(",Field");
                        position.Append(field.Number);
                        position.Append("=0(");
                        position.Append(filterValue);
                        position.Append(")");
                    }
                    // Removes the leading comma. A two-field key gives "Field1=0(A),Field2=0(B)".
                    position.Remove(0, 1);

                    return position.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            finally
            {
                TelrirexFront.FreeRecord(hRec);
            }
        }

        private T GetRecord<T>(int hTable, int recordNumber, FilterSet filters, bool sortRequired, Func<NavRecord, T> getResult) where T : class
        {
            try
            {
                // Link tables are opened inside the try, and the finally block closes them on
                // every exit path.
                OpenLinkTables(filters.LinkFilters);
                // A negative record number counts back from the last record, and 0 is treated as
                // the first record.
                bool getLast = recordNumber < 0;
                var recordSet = GetRecordSet(hTable, filters, getLast);
                // Positions are 1-based. For example, 0 and 1 both return the first record, and 3
                // returns the third record.
                recordNumber = recordNumber == 0 ? 1 : recordNumber;
                if (sortRequired)
                {
                    // The sort keeps at most recordNumber entries. For a negative number the cap
                    // is at or below zero, which means no limit, so the whole set is sorted. For
                    // example, 3 keeps the three smallest entries and the loop below returns the
                    // third.
                    var sortedRecords = SortRecordSet(recordSet, filters.SortFields, recordNumber, r => true, getResult);
                    if (recordNumber >= 0)
                    {
                        int i = 0;
                        while (sortedRecords.MoveNext())
                        {
                            if (recordNumber == ++i)
                            {
                                // Sorted entries are already the results of getResult, so they are
                                // returned without calling it again.
                                return sortedRecords.Current ;
                            }
                        }
                        return null;
                    }
                    else
                    {
                        // For negative indexes, the whole sorted set is materialised and
                        // ValueCollection resolves the index from the end.
                        var values = new ValueCollection(sortedRecords);
                        return values[recordNumber] as T;
                    }
                }
                else
                {
                    if (recordNumber >= 0)
                    {
                        int i = 0;
                        while (recordSet.MoveNext())
                        {
                            if (recordNumber == ++i)
                            {
                                return getResult(recordSet.Current);
                            }
                        }
                        return null;
                    }
                    else
                    {
                        var values = new ValueCollection(recordSet);
                        // If ValueCollection gives back something other than a NavRecord,
                        // getResult receives null. The shown callers turn null into an empty
                        // string.
                        return getResult(values[recordNumber] as NavRecord);
                    }
                }
            }
            finally
            {
                CloseLinkTables(filters.LinkFilters);
            }
        }

        /// <summary>
        /// A lazy scan in which nothing runs until the first MoveNext. For each array-filter
        /// combination it sets those filters, walks the client record set with one shared record
        /// handle, checks the link and calc filters, and yields the matching records. The handle is
        /// freed when enumeration ends or the enumerator is disposed.
        /// </summary>
        private IEnumerator<NavRecord> GetRecordSet(int hTable, FilterSet filterSet, bool cacheRecords = false, int scanLimit = 0, bool includeDuplicates = false)
        {
            int scanned = 0;
            int matching = 0;
            // Holds the keys of records already yielded. It is filled only when several
            // array-filter combinations run.
            var uniqueRecords = new LargeDictionary<RecordKey, RecordKey>();
            var arrayFilter = new NavArrayFilterIterator(filterSet.ArrayFilters);
            // Count walks the iterator once just to count the combinations, before the main loop
            // walks it again.
            bool hasMultipleArrayFilters = arrayFilter.Count() > 1;

            var recordHandle = TelrirexFront.OpenRecord(hTable);
            try
            {
                foreach (var filters in arrayFilter)
                {
                    // The scan limit counts scanned records, not matches. It is checked between
                    // array-filter combinations and inside each scan, and 0 means no limit.
                    if (scanLimit > 0 && scanned >= scanLimit)
                    {
                        break;
                    }

                    CheckCancel();

                    // Each combination's filters are set on top of the string filters the caller
                    // already put on the handle.
                    SetFilters(hTable, filters);

                    if (TelrirexFront.FindRecordSet(hTable, recordHandle))
                    {
                        do
                        {
                            CheckCancel();

                            // scanned counts every row read, matched or not, so the scan limit and
                            // the progress report count the same rows.
                            ReportQueryProgress(QueryProgressType.RecordsScanned, Convert.ToString(++scanned));

                            if (LinkFiltersMatch(hTable, recordHandle, filterSet.LinkFilters) && CalcFiltersMatch(hTable, recordHandle, filterSet.CalcFilters))
                            {
                                var key = BuildRecordKey(hTable, recordHandle);
                                bool isUniqueRecord = !uniqueRecords.ContainsKey(key);
                                // Records are deduplicated by primary key only when more than one
                                // array-filter combination runs. A single combination cannot yield
                                // the same record twice.
                                if (includeDuplicates || !hasMultipleArrayFilters || isUniqueRecord)
                                {
                                    // Without caching, the yielded record shares recordHandle and
                                    // shows the current row only until the scan moves on.
                                    // Consumers must read what they need before the next MoveNext,
                                    // or ask for caching, which copies the handle.
                                    var record = OpenRecord(hTable, recordHandle, key, cacheRecords);

                                    // Values captured by the link filters for this row are copied
                                    // into the record, so link fields can be read from it.
                                    filterSet.LinkFilters.ForEach(linkFilter => linkFilter.SetFieldValues(record));

                                    if (hasMultipleArrayFilters && isUniqueRecord)
                                    {
                                        uniqueRecords.Add(key, key);
                                    }

                                    ReportQueryProgress(QueryProgressType.RecordsMatched, Convert.ToString(++matching));

                                    yield return record;

                                    // This runs after the consumer resumes. Reading a flow field
                                    // clears the filters on its flow-filter fields, so the string
                                    // and array filters on those fields are set again before the
                                    // scan continues.
                                    ResetFlowFilters(hTable, filterSet, filters);
                                }
                            }
                        }
                        while (TelrirexFront.FindNextRecord(hTable, recordHandle) && (scanLimit == 0 || scanned < scanLimit));
                    }
                }
            }
            finally
            {
                TelrirexFront.FreeRecord(recordHandle);
            }
        }

        /// <summary>
        /// All calc filters must match, and an empty list matches. A value starting with "=" is
        /// first evaluated against the current row as a calc field. A cancelled query counts as no
        /// match.
        /// </summary>
        private bool CalcFiltersMatch(int hTable, int hRec, List<NavFilterInfo<string>> calcFilters)
        {
            if (calcFilters.Count > 0)
            {
                foreach (var calcFilter in calcFilters)
                {
                    if (QueryCanceled)
                    {
                        return false;
                    }

                    var filterValue = calcFilter.Value;

                    if (calcFilter.Value.StartsWith("="))
                    {
                        filterValue = GetCalcField(hTable, hRec, calcFilter.Value).ToString();
                        // Same rule as key filters: an empty calculated value must filter for
                        // blanks, not clear the filter.
                        if (filterValue == string.Empty)
                        {
                            filterValue = "''";
                        }
                    }

                    // The first filter that fails ends the check, so later calc fields are not
                    // evaluated for this row.
                    if (!CalcFilterMatches(hTable, hRec, calcFilter.Field, filterValue))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool CalcFilterMatches(int hTable, int hRec, NavFieldInfo field, string filterValue)
        {
            // GetFieldData resolves dimension, calc and flow fields too, so calc filters can test
            // any field class.
            var value = GetFieldData(hTable, hRec, field);
            if (field.Type == NavFieldType.Option)
            {
                // GetFieldData returns option names, so the value is converted back to its index
                // before the client compares it with the filter.
                value = field.GetOptionIndex(value.ToString());
            }

            var tableNumber = OpenTables[hTable].Number;
            var fieldNumber = field.Number;

            // The comparison itself runs in the base overload, with the client's
            // FilterMatchesValue passed in as the matcher.
            return CalcFilterMatches(tableNumber, fieldNumber, value, field, filterValue, TelrirexFront.FilterMatchesValue);
        }

        private void OpenLinkTables(IEnumerable<NavLinkFilter> linkFilters)
        {
            foreach (var linkFilter in linkFilters)
            {
                // The handle is stored on the filter, so LinkFilterMatches and CloseLinkTables use
                // the same table without looking it up again.
                linkFilter.TableHandle = OpenTable(linkFilter.TableId);

                // Nested links are followed as a single chain through the first nested link at
                // each level. CloseLinkTables walks the same chain.
                for (NavLinkFilter nestedLink = linkFilter.NestedLinks.FirstOrDefault(); nestedLink != null; nestedLink = nestedLink.NestedLinks.FirstOrDefault())
                {
                    nestedLink.TableHandle = OpenTable(nestedLink.TableId);
                }
            }
        }

        private void CloseLinkTables(IEnumerable<NavLinkFilter> linkFilters)
        {
            foreach (var linkFilter in linkFilters)
            {
                CloseLinkTable(linkFilter);

                for (NavLinkFilter nestedLink = linkFilter.NestedLinks.FirstOrDefault(); nestedLink != null; nestedLink = nestedLink.NestedLinks.FirstOrDefault())
                {
                    CloseLinkTable(nestedLink);
                }
            }
        }

        /// <summary>
        /// A handle of 0 means the table was never opened or is already closed, so closing twice
        /// does nothing. Resetting to 0 also marks the filter as closed for the next query.
        /// </summary>
        private void CloseLinkTable(NavLinkFilter linkFilter)
        {
            if (linkFilter.TableHandle != 0)
            {
                CloseTable(linkFilter.TableHandle);
                linkFilter.TableHandle = 0;
            }
        }

        private bool LinkFiltersMatch(int hTable, int hRec, List<NavLinkFilter> linkFilters)
        {
            bool inclusionMatch = true;
            foreach (var linkFilter in linkFilters)
            {
                // An inclusive link filter never rejects a record. Only a non-inclusive miss ends
                // the loop.
                if (LinkFilterMatches(hTable, hRec, linkFilter) || linkFilter.IsInclusive)
                {
                    continue;
                }

                inclusionMatch = false;
                break;
            }

            if (!inclusionMatch)
            {
                // On rejection, values already captured from earlier link filters are cleared so
                // they do not carry over to the next record.
                linkFilters.ForEach(linkFilter => linkFilter.ClearFieldValues());
            }

            return inclusionMatch;
        }

        /// <summary>
        /// Checks whether the link table holds a row that matches the current source row. On a
        /// match it captures link field values. Dimension links and nested links have their own
        /// rules.
        /// </summary>
        private bool LinkFilterMatches(int hTable, int hRec, NavLinkFilter linkFilter)
        {
            bool result;
            var isDimLink = linkFilter.DimRelation != null;

            if (QueryCanceled)
            {
                return false;
            }

            // Link filters pair the values read from the current source row with the filter's
            // fixed filters. Union drops exact duplicates.
            var linkFilters = EvaluateLinks(hTable, hRec, linkFilter.Links, isDimLink).Union(linkFilter.Filters);

            // Key and filters are set again for every source row, because the link values change
            // from row to row.
            SetFilterKey(linkFilter.TableHandle, linkFilters, linkFilter.Key);
            SetFilters(linkFilter.TableHandle, linkFilters);

            var hLinkRec = TelrirexFront.OpenRecord(linkFilter.TableHandle);
            try
            {
                result = TelrirexFront.FindFirstRecord(linkFilter.TableHandle, hLinkRec);
                // For a dimension link that finds no match and accepts blanks, the filter is
                // retried with any value. The record then matches only if no dimension value of
                // that code exists at all.
                if (isDimLink && !result && linkFilter.MatchesBlanks)
                {
                    // DimValue is changed on the shared DimRelation and stays "*" after this call.
                    linkFilter.DimRelation.DimValue = "*";
                    SetFilters(linkFilter.TableHandle, linkFilter.DimRelation.GetDimFilters());
                    return !TelrirexFront.FindFirstRecord(linkFilter.TableHandle, hLinkRec);
                }

                // Dimension links only test whether a row exists. Field values are captured only
                // for other links.
                if (result && !isDimLink)
                {
                    if (linkFilter.NestedLinks.Count > 0)
                    {
                        result = NestedLinkFilterMatches(linkFilter, linkFilters, hLinkRec);
                        // An inclusive filter still captures values when its nested chain fails,
                        // reading from wherever the link record was left.
                        if (!result && linkFilter.IsInclusive)
                        {
                            GetLinkFieldValues(linkFilter, linkFilters, hLinkRec);
                        }
                    }
                    else
                    {
                        GetLinkFieldValues(linkFilter, linkFilters, hLinkRec);
                    }
                }
            }
            finally
            {
                TelrirexFront.FreeRecord(hLinkRec);
            }

            return result;
        }

        /// <summary>
        /// Walks the link-table rows until one satisfies the first nested link, captures field
        /// values from that row, and returns whether any row matched.
        /// </summary>
        private bool NestedLinkFilterMatches(NavLinkFilter linkFilter, IEnumerable<NavFilterInfo<string>> filters, int hLinkRec)
        {
            // When the link has sum fields, its key and filters are set again before the walk
            // starts.
            if (linkFilter.HasSumFields())
            {
                SetFilterKey(linkFilter.TableHandle, filters, linkFilter.Key);
                SetFilters(linkFilter.TableHandle, filters);
            }
            // Advances through the link-table records until one satisfies the first nested link.
            TelrirexFront.FindRecordSet(linkFilter.TableHandle, hLinkRec);
            bool result;
            do
            {
                // Each nested check recurses into LinkFilterMatches with the link table as the
                // source table, so deeper links are checked the same way.
                result = LinkFilterMatches(linkFilter.TableHandle, hLinkRec, linkFilter.NestedLinks[0]);
            }
            while (!result && TelrirexFront.FindNextRecord(linkFilter.TableHandle, hLinkRec));

            if (result)
            {
                GetLinkFieldValues(linkFilter, filters, hLinkRec);
                // When the nested link sums fields, the remaining link records are still visited
                // so their sums keep accumulating. Their match results are ignored.
                if (linkFilter.NestedLinks[0].HasSumFields())
                {
                    while (TelrirexFront.FindNextRecord(linkFilter.TableHandle, hLinkRec))
                    {
                        LinkFilterMatches(linkFilter.TableHandle, hLinkRec, linkFilter.NestedLinks[0]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Captures values from the current link row. Sum fields add to their running Sum, which
        /// this method never resets. Plain fields keep their first captured value.
        /// </summary>
        private void GetLinkFieldValues(NavLinkFilter linkFilter, IEnumerable<NavFilterInfo<string>> linkTableFilters, int hLinkRec)
        {
            foreach (NavLinkField field in linkFilter.Fields)
            {
                var sumField = field as NavLinkSumField;
                if (sumField != null)
                {
                    // The combined filters are used only to choose a key. The client filters added
                    // here are the sum field's own filters, on top of those already on the handle.
                    var sumFilters = sumField.Filters.Union(linkTableFilters);

                    bool wildcardFound;
                    SetFilters(linkFilter.TableHandle, sumField.Filters, out wildcardFound);

                    // SumFieldByIndex is used only when no wildcard was found and a sum key fits.
                    // Otherwise matching rows are added up one by one.
                    if (wildcardFound || !SetSumKey(linkFilter.TableHandle, sumField.Field, linkFilter.Key, sumFilters, false))
                    {
                        SetFilterKey(linkFilter.TableHandle, sumFilters, linkFilter.Key);

                        // A separate record handle walks the rows to sum, so hLinkRec keeps its
                        // position for the caller.
                        int hSumRec = TelrirexFront.OpenRecord(linkFilter.TableHandle);
                        try
                        {
                            if (TelrirexFront.FindRecordSet(linkFilter.TableHandle, hSumRec))
                            {
                                do
                                {
                                    var data = GetFieldData(linkFilter.TableHandle, hSumRec, sumField.Field);
                                    // Row values are added as doubles. A value that cannot be
                                    // converted throws out of the link match.
                                    sumField.Sum += Convert.ToDouble(data);
                                }
                                while (TelrirexFront.FindNextRecord(linkFilter.TableHandle, hSumRec));
                            }
                        }
                        finally
                        {
                            TelrirexFront.FreeRecord(hSumRec);
                        }
                    }

                    else
                    {
                        // The index sum covers the rows under the current filters, using the sum
                        // key SetSumKey just set.
                        sumField.Sum += TelrirexFront.SumFieldByIndex(linkFilter.TableHandle, sumField.Field.Number);
                    }

                    // Removes the sum-field filters so they do not restrict the next lookup on the
                    // shared link table handle.
                    sumField.Filters.ForEach(f => TelrirexFront.SetFilter(linkFilter.TableHandle, f.Field.Number, string.Empty));
                }

                else
                {
                    // A plain link field keeps the first value captured until ClearFieldValues
                    // resets it.
                    if (field.Value == null)
                    {
                        field.Value = GetFieldData(linkFilter.TableHandle, hLinkRec, field.Field);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each link into a filter on a field of the link table, with the value read from the
        /// current source row.
        /// </summary>
        private IEnumerable<NavFilterInfo<string>> EvaluateLinks(int hTable, int hRec, IEnumerable<NavLink> links, bool isDimension)
        {
            var linkFilters = new List<NavFilterInfo<string>>();
            foreach (var link in links)
            {
                // A link with no source field filters on "0" for dimension links and on "*" for
                // other links.
                var value = isDimension ? "0" : "*";

                if (link.LinkField != null)
                {
                    // A value from the source row replaces the default whenever the link names a
                    // source field.
                    value = GetLinkFilterValue(hTable, hRec, link);
                }

                linkFilters.Add(new NavFilterInfo<string>(link.Field, value));
            }

            return linkFilters;
        }

        private string GetLinkFilterValue(int hTable, int hRec, NavLink link)
        {
            switch (link.LinkField.Type)
            {
                case NavFieldType.Date: // For some reason, date/datetime/time fields are encoded as strings
                case NavFieldType.DateTime:
                case NavFieldType.Time:
                    var value = GetFieldData(hTable, hRec, link.LinkField);
                    // Numeric link values are passed as they are. All other values get the "@@"
                    // prefix, and an empty date gives the bare prefix.
                    if (!value.Equals(string.Empty))
                    {
                        // A non-empty value must be a DateTime, or the cast throws
                        // InvalidCastException. The date is formatted by DateUtility after the
                        // prefix.
                        return "@@" + DateUtility.DateToString((DateTime)value);
                    }
                    else
                    {
                        return "@@";
                    }
                default:
                    if (Schema.FieldIsNumeric(link.LinkField))
                    {
                        // For example, a numeric value 10 gives "10" and a text value A1 gives
                        // "@@A1".
                        return GetFieldData(hTable, hRec, link.LinkField).ToString();
                    }
                    else
                    {
                        return "@@" + GetFieldData(hTable, hRec, link.LinkField).ToString();
                    }
            }
        }

        /// <summary>
        /// Sets the string and array filters that fall on flow-filter fields again. Only flow
        /// fields that have flow filters are considered, so a filter shared by two such fields is
        /// set once for each of them.
        /// </summary>
        private void ResetFlowFilters(int hTable, FilterSet filterSet, IEnumerable<NavFilterInfo<string>> arrayFilters)
        {
            foreach (var flowField in filterSet.FlowFields.Where(f => f.FlowFilters.Count > 0))
            {
                foreach (var filter in filterSet.StringFilters.Where(filter => flowField.FlowFilters.Contains(filter)))
                {
                    TelrirexFront.SetFilter(hTable, filter.Field.Number, filter.Value);
                }

                foreach (var filter in arrayFilters.Where(f => flowField.FlowFilters.Contains(f)))
                {
                    TelrirexFront.SetFilter(hTable, filter.Field.Number, filter.Value);
                }
            }
        }

        /// <summary>
        /// Zero or one sort field uses one sorted list. Two or more use an outer key and a nested
        /// key. With no sort fields, every record gets the same empty key and keeps its scan order.
        /// </summary>
        private IEnumerator<T> SortRecordSet<T>(IEnumerator<NavRecord> recordSet, IList<NavSortInfo> sortFields, int limit, Func<NavRecord, bool> shouldInclude, Func<NavRecord, T> getResult) where T : class
        {
            if (sortFields.Count <= 1)
            {
                return SortRecordSetSingleSortField(recordSet, sortFields, shouldInclude, getResult, limit);
            }

            return SortRecordSetMultipleSortFields(recordSet, sortFields, shouldInclude, getResult, limit);
        }

        private IEnumerator<T> SortRecordSetSingleSortField<T>(IEnumerator<NavRecord> recordSet, IList<NavSortInfo> sortFields, Func<NavRecord, bool> shouldInclude, Func<NavRecord, T> getResult, int limit) where T : class
        {
            var sortedRecords = new SortedList<NavSortKey, List<T>>();

            while (recordSet.MoveNext())
            {
                var record = recordSet.Current;
                if (shouldInclude(record))
                {
                    // Each record takes an empty slot first, so the total count below includes it.
                    // Example with limit 2 and keys A, B, then a new A: the count reaches 3, the
                    // last B is removed, and the new A's slot survives and gets filled.
                    var key = new NavSortKey(false, true);

                    foreach (var sortField in sortFields)
                    {
                        // A null value, or one that is not IComparable, stops the sort with the
                        // field's caption in the exception.
                        var value = record[sortField.Field] as IComparable;
                        if (value == null)
                        {
                            throw new InvalidSortFieldException(sortField.Field.Caption);
                        }

                        key.AddValue(sortField, value);
                    }

                    if (!sortedRecords.ContainsKey(key))
                    {
                        sortedRecords[key] = new List<T>();
                    }

                    var index = sortedRecords[key].Count;
                    // The default slot is filled only if the record survives the limit check, so
                    // getResult is not called for records that are dropped.
                    sortedRecords[key].Add(default(T));

                    // Any number of records can be added with the same sort key, so
                    // check for this case when checking against the query limit.
                    var recordCount = sortedRecords.Sum(s => s.Value.Count);
                    if (limit <= 0 || recordCount <= limit)
                    {
                        sortedRecords[key][index] = getResult(record);
                    }

                    else
                    {
                        RemoveLastRecord(sortedRecords);

                        // When the removed entry was this record's own slot (its key sorts last),
                        // the list is back to its earlier length and the record is dropped without
                        // building a result.
                        if (sortedRecords[key].Count > index)
                        {
                            sortedRecords[key][index] = getResult(record);
                        }
                    }
                }
            }

            // The lists come out in key order, and records that share a key keep their scan order.
            foreach (var recordList in sortedRecords.Values)
            {
                foreach (var record in recordList)
                {
                    yield return record;
                }
            }
        }

        private IEnumerator<T> SortRecordSetMultipleSortFields<T>(IEnumerator<NavRecord> recordSet, IList<NavSortInfo> sortFields, Func<NavRecord, bool> shouldInclude, Func<NavRecord, T> getResult, int limit) where T : class
        {
            var sortedRecords = new SortedList<NavSortKey, SortedList<NavSortKey, List<T>>>();

            // Two-level split of the sort fields. With 3 sort fields, midIndex is 1, so fields[0]
            // forms the outer key and fields[1..2] form the nested key.
            var midIndex = sortFields.Count / 2;
            while (recordSet.MoveNext())
            {
                var record = recordSet.Current;
                if (shouldInclude(record))
                {
                    // Both keys are built with canBeEqual true, the same flag used for the
                    // single-field key.
                    var mainKey = GetSortKey(sortFields, 0, midIndex, record, true);
                    var nestedKey = GetSortKey(sortFields, midIndex, sortFields.Count, record, true);

                    // Outer and nested lists are created on first use for each key pair.
                    if (!sortedRecords.ContainsKey(mainKey))
                    {
                        sortedRecords[mainKey] = new SortedList<NavSortKey, List<T>>();
                    }

                    if (!sortedRecords[mainKey].ContainsKey(nestedKey))
                    {
                        sortedRecords[mainKey][nestedKey] = new List<T>();
                    }

                    var index = sortedRecords[mainKey][nestedKey].Count;
                    sortedRecords[mainKey][nestedKey].Add(default(T));

                    // Any number of records can be added with the same sort keys,
                    // so check for this case when checking against the query limit.
                    var recordCount = sortedRecords.Sum(s => s.Value.Sum(l => l.Value.Count));
                    if (limit <= 0 || recordCount <= limit)
                    {
                        sortedRecords[mainKey][nestedKey][index] = getResult(record);
                    }

                    else
                    {
                        // Same limit rule as the single-field sort. The entry dropped is the last
                        // one under the largest outer key and the largest nested key.
                        RemoveLastRecord(sortedRecords);

                        if (sortedRecords[mainKey][nestedKey].Count > index)
                        {
                            sortedRecords[mainKey][nestedKey][index] = getResult(record);
                        }
                    }
                }
            }

            // Output follows outer key order, then nested key order, then scan order within equal
            // keys.
            foreach (var recordList in sortedRecords.Values)
            {
                foreach (var record in recordList.Values)
                {
                    foreach (var r in record)
                    {
                        yield return r;
                    }
                }
            }
        }

        /// <summary>
        /// Walks outer keys from largest to smallest, and within each the nested keys from largest
        /// to smallest, skipping empty lists. It removes the last entry of the first non-empty list
        /// and does nothing if every list is empty.
        /// </summary>
        private void RemoveLastRecord<T>(SortedList<NavSortKey, SortedList<NavSortKey, List<T>>> sortedRecords)
        {
            // Remove the record with the largest singleton sort key
            for (var i = 1; i <= sortedRecords.Count; i++)
            {
                var mainKeyIndex = sortedRecords.Count - i;
                for (var j = 1; j <= sortedRecords.Values[mainKeyIndex].Count; j++)
                {
                    var nestedKeyIndex = sortedRecords.Values[mainKeyIndex].Count - j;
                    if (sortedRecords.Values[mainKeyIndex].Values[nestedKeyIndex].Count > 0)
                    {
                        var itemIndex = sortedRecords.Values[mainKeyIndex].Values[nestedKeyIndex].Count - 1;
                        sortedRecords.Values[mainKeyIndex].Values[nestedKeyIndex].RemoveAt(itemIndex);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Walks keys from largest to smallest, skipping lists emptied by earlier removals, and
        /// removes the last entry of the first non-empty one. Empty lists stay in the map.
        /// </summary>
        private void RemoveLastRecord<T>(SortedList<NavSortKey, List<T>> sortedRecords)
        {
            // Remove the last record with the largest singleton sort key
            for (var i = 1; i <= sortedRecords.Count; i++)
            {
                var index = sortedRecords.Count - i;
                if (sortedRecords.Values[index].Count > 0)
                {
                    var itemIndex = sortedRecords.Values[index].Count - 1;
                    sortedRecords.Values[index].RemoveAt(itemIndex);
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a key from sortFields[start] up to but not including sortFields[last]. For
        /// example, start 0 and last 1 uses only the first field.
        /// </summary>
        private NavSortKey GetSortKey(IList<NavSortInfo> sortFields, int start, int last, NavRecord currentRecord, bool canBeEqual)
        {
            NavSortKey key = new NavSortKey(false, canBeEqual);

            for (int i = start; i < last; i++)
            {
                var field = sortFields[i];
                var value = currentRecord[field.Field] as IComparable;
                if (value == null)
                {
                    throw new InvalidSortFieldException(field.Field.Caption);
                }

                key.AddValue(field, value);
            }

            return key;
        }

        /// <summary>
        /// Identifies the current row by source name, current company, table number and the
        /// primary-key values in key order. Each value is stored both as a string and in its raw
        /// form, and a null value is stored as an empty string.
        /// </summary>
        private RecordKey BuildRecordKey(int hTable, int hRec)
        {
            var table = OpenTables[hTable];
            RecordKey key = new RecordKey(Info.Name, CurrentCompany, table.Number.ToString());
            foreach (NavFieldInfo navField in table.PrimaryKey.Fields)
            {
                string fieldValue = string.Empty;
                object fieldData = GetFieldData(hTable, hRec, navField);
                if (fieldData != null)
                {
                    fieldValue = FieldValueToString(fieldData, navField.Type);
                }

                // Fields are added in primary-key order, which FindRecord and
                // ConvertSpecialDrilldownFilters rely on when they match values by position.
                key.Fields.Add(navField.Number.ToString(), fieldValue, fieldData);
            }

            return key;
        }

        /// <summary>
        /// Builds a RecordKey-shaped cache of the chosen field values. Its string form is the row
        /// representation returned by the record queries and used for deduplication.
        /// </summary>
        private RecordKey BuildFieldCache(int tableId, IEnumerable<NavFieldInfo> fields, NavRecord record)
        {
            var cache = new RecordKey(Info.Name, CurrentCompany, tableId.ToString());

            foreach (var field in fields)
            {
                cache.Fields.Add(BuildRecordKeyField(field, record[field]));
            }

            return cache;
        }

        /// <summary>
        /// Passes handle 0 so the record is looked up by key on a new handle, without caching.
        /// </summary>
        private NavRecord OpenRecord(int hTable, RecordKey key)
        {
            return OpenRecord(hTable, 0, key, false);
        }

        /// <summary>
        /// A record handle of 0 or less means no positioned record was given. A new handle is
        /// opened and positioned by key, and null is returned when the key finds no record.
        /// </summary>
        private NavRecord OpenRecord(int hTable, int hRec, RecordKey key, bool cacheRecord)
        {
            NavRecord record;
            // A cached record is returned even when a positioned handle was passed in, so the hRec
            // argument is ignored on a cache hit.
            if (OpenRecords.TryGetValue(key, out record))
            {
                // A cached record can outlive the table handle it was read through, so it is
                // rebound to the handle of the current call.
                record.TableHandle = hTable;
            }
            else
            {
                // copyHandle records whether hRec was borrowed from the caller. A handle opened
                // here already belongs to the record and is cached as it is.
                bool copyHandle = true;
                if (hRec <= 0)
                {
                    copyHandle = false;
                    hRec = TelrirexFront.OpenRecord(hTable);
                    if (!FindRecord(hTable, hRec, key))
                    {
                        TelrirexFront.FreeRecord(hRec);
                        return null;
                    }
                }

                // Field values are read lazily through GetFieldData, so dimension, calc and flow
                // fields resolve the same way as they do during a scan.
                record = new NavRecord(hTable, hRec, key, GetFieldData);
                if (cacheRecord)
                {
                    // A record opened here with its own handle and not cached must be freed by the
                    // caller, as QueryField does.
                    CacheRecord(record, copyHandle);
                }
            }

            return record;
        }

        private void CacheRecord(NavRecord record, bool copyHandle)
        {
            if (copyHandle)
            {
                // A borrowed handle is copied before caching because the record set reuses its own
                // handle for every record it moves to.
                record.Handle = TelrirexFront.CopyRecord(record.TableHandle, record.Handle);
            }

            OpenRecords[record.Key] = record;
        }

        private bool FindRecord(int hTable, int hRec, RecordKey key)
        {
            // The handle must be registered, or the lookup throws KeyNotFoundException before any
            // field is written.
            var table = OpenTables[hTable];
            // Key values are matched to primary key fields by position, so the counts must agree.
            if (table.PrimaryKey.Fields.Count != key.Fields.Count)
            {
                throw new CorruptRecordKeyException();
            }
            for (int i = 0; i < table.PrimaryKey.Fields.Count; i++)
            {
                var field = table.PrimaryKey.Fields[i];
                var value = key.Fields[i].Value;
                if (field.Type == NavFieldType.Option)
                {
                    // Option keys hold option names, and the client expects the option index, so
                    // the name is converted.
                    value = field.GetOptionIndex(value).ToString();
                }
                else if (field.Type == NavFieldType.DateTime && DateUtility.TryParseDate(value, out DateTime dateTime))
                {
                    // DateTime key values are written to the record as UTC strings before the
                    // lookup.
                    value = DateUtility.DateTimeToString(dateTime.ToUniversalTime());
                }
                // Key values are written into the record buffer field by field, and FindRecord
                // then looks for that exact key.
                TelrirexFront.SetFieldData(hTable, hRec, field.Number, value);
            }

            return TelrirexFront.FindRecord(hTable, hRec);
        }

        private bool FindMatchingRecord(int hTable, int hRec, RecordKey key)
        {
            var table = FindTable(key.Table);
            var fields = new List<NavFieldInfo>();
            foreach (var keyField in key.Fields)
            {
                // Each key field is looked up by id in the key's own table.
                var field = (NavFieldInfo)FindField(table, keyField.Id, false);
                fields.Add(field);
                var filterValue = keyField.Value;
                if (field.Type == NavFieldType.Option)
                {
                    filterValue = field.GetOptionIndex(filterValue).ToString();
                }
                else if (field.Type == NavFieldType.Date && !string.IsNullOrEmpty(filterValue))
                {
                    // A date key becomes a two-part filter. For example, "01/05/20" becomes
                    // "01/05/20|C01/05/20".
                    filterValue = string.Format("{0}|{1}{0}", filterValue, "C");
                }

                // An empty value is turned into "''" so it filters for a blank value. An empty
                // string passed to SetFilter clears the filter instead (see ClearFilters).
                if (string.IsNullOrEmpty(filterValue))
                {
                    filterValue = "''";
                }
                TelrirexFront.SetFilter(hTable, field.Number, filterValue);
            }

            var found = TelrirexFront.FindFirstRecord(hTable, hRec);

            // The key filters are cleared after the search, so they do not restrict later reads on
            // this handle.
            ClearFilters(hTable, fields);

            return found;
        }

        private void ClearFilters(int hTable, IEnumerable<NavFieldInfo> fields)
        {
            foreach (var field in fields)
            {
                TelrirexFront.SetFilter(hTable, field.Number, string.Empty);
            }
        }

        /// <summary>
        /// Frees every cached handle and empties the cache, but only while the state is Open. In
        /// other states nothing is freed here, and Close then drops the map.
        /// </summary>
        private void FreeRecordCache()
        {
            if (State == DataSourceState.Open)
            {
                foreach (var record in OpenRecords.Values)
                {
                    TelrirexFront.FreeRecord(record.Handle);
                }
                OpenRecords.Clear();
            }
        }

        private void ConvertSpecialDrilldownFilters(NavTableInfo table, FilterSet filters)
        {
            // The scan runs on a separate handle for the same table, opened here and closed in the
            // finally block.
            var hTable = OpenTable(table.Number);
            OpenLinkTables(filters.LinkFilters);
            // The list is copied before filters.LinkFilters is cleared below, so the finally block
            // can still close the link tables.
            var linkFilters = new List<NavLinkFilter>(filters.LinkFilters);
            try
            {
                SetFilterKey(hTable, filters);

                SetFilters(hTable, filters.StringFilters);

                var recordSet = GetRecordSet(hTable, filters);
                var records = new List<NavRecord>();
                while (recordSet.MoveNext())
                {
                    // Records are not cached, so every collected NavRecord shares the scan's
                    // handle. Only their keys, built during the scan, are used afterwards.
                    records.Add(recordSet.Current);
                }

                // With no matching records, there is no key set to build the drilldown from, so it
                // is rejected.
                if (records.Count > 0)
                {
                    // The special filters are replaced by one primary-key filter per field, built
                    // from the values of all matching records.
                    filters.StringFilters.Clear();
                    filters.ArrayFilters.Clear();
                    filters.LinkFilters.Clear();

                    for (int i = 0; i < table.PrimaryKey.Fields.Count; i++)
                    {
                        // The i-th value of each record's key belongs to the i-th primary key
                        // field, because BuildRecordKey adds the values in primary-key order.
                        var keys = records.Select(record => record.Key.Fields[i].Value).ToList();
                        var filterString = BuildFilterString(keys, 455);

                        var filter = new NavFilterInfo<string>(table.PrimaryKey.Fields[i], filterString);
                        filters.StringFilters.Add(filter);
                    }
                }

                else
                {
                    throw new NavDrilldownInvalidException();
                }
            }
            finally
            {
                CloseTable(hTable);
                CloseLinkTables(linkFilters);
            }
        }

        /// <summary>
        /// Returns false when ManualSortRequired finds that no client key delivers the order, and
        /// the filter key then stays current.
        /// </summary>
        private bool TrySetSortKey(int hTable, NavKey filterKey, FilterSet filters)
        {
            var table = OpenTables[hTable];
            NavKey sortKey;
            if (ManualSortRequired(table, filterKey, filters.SortFields, filters.ArrayFilters, out sortKey))
            {
                return false;
            }

            // The current key is switched only when the sort key differs from the key already set
            // for filtering.
            if (!sortKey.Equals(filterKey))
            {
                TelrirexFront.SetCurrentKey(hTable, sortKey.FieldNumbers);
            }

            return true;
        }

        /// <summary>
        /// Reports the current client key as a comma-separated list of field captions. For example,
        /// a key on two fields gives "A,B".
        /// </summary>
        private void WriteProgressCurrentKey(int hTable)
        {
            int[] keyFieldNumbers = TelrirexFront.GetCurrentKey(hTable);
            var table = OpenTables[hTable];
            var sb = new StringBuilder();
            foreach (var fieldNumber in keyFieldNumbers)
            {
                // Every key field number must exist in the table's field map, or the indexer
                // throws.
                var field = table.NavFields[fieldNumber];
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(field.Caption);
            }

            ReportQueryProgress(QueryProgressType.CurrentKey, sb.ToString());
        }

        /// <summary>
        /// Wraps loose filters and an explicit key into a FilterSet, so link tables choose keys by
        /// the same rules as main tables.
        /// </summary>
        private void SetFilterKey(int hTable, IEnumerable<NavFilterInfo<string>> filters, NavKey userKey)
        {
            var filterSet = new FilterSet();
            filterSet.StringFilters.AddRange(filters);
            filterSet.Key = userKey;
            SetFilterKey(hTable, filterSet);
        }

        /// <summary>
        /// Chooses the key in this order: an explicit key, then a key derived from the filters when
        /// there are any, and otherwise the primary key. It returns the chosen key for
        /// TrySetSortKey to compare against.
        /// </summary>
        private NavKey SetFilterKey(int hTable, FilterSet filterSet)
        {
            var table = OpenTables[hTable];

            var filterKey = table.PrimaryKey;
            if (filterSet != null)
            {
                if (filterSet.Key != null)
                {
                    filterKey = filterSet.Key;
                }
                else if (filterSet.FilterCount > 0)
                {
                    filterKey = GetFilterKey(filterSet, table);
                }
            }

            // The client current key is changed only when it differs from the primary key. This
            // relies on a freshly opened table starting on its primary key.
            if (!filterKey.Equals(table.PrimaryKey))
            {
                TelrirexFront.SetCurrentKey(hTable, filterKey.FieldNumbers);
            }

            LogKeyFields(filterKey);

            return filterKey;
        }

        /// <summary>
        /// Sets a key that can answer SumFieldByIndex for this field and these filters. On success
        /// it switches the current key and returns true, and the caller then sums by index.
        /// </summary>
        private bool SetSumKey(int hTable, NavFieldInfo field, NavKey userKey, IEnumerable<NavFilterInfo<string>> filters, bool userKeyOnly = true)
        {
            var table = OpenTables[hTable];
            NavKey sumKey;
            // userKeyOnly defaults to true. GetLinkFieldValues passes false for link-table sums.
            if (TryGetSumKey(table, field, filters, userKey, out sumKey, userKeyOnly))
            {
                LogKeyFields(sumKey);
                TelrirexFront.SetCurrentKey(hTable, sumKey.FieldNumbers);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses every filter but sends only filters on fields of the FlowFilter class to the
        /// client, by field number.
        /// </summary>
        private void SetFlowFilters(int hTable, IEnumerable<NavFilterInfo<string>> flowFilters)
        {
            ParseFilters(flowFilters, parser: null, culture: null);

            foreach (var filter in flowFilters.Where(f => f.Field.Class == NavFieldClass.FlowFilter))
            {
                TelrirexFront.SetFilter(hTable, filter.Field.Number, filter.Value);
            }
        }

        private void SetFilters(int hTable, IEnumerable<NavFilterInfo<string>> filters, NavFilterParser parser = null)
        {
            bool wildcardFound;
            SetFilters(hTable, filters, out wildcardFound, parser);
        }

        private void SetFilters(int hTable, IEnumerable<NavFilterInfo<string>> filters, out bool wildcardFound, NavFilterParser parser = null)
        {
            // Parsing runs first and also reports wildcards. Each filter value is then sent to the
            // client by field number.
            ParseFilters(filters, out wildcardFound, parser, null);

            foreach (var filter in filters)
            {
                TelrirexFront.SetFilter(hTable, filter.Field.Number, filter.Value);
            }
        }

        private int CountRecords(int hTable, IEnumerable<NavFilterInfo<string>> filters)
        {
            // The client counts the rows under the key and filters now on the handle.
            SetFilters(hTable, filters);
            return TelrirexFront.CountRecords(hTable);
        }

        /// <summary>
        /// Chooses the source by field class. Dimension values come from the dimension table, calc
        /// fields from the delegate, and formula fields return their own name. Other fields are
        /// read from the client, and flow fields are calculated first.
        /// </summary>
        private object GetFieldData(int hTable, int hRec, NavFieldInfo field)
        {
            object value;
            if (field.Class == NavFieldClass.Dimension)
            {
                value = GetDimValue(hTable, hRec, field.Name);
            }

            else if (field.Class == NavFieldClass.CalcField)
            {
                value = GetCalcField(hTable, hRec, field.Name);
            }

            else if (field.Class == NavFieldClass.FormulaField)
            {
                value = field.Name;
            }

            else
            {
                if (field.Class == NavFieldClass.FlowField)
                {
                    CalculateFlowField(hTable, hRec, field);
                }
                value = TelrirexFront.GetFieldData(hTable, hRec, field.Number);
                if (field.Type == NavFieldType.Option)
                {
                    // Option values are returned as option names, not as indexes.
                    return field.GetOptionName((int)value);
                }
            }

            // Null values are returned as an empty string.
            return value ?? string.Empty;
        }

        private void CalculateFlowField(int hTable, int hRec, NavFieldInfo field)
        {
            // Only NavFlowFieldInfo carries flow filters. A plain flow field is calculated with
            // whatever filters are on the handle.
            var flowField = field as NavFlowFieldInfo;
            if (flowField != null)
            {
                // Flow filters apply only while this field is calculated and are cleared right
                // after it.
                SetFlowFilters(hTable, flowField.FlowFilters);

                TelrirexFront.CalculateFlowField(hTable, hRec, field.Number);

                ClearFilters(hTable, flowField.FlowFilters.Select(flowFilter => flowFilter.Field));
            }
            else
            {
                TelrirexFront.CalculateFlowField(hTable, hRec, field.Number);
            }
        }

        private object GetCalcField(int hTable, int hRec, string calcField)
        {
            if (CalcFieldDelegate == null)
            {
                throw new InvalidOperationException("The CalcFieldDelegate property must be set in order to use CalcFields.");
            }

            // The record is cached for the duration of the delegate call so the delegate can reach
            // it by key. If it was not cached before, it is removed and its handle freed
            // afterwards.
            var key = BuildRecordKey(hTable, hRec);
            NavRecord record;
            bool previouslyOpen = OpenRecords.TryGetValue(key, out record);
            if (!previouslyOpen)
            {
                // Caching copies the borrowed handle, so the delegate gets a record that stays
                // valid apart from the scan handle.
                record = OpenRecord(hTable, hRec, key, true);
            }

            var value = CalcFieldDelegate(calcField, key);

            // Rebinds the record to this table handle. The delegate may have reopened the record
            // through another table.
            record.TableHandle = hTable;

            if (!previouslyOpen)
            {
                OpenRecords.Remove(key);
                TelrirexFront.FreeRecord(record.Handle);
            }

            if (value is Array)
            {
                // Array results are rejected after cleanup, so the temporary record handle is
                // already freed when the exception is thrown.
                throw new CalcFieldNotSupportedException();
            }

            return value;
        }

        private int OpenTable(string tableId, out NavTableInfo table)
        {
            // The cast throws InvalidCastException if the schema entry is not a NavTableInfo.
            table = (NavTableInfo)NavSchema.Tables[tableId];

            var hTable = TelrirexFront.OpenTable(table.Number);
            // The indexer overwrites an existing handle, whereas the int overload's Add throws
            // when the handle is already registered.
            OpenTables[hTable] = table;
            return hTable;
        }

        private int OpenTable(int tableId)
        {
            NavTableInfo table;
            return OpenTable(tableId, out table);
        }

        private int OpenTable(int tableId, out NavTableInfo table)
        {
            table = NavSchema.Tables[tableId];
            var hTable = TelrirexFront.OpenTable(table.Number);
            OpenTables.Add(hTable, table);
            return hTable;
        }

        private void CloseTable(int hTable)
        {
            TelrirexFront.CloseTable(hTable);
            // The handle is unregistered after the client closes it. OpenTables lookups on it fail
            // after this point.
            OpenTables.Remove(hTable);
        }

        /// <summary>
        /// Only the Sql server type selects the SQL driver. Local and native servers both use the
        /// native driver.
        /// </summary>
        private NavisionDriverType GetDriverType(NavServerType serverType)
        {
            if (serverType == NavServerType.Sql)
            {
                return NavisionDriverType.Sql;
            }
            else
            {
                return NavisionDriverType.Native;
            }
        }

        private NavisionNetType ConvertNetType(NavNetType netType)
        {
            // Maps each supported net type to the client's matching value. Any other value throws
            // ArgumentException.
            switch (netType)
            {
                case NavNetType.NativeSecureTcp:
                    return NavisionNetType.NativeSecureTcp;
                case NavNetType.NativeTcp:
                    return NavisionNetType.NativeTcp;
                case NavNetType.NativeNetB:
                    return NavisionNetType.NativeNetB;
                case NavNetType.SqlDefault:
                    return NavisionNetType.SqlDefault;
                case NavNetType.SqlMultiProtocol:
                    return NavisionNetType.SqlMultiProtocol;
                case NavNetType.SqlNamedPipe:
                    return NavisionNetType.SqlNamedPipe;
                case NavNetType.SqlTcpSocket:
                    return NavisionNetType.SqlTcpSocket;
                default:
                    throw new ArgumentException("The specified net type is invalid.");
            }
        }

        /// <summary>
        /// Loads table details for one table from an XML reader into the event arguments. A load
        /// error becomes NavObjectsLoadException, which Table_TableDetailsRequested swallows.
        /// </summary>
        private void ReadTableDetailsXml(XmlReader reader, NavTableInfo table, LoadTableDetailsEventArgs e)
        {
            var document = new XmlDocument();
            try
            {
                document.Load(reader);
            }
            catch (XmlException ex)
            {
                throw new NavObjectsLoadException(ex.Message, ex);
            }

            var navObjects = document.GetElementsByTagName("navObjects");
            // A single navObjects element without a version attribute marks the details as the
            // deprecated model.
            if (navObjects.Count == 1 && string.IsNullOrEmpty(navObjects[0].Attributes["version"].GetStringAttributeValue()))
            {
                e.IsDeprecatedDetailsModel = true;
            }

            foreach (XmlNode node in document.GetElementsByTagName("table"))
            {
                // GetStringAttributeValue is called on the attribute lookup result, which is null
                // when a table element has no name attribute.
                var tableName = node.Attributes["name"].GetStringAttributeValue();
                // Table names are compared with IsEquivalentTo. If several table elements match,
                // the last one wins.
                if (table.Name.IsEquivalentTo(tableName))
                {
                    var tableDetails = NavTableDetails.LoadXml((XmlElement)node);
                    e.TableRelations = tableDetails.TableRelations;
                    e.FieldDetails = tableDetails.Fields;
                }
            }
        }

        private void LoadTableDetailsFromXml(NavTableInfo table, LoadTableDetailsEventArgs e)
        {
            // The file and the reader are both disposed when reading ends, also when it throws.
            using (var input = File.Open(Info.TableDetailsPath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = NavObjects.CreateXmlReader(input))
                {
                    ReadTableDetailsXml(reader, table, e);
                }
            }
        }

        /// <summary>
        /// Returns false when the source has no Id or when no handler supplied a root, letting the
        /// caller fall back to the field table.
        /// </summary>
        private bool LoadCentralizedTableDetails(NavTableInfo table, LoadTableDetailsEventArgs e)
        {
            if (!Info.Id.HasValue)
            {
                return false;
            }

            var args = new LoadCentralizedTableDetailsEventArgs(table.Number);
            OnCentralizedTableDetailsRequested(args);
            if (args.TableDetailsRoot == null)
            {
                return false;
            }

            ReadTableDetailsXml(args.TableDetailsRoot.CreateReader(), table, e);
            return true;
        }

        /// <summary>
        /// Builds table and field relations from the relation query. Every field then gets a
        /// details entry, whether or not it has relations.
        /// </summary>
        private void LoadTableDetailsFromFieldTable(LoadTableDetailsEventArgs e, NavTableInfo tableInfo)
        {
            var tableRelations = QueryTableRelations(tableInfo);
            if (tableRelations != null && tableRelations.Length > 0)
            {
                for (int i = 0; i < tableRelations.GetLength(0); i++)
                {
                    // Each row holds the related table number, the field number and the related
                    // field number in columns 0, 1 and 2, in the order of the fields requested in
                    // QueryTableRelations.
                    int relatedTableNumber = (int)tableRelations[i, 0];
                    var relatedTable = NavSchema.Tables[relatedTableNumber];

                    int fieldNumber = (int)tableRelations[i, 1];
                    var field = tableInfo.NavFields[fieldNumber];

                    int relatedFieldNumber = (int)tableRelations[i, 2];
                    var relatedField = GetRelatedField(relatedTable, relatedFieldNumber);

                    NavFieldDetails fieldDetails;
                    // A field with several relations gets all of them on one NavFieldDetails
                    // entry, created the first time the field appears.
                    if (!e.FieldDetails.TryFindField(field.Name, out fieldDetails))
                    {
                        fieldDetails = new NavFieldDetails(field.Number, field.Name);
                        e.FieldDetails.Add(fieldDetails);

                        // Delay loading of related fields until TableRelations property is accessed.
                        fieldDetails.TableRelations.LoadTableRelatedField += LoadRelatedField;
                    }

                    var tableRelation = new NavTableRelation(relatedTable.Name);
                    tableRelation.FieldRelations.Add(new NavFieldRelation(field.Name, relatedField));
                    fieldDetails.TableRelations.Add(tableRelation);
                    // Every relation goes both into the field's list and into the table-wide list.
                    e.TableRelations.Add(tableRelation);
                }

                // Delay loading of related fields until TableRelations property is accessed.
                e.TableRelations.LoadTableRelatedField += LoadRelatedField;
            }

            LoadFieldsWithoutRelations(e, tableInfo);
        }

        private string GetRelatedField(NavTableInfo relatedTable, int relatedFieldNumber)
        {
            // Field number 0 means the relation points to the table without naming a field.
            if (relatedFieldNumber == 0)
            {
                return null;
            }

            return relatedTable.NavFields[relatedFieldNumber].Name;
        }

        /// <summary>
        /// Adds a bare details entry for every remaining field without one, except dimension
        /// fields.
        /// </summary>
        private void LoadFieldsWithoutRelations(LoadTableDetailsEventArgs e, NavTableInfo tableInfo)
        {
            foreach (NavFieldInfo field in tableInfo.NavFields)
            {
                NavFieldDetails fieldDetails;
                if (field.Class != NavFieldClass.Dimension && !e.FieldDetails.TryFindField(field.Name, out fieldDetails))
                {
                    e.FieldDetails.Add(new NavFieldDetails(field.Number, field.Name));
                }
            }
        }

        private object[,] QueryTableRelations(NavTableInfo table)
        {
            // Opens the source and a company if needed. The source is closed again only if it was
            // closed on entry.
            var wasClosed = State == DataSourceState.Closed;
            Open();
            if (string.IsNullOrEmpty(CurrentCompany))
            {
                OpenCompany();
            }
            try
            {
                // Field ids are passed as numbers turned into strings, the form the query objects
                // take.
                string[] fields = { 21.ToString(), 2.ToString(), 22.ToString() };
                var lookup = new QueryInfo(QueryTypes.Lookup, 2000000041.ToString(), fields);
                lookup.StringFilters.Add(1.ToString(), table.Number.ToString());
                lookup.StringFilters.Add(8.ToString(), "true");
                lookup.StringFilters.Add(21.ToString(), "<>0");
                // QueryLookup opens and closes its own table handle and runs the normal filter,
                // sort and deduplication path.
                return QueryLookup(lookup);
            }
            finally
            {
                if (wasClosed)
                {
                    Close();
                }
            }
        }

        private object[] QueryRecordsAutomaticSort(IEnumerator<NavRecord> recordSet, int limit, bool useRecordKey, NavTableInfo table, List<NavFieldInfo> fields, bool containsPrimaryKeyFields)
        {
            var records = new List<object>();
            var uniqueRecords = new LargeDictionary<string, string>();
            // A limit of 0 or below means no limit. MoveNext runs before the limit test, so one
            // record past the limit is read before the loop stops.
            while (recordSet.MoveNext() && (limit <= 0 || records.Count < limit))
            {
                if (useRecordKey)
                {
                    records.Add(recordSet.Current.Key.ToString());
                }

                else if (containsPrimaryKeyFields)
                {
                    // Rows that carry the primary key are distinct already, so they are added
                    // without the uniqueness check.
                    records.Add(BuildFieldCache(table.Number, fields, recordSet.Current).ToString());
                }
                else
                {
                    var cacheString = BuildFieldCache(table.Number, fields, recordSet.Current).ToString();
                    // The factory runs only for a string not seen before, so each distinct row is
                    // added once, in first-seen order.
                    uniqueRecords.TryAdd(cacheString, () =>
                    {
                        records.Add(cacheString);
                        return cacheString;
                    });
                }
            }

            return records.ToArray();
        }

        /// <summary>
        /// Deduplication happens in the include callback before sorting, so only the first record
        /// for each distinct field row enters the sort and counts toward the limit.
        /// </summary>
        private object[] QueryRecordsManualSort(IEnumerator<NavRecord> recordSet, int limit, FilterSet filters, bool useRecordKey, NavTableInfo table, List<NavFieldInfo> fields, bool containsPrimaryKeyFields)
        {
            var records = new List<object>();
            var uniqueRecords = new LargeDictionary<HashableRecord, HashableRecord>();
            var sortedRecords = SortRecordSet(recordSet, filters.SortFields, limit, record =>
            {
                if (useRecordKey || containsPrimaryKeyFields)
                {
                    return true;
                }

                // Flow fields are hashed with their values here, since true is passed as
                // calculateFlowFields.
                var rec = GetHashableRecord(record, fields, true);
                if (!uniqueRecords.ContainsKey(rec))
                {
                    uniqueRecords.Add(rec, rec);
                    return true;
                }

                return false;
            },
            record => useRecordKey ? record.Key.ToString() : BuildFieldCache(table.Number, fields, record).ToString());

            while (sortedRecords.MoveNext())
            {
                records.Add(sortedRecords.Current);
            }

            return records.ToArray();
        }

        private object[,] QueryLookupAutomaticSort(ILimitableQuery query, IEnumerator<NavRecord> recordSet, NavTableInfo table, List<NavFieldInfo> fields, FilterSet filters, bool containsPrimaryKeyFields)
        {
            var lookups = new List<object[]>();
            var uniqueRows = new LargeDictionary<HashableRecord, HashableRecord>();
            while (recordSet.MoveNext() && (query.Limit <= 0 || lookups.Count < query.Limit))
            {
                if (IsUniqueLookupRow(query, uniqueRows, recordSet.Current, table, fields, filters, containsPrimaryKeyFields))
                {
                    lookups.Add(BuildLookupRow(recordSet.Current, fields, query.CalculateFlowFields));
                    // Rows are reported as they are found. The notifier decides from
                    // NotifyInterval whether to call the delegate now.
                    NotifyRecordsFound(query.Fields, lookups, query.NotifyDelegate, query.NotifyInterval);
                }
            }
            // The final call with true reports the rows still unreported once the scan ends.
            NotifyRecordsFound(query.Fields, lookups, query.NotifyDelegate, query.NotifyInterval, true);
            // LookupToArray turns the list of rows into a two-dimensional array that has one
            // column per field.
            return LookupToArray(lookups, fields.Count);
        }

        private object[,] QueryLookupManualSort(ILimitableQuery query, IEnumerator<NavRecord> recordSet, NavTableInfo table, List<NavFieldInfo> fields, FilterSet filters, bool containsPrimaryKey)
        {
            var uniqueRows = new LargeDictionary<HashableRecord, HashableRecord>();
            var lookups = new List<object[]>();
            var sortedLookups = SortRecordSet(recordSet, filters.SortFields, query.Limit, record =>
            {
                // Cancellation is checked for every candidate record, since sorting reads the
                // whole set before anything is returned.
                CheckCancel();

                return IsUniqueLookupRow(query, uniqueRows, record, table, fields, filters, containsPrimaryKey);
            },
            record => BuildLookupRow(recordSet.Current, fields, query.CalculateFlowFields));
            while (sortedLookups.MoveNext())
            {
                lookups.Add(sortedLookups.Current);
                NotifyRecordsFound(query.Fields, lookups, query.NotifyDelegate, query.NotifyInterval);
            }
            NotifyRecordsFound(query.Fields, lookups, query.NotifyDelegate, query.NotifyInterval, true);
            return LookupToArray(lookups, fields.Count);
        }

        private bool IsUniqueLookupRow(ILimitableQuery query, LargeDictionary<HashableRecord, HashableRecord> uniqueRows, NavRecord record, NavTableInfo table, List<NavFieldInfo> fields, FilterSet filters, bool containsPrimaryKeyFields)
        {
            // A new iterator is built for every row just to count the combinations.
            var arrayFilter = new NavArrayFilterIterator(filters.ArrayFilters);
            bool hasMultipleArrayFilters = arrayFilter.Count() > 1;
            // Deduplication is skipped only when duplicates are allowed, or rows carry the primary
            // key, and a single array-filter combination runs.
            if ((query.IncludeDuplicates || containsPrimaryKeyFields) && !hasMultipleArrayFilters)
            {
                return true;
            }

            // When duplicates are allowed but several array combinations run, rows are
            // deduplicated by primary key so only repeats of the same record are dropped.
            var row = query.IncludeDuplicates ? GetHashableRecord(record, table.PrimaryKey.Fields.ToList(), query.CalculateFlowFields) : GetHashableRecord(record, fields, query.CalculateFlowFields);
            if (!uniqueRows.ContainsKey(row))
            {
                uniqueRows.Add(row, row);
                return true;
            }

            return false;
        }

        private object[] BuildLookupRow(NavRecord record, List<NavFieldInfo> fields, bool calculateFlowFields)
        {
            var row = new object[fields.Count];
            for (int i = 0; i < fields.Count; i++)
            {
                CheckCancel();

                // Flow fields are left null when they are not calculated, which avoids running
                // their calculation.
                row[i] = !calculateFlowFields && fields[i].Class == NavFieldClass.FlowField ? null : record[fields[i]];
            }

            return row;
        }

        /// <summary>
        /// Values stay distinct and in first-seen order, because TryAdd runs the factory only for a
        /// value not seen before. Primary-key values are added directly.
        /// </summary>
        private object[] QueryValuesAutomaticSort(IEnumerator<NavRecord> records, NavFieldInfo field, int limit, bool isPrimaryKeyField)
        {
            var values = new List<object>();
            var uniqueValues = new LargeDictionary<object, object>();
            // A limit of 0 or below means no limit, and the count is of distinct values kept, not
            // rows read.
            while (records.MoveNext() && (limit <= 0 || values.Count < limit))
            {
                var data = records.Current[field];
                if (isPrimaryKeyField)
                {
                    values.Add(data);
                }
                else
                {
                    uniqueValues.TryAdd(data, () =>
                    {
                        values.Add(data);
                        return data;
                    });
                }
            }

            return values.ToArray();
        }

        /// <summary>
        /// Distinct values are chosen in the include callback, so the sort and its limit see only
        /// the first record for each value.
        /// </summary>
        private object[] QueryValuesManualSort(IEnumerator<NavRecord> records, FilterSet filters, NavFieldInfo field, int limit, bool isPrimaryKeyField)
        {
            var values = new List<object>();
            var uniqueValues = new LargeDictionary<object, object>();
            var sortedRecords = SortRecordSet(records, filters.SortFields, limit, record =>
            {
                var val = record[field];
                if (isPrimaryKeyField)
                {
                    return true;
                }

                if (!uniqueValues.ContainsKey(val))
                {
                    uniqueValues.Add(val, val);
                    return true;
                }

                return false;
            },
            record => records.Current[field]);

            while (sortedRecords.MoveNext())
            {
                values.Add(sortedRecords.Current);
            }

            return values.ToArray();
        }

        /// <summary>
        /// The same seven table numbers that TryGetDimTable offers as candidates, so a dimension
        /// table never gets a dimension table of its own.
        /// </summary>
        private bool IsDimensionTable(NavTableInfo table)
        {
            return table.Number == 361
                || table.Number == 355
                || table.Number == 352
                || table.Number == 356
                || table.Number == 357
                || table.Number == 358
                || table.Number == 359;
        }

        /// <summary>
        /// Returns true when the candidate table has a row whose field 1 matches the source table
        /// number. dimTable is set before the check, so it can hold the candidate even when the
        /// result is false. BelroTiaException is logged and gives false.
        /// </summary>
        private bool DimTableMatches(NavTableInfo sourceTable, int dimTableNumber, out NavTableInfo dimTable)
        {
            dimTable = null;
            var filters = new List<NavFilterInfo<string>>();
            try
            {
                dimTable = NavSchema.Tables[dimTableNumber];
                filters.Add(new NavFilterInfo<string>(dimTable.NavFields[1], sourceTable.Number.ToString()));

                int hTable = OpenTable(dimTableNumber);
                int hRec = TelrirexFront.OpenRecord(hTable);
                try
                {
                    // The parser takes the closing-date prefix and the boolean option string from
                    // the language module, so the filter is parsed in the client language.
                    var parser = new NavFilterParser(LanguageModule.ClosingDatePrefix, LanguageModule.BooleanOptionString);
                    SetFilters(hTable, filters, parser);
                    return TelrirexFront.FindFirstRecord(hTable, hRec);
                }
                finally
                {
                    TelrirexFront.FreeRecord(hRec);
                    CloseTable(hTable);
                }
            }
            catch (BelroTiaException ex)
            {
                TelrirexLogger.Instance.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads a dimension value for a dimension code on the current source row. It filters the
        /// dimension table by code, any value and the row's link values, and returns an empty
        /// string when no row is found.
        /// </summary>
        private object GetDimValue(int hTable, int hSourceRec, string dimCode)
        {
            object value = string.Empty;
            var table = OpenTables[hTable];
            var relation = DimRelations[table.Number];
            // DimCode and DimValue are set on the shared relation object, so they stay as set here
            // after the call.
            relation.DimCode = dimCode;
            relation.DimValue = "*";
            var filters = relation.GetDimFilters();
            filters.AddRange(EvaluateLinks(hTable, hSourceRec, relation.Links, true));
            var hDimTable = OpenTable(relation.DimTable.Number);
            var hDimRec = TelrirexFront.OpenRecord(hDimTable);
            try
            {
                SetFilters(hDimTable, filters);
                if (TelrirexFront.FindFirstRecord(hDimTable, hDimRec))
                {
                    value = GetFieldData(hDimTable, hDimRec, relation.ValueField);
                }
                return value;
            }
            finally
            {
                TelrirexFront.FreeRecord(hDimRec);
                CloseTable(hDimTable);
            }
        }

        private void Table_TableDetailsRequested(object sender, LoadTableDetailsEventArgs e)
        {
            try
            {
                // The sender is cast with as, so a sender that is not a table gives null.
                var table = sender as NavTableInfo;

                // With centralized metadata the field table is the fallback. Otherwise an existing
                // details file wins, and the field table is used when there is no file.
                if (Info.UseCentralizedMetadata)
                {
                    if (!LoadCentralizedTableDetails(table, e))
                    {
                        LoadTableDetailsFromFieldTable(e, table);
                    }
                }
                else if (File.Exists(Info.TableDetailsPath))
                {
                    LoadTableDetailsFromXml(table, e);
                }
                else
                {
                    LoadTableDetailsFromFieldTable(e, table);
                }
            }
            catch (NavObjectsLoadException)
            {
                // if required objects don't exist then ignore this exception and continue.
            }
        }

        private void NavCFrontInfo_DrilldownFormRequested(object sender, DrilldownFormRequestedEventArgs e)
        {
            // Forwards drilldown form requests from the info object to this source's listeners.
            OnCentralizedDrilldownFormRequested(e);
        }

        private bool TryGetRecordCount(int hTable, int hRec, int tableNumber, ref uint? recordCount)
        {
            try
            {
                // Looks up the company's own row first, then the row with a blank company. A table
                // numbered 2000000000 or higher with neither row keeps a null count.
                TelrirexFront.SetFieldData(hTable, hRec, 1, CurrentCompany);
                TelrirexFront.SetFieldData(hTable, hRec, 2, tableNumber);
                if (TelrirexFront.FindRecord(hTable, hRec))
                {
                    // For example, if the company's row holds 42 in field 4, the count is 42 and
                    // the blank-company lookup is skipped.
                    recordCount = Convert.ToUInt32(TelrirexFront.GetFieldData(hTable, hRec, 4));
                }
                else
                {
                    TelrirexFront.SetFieldData(hTable, hRec, 1, string.Empty);
                    TelrirexFront.SetFilter(hTable, 1, "''");
                    if (TelrirexFront.FindRecord(hTable, hRec))
                    {
                        recordCount = Convert.ToUInt32(TelrirexFront.GetFieldData(hTable, hRec, 4));
                    }
                    else if (tableNumber < NavTableInfo.SystemTableStart)
                    {
                        // A table numbered below SystemTableStart with no row counts as empty, and
                        // gets 0.
                        recordCount = 0;
                    }

                    // Removes the blank-company filter so the next table's lookup is not
                    // restricted by it.
                    TelrirexFront.SetFilter(hTable, 1, string.Empty);
                }

                return true;
            }
            catch
            {
                // Any failure is reported as false, which turns off counts for the remaining
                // tables.
                return false;
            }
        }

        /// <summary>
        /// Walks the keys from the primary key through GetNextKey until it gets null, appending the
        /// primary key fields to every key. It returns false at the first repeated key, together
        /// with the keys loaded before it.
        /// </summary>
        private bool TryLoadKeys(NavTableInfo table, out NavKey[] keys)
        {
            var loadedKeys = new List<NavKey>();
            var hTable = TelrirexFront.OpenTable(table.Number);
            try
            {
                var keyFieldNumbers = TelrirexFront.GetPrimaryKey(hTable);
                var primaryKey = ConvertKey(table, keyFieldNumbers);
                while (keyFieldNumbers != null)
                {
                    var filterKey = ConvertKey(table, keyFieldNumbers);

                    // The primary key fields are added to each filter key, so every key also
                    // identifies a single record.
                    AppendPrimaryKey(filterKey, primaryKey);

                    // The client reports the sum index fields of the key, and these become the
                    // sort part of the NavKey.
                    var sortKeyFieldNumbers = TelrirexFront.GetSumIndexFields(hTable, keyFieldNumbers);
                    var sortKey = ConvertKey(table, sortKeyFieldNumbers);

                    var loadedKey = new NavKey(filterKey, sortKey);
                    // A repeated key means the client is cycling, so loading stops there instead
                    // of looping forever.
                    if (loadedKeys.Contains(loadedKey))
                    {
                        keys = loadedKeys.ToArray();
                        return false;
                    }

                    loadedKeys.Add(loadedKey);
                    keyFieldNumbers = TelrirexFront.GetNextKey(hTable, keyFieldNumbers);
                }
            }
            finally
            {
                TelrirexFront.CloseTable(hTable);
            }
            keys = loadedKeys.ToArray();
            return true;
        }

        /// <summary>
        /// Turns field numbers into schema fields in order. A null key gives an empty list.
        /// </summary>
        private IList<NavFieldInfo> ConvertKey(NavTableInfo table, IEnumerable<int> key)
        {
            var keyFields = new List<NavFieldInfo>();
            if (key != null)
            {
                keyFields.AddRange(key.Select(fieldNumber => table.NavFields[fieldNumber]));
            }

            return keyFields;
        }

        /// <summary>
        /// Reads the keys through a query instead of walking the client key list. It returns false
        /// with null keys when the query gives no rows or throws BelroTiaException.
        /// </summary>
        private bool TryLoadKeysFallback(NavTableInfo table, out NavKey[] keys)
        {
            TelrirexLogger.Instance.Log();
            var loadedKeys = new List<NavKey>();
            var hTable = TelrirexFront.OpenTable(table.Number);
            try
            {
                // QueryKey runs a full QueryValues, which opens and closes its own table handle.
                var records = QueryKey(table);
                if (records != null && records.Length > 0)
                {
                    // The first row of the query result is taken as the primary key. It is
                    // appended to every key, including itself.
                    var primaryKey = ParseKeyString(table, Convert.ToString(records[0]));

                    for (int i = 0; i < records.Length; i++)
                    {
                        var filterKey = ParseKeyString(table, Convert.ToString(records[i]));

                        AppendPrimaryKey(filterKey, primaryKey);

                        // The sum index fields come from the client handle opened at the top,
                        // using the parsed key's field numbers.
                        var sortKeyFieldNumbers = TelrirexFront.GetSumIndexFields(hTable, GetFieldNumbers(filterKey));
                        var sortKey = ConvertKey(table, sortKeyFieldNumbers);

                        var loadedKey = new NavKey(filterKey, sortKey);
                        loadedKeys.Add(loadedKey);
                    }

                    keys = loadedKeys.ToArray();
                    return true;
                }
            }
            catch (BelroTiaException ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
            finally
            {
                CloseTable(hTable);
            }

            keys = null;
            return false;
        }

        /// <summary>
        /// Reads field 4 of table 2000000063 for this table, with filters on fields 1, 2 and 7 and
        /// field 2 sorted descending. The rows are returned as the key strings that
        /// TryLoadKeysFallback parses.
        /// </summary>
        private object[] QueryKey(NavTableInfo table)
        {
            var query = new QueryInfo(QueryTypes.Field, 2000000063.ToString());
            query.Fields.Add(4.ToString());
            query.StringFilters.Add(1.ToString(), table.Number.ToString());
            query.StringFilters.Add(2.ToString(), "1..");
            query.StringFilters.Add(7.ToString(), "1");
            query.SortFields.Add(new SortField(2.ToString(), SortTypes.Descending));

            // Going through QueryValues means the rows pass its deduplication, and they come back
            // as the values of field 4.
            return QueryValues(query);
        }

        private int[] GetFieldNumbers(IEnumerable<NavFieldInfo> fields)
        {
            // Keeps the order of the input fields, which the client expects for key field lists.
            var fieldNumbers = new List<int>();
            foreach (var f in fields)
            {
                fieldNumbers.Add(f.Number);
            }

            return fieldNumbers.ToArray();
        }

        private void InitializeAccountingPeriodTable(int hTable, out int startingDateField)
        {
            // The type of field 3 decides which field holds the starting date and which filter
            // selects the rows.
            if (OpenTables[hTable].NavFields[3].Type == NavFieldType.Boolean)
            {
                startingDateField = 1;
                TelrirexFront.SetFilter(hTable, 3, "1");
            }
            else
            {
                startingDateField = 2;
                TelrirexFront.SetFilter(hTable, 1, "4");
            }
        }

        /// <summary>
        /// Builds a hashable row of field values for deduplication. Uncalculated flow fields are
        /// put in as null, so two rows that differ only there hash the same.
        /// </summary>
        private HashableRecord GetHashableRecord(NavRecord record, List<NavFieldInfo> fields, bool calculateFlowFields)
        {
            var row = new List<object>();
            foreach (var field in fields)
            {
                if (!calculateFlowFields && field.Class == NavFieldClass.FlowField)
                {
                    row.Add(null);
                }
                else
                {
                    row.Add(record[field]);
                }
            }

            return new HashableRecord(row, row.Count, 0);
        }

        protected virtual void OnDisposing(EventArgs e)
        {
            // Invoked with a null check, so disposing without any listener raises nothing.
            Disposing?.Invoke(this, e);
        }
    }
}
