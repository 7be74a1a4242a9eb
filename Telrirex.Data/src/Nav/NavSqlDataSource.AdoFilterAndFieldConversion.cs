/*
 * Translates NAV field lists, filters and calc formulas into ADO query structures: column names,
 * string filters, link filters that carry special (aggregate or lookup) fields, nested link
 * filters and joins to extension tables. ConvertToAdoFields walks the requested fields and sends
 * flow fields to ConvertToAdoFlowField. That method builds a NavLinkFilter from the calc formula's
 * table filters and hands it to ConvertToAdoLinkFilter, which converts links, special fields and
 * nested links and recurses through ConvertToAdoFlowFieldFilters and ConvertToAdoLinkField
 * whenever the linked table has flow fields of its own. Array filters are folded into single OR-ed
 * string filters before any conversion. The output collections passed in are filled in place, and
 * ConvertToAdoFields also prunes its input field list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System.Data;
using System.Text;

namespace Telrirex.Data.Nav
{
    internal partial class NavSqlDataSource : NavRtcDataSourceBase
    {
        /// <summary>
        /// For every filter placed on a flow field, builds one LinkFilterInfo against the calc
        /// formula's table and appends it to adoLinkFilters. Non-lookup formulas compare the
        /// calculated value through a special filter; lookups put a plain string filter on the
        /// looked-up field.
        /// </summary>
        private void ConvertToAdoFlowFieldFilters(NavTableInfo baseTable, IEnumerable<NavFilterInfo<string>> navFilters, IEnumerable<NavFilterInfo<string[]>> navArrayFilters, LinkFilterCollection adoLinkFilters, TableJoinCollection parentJoinTables)
        {
            // Flow-filter values are collected once, so any FIELD table filter that points at a
            // flow-filter field of the base table can take that value instead of becoming a join
            // link.
            IEnumerable<NavFilterInfo<string>> combinedFlowFilters = GetCombinedFilters(navFilters, navArrayFilters, NavFieldClass.FlowFilter);
            IEnumerable<NavFilterInfo<string>> combinedFilters = GetCombinedFilters(navFilters, navArrayFilters, NavFieldClass.FlowField);

            foreach (var combinedFilter in combinedFilters)
            {
                NavCalcFormula calcFormula = combinedFilter.Field.CalcFormula.CalcFormula;
                // Only lookup formulas build their NavLinkFilter with this flag cleared; every
                // other flow type sets it.
                bool useFlowCalcField = calcFormula.FlowType != FlowType.Lookup;

                var linkTable = NavSchema.Tables[calcFormula.Table];
                var specialFieldFilters = new NavLinkFilter(calcFormula.Table, useFlowCalcField);

                // A FIELD filter whose base field has a flow-filter value copies that value onto
                // the link field. Otherwise it becomes a field-to-field link, unless the base
                // field is a FlowFilter or the value is marked as a filter. Every other filter
                // type puts its constant value on the link field.
                foreach (var tableFilter in calcFormula.TableFilters)
                {
                    var linkField = linkTable.NavFields[tableFilter.Field];

                    if (tableFilter.Type == NavCalcFormulaTableFilterType.FIELD)
                    {
                        var baseField = baseTable.NavFields[tableFilter.Value];

                        // TryAddFilter runs first and adds the filter as a side effect, so the
                        // link is only added when it found no flow-filter value.
                        if (!(TryAddFilter(baseField, combinedFlowFilters, specialFieldFilters, linkField, tableFilter.OnlyMaxLimit)) &&
                            baseField.Class != NavFieldClass.FlowFilter &&
                            !tableFilter.ValueIsFilter)
                        {
                            specialFieldFilters.Links.Add(new NavLink(linkField, baseField));
                        }
                    }
                    else
                    {
                        specialFieldFilters.Filters.Add(new NavFilterInfo<string>(linkField, tableFilter.Value, tableFilter.OnlyMaxLimit));
                    }
                }

                // combinedFlowFilters is passed as the base-table filters, so flow fields used on
                // the base side of a link see the same flow-filter values.
                var adoLinkFilter = ConvertToAdoLinkFilter(baseTable, specialFieldFilters, combinedFlowFilters, adoLinkFilters, parentJoinTables);
                if (calcFormula.FlowType != FlowType.Lookup)
                {
                    // Formulas without a field (such as Count or Exist) give the special filter an
                    // empty field name.
                    string specialFieldName = calcFormula.Field.HasValue ? ConvertName(linkTable.NavFields[calcFormula.Field.Value].Name) : string.Empty;
                    // The enum cast maps by underlying number, so each FlowType member becomes the
                    // SpecialFilterType with the same value.
                    adoLinkFilter.SpecialFilters.Add(specialFieldName, combinedFilter.Value, (SpecialFilterType)calcFormula.FlowType, calcFormula.ReverseSign);
                }
                else
                {
                    // For a lookup, the looked-up field is the column that the filter value is
                    // compared against.
                    string sumField = ConvertName(linkTable.NavFields[calcFormula.Field.Value].Name);

                    var specialLinkTable = linkTable.NavFields[calcFormula.Field.Value];

                    // add table join
                    if (specialLinkTable.IsExtensionField && specialLinkTable.SourceAppId != linkTable.SourceAppId)
                    {
                        // A looked-up field added by a different app extension sits in its own
                        // table, so a join is added and the column name is replaced by the
                        // extension-qualified name.
                        AddTableJoin(linkTable, specialLinkTable, adoLinkFilter.JoinTables);
                        sumField = ConvertAdoFieldName(linkTable.NavFields[calcFormula.Field.Value].Name, linkTable.NavFields[calcFormula.Field.Value].SourceAppId);
                    }

                    adoLinkFilter.StringFilters.Add(sumField, combinedFilter.Value);

                    // This overwrites the MatchesBlanks value that ConvertToAdoLinkFilter copied
                    // from the link filter.
                    adoLinkFilter.MatchesBlanks = FilterMatchesBlanks(linkTable, linkTable.NavFields[calcFormula.Field.Value], combinedFilter.Value);
                }

                adoLinkFilters.Add(adoLinkFilter);
            }
        }

        /// <summary>
        /// Merges array filters, each folded into one OR string, with non-empty, non-wildcard
        /// string filters on fields of the given class, removing duplicates through Union's
        /// equality. For the FlowFilter class with a flow field supplied, that flow field's own
        /// FlowFilters take precedence. For example, a collected filter X on a field is replaced
        /// when the flow field defines filter Y on the same field.
        /// </summary>
        private IEnumerable<NavFilterInfo<string>> GetCombinedFilters(IEnumerable<NavFilterInfo<string>> navFilters, IEnumerable<NavFilterInfo<string[]>> navArrayFilters, NavFieldClass fieldClass, NavFieldInfo field = null)
        {
            // Array filters that fold to nothing (all values wildcard) come back null and are
            // dropped here.
            var combinedFilters = new List<NavFilterInfo<string>>(
                navArrayFilters.Where(f => f.Field.Class == fieldClass).Select(ConvertArrayFilterToStringFilter).Where(f => f != null).Union
                (
                    navFilters.Where(f => f.Field.Class == fieldClass && !string.IsNullOrEmpty(f.Value) && !f.Value.IsWildcardFilter())
                ));

            if (fieldClass == NavFieldClass.FlowFilter)
            {
                // When field is null (the default) or not a NavFlowFieldInfo, no override happens
                // and the merged list is returned as is.
                var flowField = field as NavFlowFieldInfo;

                if (flowField != null)
                {
                    foreach (var flowFilter in flowField.FlowFilters)
                    {
                        NavFilterInfo<string> existing = combinedFilters.Find(delegate(NavFilterInfo<string> filter)
                        {
                            return filter.Field == flowFilter.Field;
                        });
                        if (existing != null)
                        {
                            // Both branches end by adding flowFilter; replacing an existing entry
                            // moves that field's filter to the end of the list.
                            combinedFilters.Remove(existing);
                            combinedFilters.Add(flowFilter);
                        }
                        else
                        {
                            combinedFilters.Add(flowFilter);
                        }
                    }
                }
            }
            return combinedFilters;
        }

        /// <summary>
        /// Finds the first flow-filter value set on baseField and re-targets it onto the link-table
        /// field, with the table filter's OnlyMaxLimit flag. It is added to the link filter's
        /// Filters, and true is returned only when such a value existed.
        /// </summary>
        private bool TryAddFilter(NavFieldInfo baseField, IEnumerable<NavFilterInfo<string>> combinedFlowFilters, NavLinkFilter navLinkFilter, NavFieldInfo linkField, bool upperLimitRequired)
        {
            var filter = combinedFlowFilters.FirstOrDefault(f => f.Field == baseField);

            if (filter != null)
            {
                var recastedFilter = new NavFilterInfo<string>(linkField, filter.Value, upperLimitRequired);

                navLinkFilter.Filters.Add(recastedFilter);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a join for each array-filtered field that belongs to another app's extension, folds
        /// each array filter to a string filter, then hands the result to the string-filter
        /// overload. The join is added even when the filter folds to null.
        /// </summary>
        private void ConvertToAdoStringFilters(IEnumerable<NavFilterInfo<string[]>> navArrayFilters, StringFilterCollection adoFilters, NavTableInfo navTable, TableJoinCollection tableJoins)
        {
            var stringFilters = new List<NavFilterInfo<string>>();

            foreach (var filter in navArrayFilters)
            {
                if (filter.Field.IsExtensionField && filter.Field.SourceAppId != navTable.SourceAppId)
                {
                    AddTableJoin(navTable, filter.Field, tableJoins);
                }

                var result = ConvertArrayFilterToStringFilter(filter);

                if (result != null)
                {
                    stringFilters.Add(result);
                }
            }

            ConvertToAdoStringFilters(stringFilters, adoFilters, navTable, tableJoins);
        }

        /// <summary>
        /// Drops wildcard values, parses each remaining value with FilterParser and joins the
        /// results with ")|(". Outer parentheses are added only when more than one value survives.
        /// Values v1, w, v2 with w a wildcard give "(p1)|(p2)", where p1 and p2 are the parsed
        /// forms; v1 alone gives "p1"; all wildcards give null.
        /// </summary>
        private NavFilterInfo<string> ConvertArrayFilterToStringFilter(NavFilterInfo<string[]> arrayFilter)
        {
            // Counted up front because the outer parentheses are only decided after the loop has
            // built the string.
            var validFilterCount = arrayFilter.Value.Count(v => !v.IsWildcardFilter());
            var filter = new StringBuilder();

            foreach (var value in arrayFilter.Value.Where(v => !v.IsWildcardFilter()))
            {
                if (filter.Length > 0)
                {
                    filter.Append(")|(");
                }
                filter.Append(FilterParser.Parse(new NavFilterInfo<string>(arrayFilter.Field, value)));
            }

            if (validFilterCount > 1)
            {
                filter.Insert(0, "(");
                filter.Append(")");
            }

            return filter.Length > 0 ? new NavFilterInfo<string>(arrayFilter.Field, filter.ToString()) : null;
        }

        /// <summary>
        /// The link filters are converted in order. Because adoLinkFilters is also passed into each
        /// conversion, flow fields found on the base side of a link add their own link filters to
        /// it before that link's filter is appended.
        /// </summary>
        private void ConvertToAdoLinkFilters(NavTableInfo navTable, IEnumerable<NavLinkFilter> navLinkFilters, IEnumerable<NavFilterInfo<string>> combinedFlowFilters, LinkFilterCollection adoLinkFilters, TableJoinCollection parentJoinTables)
        {
            // add dim and value links when dealing with non-dim fields
            ConvertDimLinkFields(navLinkFilters);

            foreach (var navLinkFilter in navLinkFilters)
            {
                var adoLinkFilter = ConvertToAdoLinkFilter(navTable, navLinkFilter, combinedFlowFilters, adoLinkFilters, parentJoinTables);

                adoLinkFilters.Add(adoLinkFilter);
            }
        }

        /// <summary>
        /// Resolves the link table, checks that virtual and app-database tables are paired
        /// correctly, then converts the filters, field links, special fields and nested links into
        /// one LinkFilterInfo. It throws InvalidVirtualTableLinkFilterException,
        /// InvalidAppDatabaseLinkTableException or InvalidTableException when these checks or the
        /// table lookup fail.
        /// </summary>
        private LinkFilterInfo ConvertToAdoLinkFilter(NavTableInfo navBaseTable, NavLinkFilter linkFilter, IEnumerable<NavFilterInfo<string>> baseTableFilters, LinkFilterCollection adoLinkFilters, TableJoinCollection parentJoinTables, string sourceAppId = "")
        {
            // determine the correct table
            var navLinkTable = NavSchema.Tables[linkFilter.TableId];

            // From database version Bc2019W2U15 on, a link table without a source app id takes the
            // caller's sourceAppId, assigned onto the table object obtained from NavSchema.
            if (this.NavDatabaseVersionNumber >= (int)NavSqlDatabaseVersion.Bc2019W2U15)
            {
                if (string.IsNullOrEmpty(navLinkTable.SourceAppId))
                {
                    if (!string.IsNullOrEmpty(sourceAppId))
                    {
                        navLinkTable.SourceAppId = sourceAppId;
                    }
                }
            }

            // A link where either side is virtual cannot be expressed, so conversion stops here.
            if (navBaseTable.IsVirtual || navLinkTable.IsVirtual)
            {
                throw new InvalidVirtualTableLinkFilterException(navBaseTable.Caption);
            }

            AdoTableInfo adoLinkTable;
            if (TryGetAdoTable(navLinkTable, out adoLinkTable))
            {
                // Both tables must agree on IsAppDatabaseTable; the exception names whichever
                // table is the app-database one.
                if (navLinkTable.IsAppDatabaseTable && !navBaseTable.IsAppDatabaseTable)
                {
                    throw new InvalidAppDatabaseLinkTableException(navLinkTable.Name);
                }
                if (navBaseTable.IsAppDatabaseTable && !navLinkTable.IsAppDatabaseTable)
                {
                    throw new InvalidAppDatabaseLinkTableException(navBaseTable.Name);
                }

                var adoLinkFilter = new LinkFilterInfo
                {
                    LinkTable = adoLinkTable.Name,
                    IsInclusive = linkFilter.IsInclusive,
                    MatchesBlanks = linkFilter.MatchesBlanks
                };

                // Runs before the string conversion, so whatever AddSecurityFilters contributes to
                // linkFilter.Filters is converted with the rest and is also seen by the flow-field
                // step below.
                AddSecurityFilters(linkFilter.Filters, null, navLinkTable.SecurityFilters);

                ConvertToAdoStringFilters(linkFilter.Filters, adoLinkFilter.StringFilters, navLinkTable, adoLinkFilter.JoinTables);

                // When the link accepts blanks and the dimension value is a wildcard, a "*" filter
                // is put on the dimension value field.
                if (linkFilter.MatchesBlanks && linkFilter.DimRelation.DimValue.IsWildcardFilter())
                {
                    adoLinkFilter.StringFilters.Add(ConvertName(linkFilter.DimRelation.ValueField.Name), "*");
                }

                // Filters on flow fields of the link table become nested link filters of this
                // link; no array filters apply at this level.
                ConvertToAdoFlowFieldFilters(navLinkTable, linkFilter.Filters, new NavFilterInfo<string[]>[0], adoLinkFilter.NestedLinks, adoLinkFilter.JoinTables);

                // add field links
                foreach (NavLink link in linkFilter.Links)
                {
                    // using linkFilter.Filters for the link table and the baseTableFilters for the comparison table so that dependent flowfields can be detected

                    var tableField = ConvertToAdoLinkField(navLinkTable, link.Field, linkFilter.Filters, adoLinkFilter.NestedLinks, adoLinkFilter.JoinTables);
                    // The comparison side is resolved against the base table, so any flow-field
                    // link filters and joins it needs go into the outer adoLinkFilters and
                    // parentJoinTables, not into this link's collections.
                    var comparisonField = ConvertToAdoLinkField(navBaseTable, link.LinkField, baseTableFilters, adoLinkFilters, parentJoinTables);

                    adoLinkFilter.Links.Add(tableField, comparisonField);
                }

                // Each requested link field may first need a join to its extension table; the
                // field is then added as a special field if TryConvertToAdoLinkField yields one.
                foreach (NavLinkField field in linkFilter.Fields)
                {
                    // special fields are used for sum fields, min, max, itemcount and flowfields

                    var navField = field.Field;

                    if (navField.IsExtensionField && navField.SourceAppId != navLinkTable.SourceAppId)
                    {
                        AdoTableInfo adoExtensionTable;
                        var isAppDatabaseTable = navLinkTable.IsAppDatabaseTable;

                        // isAppDatabaseTable is passed by ref and starts from the link table's own
                        // flag.
                        if (TryGetAdoTable(navLinkTable.Name, navLinkTable.IsDataPerCompany, navLinkTable.SourceAppId, ref isAppDatabaseTable, out adoExtensionTable, false, navField.SourceAppId))
                        {
                            // add extension table joins
                            var tableJoin = adoLinkFilter.JoinTables.Where(j => j.TableId == ConvertName(adoLinkTable.Name) && j.ForeignTableId == ConvertName(adoExtensionTable.Name)).FirstOrDefault();
                            // An existing join for the same table pair is reused, so several
                            // extension fields from one app share one join and only add query
                            // fields.
                            if (tableJoin == null)
                            {
                                tableJoin = new TableJoin(ConvertName(adoLinkTable.Name), ConvertName(adoExtensionTable.Name));

                                // The join matches each primary-key column of the link table to
                                // the column of the same name in the extension table.
                                foreach (string key in navLinkTable.PrimaryKey.Fields.Select(k => ConvertName(k.Name)))
                                {
                                    tableJoin.FieldLinks.Add(new FieldLink(key, key));
                                }

                                adoLinkFilter.JoinTables.Add(tableJoin);
                            }

                            tableJoin.QueryFields.Add(ConvertAdoFieldName(navField.Name, navField.SourceAppId));
                        }
                    }

                    // add special field
                    if (TryConvertToAdoLinkField(navLinkTable, field, linkFilter.Filters, adoLinkFilter.NestedLinks, adoLinkFilter.JoinTables, out SpecialFieldInfo specialField))
                    {
                        adoLinkFilter.Fields.Add(specialField);
                    }
                }

                // Nested link filters are converted recursively with the link table as their base
                // and this link's filters as their comparison filters. parentJoinTables is passed
                // down unchanged.
                adoLinkFilter.NestedLinks.AddRange(linkFilter.NestedLinks.Select(f => ConvertToAdoLinkFilter(navLinkTable, f, linkFilter.Filters, adoLinkFilter.NestedLinks, parentJoinTables)));
                // Outer join tables are copied into this link's joins unless already present, so
                // the link query carries them as well.
                foreach (var table in parentJoinTables.Where(table => !adoLinkFilter.JoinTables.Contains(table)))
                {
                    adoLinkFilter.JoinTables.Add(table);
                }

                return adoLinkFilter;
            }

            throw new InvalidTableException(navLinkTable.Name);
        }

        /// <summary>
        /// Returns the column name to use for one side of a link. A flow field is turned into its
        /// own link filter and its special field id is returned. Other fields use their converted
        /// name, or the extension-qualified name plus a join when the field comes from another app.
        /// </summary>
        private string ConvertToAdoLinkField(NavTableInfo table, NavFieldInfo linkField, IEnumerable<NavFilterInfo<string>> filters, LinkFilterCollection linkFilters, TableJoinCollection tableJoins)
        {
            if (linkField.Class == NavFieldClass.FlowField)
            {
                var fields = new FieldCollection();
                ConvertToAdoFlowField(table, linkField, filters, new NavFilterInfo<string[]>[0], fields, linkFilters, tableJoins);
                // With a non-null collection, ConvertToAdoFlowField adds exactly one entry, the
                // special field id, so index 0 is that id.
                return fields[0];
            }

            // add extension table joins
            var field = ConvertName(linkField.Name);
            if (linkField.IsExtensionField && table.SourceAppId != linkField.SourceAppId)
            {
                AdoTableInfo adoTable;
                if (TryGetAdoTable(table, out adoTable))
                {
                    AdoTableInfo joinTable;
                    // The app-database flag is taken from the table.
                    var isAppDatabaseTable = table.IsAppDatabaseTable;

                    if (TryGetAdoTable(table.Name, table.IsDataPerCompany, table.SourceAppId, ref isAppDatabaseTable, out joinTable, false, linkField.SourceAppId))
                    {
                        // The join is skipped when any existing join already names this extension
                        // table as its foreign table.
                        if (tableJoins.All(tj => tj.ForeignTableId != joinTable.Name))
                        {
                            var tableJoin = new TableJoin(adoTable.Name, joinTable.Name);
                            foreach (string key in table.PrimaryKey.Fields.Select(k => ConvertName(k.Name)))
                            {
                                tableJoin.FieldLinks.Add(new FieldLink(key, key));
                            }

                            tableJoins.Add(tableJoin);
                        }

                        // If either TryGetAdoTable call fails, the plain converted name from above
                        // is returned.
                        field = ConvertAdoFieldName(linkField.Name, linkField.SourceAppId);
                    }
                }
            }

            return field;
        }

        /// <summary>
        /// Sum link fields on non-flow fields become Sum special fields carrying their own
        /// converted filters and return true. Non-sum flow fields become nested link filters in
        /// adoLinkFilters and return false. Plain non-sum fields become Field special fields and
        /// return true. A sum link field over a flow field adds nothing and returns false.
        /// </summary>
        private bool TryConvertToAdoLinkField(NavTableInfo linkTable, NavLinkField field, IEnumerable<NavFilterInfo<string>> filters, LinkFilterCollection adoLinkFilters, TableJoinCollection tableJoins, out SpecialFieldInfo specialField)
        {
            specialField = null;
            // The special field's source name comes from UpdatedExtensionName for this table and
            // field.
            var navLinkId = UpdatedExtensionName(linkTable, field.Field);

            if (field is NavLinkSumField)
            {
                if (field.Field.Class != NavFieldClass.FlowField)
                {
                    var sumField = new SpecialFieldInfo(field.Id, navLinkId, SpecialFieldType.Sum, false);
                    // Security filters go into the sum field's filter list before conversion, so
                    // they restrict the summed rows.
                    AddSecurityFilters(((NavLinkSumField)field).Filters, null, linkTable.SecurityFilters);
                    ConvertToAdoStringFilters(((NavLinkSumField)field).Filters, sumField.Filters, linkTable, tableJoins);
                    specialField = sumField;

                    return true;
                }
            }
            else
            {
                if (field.Field.Class == NavFieldClass.FlowField)
                {
                    // The link field's schema details are copied onto a new NavFlowFieldInfo so
                    // that it can run through ConvertToAdoFlowField like any flow field.
                    var navFlowField = new NavFlowFieldInfo(field.Field.Number, field.Id, field.Field.Name, field.Field.Type);
                    navFlowField.LoadDetails(new NavFieldDetails(field.Field.Number, field.Field.Name, field.Field.CalcFormula, field.Field.UsedFields, field.Field.TableRelations, field.Field.CalcFormulaTable));

                    // adoFields is null, so only the link filter is produced and no column name is
                    // added.
                    ConvertToAdoFlowField(linkTable, navFlowField, filters, new NavFilterInfo<string[]>[0], null, adoLinkFilters, tableJoins);
                }
                else
                {
                    specialField = new SpecialFieldInfo(field.Id, navLinkId, SpecialFieldType.Field, false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the requested fields and appends column names to adoFields, adding joins and link
        /// filters as needed. Fields that yield no column (formula fields, flow filters and link
        /// fields that point at a sum over a flow field) are removed from the caller's list.
        /// </summary>
        private void ConvertToAdoFields(NavTableInfo table, List<NavFieldInfo> fields,
            List<NavFilterInfo<string>> navFilters, List<NavFilterInfo<string[]>> navArrayFilters, List<NavLinkFilter> linkFilters, FieldCollection adoFields,
            LinkFilterCollection adoLinkFilters, QueryTypes? originalQueryType, TableJoinCollection tableJoins)
        {
            // The return value is ignored; adoTable is only read in the extension-field branch.
            TryGetAdoTable(table, out var adoTable);
            for (int i = 0; i < fields.Count; i++)
            {
                NavFieldInfo field = fields[i];

                if (field.Class == NavFieldClass.FlowField)
                {
                    ConvertToAdoFlowField(table, field, navFilters, navArrayFilters, adoFields, adoLinkFilters, tableJoins);
                }
                else if (field.Class == NavFieldClass.LinkField)
                {
                    // A link field is kept unless it resolves to a link sum field over a flow
                    // field; that case is removed from the list.
                    if (!TryGetLinkSumField(field, linkFilters, out var linkSumField) ||
                        linkSumField.Field.Class != NavFieldClass.FlowField) //do not add linkfield that refers to the base flowfield
                    {
                        adoFields.Add(field.Name);
                    }
                    else
                    {
                        // After RemoveAt, i is stepped back so the next field, now at the same
                        // index, is not skipped.
                        fields.RemoveAt(i);
                        i--;
                    }
                }
                else if (field.Class == NavFieldClass.Dimension)
                {
                    // Dimension fields, like link fields, are added by raw name without
                    // ConvertName.
                    adoFields.Add(field.Name);
                }
                else if (field.IsExtensionField && table.SourceAppId != field.SourceAppId)
                {
                    AdoTableInfo adoExtensionTable;

                    var isAppDatabaseTable = table.IsAppDatabaseTable;

                    // An extension field from another app is added as a query field of the join
                    // and as a column, both under the extension-qualified name. If the table
                    // lookup fails the field is neither added nor removed.
                    if (TryGetAdoTable(table.Name, table.IsDataPerCompany, table.SourceAppId, ref isAppDatabaseTable, out adoExtensionTable, false, field.SourceAppId))
                    {
                        // add extension table joins
                        var tableJoin = tableJoins.FirstOrDefault(j => j.ForeignTableId == ConvertName(adoExtensionTable.Name) && j.TableId == ConvertName(adoTable.Name));
                        if (tableJoin == null)
                        {
                            tableJoin = new TableJoin(ConvertName(adoTable.Name), ConvertName(adoExtensionTable.Name));

                            foreach (string key in table.PrimaryKey.Fields.Select(k => ConvertName(k.Name)))
                            {
                                tableJoin.FieldLinks.Add(new FieldLink(key, key));
                            }

                            tableJoins.Add(tableJoin);
                        }

                        tableJoin.QueryFields.Add(ConvertAdoFieldName(field.Name, field.SourceAppId));

                        adoFields.Add(ConvertAdoFieldName(field.Name, field.SourceAppId));
                    }
                }
                else if (((field.Class != NavFieldClass.FormulaField)
                    && (field.Class != NavFieldClass.FlowFilter)))
                {
                    adoFields.Add(ConvertName(field.Name));
                }
                else
                {
                    // Formula fields and flow filters have no column of their own, so they are
                    // removed with the same index step-back.
                    fields.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// Finds the link filter owning the field by name, then the link field whose Id equals that
        /// name. The result is true only when that field is a NavLinkSumField.
        /// </summary>
        private bool TryGetLinkSumField(NavFieldInfo field, List<NavLinkFilter> linkFilters, out NavLinkSumField linkSumField)
        {
            if (FindLinkField(field.Name, linkFilters, out var linkFilter) != null)
            {
                var navField = linkFilter.Fields.FirstOrDefault(f => f.Id == field.Name);
                linkSumField = navField as NavLinkSumField;
                return linkSumField != null;
            }

            linkSumField = null;
            return false;
        }

        /// <summary>
        /// Builds one special field from the field's calc formula and one link filter from the
        /// formula's table filters, and appends both to adoLinkFilters. The special field id is
        /// added to adoFields when that collection is given.
        /// </summary>
        private void ConvertToAdoFlowField(NavTableInfo table, NavFieldInfo field, IEnumerable<NavFilterInfo<string>> navFilters,
            IEnumerable<NavFilterInfo<string[]>> navArrayFilters, FieldCollection adoFields, LinkFilterCollection adoLinkFilters, TableJoinCollection joinTables)
        {
            // Passing the field lets its own flow filters override filters supplied by the caller.
            var combinedFlowFilters = GetCombinedFilters(navFilters, navArrayFilters, NavFieldClass.FlowFilter, field);
            NavCalcFormula calcFormula = field.CalcFormula.CalcFormula;

            var linkTable = NavSchema.Tables[calcFormula.Table];
            var specialFieldFilters = new NavLinkFilter(calcFormula.Table, true);

            SpecialFieldInfo specialField = GetSpecialField(calcFormula, table, linkTable, field);

            var baseFieldFilters = new List<NavFilterInfo<string>>();
            var flowFieldFilters = new List<NavFilterInfo<string>>();

            foreach (var tableFilter in calcFormula.TableFilters)
            {
                var linkField = linkTable.NavFields[tableFilter.Field];

                if (tableFilter.Type == NavCalcFormulaTableFilterType.FIELD)
                {
                    var baseField = table.NavFields[tableFilter.Value];

                    // Unlike ConvertToAdoFlowFieldFilters, a copied flow-filter value goes into
                    // baseFieldFilters and so ends up on the special field, not on the link
                    // filter.
                    if (!(TryAddFilter(baseField, combinedFlowFilters, baseFieldFilters, linkField, tableFilter.OnlyMaxLimit)) &&
                        baseField.Class != NavFieldClass.FlowFilter)
                    {
                        if (!tableFilter.ValueIsFilter)
                        {
                            specialFieldFilters.Links.Add(new NavLink(linkField, baseField));
                        }
                    }
                }
                else
                {
                    // A constant filter on a flow field of the link table is kept apart and later
                    // becomes a nested link filter.
                    if (linkField.Class == NavFieldClass.FlowField)
                    {
                        flowFieldFilters.Add(new NavFilterInfo<string>(linkField, tableFilter.Value, tableFilter.OnlyMaxLimit));
                    }
                    else
                    {
                        baseFieldFilters.Add(new NavFilterInfo<string>(linkField, tableFilter.Value, tableFilter.OnlyMaxLimit));
                    }
                }
            }

            AddSecurityFilters(baseFieldFilters, null, linkTable.SecurityFilters);
            // specialFieldFilters holds only links here; all constant and copied filters are in
            // baseFieldFilters.
            var adoLinkFilter = ConvertToAdoLinkFilter(table, specialFieldFilters, combinedFlowFilters, adoLinkFilters, joinTables);

            // These filters are converted into the special field's own filter list, using the link
            // filter's join collection.
            ConvertToAdoStringFilters(baseFieldFilters, specialField.Filters, linkTable, adoLinkFilter.JoinTables);

            // add join table for sum field in extension table
            if (calcFormula.FlowType != FlowType.Exist && calcFormula.FlowType != FlowType.Count)
            {
                // Exist and Count have no formula field; every other flow type reads one, which
                // may live in an extension table.
                var specialLinkTable = linkTable.NavFields[calcFormula.Field.Value];

                // add table join
                if (specialLinkTable.IsExtensionField && specialLinkTable.SourceAppId != linkTable.SourceAppId)
                {
                    AddTableJoin(linkTable, specialLinkTable, adoLinkFilter.JoinTables);
                }
            }

            // Constant filters on link-table flow fields become nested link filters of this link.
            ConvertToAdoFlowFieldFilters(linkTable, flowFieldFilters, new NavFilterInfo<string[]>[0], adoLinkFilter.NestedLinks, adoLinkFilter.JoinTables);

            adoLinkFilter.Fields.Add(specialField);
            adoLinkFilters.Add(adoLinkFilter);

            // return null table, because the adoTable doesn't return the flowfield, the report itself needs to add this field
            if (adoFields != null)
            {
                // Only the id is added; when adoFields is null the special field is still
                // reachable through the link filter.
                adoFields.Add(specialField.Id);
            }
        }

        /// <summary>
        /// The special field is named after the flow field's Id for a NavFlowFieldInfo, or the
        /// field's Name otherwise. For Exist and Count its source is the field itself on the base
        /// table; for other flow types it is the formula field on the link table. The ReverseSign
        /// flag is carried in both cases.
        /// </summary>
        private SpecialFieldInfo GetSpecialField(NavCalcFormula calcFormula, NavTableInfo baseTable, NavTableInfo navLinkTable, NavFieldInfo field)
        {
            var fieldName = field is NavFlowFieldInfo flowField ? flowField.Id : field.Name;
            var specialFieldType = ConvertFlowTypeToSpecialFieldType(calcFormula.FlowType);

            if (calcFormula.FlowType != FlowType.Exist && calcFormula.FlowType != FlowType.Count)
            {
                var sumField = navLinkTable.NavFields[calcFormula.Field.Value];
                return new SpecialFieldInfo(fieldName, UpdatedExtensionName(navLinkTable, sumField), specialFieldType, calcFormula.ReverseSign);
            }

            return new SpecialFieldInfo(fieldName, UpdatedExtensionName(baseTable, field), specialFieldType, calcFormula.ReverseSign);
        }

        /// <summary>
        /// Same as the NavLinkFilter overload, but the re-targeted filter goes into a plain list.
        /// </summary>
        private bool TryAddFilter(NavFieldInfo baseField, IEnumerable<NavFilterInfo<string>> combinedFlowFilters, IList<NavFilterInfo<string>> specialFieldFilters, NavFieldInfo linkField, bool upperLimitRequired)
        {
            var filter = combinedFlowFilters.FirstOrDefault(f => f.Field == baseField);

            if (filter != null)
            {
                var recastedFilter = new NavFilterInfo<string>(linkField, filter.Value, upperLimitRequired);

                specialFieldFilters.Add(recastedFilter);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any flow type not listed, including Sum, maps to SpecialFieldType.Sum.
        /// </summary>
        private SpecialFieldType ConvertFlowTypeToSpecialFieldType(FlowType flowType)
        {
            switch (flowType)
            {
                case FlowType.Average:
                    return SpecialFieldType.Average;
                case FlowType.Max:
                    return SpecialFieldType.Max;
                case FlowType.Exist:
                    return SpecialFieldType.Exist;
                case FlowType.Lookup:
                    return SpecialFieldType.Lookup;
                case FlowType.Min:
                    return SpecialFieldType.Min;
                case FlowType.Count:
                    return SpecialFieldType.Count;
                default:
                    return SpecialFieldType.Sum;
            }
        }
    }
}
