/*
 * Implements the NAV data source over the web service codeunit. Schema loading and queries both
 * end in ReadRecords, which builds a NavWebServiceQuery, calls the codeunit's Read function and
 * follows the next-position attribute page by page. Queries pass through ReadQuery first. It
 * builds the filter set, runs one read per combination of array filters and parses each value to
 * its field type. Counts, sums, distinct values and lookups are then computed in memory from the
 * returned records. Open opens the service only while State is Closed, and Close resets the
 * company and state without calling the service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using GartaDex;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.DynamicWebServices;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Reads NAV / Business Central through the data source codeunit published as a SOAP web
    /// service. Every read sends a query document (<see cref="NavWebServiceQuery"/>) to the
    /// codeunit's Read function, which answers with the records, one value per requested field,
    /// a page at a time. The schema comes from the virtual system tables (objects, fields, keys,
    /// companies) read the same way; counts, sums and lookups are worked out from the records.
    /// </summary>
    internal class NavWebServiceDataSource : NavRtcDataSourceBase
    {
        /// <summary>
        /// This is the codeunit function every request calls, with the query XML as its only
        /// argument.
        /// </summary>
        private const string ReadFunction = "Read";
        private const string XmlRecordElement = "record";
        private const string XmlValueElement = "value";
        /// <summary>
        /// This attribute on an answer page gives where the next page starts. When it is empty or
        /// missing, the paging loop in ReadRecords ends.
        /// </summary>
        private const string XmlNextPositionAttribute = "nextPosition";

        /// <summary>
        /// These are virtual system table numbers. SystemTable and SystemField describe them here,
        /// so they can be read before any schema is loaded.
        /// </summary>
        private const int CompanyTable = 2000000006;
        private const int FieldTable = 2000000041;
        private const int AllObjWithCaptionTable = 2000000058;
        private const int KeyTable = 2000000063;
        private const int WebServiceTable = 2000000076;
        /// <summary>
        /// These option texts are used as filter values on the Object Type field of the system
        /// tables.
        /// </summary>
        private const string TableObjectType = "Table";
        private const string CodeunitObjectType = "Codeunit";

        /// <summary>
        /// Set on first use by LanguageModule and kept for the life of the source.
        /// </summary>
        private NavLanguageModule myLanguageModule;

        public NavWebServiceDataSource(NavWebServiceDataSourceInfo info)
            : base(info)
        {
        }

        private NavWebServiceDataSourceInfo WebServiceInfo => (NavWebServiceDataSourceInfo)Info;

        /// <summary>
        /// Fetched from WebServiceManager on each access rather than stored in a field.
        /// </summary>
        private DynamicNavWebService WebService => WebServiceManager.Instance.GetWebService(WebServiceInfo);

        /// <summary>
        /// True when the codeunit is the one of the Business Central app rather than the classic
        /// NAV object.
        /// </summary>
        public bool IsBusinessCentralApp => WebServiceInfo.WebServiceCodeunit.Value.IsEquivalentTo(NavWebServiceDataSourceInfo.BusinessCentralCodeUnit);

        /// <summary>
        /// The service names of the codeunits published as web services.
        /// </summary>
        public IEnumerable<string> Codeunits
        {
            get
            {
                // Reads the Web Service table filtered to codeunits and returns field 2, the
                // service name, of each row.
                var table = SystemTable(WebServiceTable, "Web Service");
                var filters = new[] { new NavFilterInfo<string>(SystemField(1, "Object Type", NavFieldType.Option), CodeunitObjectType) };
                return ReadRecords(table, new[] { SystemField(2, "Service Name") }, filters).Select(record => record[0]).ToList();
            }
        }

        /// <summary>
        /// The language module is loaded once and then returned from the field.
        /// </summary>
        protected override NavLanguageModule LanguageModule => myLanguageModule ?? (myLanguageModule = LoadLanguageModuleResource());

        public override void Open()
        {
            // A second Open on an open source makes no call to the service.
            if (State == DataSourceState.Closed)
            {
                WebService.Open(Info.ShouldImpersonate, Info.ImpersonationDomain, Info.ImpersonationUsername, Info.ImpersonationPassword);
                State = DataSourceState.Open;
            }
        }

        public override void Close()
        {
            // Clearing the company means the next reads run without a company until one is set
            // again.
            CurrentCompany = string.Empty;
            State = DataSourceState.Closed;
        }

        protected override NavFilterParser CreateFilterParser()
        {
            return new NavWebServiceFilterParser(Info.Type);
        }

        protected override string GetTenantId()
        {
            return WebServiceInfo.TenantId.Value ?? string.Empty;
        }

        #region Schema

        protected override string[] LoadCompanies(string companyFilter)
        {
            // A wildcard filter reads every company without a filter. Any other filter text is
            // sent to the service as a filter on Name.
            var filters = companyFilter.IsWildcardFilter()
                ? new NavFilterInfo<string>[0]
                : new[] { new NavFilterInfo<string>(SystemField(1, "Name"), companyFilter) };
            return ReadRecords(SystemTable(CompanyTable, "Company"), new[] { SystemField(1, "Name") }, filters)
                .Select(record => record[0]).ToArray();
        }

        protected override IEnumerator<NavTableInfo> LoadTables(out int totalCount)
        {
            var fields = new[] { SystemField(3, "Object ID", NavFieldType.Integer), SystemField(4, "Object Name"), SystemField(5, "Object Caption") };
            var filters = new[] { new NavFilterInfo<string>(SystemField(1, "Object Type", NavFieldType.Option), TableObjectType) };
            // Each row gives number, name and caption, and every table gets read permission Yes.
            // int.Parse throws if an Object ID is not a plain integer.
            var tables = ReadRecords(SystemTable(AllObjWithCaptionTable, "AllObjWithCaption"), fields, filters)
                .Select(record => new NavTableInfo(int.Parse(record[0], CultureInfo.InvariantCulture), record[1], record[2], null,
                    new NavTablePermission(NavTableDataReadPermission.Yes)) { DropFormat = Info.DropFormat })
                .ToList();

            // All rows are read before the enumerator is returned, so totalCount is exact.
            totalCount = tables.Count;
            return tables.GetEnumerator();
        }

        protected override IEnumerator<NavFieldInfo> LoadFields(NavTableInfo tableInfo, out int totalCount)
        {
            var fields = new[]
            {
                SystemField(2, "No.", NavFieldType.Integer), SystemField(4, "FieldName"), SystemField(20, "Field Caption"),
                SystemField(5, "Type", NavFieldType.Option), SystemField(7, "Class", NavFieldType.Option),
                SystemField(6, "Len", NavFieldType.Integer), SystemField(8, "Enabled", NavFieldType.Boolean)
            };
            var filters = new[] { new NavFilterInfo<string>(SystemField(1, "TableNo", NavFieldType.Integer), tableInfo.Number.ToString(CultureInfo.InvariantCulture)) };
            // Type and Class text is matched to the enums with spaces removed and case ignored;
            // unknown text becomes Unknown or Normal. An unparsable length becomes 0, and Enabled
            // is true only for "1", "Yes" or "True" in any case.
            var navFields = ReadRecords(SystemTable(FieldTable, "Field"), fields, filters)
                .Select(record => new NavFieldInfo(int.Parse(record[0], CultureInfo.InvariantCulture), record[1], record[2],
                    ParseEnum(record[3], NavFieldType.Unknown), ParseEnum(record[4], NavFieldClass.Normal),
                    int.TryParse(record[5], out var length) ? length : 0, ParseBooleanText(record[6]))
                { DropFormat = Info.DropFormat })
                .ToList();

            totalCount = navFields.Count;
            return navFields.GetEnumerator();
        }

        /// <summary>
        /// The Key table names the fields of each key, and its sum index fields, by field name,
        /// separated by commas.
        /// </summary>
        protected override NavKey[] LoadKeys(NavTableInfo table)
        {
            var fields = new[] { SystemField(3, "Key"), SystemField(4, "SumIndexFields") };
            var filters = new[] { new NavFilterInfo<string>(SystemField(1, "TableNo", NavFieldType.Integer), table.Number.ToString(CultureInfo.InvariantCulture)) };
            // Each row gives one key and its sum index fields. Names that do not match a field of
            // the table are dropped by KeyFields.
            return ReadRecords(SystemTable(KeyTable, "Key"), fields, filters)
                .Select(record => new NavKey(KeyFields(table, record[0]), KeyFields(table, record[1])))
                .ToArray();
        }

        protected override IEnumerable<DimCode> LoadDimensionCodes()
        {
            // Without a Dimension table in the schema, no read is made and the result is empty.
            if (!NavSchema.Tables.TryGetSchemaObject(NavTables.Dimension.Id, out var dimensionTable))
            {
                return new DimCode[0];
            }

            var fields = new[] { dimensionTable.NavFields[NavTables.Dimension.Fields.Code], dimensionTable.NavFields[NavTables.Dimension.Fields.CodeCaption] };
            // Rows with an empty code are skipped.
            return ReadRecords(dimensionTable, fields, new NavFilterInfo<string>[0])
                .Where(record => !string.IsNullOrEmpty(record[0]))
                .Select(record => new DimCode(record[0], record[1]))
                .ToList();
        }

        /// <summary>
        /// The dimension values numbered as global dimensions, with the caption of their dimension.
        /// </summary>
        protected override IEnumerable<NavGlobalDimension> LoadGlobalDimensions()
        {
            var globalDimensions = new List<NavGlobalDimension>();
            if (!NavSchema.Tables.TryGetSchemaObject(NavTables.DimensionValue.Id, out var dimensionValueTable))
            {
                return globalDimensions;
            }

            // ToDictionary throws if two codes differ only in case, because the comparer ignores
            // case.
            var captions = LoadDimensionCodes().ToDictionary(dimCode => dimCode.Code, dimCode => dimCode.Caption, StringComparer.OrdinalIgnoreCase);
            // Field 9 of Dimension Value holds the global dimension number. The "<>0" filter
            // returns only values that have one.
            var numberField = dimensionValueTable.NavFields[9];
            var fields = new[] { numberField, dimensionValueTable.NavFields[NavTables.DimensionValue.Fields.DimensionCode] };
            foreach (var record in ReadRecords(dimensionValueTable, fields, new[] { new NavFilterInfo<string>(numberField, "<>0") }))
            {
                var number = int.Parse(record[0], CultureInfo.InvariantCulture);
                // Only the first row for each number is kept. For example, two rows numbered 1
                // give a single global dimension with the code of the first. A code missing from
                // captions leaves the caption null.
                if (globalDimensions.All(dimension => dimension.Number != number))
                {
                    captions.TryGetValue(record[1], out var caption);
                    globalDimensions.Add(new NavGlobalDimension(number, record[1], caption));
                }
            }

            return globalDimensions;
        }

        protected override List<DateTime> LoadClosingDates(out string closingDatePrefix)
        {
            closingDatePrefix = LanguageModule.ClosingDatePrefix;
            // LoadAccountingPeriodQueryArguments chooses the table, the date field to read and the
            // filter that selects the rows.
            LoadAccountingPeriodQueryArguments(out var table, out var _, out var dateField, out var filterField, out var filterValue);
            // Each date is moved back one day, and text that does not parse as a date is dropped.
            // For example, a period starting on the first of a month gives a closing date on the
            // last day of the month before.
            return ReadRecords(table, new[] { dateField }, new[] { new NavFilterInfo<string>(filterField, filterValue) })
                .Select(record => DateUtility.TryParseDate(record[0], out var date, CultureInfo.InvariantCulture) ? (DateTime?)date.AddDays(-1) : null)
                .Where(date => date.HasValue)
                .Select(date => date.Value)
                .ToList();
        }

        /// <summary>
        /// Dimension set entries when the table has the dimension set id field, otherwise the
        /// default dimensions when some of them belong to the table.
        /// </summary>
        protected override bool TryGetDimTable(NavTableInfo sourceTable, out NavTableInfo dimTable)
        {
            dimTable = null;
            // The dimension tables themselves never get a dimension table.
            if (sourceTable.Number != NavTables.DimensionSetEntry.Id && sourceTable.Number != NavTables.DefaultDimension.Id)
            {
                // Field 480 is checked by number. Its presence alone selects Dimension Set Entry.
                if (sourceTable.NavFields.Contains(480))
                {
                    dimTable = NavSchema.Tables[NavTables.DimensionSetEntry.Id];
                }
                else if (NavSchema.Tables.TryGetSchemaObject(NavTables.DefaultDimension.Id, out dimTable)
                    && ReadRecords(dimTable, new List<NavFieldInfo>(), new[] { new NavFilterInfo<string>(dimTable.NavFields[NavTables.DefaultDimension.Fields.TableID], sourceTable.Number.ToString(CultureInfo.InvariantCulture)) }, 1).Count == 0)
                {
                    dimTable = null;
                }
            }

            return dimTable != null;
        }

        protected override IEnumerable<KeyValuePair<string, string>> LoadTotalingAccounts()
        {
            if (!NavSchema.Tables.TryGetSchemaObject(NavTables.GLAccount.Id, out var accountTable))
            {
                return new KeyValuePair<string, string>[0];
            }

            var totalingField = accountTable.NavFields[NavTables.GLAccount.Fields.Totaling];
            var fields = new[] { accountTable.NavFields[NavTables.GLAccount.Fields.No], totalingField };
            // The "<>''" filter reads only accounts with a nonempty Totaling, paired as number and
            // totaling text.
            return ReadRecords(accountTable, fields, new[] { new NavFilterInfo<string>(totalingField, "<>''") })
                .Select(record => new KeyValuePair<string, string>(record[0], record[1]))
                .ToList();
        }

        #endregion

        #region Queries

        protected override int QueryCount(ITableQuery query)
        {
            // The read has no fields and no limit, so the count is the number of records the
            // service returns.
            return ReadQuery((IQuery)query, new List<string>(), 0, out var _, out var _).Count;
        }

        protected override double QuerySum(IListQuery query)
        {
            // Only the first field of each record is summed, converted with the current culture
            // after ReadQuery has parsed it.
            return ReadQuery((IQuery)query, query.Fields, 0, out var _, out var _).Sum(record => Convert.ToDouble(record[0], CultureInfo.CurrentCulture));
        }

        protected override object[] QueryValues(ILimitableQuery query)
        {
            // The read has no limit, so duplicates are removed before Take applies the query's
            // limit. For example, values A, A, B with limit 2 give A and B.
            var values = ReadQuery((IQuery)query, query.Fields, 0, out var _, out var _).Select(record => record[0]);
            if (!query.IncludeDuplicates)
            {
                values = values.Distinct();
            }

            return (query.Limit > 0 ? values.Take(query.Limit) : values).ToArray();
        }

        protected override object[] QueryRecords(ILimitableQuery query)
        {
            var records = ReadQuery((IQuery)query, query.Fields, 0, out var table, out var fields);
            // Keys are always made distinct, whatever IncludeDuplicates says, and the limit is
            // applied after that.
            var keys = records.Select(record => BuildRecordKey(table, fields, record).ToString()).Distinct();
            return (query.Limit > 0 ? keys.Take(query.Limit) : keys).ToArray<object>();
        }

        protected override object QueryValue(IIndexableQuery query)
        {
            // A positive RecordNumber reads only that many records. Zero or a negative number
            // reads all of them, and UpdateIndex maps the number to an index. A negative index
            // gives an empty string.
            var records = ReadQuery((IQuery)query, query.Fields, Math.Max(query.RecordNumber, 0), out var _, out var _);
            var index = ValueCollection.UpdateIndex(query.RecordNumber, records.Count);
            return index >= 0 ? records[index][0] : string.Empty;
        }

        protected override object QueryRecord(IIndexableQuery query)
        {
            var records = ReadQuery((IQuery)query, query.Fields, Math.Max(query.RecordNumber, 0), out var table, out var fields);
            var index = ValueCollection.UpdateIndex(query.RecordNumber, records.Count);
            return index >= 0 ? BuildRecordKey(table, fields, records[index]).ToString() : string.Empty;
        }

        protected override object QueryField(RecordKey key, string field, StringFilterCollection flowFilters)
        {
            // The key's field values become string filters, so the field query selects the keyed
            // record.
            return QueryValue(CreateFieldQuery(key.Table, field, key.Fields.ToStringFilters(), flowFilters));
        }

        protected override object[,] QueryLookup(ILimitableQuery query)
        {
            // Unlike QueryValues, the limit is applied during the read. Removing duplicates
            // afterwards can therefore return fewer rows than the limit.
            var records = ReadQuery((IQuery)query, query.Fields, query.Limit, out var _, out var fields);
            var rows = records.Select(record => record.ToArray()).ToList();
            if (!query.IncludeDuplicates)
            {
                rows = rows.GroupBy(row => string.Join("\u0001", row.Select(Convert.ToString))).Select(group => group.First()).ToList();
            }

            if (query.NotifyDelegate != null)
            {
                // The delegate is called only after every row has been read and deduplicated.
                NotifyRecordsFound(query.Fields, rows, query.NotifyDelegate, query.NotifyInterval, true);
            }

            return LookupToArray(rows, fields.Count);
        }

        protected override string QueryString(IQuery query)
        {
            return BuildNavRtcQueryString(query, WebServiceInfo.DrilldownType, WebServiceInfo.DrilldownServer, WebServiceInfo.RoleTailoredClientInstance,
                WebServiceInfo.RoleTailoredClientDrilldownPort, WebServiceInfo.WebClientDrilldownInstance, WebServiceInfo.WebClientDrilldownPort,
                WebServiceInfo.DrilldownUsesSsl, WebServiceInfo.WebClientDrilldownRegionFormat);
        }

        /// <summary>
        /// The records of the query's table that pass its filters (one read per combination of its
        /// array filters), each value parsed to its field type. limit 0 reads them all.
        /// </summary>
        private List<List<object>> ReadQuery(IQuery query, IEnumerable<string> fieldNames, int limit, out NavTableInfo table, out List<NavFieldInfo> fields)
        {
            table = (NavTableInfo)NavSchema.Tables[query.Table];
            var filterSet = CreateFilterSet(table, query);
            // The string filters are parsed in place before being sent, and the same collection is
            // reused for every array filter combination.
            ParseFilters(filterSet.StringFilters);
            fields = FindFields(table, fieldNames);
            var queryFields = fields;
            // The key chosen from the filter set is passed to ReadRecords, which puts its fields
            // into the query sent to the service.
            var key = GetFilterKey(filterSet, table);

            var records = new List<List<object>>();
            // Without array filters there is a single empty combination, so the loop runs once
            // with only the string filters.
            var filterCombinations = filterSet.ArrayFilters.Count > 0
                ? new NavWebServiceArrayFilterIterator(filterSet.ArrayFilters)
                : (IEnumerable<NavFilterInfo<string>[]>)new[] { new NavFilterInfo<string>[0] };
            foreach (var arrayFilters in filterCombinations)
            {
                var filters = filterSet.StringFilters.Concat(arrayFilters).ToList();
                // Each read asks only for what the limit still allows. For example, limit 10 with
                // 4 records already read asks for 6; limit 0 reads all.
                var values = ReadRecords(table, queryFields, filters, limit > 0 ? limit - records.Count : 0, filterSet.LinkFilters, key, query);
                // Value i is parsed with field i, so the service must return values in the order
                // of queryFields.
                records.AddRange(values.Select(record => record.Select((value, i) => ParseFieldValue(queryFields[i], value)).ToList()));
                if (limit > 0 && records.Count >= limit)
                {
                    break;
                }
            }

            return records;
        }

        #endregion

        #region Reading

        private List<string[]> ReadRecords(NavTableInfo table, IList<NavFieldInfo> fields, IEnumerable<NavFilterInfo<string>> filters, int limit = 0,
            IEnumerable<NavLinkFilter> linkFilters = null, NavKey key = null, IQuery query = null)
        {
            // Without a key, the query carries an empty key field list. Settings missing from a
            // null query default to no scan limit, flow fields calculated, joins pre-cached and
            // duplicates excluded.
            var webServiceQuery = new NavWebServiceQuery(table.Number, key?.Fields ?? (IEnumerable<NavFieldInfo>)new NavFieldInfo[0])
            {
                Limit = limit,
                ScanLimit = query?.ScanLimit ?? 0,
                CalculateFlowFields = query?.CalculateFlowFields ?? true,
                PreCacheJoins = query?.EnablePreCacheJoins ?? true,
                IncludeDuplicates = query?.IncludeDuplicates ?? false,
                PageSize = (int)WebServiceInfo.PageSizeV2.Value,
                MaxRequestDuration = WebServiceInfo.MaxRequestDuration.Value,
                QueryId = Guid.NewGuid()
            };
            foreach (var field in fields)
            {
                webServiceQuery.Fields.Add(field);
            }
            foreach (var filter in filters)
            {
                webServiceQuery.Filters.Add(filter);
            }
            if (linkFilters != null)
            {
                webServiceQuery.LinkFilters = new NavLinkFilterCollection(linkFilters);
            }

            // Pages are read until the service reports no next position or the limit is reached.
            var records = new List<string[]>();
            do
            {
                // Each page is a separate call for the current company with the query's XML. The
                // answer text is parsed, and records and values are taken from the NAV namespace.
                var page = XElement.Parse(Convert.ToString(WebService.QueryValue(CurrentCompany, WebServiceInfo.WebServiceCodeunit.Value, ReadFunction,
                    new ValueCollection(new object[] { webServiceQuery.ToString() }))));
                records.AddRange(page.Elements(XName.Get(XmlRecordElement, NavConstants.XmlNavNamespace))
                    .Select(record => record.Elements(XName.Get(XmlValueElement, NavConstants.XmlNavNamespace)).Select(value => value.Value).ToArray()));
                // The next position is stored in the query, so the following request starts where
                // this page ended.
                webServiceQuery.SkipToRecordKeyPosn = (string)page.Attribute(XmlNextPositionAttribute);
            }
            while (!string.IsNullOrEmpty(webServiceQuery.SkipToRecordKeyPosn) && (limit <= 0 || records.Count < limit));

            // Take trims what the last page returned beyond the limit.
            return limit > 0 ? records.Take(limit).ToList() : records;
        }

        private static NavTableInfo SystemTable(int number, string name)
        {
            // System tables are described with read permission Yes and the two flags given here,
            // without reading any schema from the service.
            return new NavTableInfo(number, name, name, null, new NavTablePermission(NavTableDataReadPermission.Yes), true, false);
        }

        private static NavFieldInfo SystemField(int number, string name, NavFieldType type = NavFieldType.Text)
        {
            return new NavFieldInfo(number, name, type);
        }

        private static List<NavFieldInfo> KeyFields(NavTableInfo table, string fieldNames)
        {
            // Names are split on commas and trimmed, and names unknown to the table are dropped. A
            // null list gives an empty result.
            return (fieldNames ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => table.NavFields.TryGetSchemaObject(name.Trim(), out NavFieldInfo field) ? field : null)
                .Where(field => field != null)
                .ToList();
        }

        private static T ParseEnum<T>(string value, T defaultValue) where T : struct
        {
            // Spaces are removed and case is ignored, so text with spaces between words can match
            // a member written without them. Null or unmatched text gives defaultValue.
            return Enum.TryParse(value?.Replace(" ", string.Empty), true, out T result) ? result : defaultValue;
        }

        private static bool ParseBooleanText(string value)
        {
            return value == "1" || string.Equals(value, "Yes", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
