using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Telrirex.Data.Nav
{
    /// <summary>Provides access to data through RTC using data stored in SqlServer</summary>
    internal partial class NavSqlDataSource : NavRtcDataSourceBase
    {
        #region Private Methods

        #region FlowField Methods

        #region LinkSum FlowField Methods

        /// <summary>Executes the individual queries to determine the total LinkSum value</summary>
        /// <param name="sumLinkFilter">The <see cref="NavLinkFilter"/> used to browse the tables and obtain the sum</param>
        /// <param name="field">The <see cref="NavLinkSumField"/> FlowField being evaluated</param>
        /// <param name="linkFields">List of <see cref="NavFieldInfo"/> used in the link chain to locate link values</param>
        /// <param name="filterValues">The values corresponding to each link field</param>
        /// <returns>The evaluated sum</returns>
        private decimal ExecuteLinkSumFlowFieldQueries(NavLinkFilter sumLinkFilter, NavLinkSumField field,
            List<NavFieldInfo> linkFields, string[,] filterValues)
        {
            decimal sum = 0;

            // Each row of filterValues is one combination of link values and gets its own sum
            // query, and the results are added together. With zero rows the sum stays 0. For
            // example, rows ("A","1") and ("B","2") run two queries and return their combined
            // total.
            for (int row = 0; row < filterValues.GetLength(0); row++)
            {
                // A new query is built for every row. The loop below adds this row's link filters
                // to it, so reusing one query would stack filters from earlier rows.
                QueryInfo query = GetLinkSumQuery(field, sumLinkFilter);

                for (int col = 0; col < filterValues.GetLength(1); col++)
                {
                    // Column col of filterValues lines up with linkFields[col]. The value is
                    // filtered on the field in this table that that link field maps to. First
                    // throws if no link in sumLinkFilter refers to the link field.
                    NavFieldInfo linkField = sumLinkFilter.Links.First(l => l.LinkField == linkFields[col]).Field;
                    query.StringFilters.Add(linkField.Name, filterValues[row, col]);
                }

                sum += ExecuteLinkSumFlowFieldQuery(query);
            }

            return sum;
        }

        /// <summary>Executes a single LinkSum FlowField query</summary>
        /// <param name="query">The <see cref="QueryInfo"/> representing the query to execute</param>
        /// <returns>The evaluated sum</returns>
        private decimal ExecuteLinkSumFlowFieldQuery(QueryInfo query)
        {
            AdoTableInfo adoTable;
            NavTableInfo table;
            FilterSet filterSet;
            List<NavFieldInfo> fields;
            int recordNumber;
            QueryInfo adoQuery;
            TryGetAdoQuery(query, true, out adoTable, out table, out filterSet, out fields, out recordNumber, out adoQuery);
            return QuerySum(adoTable, table, fields, filterSet, table.IsAppDatabaseTable);
        }

        /// <summary>Gets the NAV query to retrieve values to sum</summary>
        /// <param name="linkFilter">The <see cref="NavLinkFilter"/> used to browse the tables and obtain the sum</param>
        /// <param name="nextLinkFilter">The next <see cref="NavLinkFilter"/> containing link fields to include in the result set</param>
        /// <returns>The generated query</returns>
        private QueryInfo GetLinkQuery(NavLinkFilter linkFilter, NavLinkFilter nextLinkFilter)
        {
            // The lookup returns the link fields of the next level in the chain, so their values
            // can be used as filters on that level.
            QueryInfo query = new QueryInfo(QueryTypes.Lookup, linkFilter.TableId.ToString(),
                nextLinkFilter.Links.Select(l => l.LinkField.Name))
            {
                IncludeDuplicates = true
            };

            foreach (NavFilterInfo<string> filter in linkFilter.Filters)
            {
                query.StringFilters.Add(filter.Field.Name, filter.Value);
            }

            return query;
        }

        /// <summary>Gets the NAV query to retrieve values to sum</summary>
        /// <param name="field">The <see cref="NavLinkSumField"/> to retrieve</param>
        /// <param name="linkFilter">The value to indicate to sum</param>
        /// <returns>The generated query</returns>
        private QueryInfo GetLinkSumQuery(NavLinkSumField field, NavLinkFilter linkFilter)
        {
            QueryInfo query = new QueryInfo(QueryTypes.Sum, linkFilter.TableId.ToString(), field.Field.Name);

            foreach (NavFilterInfo<string> filter in linkFilter.Filters)
            {
                query.StringFilters.Add(filter.Field.Name, filter.Value);
            }

            // A filter in the field's own definition replaces a link filter on the same field name
            // instead of being added beside it. A second filter on the same field would conflict,
            // so the field's definition takes precedence.
            foreach (NavFilterInfo<string> filter in field.Filters)
            {
                StringFilterPair queryFilter = query.StringFilters.FirstOrDefault<StringFilterPair>(f => f.Field == filter.Field.Name);

                if (queryFilter != null)
                {
                    queryFilter.Value = filter.Value;
                }
                else
                {
                    query.StringFilters.Add(filter.Field.Name, filter.Value);
                }
            }

            return query;
        }

        /// <summary>Builds the link chain containing the specified link sum field</summary>
        /// <param name="field">The field to be reached</param>
        /// <param name="linkFilters">The collection of link filters to search in the current level</param>
        /// <param name="linkChain">The link chain being built</param>
        /// <returns>True if a link chain was successfully built, false otherwise</returns>
        private bool BuildLinkChain(NavLinkSumField field, IEnumerable<NavLinkFilter> linkFilters,
            List<NavLinkFilter> linkChain)
        {
            // The search is depth first and the first match wins. A level is inserted at index 0
            // only after its nested levels matched, so the finished chain runs from the outermost
            // link filter to the one that holds the field. If no match is found, linkChain is left
            // unchanged.
            foreach (NavLinkFilter linkFilter in linkFilters)
            {
                if (linkFilter.Fields.Contains(field))
                {
                    linkChain.Add(linkFilter);
                    return true;
                }

                if (BuildLinkChain(field, linkFilter.NestedLinks, linkChain))
                {
                    linkChain.Insert(0, linkFilter);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Filtered FlowField Methods

        /// <summary>Determines whether the current query contains any filtered FlowFields</summary>
        /// <param name="fields">The collection of fields to evaluate</param>
        /// <param name="filters">The collection of filters</param>
        /// <returns>True if any filtered FlowFields were found, false otherwise</returns>
        private bool ContainsFilteredFlowFields(List<NavFieldInfo> fields, FilterSet filters)
        {
            // Fields can be reached through the selected fields, the filters, the sort order, the
            // FlowFields and any link filter's fields or filters. A filtered FlowField in any of
            // these makes this true.
            return fields.Exists(FieldIsFilteredFlowField) ||
                filters.FilterFields.Exists(FieldIsFilteredFlowField) ||
                filters.SortFields.Exists(s => FieldIsFilteredFlowField(s.Field)) ||
                filters.FlowFields.Exists(FieldIsFilteredFlowField) ||
                filters.LinkFilters.Exists(l =>
                    l.Fields.Any(f => FieldIsFilteredFlowField(f.Field)) || l.Filters.Any(f => FieldIsFilteredFlowField(f.Field)));
        }

        /// <summary>Retrieves the filtered FlowField filters</summary>
        /// <param name="fields">The collection of fields</param>
        /// <param name="filters">The collection of filters to evaluate</param>
        /// <param name="addedFieldIndexes">The record indexes of the added fields</param>
        /// <returns>The collection of filtered FlowField filters</returns>
        private List<NavFilterInfo<string>> GetFilteredFlowFieldFilters(List<NavFieldInfo> fields, FilterSet filters,
            Dictionary<NavFieldInfo, int> addedFieldIndexes)
        {
            // Filters on filtered FlowFields are taken out of the filter set so they are not sent
            // to the database. The field is added to the query so its value comes back with each
            // record, and the filter is applied in memory afterwards.
            List<NavFilterInfo<string>> filteredFlowFieldFilters = new List<NavFilterInfo<string>>();

            for (int i = 0; i < filters.StringFilters.Count; i++)
            {
                NavFilterInfo<string> filter = filters.StringFilters[i];

                if (FieldIsFilteredFlowField(filter.Field))
                {
                    AddField(fields, filter.Field, addedFieldIndexes);
                    filteredFlowFieldFilters.Add(filters.StringFilters[i]);
                    filters.StringFilters.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the loop on the element that moved into
                    // slot i.
                    i--;
                }
            }

            for (int i = 0; i < filters.ArrayFilters.Count; i++)
            {
                NavFilterInfo<string[]> filter = filters.ArrayFilters[i];

                if (FieldIsFilteredFlowField(filter.Field))
                {
                    AddField(fields, filter.Field, addedFieldIndexes);
                    // If the array filter cannot be turned into a string filter, it is still
                    // removed, so no in-memory filter is added for it.
                    NavFilterInfo<string> stringFilter = ConvertArrayFilterToStringFilter(filters.ArrayFilters[i]);

                    if (stringFilter != null)
                    {
                        filteredFlowFieldFilters.Add(stringFilter);
                    }

                    filters.ArrayFilters.RemoveAt(i);
                    i--;
                }
            }

            foreach (NavLinkFilter linkFilter in filters.LinkFilters)
            {
                GetFilteredFlowFieldLinkFilters(fields, linkFilter, filteredFlowFieldFilters, addedFieldIndexes);
            }

            return filteredFlowFieldFilters;
        }

        /// <summary>Retrieves the linked filtered FlowField filters</summary>
        /// <param name="fields">The collection of fields</param>
        /// <param name="linkFilter">The link filter to modify</param>
        /// <param name="filteredFlowFieldFilters">The collection of filtered FlowField filters</param>
        /// <param name="addedFieldIndexes">The record indexes of the added fields</param>
        private void GetFilteredFlowFieldLinkFilters(List<NavFieldInfo> fields, NavLinkFilter linkFilter,
            List<NavFilterInfo<string>> filteredFlowFieldFilters, Dictionary<NavFieldInfo, int> addedFieldIndexes)
        {
            NavTableInfo table = NavSchema.Tables[linkFilter.TableId];

            for (int i = 0; i < linkFilter.Filters.Count; i++)
            {
                NavFilterInfo<string> filter = linkFilter.Filters[i];

                if (FieldIsFilteredFlowField(filter.Field))
                {
                    // A filter on a linked table's filtered FlowField is rewritten against a link
                    // field. This makes the value come back in the main record, where it can be
                    // matched in memory.
                    NavFieldInfo linkField = CreateLinkField(table, filter.Field);
                    NavLinkField linkLinkField = new NavLinkField(linkField.Name, filter.Field);
                    
                    // The same link field can be needed by several filters, so it is added to the
                    // link filter only once.
                    if (!linkFilter.Fields.Contains(linkLinkField))
                    {
                        linkFilter.Fields.Add(linkLinkField);
                    }

                    AddField(fields, linkField, addedFieldIndexes);
                    filter = new NavFilterInfo<string>(linkField, filter.Value, filter.UpperLimitRequired);
                    filteredFlowFieldFilters.Add(filter);
                    linkFilter.Filters.RemoveAt(i);
                    i--;
                }
            }

            // Nested link filters are processed the same way, so filters at any depth are moved
            // out.
            foreach (NavLinkFilter nestedLink in linkFilter.NestedLinks)
            {
                GetFilteredFlowFieldLinkFilters(fields, nestedLink, filteredFlowFieldFilters, addedFieldIndexes);
            }
        }

        /// <summary>Retrieves the indexes of the filtered FlowFields</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="fields">The collection of fields in the query</param>
        /// <param name="filters">The collection of filters in the query</param>
        /// <param name="addedFieldIndexes">The record indexes of the added fields</param>
        /// <returns>True if any indexes were successfully found/returned, false otherwise</returns>
        private bool TryGetFilteredFlowFieldIndexes(NavTableInfo table, List<NavFieldInfo> fields, FilterSet filters,
            Dictionary<NavFieldInfo, int> addedFieldIndexes)
        {
            // AddField can append to fields while this loop runs. Count is read again on every
            // pass, so appended fields are checked too.
            for (int i = 0; i < fields.Count; i++)
            {
                NavFieldInfo field = fields[i];
                GetFilteredFlowFieldIndex(table, field, fields, filters, addedFieldIndexes);
            }

            // Returns true only if at least one field was added to the query, either by this pass
            // or before it.
            return addedFieldIndexes.Count > 0;
        }

        /// <summary>Retrieves the index of a filtered FlowField</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="field">The field to obtain the index for</param>
        /// <param name="fields">The collection of fields in the query</param>
        /// <param name="filters">The collection of filters in the query</param>
        /// <param name="addedFieldIndexes">The record indexes of the added fields</param>
        private void GetFilteredFlowFieldIndex(NavTableInfo table, NavFieldInfo field, List<NavFieldInfo> fields,
            FilterSet filters, Dictionary<NavFieldInfo, int> addedFieldIndexes)
        {
            // For a link field, field is replaced by the field it stands for, and linkFilter gives
            // that field's table.
            if (FieldIsFilteredFlowField(ref field, filters.LinkFilters, out NavLinkFilter linkFilter))
            {
                if (linkFilter != null)
                {
                    table = NavSchema.Tables[linkFilter.TableId];
                }

                List<NavFieldInfo> filterFields = new List<NavFieldInfo>();
                List<NavFieldInfo> filteredFields = new List<NavFieldInfo>();
                IEnumerable<NavCalcFormulaTableFilter> tableFilters =
                    field.CalcFormula.CalcFormula.TableFilters.Where(f => f.Type == NavCalcFormulaTableFilterType.FILTER);

                // Filters whose value is a filter name the fields whose values drive the
                // FlowField. Other filters name fields whose record values must be returned with
                // the query. FlowFilter fields are skipped in both cases.
                foreach (NavCalcFormulaTableFilter tableFilter in tableFilters)
                {
                    NavFieldInfo filterField = table.NavFields[tableFilter.Value];

                    if (tableFilter.ValueIsFilter && filterField.Class != NavFieldClass.FlowFilter)
                    {
                        filteredFields.Add(filterField);
                    }
                    else if (filterField.Class != NavFieldClass.FlowFilter)
                    {
                        AddFilteredFlowFieldIndex(table, filterField, fields, linkFilter, filterFields, addedFieldIndexes);
                    }
                }

                // Primary key fields are always added, so each record can be identified when its
                // FlowField value is computed. The Contains check stops a key field that was
                // already added as a filter field from being added twice.
                foreach (NavFieldInfo primaryKeyField in table.PrimaryKey.Fields)
                {
                    if (!filterFields.Contains(primaryKeyField))
                    {
                        AddFilteredFlowFieldIndex(table, primaryKeyField, fields, linkFilter, filterFields, addedFieldIndexes);
                    }
                }

                foreach (NavFieldInfo filteredField in filteredFields)
                {
                    // Cached by company, table, filtered field and filter fields. The data is
                    // passed as a delegate, so the cache decides when the lookup runs.
                    FilteredFlowFieldValues.TryAdd(CurrentCompany, table, filteredField, filterFields,
                        () => RetrieveFilteredFlowFieldData(table, filteredField, filterFields));
                }
            }
        }

        /// <summary>Adds a filtered FlowField to the list of known queried fields and stores its index</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="field">The field to add</param>
        /// <param name="fields">The collection of fields in the query</param>
        /// <param name="linkFilter">The link area in which the field is used</param>
        /// <param name="filterFields">The list of filtered FlowField filter fields</param>
        /// <param name="addedFieldIndexes">The record indexes of the added fields</param>
        private void AddFilteredFlowFieldIndex(NavTableInfo table, NavFieldInfo field, List<NavFieldInfo> fields,
            NavLinkFilter linkFilter, List<NavFieldInfo> filterFields, Dictionary<NavFieldInfo, int> addedFieldIndexes)
        {
            // The field is recorded in its own table's terms even when the query uses a link field
            // for it.
            filterFields.Add(field);

            // Link fields mimic the same fields in another table, but with a unique name and a modified ID
            if (linkFilter == null)
            {
                // A field in the queried table itself is added as it is. A field in a linked table
                // goes through a link field registered on that link filter.
                AddField(fields, field, addedFieldIndexes);
            }
            else
            {
                NavFieldInfo linkField = CreateLinkField(table, field);
                linkFilter.Fields.Add(new NavLinkField(linkField.Name, field));
                AddField(fields, linkField, addedFieldIndexes);
            }
        }

        /// <summary>Creates a link field for the specified field name</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="field">The <see cref="NavFieldInfo"/> to create a link field for</param>
        /// <returns>The <see cref="NavFieldInfo"/> for the link</returns>
        private NavFieldInfo CreateLinkField(NavTableInfo table, NavFieldInfo field)
        {
            // For example, table "Item" and field "No." give "LINKFIELD([Item],[No.])". The same
            // inputs always produce the same name, and the per-record code relies on that to find
            // the field's index again.
            string id = $"LINKFIELD([{table.Name}],[{field.Name}])";
            return new NavFieldInfo(0, id, field.Type, NavFieldClass.LinkField);
        }

        /// <summary>Determines if the supplied field is a filtered FlowField, adjusting the field as necessary (used of locating link fields)</summary>
        /// <param name="field">The <see cref="NavFieldInfo"/> to query and amend</param>
        /// <param name="linkFilters">The collection of <see cref="NavLinkFilter"/> to find link fields</param>
        /// <param name="linkFilter">The <see cref="NavLinkFilter"/> associated with the field</param>
        /// <returns>True if the field is determined to be a filtered FlowField</returns>
        private bool FieldIsFilteredFlowField(ref NavFieldInfo field, List<NavLinkFilter> linkFilters,
            out NavLinkFilter linkFilter)
        {
            linkFilter = null;

            // A field that is itself a filtered FlowField is returned unchanged, and linkFilter
            // stays null.
            if (FieldIsFilteredFlowField(field))
            {
                return true;
            }

            if (field.Class == NavFieldClass.LinkField)
            {
                // A link field is traced back to the field it mirrors. The result counts only if
                // that field is a filtered FlowField.
                NavFieldInfo linkedField = FindLinkField(field.Name, linkFilters, out linkFilter);

                if (linkedField != null && FieldIsFilteredFlowField(linkedField))
                {
                    field = linkedField;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Locates the field to which the specified link field relates</summary>
        /// <param name="id">The link field ID</param>
        /// <param name="linkFilters">The collection of link filters to check</param>
        /// <param name="linkFilter">The <see cref="NavLinkFilter"/> associated with the field</param>
        /// <returns>The field associated with the link field, or null if the field could not be associated</returns>
        private NavFieldInfo FindLinkField(string id, IEnumerable<NavLinkFilter> linkFilters, out NavLinkFilter linkFilter)
        {
            linkFilter = null;

            foreach (NavLinkFilter filter in linkFilters)
            {
                // Link field IDs are compared with IsEquivalentTo, not plain equality.
                NavLinkField linkField = filter.Fields.FirstOrDefault(f => f.Id.IsEquivalentTo(id));

                if (linkField != null)
                {
                    linkFilter = filter;
                    return linkField.Field;
                }

                // Nested link filters are searched depth first. The out parameter is set by
                // whichever level holds the match.
                NavFieldInfo foundField = FindLinkField(id, filter.NestedLinks, out linkFilter);

                if (foundField != null)
                {
                    return foundField;
                }
            }

            return null;
        }

        /// <summary>Determines whether the field is a filtered FlowField</summary>
        /// <param name="field">The field to check</param>
        /// <returns>True if the field is a filtered FlowField, false otherwise</returns>
        private bool FieldIsFilteredFlowField(NavFieldInfo field)
        {
            // A FlowField counts as filtered when at least one of its formula's table filters
            // takes its value from a filter rather than a constant.
            return (field.Class == NavFieldClass.FlowField &&
                field.CalcFormula.CalcFormula.TableFilters.Any(filter => filter.ValueIsFilter));
        }

        /// <summary>Retrieve all data for the filtered FlowField</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="field">The <see cref="NavFieldInfo"/> to retrieve data for (including any supplemental fields)</param>
        /// <param name="filterFields">The collection of filter fields that will be returned</param>
        /// <returns>The result set selecting the required fields</returns>
        private object[,] RetrieveFilteredFlowFieldData(NavTableInfo table, NavFieldInfo field, List<NavFieldInfo> filterFields)
        {
            QueryInfo query = new QueryInfo(QueryTypes.Lookup, table.Name, field.Name);
            query.Fields.AddRange(filterFields.Select(f => f.Name));
            // Only records where the filtered field is not empty are returned.
            query.StringFilters.Add(field.Name, "<>''");
            return QueryLookup(query);
        }

        /// <summary>Determines whether all filtered FlowField filters are a match</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> the record is to be validated against</param>
        /// <param name="linkFilters">The collection of link filters used to locate link fields</param>
        /// <param name="filteredFlowFieldFilters">The collection of filtered FlowField filters</param>
        /// <param name="addedFieldIndexes">The record indexes of the added fields</param>
        /// <param name="record">The record values to be matched</param>
        /// <returns>True if all filters were a match, false otherwise</returns>
        private bool FilteredFlowFieldFiltersMatch(NavTableInfo table,
            IEnumerable<NavLinkFilter> linkFilters, List<NavFilterInfo<string>> filteredFlowFieldFilters,
            Dictionary<NavFieldInfo, int> addedFieldIndexes, List<object> record)
        {
            foreach (NavFilterInfo<string> filter in filteredFlowFieldFilters)
            {
                NavFieldInfo field = filter.Field;

                // A link field's filter is matched against the field it stands for, using that
                // field's table.
                if (field.Class == NavFieldClass.LinkField)
                {
                    field = FindLinkField(field.Name, linkFilters, out NavLinkFilter nextLink);
                    table = NavSchema.Tables[nextLink.TableId];
                }

                // The record index is looked up by the filter's own field, which may be the link
                // field, not by the resolved field.
                object recordValue = record[addedFieldIndexes[filter.Field]];
                object specifiedValue = filter.Value;

                // If the literal check reaches a decision, it settles this filter. Otherwise the
                // general calc filter comparison is used.
                if (TryMatchLiteralCalcFilter(field, recordValue, specifiedValue, out bool match))
                {
                    if (match) continue;
                    else return false;
                }

                if (!CalcFilterMatches(table, field, recordValue, specifiedValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Processes the filtered FlowField FlowFilter field to create the filter expression</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="fields">The collection of fields in the query</param>
        /// <param name="filters">The collection of filters in the query</param>
        /// <param name="filteredFlowFieldIndexes">The indexes of any required filtered FlowFields</param>
        /// <param name="record">The record for which to obtain the filtered FlowField value</param>
        /// <param name="tableJoins">The collection of <see cref="TableJoinInfo"/> to be used to build </param>
        private void ProcessFilteredFlowFields(NavTableInfo table, List<NavFieldInfo> fields, FilterSet filters,
            Dictionary<NavFieldInfo, int> filteredFlowFieldIndexes, List<object> record, TableJoinCollection tableJoins)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                NavFieldInfo field = fields[i];

                if (!FieldIsFilteredFlowField(ref field, filters.LinkFilters, out NavLinkFilter linkFilter)) continue;

                if (TryProcessFilteredFlowField(table, field, filters, linkFilter,
                    filteredFlowFieldIndexes, record, tableJoins, out object result))
                {
                    // The computed value overwrites the field's slot in the record, so record
                    // positions still match fields. If processing fails, the value read from the
                    // database stays in place.
                    record[i] = result;
                }
            }
        }

        /// <summary>Attempts to process the filtered FlowField</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="field">The field associated with the filtered FlowField being processed</param>
        /// <param name="filters">The <see cref="FilterSet"/> containing additional query information</param>
        /// <param name="linkFilter">The optional link filter info in which the field is used</param>
        /// <param name="filteredFlowFieldIndexes">The collection of indexes of the filtered FlowField fields</param>
        /// <param name="record">The record containing the filtered FlowField field values</param>
        /// <param name="result">Returns the value that will be placed into the result set</param>
        /// <returns>True if the field was successfully processed, false otherwise</returns>
        private bool TryProcessFilteredFlowField(NavTableInfo table, NavFieldInfo field, FilterSet filters,
            NavLinkFilter linkFilter, Dictionary<NavFieldInfo, int> filteredFlowFieldIndexes,
            List<object> record, TableJoinCollection tableJoins, out object result)
        {
            if (linkFilter != null)
            {
                table = NavSchema.Tables[linkFilter.TableId];
            }

            List<NavFieldInfo> filteredFields = new List<NavFieldInfo>();
            List<NavFieldValuePair> filterValues = new List<NavFieldValuePair>();

            // Only Filter type table filters feed the per-record values. Constant filters are
            // handled when the query is built.
            foreach (NavCalcFormulaTableFilter tableFilter in field.CalcFormula.CalcFormula.TableFilters)
            {
                if (tableFilter.Type == NavCalcFormulaTableFilterType.FILTER)
                {
                    ProcessFilteredFlowFieldTableFilter(table, linkFilter, tableFilter,
                        filteredFields, filterValues, filteredFlowFieldIndexes, record);
                }
            }

            // The primary key pairs are also added to filterValues, which forms the cache key used
            // below.
            List<NavFieldValuePair> primaryKeyFilter = GetFilteredFlowFieldPrimaryKeyFilter(table, linkFilter,
                filterValues, filteredFlowFieldIndexes, record);

            List<NavFieldValuePair> values = new List<NavFieldValuePair>();

            foreach (NavFieldInfo filteredField in filteredFields)
            {
                if (FilteredFlowFieldValues.TryGetValue(CurrentCompany, table, filteredField, filterValues, out object value))
                {
                    values.Add(new NavFieldValuePair(filteredField, value));
                }
            }

            // With no cached values for this record, the field is left unprocessed and the record
            // is not changed.
            if (values.Count > 0)
            {
                QueryInfo query = GetAdoFilteredFlowFieldQuery(table, field, filters, values, primaryKeyFilter, tableJoins);

                result = table.IsAppDatabaseTable
                    ? ExecuteAppAdoQuery(query, false)
                    : ExecuteAdoQuery(query, false);

                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>Processes a single filtered FlowField FlowFilter</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="linkFilter">The link filter associated with the field</param>
        /// <param name="tableFilter">The <see cref="NavCalcFormulaTableFilter"/> to process</param>
        /// <param name="filteredFields">The collection of fields to return for the filtered FlowField</param>
        /// <param name="filterValues">The collection of filters for the filtered FlowField</param>
        /// <param name="filteredFlowFieldIndexes">The collection of indexes of the filtered FlowField fields</param>
        /// <param name="record">The record containing the filtered FlowField field values</param>
        private void ProcessFilteredFlowFieldTableFilter(NavTableInfo table, NavLinkFilter linkFilter,
            NavCalcFormulaTableFilter tableFilter, List<NavFieldInfo> filteredFields,
            List<NavFieldValuePair> filterValues, Dictionary<NavFieldInfo, int> filteredFlowFieldIndexes,
            List<object> record)
        {
            NavFieldInfo filterField = table.NavFields[tableFilter.Value];

            if (tableFilter.ValueIsFilter)
            {
                filteredFields.Add(filterField);
            }
            else if (filterField.Class != NavFieldClass.FlowFilter)
            {
                NavFieldInfo fieldToLocate = filterField;

                if (linkFilter != null)
                {
                    fieldToLocate = CreateLinkField(table, filterField);
                }

                // The field's index must have been recorded beforehand, or the lookup throws. For
                // a link filter, the link field name is rebuilt exactly as it was when the index
                // was recorded.
                object fieldValue = record[filteredFlowFieldIndexes[fieldToLocate]];

                filterValues.Add(new NavFieldValuePair(filterField, fieldValue));
            }
        }

        /// <summary>Creates the primary key filter for the query</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="linkFilter">The link filter associated with the field</param>
        /// <param name="filterValues">The collection of filters for the filtered FlowField</param>
        /// <param name="filteredFlowFieldIndexes">The collection of indexes of the filtered FlowField fields</param>
        /// <param name="record">The record containing the filtered FlowField field values</param>
        /// <returns>A collection containing the primary key filter fields/values</returns>
        private List<NavFieldValuePair> GetFilteredFlowFieldPrimaryKeyFilter(NavTableInfo table, NavLinkFilter linkFilter,
            List<NavFieldValuePair> filterValues, Dictionary<NavFieldInfo, int> filteredFlowFieldIndexes,
            List<object> record)
        {
            List<NavFieldValuePair> primaryKeyFilter = new List<NavFieldValuePair>();

            foreach (NavFieldInfo primaryKeyField in table.PrimaryKey.Fields)
            {
                NavFieldInfo fieldToLocate = primaryKeyField;

                if (linkFilter != null)
                {
                    fieldToLocate = CreateLinkField(table, primaryKeyField);
                }

                object fieldValue = record[filteredFlowFieldIndexes[fieldToLocate]];
                NavFieldValuePair pair = new NavFieldValuePair(primaryKeyField, fieldValue);

                // Key fields already present as filter values are not added twice. They are still
                // always part of the key filter.
                if (!filterValues.Contains(pair))
                {
                    filterValues.Add(pair);
                }

                primaryKeyFilter.Add(pair);
            }

            return primaryKeyFilter;
        }

        /// <summary>Gets the associated ADO query for the specified query</summary>
        /// <param name="table">The <see cref="NavTableInfo"/> to query</param>
        /// <param name="field">The <see cref="NavFieldInfo"/> containing the <see cref="NavCalcFormula"/> to evaluate</param>
        /// <param name="filters">The previously supplied set of filters</param>
        /// <param name="values">The values for each filter field</param>
        /// <param name="primaryKeyFilter">The filter for the primary key</param>
        /// <param name="joinTables">The collection of joined tables for linked FlowFields</param>
        /// <returns>The generated ADO query</returns>
        private QueryInfo GetAdoFilteredFlowFieldQuery(
            NavTableInfo table, NavFieldInfo field, FilterSet filters,
            List<NavFieldValuePair> values, List<NavFieldValuePair> primaryKeyFilter,
            TableJoinCollection joinTables)
        {
            TryGetAdoTable(table, out AdoTableInfo adoTable);
            QueryInfo query = new QueryInfo(QueryTypes.Field, adoTable.Name);
            IEnumerable<NavFilterInfo<string>> combinedFilters =
                GetCombinedFilters(filters.StringFilters, filters.ArrayFilters, NavFieldClass.FlowFilter, field);

            NavCalcFormula calcFormula = field.CalcFormula.CalcFormula;
            NavTableInfo calcFormulaTable = NavSchema.Tables[calcFormula.Table];
            NavLinkFilter calcFormulaLinkFilter = new NavLinkFilter(calcFormula.Table, true);
            SpecialFieldInfo calcFormulaField = GetSpecialField(calcFormula, table, calcFormulaTable, field);
            List<NavFilterInfo<string>> calcFormulaTableFilters = new List<NavFilterInfo<string>>();

            foreach (NavCalcFormulaTableFilter calcFormulaTableFilter in calcFormula.TableFilters)
            {
                NavFieldInfo calcFormulaTableFilterField = calcFormulaTable.NavFields[calcFormulaTableFilter.Field];

                if (calcFormulaTableFilter.Type == NavCalcFormulaTableFilterType.FILTER)
                {
                    NavFieldInfo baseField = table.NavFields[calcFormulaTableFilter.Value];
                    NavFieldValuePair value = values.FirstOrDefault(v => v.Field == baseField);

                    // Each filter is handled in the first way that works. A cached per-record
                    // value becomes a fixed special filter. Otherwise an existing query filter on
                    // the base field is used. Failing both, the formula table is joined on the
                    // base field, unless that field is a FlowFilter or the value is itself a
                    // filter.
                    if (value != null)
                    {
                        AddSpecialFilter(calcFormulaField, calcFormulaLinkFilter.Links, calcFormulaTableFilterField,
                            Convert.ToString(value.Value), calcFormulaTableFilter.OnlyMaxLimit);
                    }
                    else if (!TryAddFilter(baseField, combinedFilters, calcFormulaTableFilters, calcFormulaTableFilterField, calcFormulaTableFilter.OnlyMaxLimit) &&
                        baseField.Class != NavFieldClass.FlowFilter && !calcFormulaTableFilter.ValueIsFilter)
                    {
                        calcFormulaLinkFilter.Links.Add(new NavLink(calcFormulaTableFilterField, baseField));
                    }
                }
                else
                {
                    calcFormulaTableFilters.Add(
                        new NavFilterInfo<string>(calcFormulaTableFilterField, calcFormulaTableFilter.Value, calcFormulaTableFilter.OnlyMaxLimit));
                }
            }

            // Security filters of the formula table are added to the same filter list before it is
            // converted.
            AddSecurityFilters(calcFormulaTableFilters, null, calcFormulaTable.SecurityFilters);
            ConvertToAdoStringFilters(calcFormulaTableFilters, calcFormulaField.Filters, calcFormulaTable, joinTables);

            LinkFilterInfo adoLinkFilter = ConvertToAdoLinkFilter(table, calcFormulaLinkFilter,
                combinedFilters, query.LinkFilters, joinTables, "");
            adoLinkFilter.Fields.Add(calcFormulaField);
            query.LinkFilters.Add(adoLinkFilter);
            query.Fields.Add(calcFormulaField.Id);

            // The primary key filter limits the query to the current record of the base table.
            foreach (NavFieldValuePair value in primaryKeyFilter)
            {
                query.StringFilters.Add(ConvertName(value.Field.Name), Convert.ToString(value.Value));
            }

            return query;
        }

        private void AddSpecialFilter(SpecialFieldInfo specialFieldInfo, NavLinkCollection links, NavFieldInfo linkField, string value,
            bool upperLimitRequired)
        {
            NavFilterInfo<string> filter = new NavFilterInfo<string>(linkField, value, upperLimitRequired);
            // If the parsed filter is empty, the link and the existing filters are left unchanged.
            string filterValue = FilterParser.Parse(filter, null);

            if (!string.IsNullOrEmpty(filterValue))
            {
                // Only the first link on this field is removed, so the fixed filter takes the
                // place of the join on that field.
                for (int i = 0; i < links.Count; i++)
                {
                    if (links[i].Field.Equals(linkField))
                    {
                        links.RemoveAt(i);
                        break;
                    }
                }

                string fieldName = ConvertName(linkField.Name);

                // An earlier filter on the same converted name is replaced, so the field keeps a
                // single filter.
                for (int i = 0; i < specialFieldInfo.Filters.Count; i++)
                {
                    if (specialFieldInfo.Filters[i].Field.IsEquivalentTo(fieldName))
                    {
                        specialFieldInfo.Filters.Remove(specialFieldInfo.Filters[i]);
                        break;
                    }
                }

                specialFieldInfo.Filters.Add(fieldName, filterValue);
            }
        }

        #endregion

        #region FieldQuery Methods

        /// <summary>Attempts to retrieve a collection of field query info for the supplied queries</summary>
        /// <param name="queries">The collection of queries</param>
        /// <param name="fields">The field information for each query result</param>
        /// <param name="results">The results to be manipulated</param>
        /// <param name="adoQueries">The collection of ADO queries to use to retrieve the query results</param>
        /// <returns>True if all results using GetField were able to be satisfied, false otherwise</returns>
        private bool TryGetFieldAdoQueries(IQuery[] queries, out List<NavFieldInfo> fields, out object[] results, out List<QueryInfo> adoQueries)
        {
            adoQueries = new List<QueryInfo>();
            results = new object[queries.Length];
            fields = new List<NavFieldInfo>();

            for (int i = 0; i < results.Length; i++)
            {
                IQuery query = queries[i];
                // Binary data is never requested for field lookups.
                query.RequireBinaryData = false;

                // A null key gives an empty result. A key with no fields gives the key's own text.
                // Neither needs a database query.
                if (query.Key == null)
                {
                    results[i] = string.Empty;
                }
                else if (query.Fields.Count > 0)
                {
                    if (!TryAddFieldAdoQuery(query, i, adoQueries, fields, results)) return false;
                }
                else
                {
                    results[i] = query.Key.ToString();
                }
            }

            return true;
        }

        /// <summary>Attempts to create the field lookup ADO query</summary>
        /// <param name="query">The <see cref="IQuery"/> to execute</param>
        /// <param name="queryIndex">The index of the query within the initial query collection</param>
        /// <param name="valueQueries">The collection of <see cref="QueryInfo"/> instances to use to retrieve the query results</param>
        /// <param name="fields">The field information for the associated query</param>
        /// <param name="results">The results to be manipulated</param>
        /// <returns>True of successfully created the ADO queries, false if the queries could not be created</returns>
        private bool TryAddFieldAdoQuery(IQuery query, int queryIndex, List<QueryInfo> valueQueries, List<NavFieldInfo> fields, object[] results)
        {
            TableInfo keyTable = FindTable(query.Key.Table);

            // A value that can be read straight from the key needs no query.
            if (TryGetValueFromKey(query.Key, keyTable, query.Fields[0], query.StringFilters, out object key))
            {
                results[queryIndex] = key;
            }
            else if (keyTable.PrimaryKeyMatches(query.Key.Fields))
            {
                QueryInfo fieldQuery = CreateFieldQuery(query.Key.Table, query.Fields[0], query.Key.Fields.ToStringFilters(), query.StringFilters);

                // If the ADO query cannot be built, or the table is in the app database, the whole
                // batch returns false. The same happens for calc fields below.
                if (!TryGetAdoQuery(fieldQuery, out NavTableInfo table, out List<NavFieldInfo> adoFields, out QueryInfo rootAdoQuery) || table.IsAppDatabaseTable)
                {
                    return false;
                }

                if (adoFields[0].Class == NavFieldClass.CalcField)
                {
                    return false;
                }

                // fields and valueQueries grow together, and always in the same order as the
                // result slots still left null.
                fields.Add(adoFields[0]);
                valueQueries.Add(rootAdoQuery);
                return true;
            }

            // Without a usable key value or a full primary key, the batch cannot be satisfied.
            return false;
        }

        /// <summary>Executes the field queries</summary>
        /// <param name="adoQueries">The collection of ADO queries to use to retrieve the query results</param>
        /// <param name="fields">The field information for each query result</param>
        /// <param name="results">The results to be manipulated</param>
        private void ExecuteFieldQueries(List<QueryInfo> adoQueries, List<NavFieldInfo> fields, object[] results)
        {
            object[] subQueryResults = ExecuteAdoQueries(adoQueries);
            int fieldIndex = 0;

            // Only slots that are still null are filled from query results. fieldIndex walks
            // fields and subQueryResults in step, so their order must match the order of the null
            // slots.
            for (int i = 0; i < results.Length; i++)
            {
                if (results[i] == null)
                {
                    results[i] = ParseFieldValue(fields[fieldIndex], subQueryResults[fieldIndex], false);
                    fieldIndex++;
                }
            }
        }

        #endregion

        #region General Lookup Methods

        /// <summary>Processes the received Lookup type query data to one or more Key query results</summary>
        /// <param name="queries">The original queries</param>
        /// <param name="tables">The collection of tables being queried</param>
        /// <param name="fields">The collection of fields being queried</param>
        /// <param name="results">The data returned from executing the Lookup type queries</param>
        /// <returns>The collection of Key query results</returns>
        private object[] ProcessLookupQueryResults(IQuery[] queries, List<NavTableInfo> tables, List<List<NavFieldInfo>> fields, object[] results)
        {
            for (int i = 0; i < results.Length; i++)
            {
                IQuery query = queries[i];
                NavTableInfo table = tables[i];
                List<NavFieldInfo> queryFields = fields[i];
                object[,] dbValues = (object[,])results[i];
                // A negative index means the requested record number is not among the returned
                // rows, and the result becomes an empty string.
                int recordIndex = ValueCollection.UpdateIndex(query.RecordNumber, dbValues.GetLength(0));

                if (recordIndex >= 0)
                {
                    // Parse all available values before selecting the key
                    List<object> record = new List<object>();

                    // Every column is parsed with the field at the same position in queryFields,
                    // so the two must stay aligned.
                    for (int n = 0; n < dbValues.GetLength(1); n++)
                    {
                        NavFieldInfo queryField = queryFields[n];
                        record.Add(ParseFieldValue(queryField, dbValues[recordIndex, n], false));
                    }

                    results[i] = BuildRecordKey(table, queryFields, record).ToString();
                }
                else
                {
                    results[i] = string.Empty;
                }
            }

            return results;
        }

        #endregion

        #endregion

        #endregion
    }
}
