/*
 * Runs abstract queries against a NAV SQL data source and turns the raw column values into
 * NAV-typed values. A batch first has its permissions checked. It is then sent to the local source
 * if prefetch conversion succeeds, or else run as batched field ADO queries or as per-query ADO
 * queries, and any other case goes to the base implementation. The single-query overrides share
 * one pattern: TryGetAdoQuery tries to build a direct ADO query, which runs against the app
 * database or the main database depending on IsAppDatabaseTable, and each value then passes
 * through ParseFieldValue. When no direct query can be built, the private overloads read records
 * through GetRecordSet with a per-record callback. Dispose releases the impersonators and the
 * owned SqlDataSource instances, first detaching the progress handler that GetSqlDataSource
 * attached.
 */
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Telrirex.Data.Nav
{
    internal partial class NavSqlDataSource : NavRtcDataSourceBase
    {
        /// <summary>
        /// Tries the ADO strategies from cheapest to most general and returns from the first that
        /// applies. If none applies, or a non-permission exception occurs, control reaches
        /// base.ExecuteQueries at the end.
        /// </summary>
        public override object[] ExecuteQueries(IQuery[] queries)
        {
            // An empty batch skips every strategy and goes straight to the base implementation.
            if (queries.Length > 0)
            {
                try
                {
                    // Every query is permission-checked before any of them runs, so one denied
                    // table fails the whole batch rather than returning partial results. The check
                    // throws a BelroTiaException subtype, which the first catch passes on
                    // to the caller.
                    queries.ForEach(q => ValidateNavPermissions(q));

                    List<IQuery> convertedQueries;
                    // If the whole batch can be rewritten for prefetching, the local data source
                    // answers all of it and no SQL is issued here.
                    if (TryConvertQueriesForPrefetching(queries, out convertedQueries))
                    {
                        return LocalDataSource.ExecuteQueries(convertedQueries.ToArray());
                    }

                    bool useFieldAdoQueries, useSingleAdoQueries, useTombstone;
                    // The flags are checked in order. If the field path is flagged but its queries
                    // cannot be built, the single-query path is still tried.
                    GetQueryTypes(queries, out useFieldAdoQueries, out useSingleAdoQueries, out useTombstone);

                    if (useFieldAdoQueries)
                    {
                        List<NavFieldInfo> navFields;
                        object[] results;
                        List<QueryInfo> adoQueries;
                        // results is allocated by TryGetFieldAdoQueries and filled in place by
                        // ExecuteFieldQueries, which is why the same array is returned afterwards.
                        if (TryGetFieldAdoQueries(queries, out navFields, out results, out adoQueries))
                        {
                            ValidateBinaryFields(navFields);
                            ExecuteFieldQueries(adoQueries, navFields, results);
                            return results;
                        }
                    }

                    if (useSingleAdoQueries)
                    {
                        List<NavTableInfo> navTables;
                        List<List<NavFieldInfo>> navFields;
                        List<QueryInfo> adoQueries;
                        if (TryGetAdoQueries(queries, out navTables, out navFields, out adoQueries))
                        {
                            // Binary field checks run for every query's field list before any ADO
                            // query executes.
                            navFields.ForEach(f => ValidateBinaryFields(f));

                            // The parse loop relies on results[i] lining up with queries[i],
                            // navTables[i] and navFields[i]. The three lists must stay in query
                            // order.
                            var results = ExecuteAdoQueries(adoQueries);

                            //Parse Results
                            for (int i = 0; i < results.Length; i++)
                            {
                                // A PropertyOfRecord query reads a single field, so only the first
                                // field of that query drives the conversion.
                                if (queries[i].QueryType == QueryTypes.PropertyOfRecord)
                                {
                                    results[i] = ParseFieldValue(navFields[i][0], results[i]);
                                }

                                if (queries[i].QueryType == QueryTypes.LookupList)
                                {
                                    results[i] = ProcessLookupQueryResult(queries[i], navTables[i], navFields[i], results[i]);
                                }
                            }

                            return results;
                        }
                    }
                }
                catch (GartaDex.BelroTiaException)
                {
                    // A bare throw keeps the original stack, so permission failures raised by
                    // ValidateNavPermissions reach the caller instead of falling back.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and then execution continues to
                    // base.ExecuteQueries below, so the batch is answered by the base
                    // implementation.
                    TelrirexLogger.Instance.Log(ex);
                }
            }

            return base.ExecuteQueries(queries);
        }

        protected override NavFilterParser CreateFilterParser()
        {
            // The parser receives the schema and the language module's closing-date prefix,
            // boolean option text and date-formula unit text, so filter strings written in the
            // configured language can be read.
            return new NavSqlFilterParser(NavSchema, LanguageModule.ClosingDatePrefix, LanguageModule.BooleanOptionString, LanguageModule.DateFormulaUnitString);
        }

        /// <summary>
        /// Counts records either through one direct ADO query, whose result is cast to int, or by
        /// reading the matching records through GetRecordSet.
        /// </summary>
        protected override int QueryCount(ITableQuery query)
        {
            AdoTableInfo adoTable;
            NavTableInfo navTable;
            NavDataSource.FilterSet filterSet;
            QueryInfo adoQuery;
            List<NavFieldInfo> navFields;
            int limit;
            if (TryGetAdoQuery((IQuery)query, false, out adoTable, out navTable, out filterSet, out navFields, out limit, out adoQuery))
            {
                if (!navTable.IsAppDatabaseTable)
                {
                    return (int)ExecuteAdoQuery(adoQuery, navTable.IsVirtual);
                }
                else
                {
                    return (int)ExecuteAppAdoQuery(adoQuery, navTable.IsVirtual);
                }
            }
            else
            {
                // Fallback that reads every matching record and counts them one by one in the
                // callback.
                return QueryCount(adoTable, navTable, filterSet, navTable.IsAppDatabaseTable);
            }
        }

        /// <summary>
        /// This is the only override that passes true as the second argument of TryGetAdoQuery.
        /// </summary>
        protected override double QuerySum(IListQuery query)
        {
            AdoTableInfo adoTable;
            NavTableInfo navTable;
            NavDataSource.FilterSet filterSet;
            List<NavFieldInfo> navFields;
            QueryInfo adoQuery;
            int limit;
            if (TryGetAdoQuery((IQuery)query, true, out adoTable, out navTable, out filterSet, out navFields, out limit, out adoQuery))
            {
                if (navTable.IsAppDatabaseTable)
                {
                    return Convert.ToDouble(ExecuteAppAdoQuery(adoQuery, navTable.IsVirtual));
                }
                else
                {
                    return Convert.ToDouble(ExecuteAdoQuery(adoQuery, navTable.IsVirtual));
                }
            }
            else
            {
                // The fallback sums in decimal, and the result is converted to double only at the
                // end.
                return Convert.ToDouble(QuerySum(adoTable, navTable, navFields, filterSet, navTable.IsAppDatabaseTable));
            }
        }

        /// <summary>
        /// Each returned value is converted with the rules of the first field only, since a values
        /// query returns one column.
        /// </summary>
        protected override object[] QueryValues(ILimitableQuery query)
        {
            AdoTableInfo adoTable;
            NavTableInfo navTable;
            NavDataSource.FilterSet filterSet;
            List<NavFieldInfo> navFields;
            int limit;
            QueryInfo adoQuery;
            if (TryGetAdoQuery((IQuery)query, false, out adoTable, out navTable, out filterSet, out navFields, out limit, out adoQuery))
            {
                object[] results;
                if (navTable.IsAppDatabaseTable)
                {
                    results = (object[])ExecuteAppAdoQuery(adoQuery, navTable.IsVirtual);
                }
                else
                {
                    results = (object[])ExecuteAdoQuery(adoQuery, navTable.IsVirtual);
                }

                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = ParseFieldValue(navFields[0], results[i]);
                }
                return results;
            }
            else
            {
                // The fallback receives the limit produced by TryGetAdoQuery, while QueryRecords
                // passes query.Limit directly.
                return QueryValues(adoTable, navTable, navFields, filterSet, query.ApplyDefaultSort, limit, navTable.IsAppDatabaseTable);
            }
        }

        /// <summary>
        /// Returns one RecordKey string per result row rather than the row values themselves.
        /// </summary>
        protected override object[] QueryRecords(ILimitableQuery query)
        {
            AdoTableInfo adoTable;
            NavTableInfo navTable;
            NavDataSource.FilterSet filterSet;
            List<NavFieldInfo> navFields;
            QueryInfo adoQuery;
            int limit;
            if (TryGetAdoQuery((IQuery)query, false, out adoTable, out navTable, out filterSet, out navFields, out limit, out adoQuery))
            {
                object[,] results;
                if (navTable.IsAppDatabaseTable)
                {
                    // The as cast means a result that is not a two-dimensional array leaves
                    // results null, and the method then returns an empty key array.
                    results = ExecuteAppAdoQuery(adoQuery, navTable.IsVirtual) as object[,];
                }
                else
                {
                    results = ExecuteAdoQuery(adoQuery, navTable.IsVirtual) as object[,];
                }

                var keys = new List<object>();
                if (results != null)
                {
                    for (int row = 0; row < results.GetLength(0); row++)
                    {
                        var record = new List<object>();
                        // With no fields the record stays empty, so the key is built from the
                        // table alone.
                        if (navFields.Count > 0)
                        {
                            for (int column = 0; column < results.GetLength(1); column++)
                            {
                                // true asks ParseFieldValue to turn closing dates into prefixed
                                // text, so the key keeps the closing-date marker instead of a
                                // plain date.
                                record.Add(ParseFieldValue(navFields[column], results[row, column], true));
                            }
                        }

                        keys.Add(BuildRecordKey(navTable, navFields, record).ToString());
                    }
                }

                return keys.ToArray();
            }
            else
            {
                return QueryRecords(adoTable, navTable, navFields, filterSet, query.ApplyDefaultSort, query.Limit, navTable.IsAppDatabaseTable);
            }
        }

        /// <summary>
        /// The indexable query's record number fills the same out slot that other overrides use for
        /// the limit.
        /// </summary>
        protected override object QueryValue(IIndexableQuery query)
        {
            object value;
            AdoTableInfo adoTable;
            NavTableInfo navTable;
            NavDataSource.FilterSet filterSet;
            List<NavFieldInfo> navFields;
            int recordNumber;
            QueryInfo adoQuery;
            if (TryGetAdoQuery((IQuery)query, false, out adoTable, out navTable, out filterSet, out navFields, out recordNumber, out adoQuery))
            {
                if (navTable.IsAppDatabaseTable)
                {
                    value = ExecuteAppAdoQuery(adoQuery, navTable.IsVirtual);
                }
                else
                {
                    value = ExecuteAdoQuery(adoQuery, navTable.IsVirtual);
                }
                // Direct results hold a single value, converted with the first field's rules.
                value = ParseFieldValue(navFields[0], value);
            }
            else
            {
                // A RecordNumber of 0 is treated as 1, so an unset index reads the first record.
                recordNumber = query.RecordNumber == 0 ? 1 : query.RecordNumber;
                value = QueryValue(adoTable, navTable, navFields, filterSet, recordNumber, query.RequireBinaryData, navTable.IsAppDatabaseTable);
            }

            // This runs after either path. A MediaSet value is treated as an identifier string and
            // replaced by the media set it names. A non-string value reaches QueryMediaSet as null
            // through the as cast.
            if (navFields.Any(f => f.Type == NavFieldType.MediaSet))
            {
                value = QueryMediaSet(value as string, navTable.IsDataPerCompany);
            }

            return value;
        }

        protected override object QueryRecord(IIndexableQuery query)
        {
            AdoTableInfo adoTable;
            NavTableInfo navTable;
            NavDataSource.FilterSet filterSet;
            List<NavFieldInfo> navFields;
            int recordNumber;
            QueryInfo adoQuery;
            if (TryGetAdoQuery((IQuery)query, false, out adoTable, out navTable, out filterSet, out navFields, out recordNumber, out adoQuery))
            {
                object[,] results;
                if (navTable.IsAppDatabaseTable)
                {
                    results = (object[,])ExecuteAppAdoQuery(adoQuery, navTable.IsVirtual);
                }
                else
                {
                    results = (object[,])ExecuteAdoQuery(adoQuery, navTable.IsVirtual);
                }

                // UpdateIndex maps the requested record number onto the row count. A negative
                // result means no row matches, and the method then returns an empty string instead
                // of a key.
                var adjustedIndex = ValueCollection.UpdateIndex(query.RecordNumber, results.GetLength(0));
                if (adjustedIndex >= 0)
                {
                    var record = new List<object>();
                    for (int column = 0; column < results.GetLength(1); column++)
                    {
                        // Closing dates are prefixed here for the same reason as in QueryRecords:
                        // the value becomes part of a key string.
                        record.Add(ParseFieldValue(navFields[column], results[adjustedIndex, column], true));
                    }

                    return BuildRecordKey(navTable, navFields, record).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return QueryRecord(adoTable, navTable, navFields, filterSet, query.RecordNumber, navTable.IsAppDatabaseTable);
            }
        }

        protected override object QueryField(RecordKey key, string field, StringFilterCollection flowFilters)
        {
            // Turns the record key's field values into string filters and reuses QueryValue, so
            // date parsing and MediaSet resolution also apply to single field reads.
            var query = CreateFieldQuery(key.Table, field, key.Fields.ToStringFilters(), flowFilters);
            return QueryValue(query);
        }

        protected override object[,] QueryLookup(ILimitableQuery query)
        {
            AdoTableInfo adoTable;
            NavTableInfo navTable;
            NavDataSource.FilterSet filterSet;
            List<NavFieldInfo> navFields;
            int limit;
            QueryInfo adoQuery;
            // The direct ADO path is used only when no notify delegate is set. Progress
            // notification needs the record-set path further down.
            if (TryGetAdoQuery((IQuery)query, false, out adoTable, out navTable, out filterSet, out navFields, out limit, out adoQuery)
                && query.NotifyDelegate == null)
            {
                object[,] results;
                // A smart lookup result, when available, is returned as is, without running the
                // ADO query or parsing fields.
                if (TryUseSmartLookup(query, navTable, filterSet, out results))
                {
                    TelrirexLogger.Instance.Log(() => "Returning smart lookup.");
                    return results;
                }

                if (navTable.IsAppDatabaseTable)
                {
                    results = (object[,])ExecuteAppAdoQuery(adoQuery, navTable.IsVirtual);
                }
                else
                {
                    results = (object[,])ExecuteAdoQuery(adoQuery, navTable.IsVirtual);
                }

                // Duplicate columns are restored before parsing so that the column count lines up
                // with navFields in the loop below.
                results = GetResultsWithDuplicateFields(results, navFields);

                //Parse Results
                for (int row = 0; row < results.GetLength(0); row++)
                {
                    for (int column = 0; column < results.GetLength(1); column++)
                    {
                        results[row, column] = ParseFieldValue(navFields[column], results[row, column]);
                    }
                }

                return results;
            }

            // The explicit cast of null is needed because a conditional expression needs a common
            // type and a lambda has none. The wrapper forwards each batch of found records, with
            // the query's fields and interval, to NotifyRecordsFound.
            return QueryLookup(adoTable, navTable, navFields, filterSet, navTable.IsAppDatabaseTable, query.ApplyDefaultSort,
                query.IncludeDuplicates, query.Limit, (query.NotifyDelegate != null) ? (results, alwaysNotify) => NotifyRecordsFound(query.Fields, results, query.NotifyDelegate, query.NotifyInterval, alwaysNotify) : (Action<IList<object[]>, bool>)null);
        }

        protected override string QueryString(IQuery query)
        {
            // Text results are drilldown links built from the data source's client, server, port
            // and SSL settings. Any other result type returns the query text of the SQL that would
            // run.
            if (query.ResultType == ResultTypes.Text)
            {
                var navRtcDataSourceInfo = (NavRtcDataSourceInfo)Info;
                return BuildNavRtcQueryString(query, navRtcDataSourceInfo.DrilldownType, navRtcDataSourceInfo.DrilldownServer, navRtcDataSourceInfo.RoleTailoredClientInstance, navRtcDataSourceInfo.RoleTailoredClientDrilldownPort, navRtcDataSourceInfo.WebClientDrilldownInstance, navRtcDataSourceInfo.WebClientDrilldownPort, navRtcDataSourceInfo.DrilldownUsesSsl, navRtcDataSourceInfo.WebClientDrilldownRegionFormat);
            }
            else
            {
                AdoTableInfo adoTable;
                NavTableInfo navTable;
                NavDataSource.FilterSet filterSet;
                List<NavFieldInfo> navFields;
                int limit;
                QueryInfo adoQuery;
                if (!TryGetAdoQuery(query, false, out adoTable, out navTable, out filterSet, out navFields, out limit, out adoQuery))
                {
                    // When no direct ADO query applies, the record-set query is built instead and
                    // its remaining outputs are discarded, since only the query itself is needed.
                    adoQuery = GetRecordSetAdoQuery(query.QueryType, navTable, adoTable, navFields, filterSet, query.IncludeDuplicates, query.RequireBinaryData,
                        query.ApplyDefaultSort, out _, out _, out _, out _, out _);
                }

                // Changing the result type makes execution return the query text, which is why
                // both branches below cast the result to string.
                adoQuery.ResultType = ResultTypes.QueryString;

                if (navTable.IsAppDatabaseTable)
                {
                    return (string)ExecuteAppAdoQuery(adoQuery, navTable.IsVirtual);
                }
                else
                {
                    return (string)ExecuteAdoQuery(adoQuery, navTable.IsVirtual);
                }
            }
        }

        protected override string GetTenantId()
        {
            // Only the BusinessCentral and CloudCentral types have a tenant. Every other type gets
            // an empty string.
            if (Info.Type == DataSourceType.BusinessCentral || Info.Type == DataSourceType.CloudCentral)
            {
                // The value is cached in TenantId. An empty or null result is not kept as an
                // answer, so the next call queries again.
                if (String.IsNullOrEmpty(TenantId))
                {
                    var query = new QueryInfo(QueryTypes.PropertyOfRecord, "$ndo$tenantproperty", "tenantid");
                    TenantId = (string)ExecuteAdoQuery(query, false);
                }

                return TenantId;
            }

            return string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            // The Disposed check makes repeated calls do nothing. The base class is disposed
            // before the owned sources here.
            if (!Disposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    // Any exception raised while releasing resources is discarded by the empty
                    // catch, so Dispose itself does not throw.
                    try
                    {
                        Impersonator.Dispose();
                        AppImpersonator.Dispose();

                        if (mySqlDataSource != null)
                        {
                            DisposeDataSource(mySqlDataSource);
                        }

                        if (mySqlAppDataSource != null)
                        {
                            // The app data source is disposed only for the BusinessCentral and
                            // CloudCentral types. For other types only its reference is cleared
                            // below.
                            if (Info.Type == DataSourceType.BusinessCentral || Info.Type == DataSourceType.CloudCentral)
                            {
                                DisposeDataSource(mySqlAppDataSource);
                            }
                        }

                        if (myVirtualDataSource != null)
                        {
                            DisposeDataSource(myVirtualDataSource);
                        }

                        // The references are cleared after release so that later code finds no
                        // disposed source still assigned.
                        mySqlDataSource = null;
                        mySqlAppDataSource = null;
                        myVirtualDataSource = null;
                    }
                    catch { }
                }
            }
        }

        private void DisposeDataSource(TelrirexDataSource dataSource)
        {
            // The handler is removed before disposal, undoing the subscription made in
            // GetSqlDataSource.
            dataSource.QueryProgressReported -= DataSource_QueryProgressReported;
            dataSource.Dispose();
        }

        /// <summary>
        /// Throws NavTablePermissionException for the first denied table or field it finds. It
        /// recurses into sub-queries of query filters and into link filters, so nested tables are
        /// checked too.
        /// </summary>
        private void ValidateNavPermissions(IQuery query)
        {
            TelrirexLogger.Instance.Log();

            // For a RecordList the table comes from the key, and a missing key or an empty field
            // list gives null, which skips every check below.
            var tableName = query.QueryType == QueryTypes.RecordList
                ? query.Key == null || query.Fields.Count == 0 ? null : query.Key.Table
                : query.Table;

            if (!string.IsNullOrEmpty(tableName))
            {
                var navTable = (NavTableInfo)NavSchema.Tables[tableName];
                TelrirexLogger.Instance.Log(() => navTable.Name);

                // The filter set is built before the permission check because field lookup needs
                // its link filters and flow fields.
                var filterSet = CreateFilterSet(navTable, query);

                // Only an explicit Yes allows reading. Any other permission value rejects the
                // query.
                if (navTable.Permissions.ReadPermission != NavTableDataReadPermission.Yes)
                {
                    throw new NavTablePermissionException(query.Table);
                }

                // Every part of the query that names a field is checked: selected fields, string
                // and array filters, flow fields, query filters and sort fields.
                ValidateFieldPermissions(navTable, query.Fields, filterSet, query.FormulaFields);
                ValidateFieldPermissions(navTable, query.StringFilters.Select<StringFilterPair, string>(stringFilter => stringFilter.Field), filterSet, query.FormulaFields);
                ValidateFieldPermissions(navTable, query.ArrayFilters.Select(arrayFilter => arrayFilter.Field), filterSet, query.FormulaFields);
                ValidateFieldPermissions(navTable, query.FlowFields.Select(flowField => flowField.Name), filterSet, query.FormulaFields);
                ValidateFieldPermissions(navTable, query.QueryFilters.Select(f => f.Field), filterSet, query.FormulaFields);
                ValidateFieldPermissions(navTable, query.SortFields.Select(sortField => sortField.Name), filterSet, query.FormulaFields);
                // Each query filter carries its own query, which is validated recursively against
                // its own table.
                query.QueryFilters.Cast<QueryFilter>().ForEach(queryFilter => ValidateNavPermissions(queryFilter.Query));
                query.LinkFilters.ForEach(linkFilter => ValidateLinkTablePermissions(linkFilter, navTable, filterSet));
            }

            TelrirexLogger.Instance.Log(() => "Complete");
        }

        /// <summary>
        /// Looks up each named field and, for FlowFields, checks the table that the calc formula
        /// reads. Here only an Undefined permission on that source table is rejected.
        /// </summary>
        private void ValidateFieldPermissions(NavTableInfo table, IEnumerable<string> fields, NavDataSource.FilterSet filterSet, IEnumerable<SpecialFieldInfo> formulaFields)
        {
            foreach (var fieldName in fields)
            {
                // The lookup can resolve link-filter, flow and formula fields as well as the
                // table's own columns.
                var field = FindField(table, fieldName, false, true, filterSet.LinkFilters, filterSet.FlowFields, formulaFields);
                if (field.Class == NavFieldClass.FlowField)
                {
                    var sourceTable = (NavTableInfo)NavSchema.Tables[field.CalcFormulaTable];
                    if (sourceTable.Permissions.ReadPermission == NavTableDataReadPermission.Undefined)
                    {
                        throw new NavTablePermissionException(field.CalcFormulaTable);
                    }
                }
            }
        }

        private void ValidateLinkTablePermissions(LinkFilterInfo linkFilter, NavTableInfo parentTable, NavDataSource.FilterSet filterSet)
        {
            // No formula fields are passed when checking link tables, so link fields resolve only
            // against the table, link filters and flow fields.
            var heirachySpecialFields = new SpecialFieldInfo[] { };

            var linkTable = (NavTableInfo)NavSchema.Tables[linkFilter.LinkTable];
            if (linkTable.Permissions.ReadPermission != NavTableDataReadPermission.Yes)
            {
                throw new NavTablePermissionException(linkFilter.LinkTable);
            }

            ValidateFieldPermissions(linkTable, linkFilter.StringFilters.Select<StringFilterPair, string>(filter => filter.Field), filterSet, heirachySpecialFields);
            ValidateFieldPermissions(linkTable, linkFilter.Fields.Select(linkField => linkField.Name), filterSet, heirachySpecialFields);
            ValidateFieldPermissions(linkTable, linkFilter.Links.Select<StringFilterPair, string>(link => link.Field), filterSet, heirachySpecialFields);
            // Link values name fields of the parent table, so they are checked against parentTable
            // rather than the link table.
            ValidateFieldPermissions(parentTable, linkFilter.Links.Select<StringFilterPair, string>(link => link.Value), filterSet, heirachySpecialFields);

            // Nested links are checked with the current link table as their parent, following the
            // chain down to any depth.
            linkFilter.NestedLinks.ForEach(nestedLink => ValidateLinkTablePermissions(nestedLink, linkTable, filterSet));
        }

        /// <summary>
        /// Creates a SqlDataSource with the NAV settings and the given connection string and
        /// timeout. The caller owns it and must release it through DisposeDataSource so the
        /// progress handler is removed.
        /// </summary>
        private SqlDataSource GetSqlDataSource(string connectionString, int commandTimeout)
        {
            var sqlDataSourceInfo = new AdoDataSourceInfo(NavInfo.Name, false);
            // A user name and password are set only for SQL Server authentication. Other types
            // leave the credentials unset.
            if (NavInfo.AuthenticationType == NavSqlAuthenticationType.SqlServer)
            {
                sqlDataSourceInfo.UserName = NavInfo.UserId;
                sqlDataSourceInfo.UserPassword = NavInfo.Password;
            }

            sqlDataSourceInfo.DisplayRecordCount = Info.DisplayRecordCount;
            sqlDataSourceInfo.DisplayEmptyTables = Info.DisplayEmptyTables;
            sqlDataSourceInfo.CommandTimeout = commandTimeout;
            sqlDataSourceInfo.AdoConnectionString = new AdoConnectionStringSetting(connectionString.ToString(), NavInfo.IsShared);
            sqlDataSourceInfo.ShouldCreateConnectionsPerThread = Info.ShouldCreateConnectionsPerThread;
            sqlDataSourceInfo.UseNoLockHint = NavInfo.UseNoLockHint;

            var dataSource = new SqlDataSource(sqlDataSourceInfo);
            // The literals make the SQL source write closing dates and blank dates in the same
            // form that ParseFieldValue reads back.
            dataSource.AdoSchema.Literals.ClosingDatePrefix = LanguageModule.ClosingDatePrefix;
            dataSource.AdoSchema.Literals.BlankDateValue = BlankDateValue.ToShortDateString();
            dataSource.QueryProgressReported += DataSource_QueryProgressReported;

            return dataSource;
        }

        /// <summary>
        /// Converts the list in place, replacing the first fields.Count entries, and returns the
        /// same list.
        /// </summary>
        private List<object> ParseRecord(List<NavFieldInfo> fields, List<object> record)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                record[i] = ParseFieldValue(fields[i], record[i]);
            }

            return record;
        }

        /// <summary>
        /// Converts a raw SQL value by its NAV field type. Values whose type and runtime class do
        /// not match a case are returned unchanged.
        /// </summary>
        private object ParseFieldValue(NavFieldInfo field, object value, bool prependClosingDatePrefix = false)
        {
            if ((field.Type == NavFieldType.Date || field.Type == NavFieldType.Time || field.Type == NavFieldType.DateTime) && value is DateTime)
            {
                var dateValue = (DateTime)value;
                // The blank date marker becomes an empty string for Date, Time and DateTime fields
                // alike.
                if (dateValue == BlankDateValue)
                {
                    return string.Empty;
                }
                else if (field.Type == NavFieldType.Date)
                {
                    // A time of 23:59:59 on a Date field marks a closing date. Without prefixing
                    // it is kept as is only for local data sources, and otherwise the time is
                    // dropped.
                    if (!prependClosingDatePrefix)
                    {
                        //If this is a local datasource, we can skip the transform process and push down closing date filters
                        if (dateValue.TimeOfDay == new TimeSpan(23, 59, 59) && Info.IsLocalDatasource)
                        {
                            return dateValue;
                        }

                        return dateValue.Date;
                    }
                    else if (dateValue.TimeOfDay == new TimeSpan(23, 59, 59))
                    {
                        // With prefixing, a closing date becomes ClosingDatePrefix followed by the
                        // formatted date. A Date value at another time with prefixing matches none
                        // of the later cases and is returned unchanged, time included.
                        return FilterParser.ClosingDatePrefix + DateUtility.DateToString(dateValue.Date);
                    }
                }
                if (field.Type == NavFieldType.DateTime)
                {
                    // DateTime.ToLocalTime treats a value of unspecified kind as UTC, so stored
                    // values are shifted to the local zone.
                    return dateValue.ToLocalTime();
                }
                else if (field.Type == NavFieldType.Time)
                {
                    // The time is rendered with the "T" format and parsed back, then placed on
                    // today's date. A failed parse leaves the default value, which gives midnight.
                    DateTime.TryParse(dateValue.ToString("T"), out DateTime navTime);

                    return DateTime.Today.Add(navTime.TimeOfDay);
                }
            }
            if (field.Type == NavFieldType.Boolean)
            {
                if (value is byte)
                {
                    // A stored byte becomes a bool, where 0 is false and any other value is true.
                    return Convert.ToBoolean(value);
                }
            }
            if (field.Type == NavFieldType.Option)
            {
                if (value is Int32)
                {
                    // The stored integer is turned into the field's option name.
                    return field.GetOptionName((int)value);
                }
            }
            if (field.Type == NavFieldType.Duration)
            {
                if (value is Int64)
                {
                    // The stored value is in milliseconds and one millisecond is 10000 ticks. For
                    // example, 90000 gives 900000000 ticks, which prints as 00:01:30.
                    return new TimeSpan((long)value * 10000).ToString();
                }
            }
            if (field.Type == NavFieldType.DateFormula)
            {
                // This runs for any value, since Convert.ToString turns null into an empty string
                // before the language module parses it.
                return LanguageModule.ParseDateFormulaValue(Convert.ToString(value));
            }
            if(field.Type == NavFieldType.BLOB)
            {
                // Bytes that cannot be decompressed are returned as stored.
                if(value is byte[] blobArray && TryDecompressBlobField(blobArray, out byte[] decompressedValue))
                {
                    return decompressedValue;
                }
            }
            if (field.Type == NavFieldType.RecordID)
            {
                if (value is byte[] rid)
                {
                    // The raw bytes are decoded into a record identifier using the schema and the
                    // language module.
                    return NavByteConverter.GetRecordIDFromBytes(NavSchema, LanguageModule, rid);
                }
            }

            return value;
        }

        private int QueryCount(AdoTableInfo adoTable, NavTableInfo navTable, NavDataSource.FilterSet filterSet, bool isAppDatabaseQuery)
        {
            int count = 0;
            // No fields are read. The callback only increments the count for each record and
            // reports true.
            GetRecordSet<object[]>(QueryTypes.RecordCount, navTable, adoTable, new List<NavFieldInfo>(), filterSet, isAppDatabaseQuery, (List<object> record, IList<object[]> result, bool canUniquify, out object[] processedRecord) => { processedRecord = null; count++; return true; }, null, 0);
            return count;
        }

        private decimal QuerySum(AdoTableInfo adoTable, NavTableInfo navTable, List<NavFieldInfo> navFields, NavDataSource.FilterSet filterSet, bool isAppDatabaseQuery)
        {
            decimal sum = 0;
            // The single summed field is the first value of each record, converted to decimal
            // before it is added.
            GetRecordSet<object[]>(QueryTypes.Sum, navTable, adoTable, navFields, filterSet, isAppDatabaseQuery, (List<object> record, IList<object[]> result, bool canUniquify, out object[] processedRecord) => { processedRecord = null; sum += Convert.ToDecimal(record[0]); return true; }, null, 0);
            return sum;
        }

        private object[] QueryValues(AdoTableInfo adoTable, NavTableInfo navTable, List<NavFieldInfo> navFields, NavDataSource.FilterSet filterSet, bool applyDefaultSort, int limit, bool isAppDatabaseQuery)
        {
            // Values are de-duplicated only when the fields do not include the primary key fields.
            // The dictionary serves as a set of values already seen.
            var containsPrimaryKey = ContainsPrimaryKeyFields(navTable, navFields);
            var uniqueRecords = new LargeDictionary<object, object>();
            return GetRecordSet<object>(QueryTypes.ValuesInField, navTable, adoTable, navFields, filterSet, isAppDatabaseQuery,
                (List<object> values, IList<object> result, bool canUniquify, out object processedRecord) =>
                {
                    processedRecord = values[0];
                    if (!containsPrimaryKey)
                    {
                        // The first occurrence of a value makes the callback return true. A repeat
                        // returns false and is not added to the set again.
                        if (!uniqueRecords.ContainsKey(values[0]))
                        {
                            uniqueRecords.Add(values[0], new object());
                            return true;
                        }

                        return false;
                    }

                    return true;
                }, null, limit, applyDefaultSort: applyDefaultSort).ToArray();
        }
    }
}
