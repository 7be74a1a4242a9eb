/*
 * Turns NAV-level sort fields, sum requests and record-set requests into ADO queries, then runs
 * them and post-processes the rows. Sort conversion adds primary-key joins to extension tables.
 * Sum and link-sum queries are redirected to "$VSIFT$" indexed views when a view holding every
 * needed column exists, and a lookup over a single link sum can become a plain Sum query.
 * GetRecordSet gets its query from GetRecordSetAdoQuery, which appends helper fields and records
 * them in addedFieldIndexes, a map that is first filled with -1 placeholders, then resolved to
 * column positions, and later shifted as computed values are inserted into each row. Rows then
 * pass through calc and flow-field filters, link-sum flow-field lookup chains and optional
 * in-memory sorting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;
using Telrirex.Data.Shared;
using Telrirex.Data.Ado;
using Index = Telrirex.Data.Ado.Index;

namespace Telrirex.Data.Nav
{
	partial class NavSqlDataSource : NavRtcDataSourceBase
	{
		/// <summary>
		/// Emits one ADO sort field for each NAV sort field, except CalcField and FlowFilter
		/// fields, which are dropped. Before that, a field from another app's extension gets a join
		/// from the main table to that extension's table. FlowFields are first expanded through
		/// ConvertToAdoFlowField, which may also add link filters and joins.
		/// </summary>
		void ConvertToAdoSortFields(NavTableInfo table, IEnumerable<NavSortInfo> navSortFields, IEnumerable<NavFilterInfo<string>> navFilters, IEnumerable<NavFilterInfo<string[]>> navArrayFilters,
            SortFieldCollection sortFields, LinkFilterCollection adoLinkFilters, TableJoinCollection tableJoins)
        {
            foreach (NavSortInfo navSortField in navSortFields)
            {
                AdoTableInfo mainTable;

                // Add join for extension fields
                if (navSortField.Field.IsExtensionField && (navSortField.Field.SourceAppId != table.SourceAppId))
                {
                    // The join is only built when both the main table and the extension table
                    // resolve. If either lookup fails, the sort field is still added, with no
                    // join.
                    if (TryGetAdoTable(table, out mainTable))
                    {
                        string adoTableName = ConvertName(mainTable.Name);
                        AdoTableInfo extTable;
                        // Passed by ref, so the lookup may change this local copy while the value
                        // on table stays untouched.
                        bool isAppDatabaseTable = table.IsAppDatabaseTable;
                        // The trailing argument is the field's own SourceAppId, so the lookup
                        // targets the table that app adds for the same NAV table.
                        if (TryGetAdoTable(table.Name, table.IsDataPerCompany, table.SourceAppId, ref isAppDatabaseTable, out extTable, false, navSortField.Field.SourceAppId))
                        {
                            string extensionTableName = ConvertName(extTable.Name);
                            // Several sort fields from the same extension share a single join
                            // instead of adding one each.
                            if (!tableJoins.Any(tj => tj.TableId == adoTableName && tj.ForeignTableId == extensionTableName))
                            {
                                var tableJoin = new TableJoin(adoTableName, extensionTableName);
                                // Each primary-key column is linked to the column of the same
                                // converted name, so the extension table must carry the main
                                // table's key columns.
                                foreach (string mainPK in mainTable.PrimaryKey)
                                {
                                    var cmprPK = ConvertName(mainPK);
                                    tableJoin.FieldLinks.Add(new FieldLink(cmprPK, cmprPK));
                                }
                                tableJoins.Add(tableJoin);
                            }
                        }
                    }
                }

                if (navSortField.Field.Class == NavFieldClass.FlowField)
                {
                    // A fresh collection is used so that fields[0] is the column produced for this
                    // flow field alone.
                    var fields = new FieldCollection();
                    ConvertToAdoFlowField(table, navSortField.Field, navFilters, navArrayFilters, fields, adoLinkFilters, tableJoins);
                    sortFields.Add(new SortField(fields[0], navSortField.Descending ? SortTypes.Descending : SortTypes.Ascending));

                }
                else
                {

                    // Calc fields and flow filters have no column the query can order by, so they
                    // get no ADO sort entry. UpdatedExtensionName supplies the name to sort on for
                    // everything else.
                    if (navSortField.Field.Class != NavFieldClass.CalcField && navSortField.Field.Class != NavFieldClass.FlowFilter)
                        sortFields.Add(new SortField(UpdatedExtensionName(table, navSortField.Field), navSortField.Descending ? SortTypes.Descending : SortTypes.Ascending));
                }
            }
        }

		/// <summary>
		/// Redirects a single-sum query with no link filters to the indexed view of the key chosen
		/// by TryGetSumKey. The view name is the ADO table name plus "$VSIFT$" plus the key's
		/// zero-based position in navTable.Keys, so key 2 of table T gives "T$VSIFT$2". The query
		/// is changed only if that view exists, has a "SUM$" column for the summed field, and has
		/// every column the string filters use. Otherwise it is left as it was.
		/// </summary>
		void UpdateSumIndexQuery(QueryInfo adoQuery, AdoTableInfo adoTable, NavTableInfo navTable, List<NavFilterInfo<string>> stringFilters, List<NavFieldInfo> navFields)
        {
            // If this is a query for a single sum, check for an available index view
            if (adoQuery.QueryType == QueryTypes.Sum &&
                adoQuery.LinkFilters.Count == 0 &&
                TryGetSumKey(navTable, navFields[0], stringFilters, null, out NavKey key, false))
            {
                int keyIndex = navTable.Keys.IndexOf(key);
                string viewName = adoTable.Name + "$VSIFT$" + keyIndex;
                string viewSumField = "SUM$" + adoQuery.Fields[0];
                // Schema lookups here run inside the impersonation scope, which is disposed on
                // exit.
                using (Impersonator.Impersonate())
                {
                    if (SqlDataSource.AdoSchema.Tables.TryGetSchemaObject(
                                viewName,
                                out TableInfo view) &&
                        view.Fields.Contains(viewSumField) &&
                        adoQuery.StringFilters.All<StringFilterPair>(f => view.Fields.Contains(f.Field)))
                    {
                        // For code fields, we need to set the isCodefield flag on the matching view fields
                        foreach (var stringFilter in stringFilters)
                        {
                            // Only Code-type filters whose matching view column has type value 23
                            // are flagged.
                            if (stringFilter.Field.Type == NavFieldType.Code &&
                                view.Fields.TryGetSchemaObject(
                                    ConvertName(stringFilter.Field.Name),
                                    out FieldInfo field) &&
                                field.Type == 23)
                            {
                                field.IsCodeField = true;
                            }
                        }
                        // Table, view flag and sum column are switched together. The string
                        // filters keep their field names because the view was just checked to
                        // contain them.
                        adoQuery.Table = viewName;
                        adoQuery.TableIsIndexedView = true;
                        adoQuery.Fields[0] = viewSumField;
                    }
                }
            }
        }

		/// <summary>
		/// Tries to swap the table of each link filter that sums exactly one LinkSum field, with no
		/// special filters and no nested links, for a "$VSIFT$" view of the link table. The view
		/// must contain the sum column plus every field used by the sum's filters, the links and
		/// the link's string filters. AdoIndexedViews.TryAdd gets a key built from the table name
		/// and this field set, together with a factory that searches the schema.
		/// </summary>
		void UpdateLinkFieldSumIndexQuery(QueryInfo adoQuery)
        {
            // If this is a query that uses a link, check for link sums and an appropriate indexed view
            foreach (var linkFilter in adoQuery.LinkFilters)
            {
                if (linkFilter.Fields.Count == 1 &&
                    linkFilter.Fields[0].Type == SpecialFieldType.LinkSum &&
                    linkFilter.SpecialFilters.Count == 0 &&
                    linkFilter.NestedLinks.Count == 0)
                {
                    var sumField = "SUM$" + linkFilter.Fields[0].Name;
                    // Union drops repeats, so a field used both as a link and as a filter is
                    // required only once.
                    var requiredViewFields = linkFilter.Fields[0].Filters
                        .Select<StringFilterPair, string>(f => f.Field)
                        .Union(linkFilter.Links.Select<StringFilterPair, string>(f => f.Field))
                        .Union(linkFilter.StringFilters.Select<StringFilterPair, string>(f => f.Field))
                        .Union(new[] { sumField });
                    var key = new IndexedViewKey(linkFilter.LinkTable, requiredViewFields);
                    TableInfo view = AdoIndexedViews.TryAdd(key,
                        () =>
                        {
                            using (Impersonator.Impersonate())
                            {
                                // Candidates are views whose name starts with the link table name
                                // plus "$VSIFT$" and that contain every required field.
                                var matchingViews = SqlDataSource.AdoSchema.Tables
                                    .Where(t => t.IsView &&
                                                t.Name.StartsWith(linkFilter.LinkTable + "$VSIFT$") &&
                                                requiredViewFields.All(f => t.Fields.Contains(f)))
                                    .Cast<AdoTableInfo>();
                                // The sum column is not a filter column, so it is left out of the
                                // index scoring.
                                return PickBestIndexedView(matchingViews, requiredViewFields.Except(new[] { sumField }));
                            }
                        });
                    // A null result (no matching view) leaves the link filter on its base table.
                    if (view != null)
                    {
                        linkFilter.LinkTable = view.Name;
                        linkFilter.TableIsIndexedView = true;
                        linkFilter.Fields[0].Name = sumField;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the candidate whose clustered index best covers the filter fields. Each clustered
        /// index of each candidate is scored. A strictly higher score wins, and on an equal score
        /// the view with fewer fields wins. Because maxScore starts at 0, only a positive score can
        /// be picked by the loop. If nothing scores above zero, the first candidate is returned, or
        /// null when there are none. Example: scores 2^48 for view A and 2^48+2^47 for view B, so B
        /// wins.
        /// </summary>
        AdoTableInfo PickBestIndexedView(IEnumerable<AdoTableInfo> candidates, IEnumerable<string> filterFields)
        {
            var maxScore = 0.0;
            var fieldCount = 0;
            AdoTableInfo bestCandidate = null;
            foreach (var candidate in candidates)
            {
                foreach (var index in candidate.Indexes.Where(i => i.IsClustered))
                {
                    var score = ScoreIndexCandidate(index, filterFields);
                    var fields = candidate.Fields.Count;
                    if (score > maxScore || (score == maxScore && fields < fieldCount))
                    {
                        bestCandidate = candidate;
                        maxScore = score;
                        fieldCount = fields;
                    }
                }
            }
            return bestCandidate ?? candidates.FirstOrDefault();
        }

        /// <summary>
        /// Adds 2^(48-col) for each filter field found among the index key columns, using the first
        /// position where it appears. Filter fields that are not key columns add nothing. Example:
        /// key columns [A, B, C] and filter fields {A, C} give 2^48 + 2^46. A match at position col
        /// outweighs all matches at later positions together, so leading key columns dominate the
        /// ranking.
        /// </summary>
        double ScoreIndexCandidate(Index index, IEnumerable<string> filterFields)
        {
            var score = 0.0;
            foreach (var filterField in filterFields)
            {
                for (int col = 0; col < index.KeyColumns.Length; col++)
                {
                    if (index.KeyColumns[col].Equals(filterField))
                    {
                        // This weighting prevents the intermediate calculations from exceeding the integer precision of a double,
                        // which leads to some indexed views being skipped
                        score += Math.Pow(2.0, 48 - col);
                        break;
                    }
                }
            }
            return score;
        }

		/// <summary>
		/// Rewrites a one-field Lookup whose value comes from a single valid link sum, and that has
		/// no array filters, into a Sum query on the link table. Outer string filters are
		/// translated through the links, and the link filter's own string filters and the sum
		/// field's filters are added. If any outer filter has no matching link, the built query is
		/// discarded and the original is returned.
		/// </summary>
		QueryInfo ConvertSingleLinkSumToSumQuery(QueryInfo adoQuery)
        {
            if (adoQuery.QueryType == QueryTypes.Lookup &&
                adoQuery.Fields.Count == 1 &&
                TryGetValidSumLinkFilter(adoQuery.Fields, adoQuery.LinkFilters, out LinkFilterInfo linkFilter) &&
                adoQuery.ArrayFilters.Count == 0)
            {
                // The TableIsIndexedView flag is copied, so a link table already swapped for an
                // indexed view is still treated as one.
                var sumQuery = new QueryInfo(QueryTypes.Sum, linkFilter.LinkTable, linkFilter.Fields[0].Name)
                    { TableIsIndexedView = linkFilter.TableIsIndexedView };
                sumQuery.JoinTables.AddRange(linkFilter.JoinTables);
                if (TryConvertSumQueryLinks(adoQuery.StringFilters, linkFilter.Links, sumQuery.StringFilters))
                {
                    linkFilter.StringFilters.ForEach<StringFilterPair>(f => sumQuery.StringFilters.Add(f));
                    linkFilter.Fields[0].Filters.ForEach<StringFilterPair>(f => sumQuery.StringFilters.Add(f));
                    return sumQuery;
                }
            }
            return adoQuery;
        }

        /// <summary>
        /// Accepts only exactly one link filter. Its single field must be a LinkSum with the same
        /// Id as the query's first field, must not have ReverseSign set, and there must be no
        /// nested links. linkFilter is set whenever exactly one exists, even if the result is
        /// false.
        /// </summary>
        bool TryGetValidSumLinkFilter(FieldCollection fields, LinkFilterCollection linkFilters, out LinkFilterInfo linkFilter)
        {
            linkFilter = null;
            if (linkFilters.Count == 1)
            {
                linkFilter = linkFilters[0];
                return linkFilter.Fields.Count == 1 && linkFilter.Fields[0].Id == fields[0] &&
                    linkFilter.Fields[0].Type == SpecialFieldType.LinkSum && !linkFilter.Fields[0].ReverseSign &&
                    linkFilter.NestedLinks.Count == 0;
            }
            return false;
        }

        /// <summary>
        /// Each link pairs a link-table field (Field) with an outer field (Value). Every outer
        /// filter must match some link's Value, and its value is then applied to that link's Field.
        /// Example: link {Field: X, Value: Y} and outer filter Y = "10" give the sum filter X =
        /// "10". No outer filters gives true with nothing added.
        /// </summary>
        bool TryConvertSumQueryLinks(IEnumerable<StringFilterPair> stringFilters, IEnumerable<StringFilterPair> links, StringFilterCollection sumFilters)
        {
            foreach (var filter in stringFilters)
            {
                // If several links share the same Value, the first one found is used.
                var sumField = links.FirstOrDefault(l => l.Value == filter.Field);
                if (sumField == null)
                {
                    return false;
                }
                sumFilters.Add(sumField.Field, filter.Value);
            }
            return true;
        }

		/// <summary>
		/// Builds and runs the record-set query against the app database or the main database, then
		/// processes rows in order. Each row is checked for cancellation and copied into a list.
		/// Rows failing calc filters or filtered flow-field filters are skipped. Link-sum flow
		/// fields and calc fields are filled in, and tryProcessRecord decides whether a record is
		/// kept. notifyDelegate receives the growing list with false after each addition and once
		/// with true at the end.
		/// </summary>
		IList<T> GetRecordSet<T>(QueryTypes queryType, NavTableInfo table, AdoTableInfo adoTable, List<NavFieldInfo> fields, NavDataSource.FilterSet filters,
            bool isAppDatabaseQuery, TryProcessRecordDelegate<T> tryProcessRecord, Action<IList<T>, bool> notifyDelegate = null, int limit = 0, bool includeDuplicates = false,
            bool requireBinary = false, bool? applyDefaultSort = null)
        {
            var resultSet = new List<T>();
            // SortedList.Add throws when two rows produce the same key, so GetSortKey must yield a
            // distinct key per record.
            var sortedResultSet = new SortedList<NavSortKey, T>();
            // A copy, because GetRecordSetAdoQuery may append helper fields to it while the
            // caller's list stays unchanged.
            var queryFields = new List<NavFieldInfo>(fields);

            bool containsCalcFields, manualSort, containsFilteredFlowFields;
            List<NavFilterInfo<string>> filteredFlowFieldFilters;
            Dictionary<NavFieldInfo, int> addedFieldIndexes;
            var adoQuery = GetRecordSetAdoQuery(queryType, table, adoTable, queryFields, filters, includeDuplicates, requireBinary, applyDefaultSort,
                out containsCalcFields, out manualSort, out containsFilteredFlowFields, out filteredFlowFieldFilters, out addedFieldIndexes);
            object[,] results = isAppDatabaseQuery ? (object[,])ExecuteAppAdoQuery(adoQuery, table.IsVirtual) : (object[,])ExecuteAdoQuery(adoQuery, table.IsVirtual);
            results = GetResultsWithDuplicateFields(results, queryFields);
            for (int i = 0; i < results.GetLength(0); i++)
            {
                // Checked once per row, so cancelling takes effect between rows.
                CheckCancel();

                var values = new List<object>();
                for (int j = 0; j < results.GetLength(1); j++)
                {
                    values.Add(results[i, j]);
                }

                // Filter out results that don't match calc filters
                if (filters.CalcFilters.Count == 0 || CalcFiltersMatch(table, filters.CalcFilters, addedFieldIndexes, ParseRecord(queryFields, values)))
                {
                    // Computes filtered flow-field values into the row before the flow-field
                    // filters below test them.
                    if (containsFilteredFlowFields)
                        ProcessFilteredFlowFields(table, queryFields, filters, addedFieldIndexes, values, adoQuery.JoinTables);

                    // Filter out results that don't match flow field filters
                    if (filteredFlowFieldFilters.Count == 0 ||
                        FilteredFlowFieldFiltersMatch(table, filters.LinkFilters, filteredFlowFieldFilters, addedFieldIndexes, values))
                    {
                        // Link-sum flow fields are computed per row only for NavigateKeyFieldsOnly
                        // queries. ProcessLinkSumFlowFields inserts their values into the row,
                        // which moves the later columns right.
                        if (queryType == QueryTypes.NavigateKeyFieldsOnly && filters.LinkFilters.Any(f => f.HasSumFields()))
                        {
                            ProcessLinkSumFlowFields(fields, filters.LinkFilters, addedFieldIndexes, values);
                        }

                        if (containsCalcFields)
                            ProcessCalcFieldRecord(table, fields, addedFieldIndexes, ParseRecord(queryFields, values), false);

                        // Add the record to the result set
                        T record;
                        if (manualSort)
                        {
                            // The existing sorted records are passed so tryProcessRecord can
                            // compare against them, for example when checking for duplicates.
                            if (tryProcessRecord(values, sortedResultSet.Values, true, out record))
                                sortedResultSet.Add(GetSortKey(filters.SortFields, values, addedFieldIndexes), record);
                        }
                        else
                        {
                            if (tryProcessRecord(values, resultSet, true, out record))
                            {
                                resultSet.Add(record);
                                if (notifyDelegate != null)
                                    notifyDelegate(resultSet, false);
                            }
                        }

                        // Check if we've reached the limit
                        if (limit > 0 && resultSet.Count == limit)
                            break;
                    }
                }
            }

            // In manual-sort mode resultSet stays empty during the loop, so the limit never stops
            // it. Every row is sorted first, and only the first limit records are taken here.
            if (manualSort)
            {
                // Example: limit 10 with 4 sorted records gives 4, and limit 0 means no cap.
                int count = limit > 0 ? Math.Min(limit, sortedResultSet.Count) : sortedResultSet.Count;
                if (notifyDelegate != null)
                {
                    // Records are added one at a time so the delegate sees each intermediate
                    // state, as on the unsorted path.
                    for (int i = 0; i < count; i++)
                    {
                        resultSet.Add(sortedResultSet.Values[i]);
                        notifyDelegate(resultSet, false);
                    }
                }
                else
                {
                    resultSet.AddRange(sortedResultSet.Values.Take(count));
                }
            }

            if (notifyDelegate != null)
            {
                // Sent even when no rows matched, so listeners always get a completion call.
                notifyDelegate(resultSet, true);
            }

            return resultSet;
        }

        /// <summary>
        /// Prepares the field list and filters, then builds the ADO query. Order matters. The field
        /// list is adjusted for the query type first (PrimaryKeyOnly replaces it, Sum appends the
        /// key, Count with no sort gets the key as sort), then sort, calc, flow-field and link
        /// fields are added. Only after that are placeholder indexes resolved to positions. The
        /// caller's fields list (except in PrimaryKeyOnly) and filters.SortFields can be changed in
        /// place.
        /// </summary>
        QueryInfo GetRecordSetAdoQuery(QueryTypes queryType, NavTableInfo navTable, AdoTableInfo adoTable, List<NavFieldInfo> fields, NavDataSource.FilterSet filters,
            bool includeDuplicates, bool requireBinary, bool? applyDefaultSort, out bool containsCalcFields, out bool manualSort,
            out bool containsFilteredFlowFields, out List<NavFilterInfo<string>> filteredFlowFieldFilters, out Dictionary<NavFieldInfo, int> addedFieldIndexes)
        {
            // Keeps the fields as the caller asked for them, before any helper fields are added,
            // for AppendFieldsToSort later.
            var displayFields = new List<NavFieldInfo>(fields);

            // If primary key only, replace the fields list with table primary keys
            if (queryType == QueryTypes.PrimaryKeyOnly)
                fields = new List<NavFieldInfo>(navTable.PrimaryKey.Fields);

            // If sum query add primary keys to the end of the field list
            if (queryType == QueryTypes.Sum)
                fields.AddRange(navTable.PrimaryKey.Fields);

            // If count query and there's no sort fields, use primary keys
            if (queryType == QueryTypes.Count && filters.SortFields.Count == 0)
                filters.SortFields.AddRange(navTable.PrimaryKey.Fields.Select(f => new NavSortInfo(f)));

            // Add the sort fields to the query
            addedFieldIndexes = new Dictionary<NavFieldInfo, int>();
            // Sort columns must be in the field list so their values come back and GetSortKey can
            // read them.
            AppendSortFieldsToQuery(filters.SortFields, fields);

            // Check if the field list contains any calc fields. These need to be handled specially
            containsCalcFields = TryGetCalcFields(navTable, fields, addedFieldIndexes);

            // Get a list of filters on filtered flow fields
            filteredFlowFieldFilters = GetFilteredFlowFieldFilters(fields, filters, addedFieldIndexes);

            // If any flow fields in the field list don't exist in the table (except those relating to flow field filters), insert sums manually etc.
            containsFilteredFlowFields = TryGetFilteredFlowFieldIndexes(navTable, fields, filters, addedFieldIndexes);

            // Can use sort in the query if there's non key sort fields (1-1), flow field sorts (need manual, except for sums), or calc field sorts (need to manual, except for sums)
            var requiresSorting = new Func<NavSortInfo, bool>(s => FieldIsFilteredFlowField(s.Field) || (s.Field.Class == NavFieldClass.CalcField));
            // Any sort on a filtered flow field or calc field forces in-memory sorting. Otherwise
            // it is used only when applyDefaultSort is true and such fields are present, and null
            // counts as false.
            if (filters.SortFields.Exists(new Predicate<NavSortInfo>(requiresSorting)))
                manualSort = true;
            else
                manualSort = applyDefaultSort != null && (bool)applyDefaultSort && (containsCalcFields || ContainsFilteredFlowFields(fields, filters));

            // Add the fields used by calc filters
            TryGetCalcFilterFields(navTable, filters.CalcFilters, fields, addedFieldIndexes);

            // Adds the link fields of link filters that sum flow fields, so
            // ProcessLinkSumFlowFields can read their values from each row.
            GetLinkSumFlowFieldIndexes(fields, filters, addedFieldIndexes);

            // Create the ADO query
            var adoQuery = CreateAdoQuery(QueryTypes.NavigateKeyFieldsOnly, navTable, adoTable, fields, filters, includeDuplicates, requireBinary);

            // Return an error if there's a binary field in the field list and a calc field filter
            if (adoQuery.RequireBinaryData && filters.CalcFilters.Count > 0)
                throw new BinaryFieldNotSupportedWithCalcFiltersException();

            // Append field list fields to the sort fields if required
            if (ShouldAppendFieldsToSort(queryType, applyDefaultSort, manualSort, containsCalcFields))
            {
                // Runs after CreateAdoQuery and changes filters.SortFields, which GetRecordSet
                // later reads through GetSortKey.
                AppendFieldsToSort(filters.SortFields, displayFields);
            }

            // Update the added field indexes
            UpdateAddedFieldIndexes(fields, addedFieldIndexes);

            // The query is always built as NavigateKeyFieldsOnly. queryType only shaped the field
            // list and sort fields above.
            return adoQuery;
        }

		/// <summary>
		/// Replaces each placeholder with the field's final position in the field list, or -1 if it
		/// is not present. The keys are copied first because assigning to a Dictionary while
		/// enumerating it throws.
		/// </summary>
		void UpdateAddedFieldIndexes(List<NavFieldInfo> fields, Dictionary<NavFieldInfo, int> addedFieldIndexes)
		{
			// Set the index of each added field in the field list
			foreach (NavFieldInfo field in new List<NavFieldInfo>(addedFieldIndexes.Keys))
			{
				addedFieldIndexes[field] = fields.IndexOf(field);
			}
		}

        /// <summary>
        /// The recursive check also looks at nested links, but fields are added only for top-level
        /// link filters that have flow-field sums.
        /// </summary>
        void GetLinkSumFlowFieldIndexes(List<NavFieldInfo> fields, NavDataSource.FilterSet filters, Dictionary<NavFieldInfo, int> addedFieldIndexes)
        {
            if (ContainsLinkSumFlowFields(filters.LinkFilters))
            {
                foreach (var field in filters.LinkFilters.Where(linkFilter => linkFilter.HasSumFields(NavFieldClass.FlowField)).SelectMany(linkFilter => linkFilter.Links))
                {
					AddField(fields, field.LinkField, addedFieldIndexes);
                }
            }
        }

		/// <summary>
		/// Adds the field once to the list and registers it with a -1 placeholder, which
		/// UpdateAddedFieldIndexes later sets to a real position.
		/// </summary>
		void AddField(List<NavFieldInfo> fields, NavFieldInfo field, Dictionary<NavFieldInfo, int> addedFieldIndexes)
		{
			if (!fields.Contains(field))
				fields.Add(field);

			if (!addedFieldIndexes.ContainsKey(field))
				addedFieldIndexes.Add(field, -1);
		}

        /// <summary>
        /// Searches depth first through each filter and its nested links, and stops at the first
        /// flow-field LinkSum it finds.
        /// </summary>
        bool ContainsLinkSumFlowFields(IEnumerable<NavLinkFilter> linkFilters)
        {
            foreach (var linkFilter in linkFilters)
            {
                foreach (var field in linkFilter.Fields)
                {
                    var linkSumField = field as NavLinkSumField;
                    if (linkSumField != null && linkSumField.Field.Class == NavFieldClass.FlowField)
                    {
                        return true;
                    }
                }
                if (ContainsLinkSumFlowFields(linkFilter.NestedLinks))
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Walks the field list while column tracks the field's position in the row. FlowFilter,
		/// FormulaField and CalcField entries take no column. For each flow-field link sum, it
		/// reads the first link level's values from the row, runs the lookup chain, and inserts the
		/// decimal result at column. A private copy of the index map is shifted after each
		/// insertion, leaving the caller's map unchanged.
		/// </summary>
		void ProcessLinkSumFlowFields(List<NavFieldInfo> fields, List<NavLinkFilter> linkFilters, Dictionary<NavFieldInfo, int> addedFieldIndexes, List<object> record)
		{
			var _addedFieldIndexes = new Dictionary<NavFieldInfo, int>(addedFieldIndexes);
			int column = 0;
			for (int i = 0; i < fields.Count; i++)
			{
				NavFieldInfo field = fields[i];
				NavLinkSumField linkSumField;
				if (TryGetLinkSumField(field, linkFilters, out linkSumField))
				{
					if (linkSumField.Field.Class == NavFieldClass.FlowField)
					{
						var linkFields = new List<NavFieldInfo>();
						var linkChain = new List<NavLinkFilter>();
						BuildLinkChain(linkSumField, linkFilters, linkChain);
						// first let's convert link values to a [1, x] array as these will be used as the filter values for a lookup query

						string[,] linkFilterValues = new string[1, linkChain[0].Links.Count];
						for (int linkIndex = 0; linkIndex < linkChain[0].Links.Count; linkIndex++)
						{
							NavLink link = linkChain[0].Links[linkIndex];
							linkFields.Add(link.LinkField);
							// Relies on the link field having been registered by
							// GetLinkSumFlowFieldIndexes. A missing key throws
							// KeyNotFoundException.
							string value = FieldValueToString(record[_addedFieldIndexes[link.LinkField]], link.LinkField.Type, null);
							linkFilterValues[0, linkIndex] = value;
						}

						// now we've got the link chain and the filters for the first lookup, let's create a function that converts the filter values into the links for the next lookup
						record.Insert(column, ExecuteLinkSumFlowField(linkSumField, linkChain, linkFields, linkFilterValues));
						// Without this shift, later fields in the loop would read values one
						// column too early.
						UpdateAddedFieldIndexes(_addedFieldIndexes, column);
					}
				}
				if (field.Class != NavFieldClass.FlowFilter && field.Class != NavFieldClass.FormulaField && field.Class != NavFieldClass.CalcField)
				{
					column++;
				}
			}
		}

		/// <summary>
		/// Moves every index at or after the insertion point up by one. Example: inserting at 2
		/// turns {X:1, Y:2, Z:5} into {X:1, Y:3, Z:6}.
		/// </summary>
		void UpdateAddedFieldIndexes(Dictionary<NavFieldInfo, int> addedFieldIndexes, int insertionIndex)
		{
			foreach (var kvp in new List<KeyValuePair<NavFieldInfo, int>>(addedFieldIndexes))
			{
				if (kvp.Value >= insertionIndex)
					addedFieldIndexes[kvp.Key] = kvp.Value + 1;
			}
		}

		/// <summary>
		/// For a chain of n link filters, n-1 lookups each turn the current rows of filter values
		/// into rows of link values for the next level. The last filter is then summed by
		/// ExecuteLinkSumFlowFieldQueries. A one-filter chain skips the loop. The caller's
		/// linkFields list is overwritten level by level.
		/// </summary>
		decimal ExecuteLinkSumFlowField(NavLinkSumField field, List<NavLinkFilter> linkChain, List<NavFieldInfo> linkFields, string[,] filterValues)
		{
            // Execute a lookup n-1 times, using the m columns of results to build the links for the next query
            for (int i = 0; i < linkChain.Count - 1; i++)
            {
                var currentFilter = linkChain[i];
                var nextFilter = linkChain[i + 1];
                filterValues = GetLinkSumFlowFieldFilterValues(currentFilter, nextFilter, linkFields, filterValues);
                linkFields.Clear();
                // Resets linkFields to the next filter's link fields, so its columns line up with
                // the values just produced.
                linkFields.AddRange(nextFilter.Links.Select(l => l.LinkField));
            }

            var linkFilter = linkChain[linkChain.Count - 1];
            return ExecuteLinkSumFlowFieldQueries(linkFilter, field, linkFields, filterValues);
        }

        /// <summary>
        /// Runs one lookup per row of filterValues. Each column is mapped through its link field to
        /// a filter on the current level's field. Every result row is gathered as link values for
        /// the next level, so one input row may yield several output rows, or none.
        /// </summary>
        string[,] GetLinkSumFlowFieldFilterValues(NavLinkFilter linkFilter, NavLinkFilter nextLinkFilter, List<NavFieldInfo> linkFields, string[,] filterValues)
        {
            var values = new List<string[]>();
            for (int row = 0; row < filterValues.GetLength(0); row++)
            {
                // Add the filters for the records at this level
                var query = GetLinkQuery(linkFilter, nextLinkFilter);
                for (int linkFilterIndex = 0; linkFilterIndex < filterValues.GetLength(1); linkFilterIndex++)
                {
                    // Columns of filterValues line up by index with linkFields. First throws if a
                    // link field has no matching link.
                    NavFieldInfo field = linkFilter.Links.First(l => l.LinkField == linkFields[linkFilterIndex]).Field;
                    query.StringFilters.Add(field.Name, filterValues[row, linkFilterIndex]);
                }

                // Execute the query
                var result = QueryLookup(query);

                // Add the links for these records
                for (int r = 0; r < result.GetLength(0); r++)
                {
                    // One string per result column; the columns follow the order of the next
                    // filter's links.
                    var links = new string[result.GetLength(1)];
                    for (int c = 0; c < result.GetLength(1); c++)
                    {
                        // Result columns follow the order of the next filter's link list, and
                        // each value is converted using that link field's type.
                        links[c] = FieldValueToString(result[r, c], nextLinkFilter.Links[c].LinkField.Type, null);
                    }
                    values.Add(links);
                }
            }
            // The column count comes from the next filter's link list, matching what the following
            // level expects.
            return LookupToArray(values, nextLinkFilter.Links.Count);

        }
    }
}
