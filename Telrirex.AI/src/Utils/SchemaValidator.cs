/*
 * Checks AI-produced table, join, filter, group, subtotal and aggregate specs against the schema
 * of the default web service data source, and throws ArgumentException when a table or field can't
 * be found. It also rewrites field tokens in place to their schema captions. ValidatePayloadSpecs
 * first resolves each table's fields and records the tables it found; joins and filters are then
 * checked only against those recorded tables. ValidateGroupBuilderSpecs canonicalizes group fields
 * to captions, and subtotal and aggregate fields to "Table.Caption". It does this through
 * ResolveFieldSpecToQualifiedCaption, which tries TryParseQualifiedSpec before searching the
 * listed tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Framework;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.AI.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;


namespace Telrirex.AI.Utils
{
    /// <summary>
    /// Verifies that the AI‑emitted tables and fields actually exist in the current
    /// Business Central database schema.
    /// </summary>
    public static class SchemaValidator
    {
        public static void ValidatePayloadSpecs(IEnumerable<TableSpec> tablesSpecs,
                                        IEnumerable<JoinSpec> joinSpecs,
                                        IEnumerable<FilterSpec> filtersSpecs)
        {
            // Requires the default data source to be a NavWebServiceDataSourceInfo; with any other
            // kind, ds is null and reading ds!.Name throws.
            var ds = JetDataSourceSettings.DataSources.Default as NavWebServiceDataSourceInfo;
            var tablesDict = DataSourceManager.Instance.OpenDataSource(ds!.Name, false).Schema.Tables;

            // Keyed by the table token exactly as written in the TableSpec, using the default
            // case-sensitive comparer. Joins and filters must therefore spell table names the same
            // way, and a repeated table spec overwrites the earlier entry.
            var tableLookup = new Dictionary<string, TableInfo>();

            // 1. Normalize tables (captions/essential‑tags)
            foreach (var ts in tablesSpecs)
            {
                var tableToken = ts.TableName;
                if (!tablesDict.TryGetSchemaObject(tableToken, out var tableInfo))
                    throw new ArgumentException($"Unknown table: {tableToken}");

                var validCaptions = new List<string>();
                var invalidFields = new List<string>();
                // Each token is matched by caption first and then by schema name, both ignoring
                // case. Either way, the caption is what gets stored, so a token "no." for a field
                // captioned "No." becomes "No.".
                foreach (var fieldToken in ts.Fields)
                {
                    var field = tableInfo.Fields.FirstOrDefault(fi =>
                        fi.Caption.Equals(fieldToken, StringComparison.OrdinalIgnoreCase));
                    if (field != null)
                    {
                        validCaptions.Add(field.Caption);
                        continue;
                    }
                    var byName = tableInfo.Fields.FirstOrDefault(fi =>
                        fi.Name.Equals(fieldToken, StringComparison.OrdinalIgnoreCase));
                    if (byName != null)
                        validCaptions.Add(byName.Caption);
                    else
                        invalidFields.Add(fieldToken);
                }
                // Every bad field of the table is reported in one message. Fields is reassigned
                // only after this check, so a failing table keeps its original list.
                if (invalidFields.Any())
                    throw new ArgumentException($"Table `{tableToken}` doesn't contain fields: {string.Join(", ", invalidFields)}");
                // Mutates the caller's TableSpec, so later steps that read Fields see captions
                // rather than the raw tokens.
                ts.Fields = validCaptions;
                tableLookup[tableToken] = tableInfo;
            }

            // 2. Validate joins on _Captions_ of the join fields
            foreach (var j in joinSpecs)
            {
                var leftTableToken = j.LeftTable;
                var rightTableToken = j.RightTable;
                var leftFieldName = j.LeftField;
                var rightFieldName = j.RightField;

                // Both sides of a join must be tables listed in the table specs; schema tables not
                // listed there are rejected.
                if (!tableLookup.TryGetValue(leftTableToken, out var leftTbl))
                    throw new ArgumentException($"Unknown table in join: {leftTableToken}");
                if (!tableLookup.TryGetValue(rightTableToken, out var rightTbl))
                    throw new ArgumentException($"Unknown table in join: {rightTableToken}");

                // Join fields are matched by caption only, with no fallback to schema name, and
                // they are not rewritten.
                if (!leftTbl.Fields.Any(fi => fi.Caption.Equals(leftFieldName, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException($"Table `{leftTableToken}` doesn't contain join field `{leftFieldName}`");
                if (!rightTbl.Fields.Any(fi => fi.Caption.Equals(rightFieldName, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException($"Table `{rightTableToken}` doesn't contain join field `{rightFieldName}`");
            }

            // 3. Validate filters on _Captions_ of the filter fields
            foreach (var fSpec in filtersSpecs)
            {
                var tableToken = fSpec.TableName;
                var fieldName = fSpec.Field;
                var expr = fSpec.Expression;

                // Filters, like joins, may only reference tables already validated in step 1.
                if (!tableLookup.TryGetValue(tableToken, out var tbl))
                    throw new ArgumentException($"Unknown table in filter: {tableToken}");

                // Filter fields are matched by caption only; a schema name that differs from the
                // caption fails here.
                if (!tbl.Fields.Any(fi => fi.Caption.Equals(fieldName, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException($"Table `{tableToken}` doesn't contain filter field `{fieldName}`");
            }
        }

        /// <summary>
        /// Validates group specs against the live Business Central schema and canonicalizes
        /// field names to their schema captions. GroupSpec.Field accepts schema name or
        /// Caption. Subtotal and aggregate fields are resolved to TableName.FieldCaption.
        /// </summary>
        public static void ValidateGroupBuilderSpecs(IEnumerable<TableSpec> tablesSpecs,
                                                      IEnumerable<GroupSpec> groupSpecs,
                                                      IReadOnlyList<string> subtotalFields,
                                                      IReadOnlyList<AggregateSpec> aggregates)
        {
            var ds = JetDataSourceSettings.DataSources.Default as NavWebServiceDataSourceInfo;
            // Disposed when the method returns, after all resolution has finished.
            using var dataSource = DataSourceManager.Instance.OpenDataSource(ds!.Name, false);
            var tablesDict = dataSource.Schema.Tables;

            // Canonicalize group fields to schema captions
            var canonicalGroups = new List<GroupSpec>();
            // A null groupSpecs leaves canonicalGroups empty and skips the write-back below.
            if (groupSpecs != null)
            {
                foreach (var group in groupSpecs)
                {
                    if (!tablesDict.TryGetSchemaObject(group.TableName, out var tableInfo))
                        throw new ArgumentException($"Unknown table in group: {group.TableName}");
                    var field = tableInfo.Fields.FirstOrDefault(f =>
                        f.Caption.Equals(group.Field, StringComparison.OrdinalIgnoreCase)) ??
                        tableInfo.Fields.FirstOrDefault(f =>
                            f.Name.Equals(group.Field, StringComparison.OrdinalIgnoreCase));
                    if (field == null)
                        throw new ArgumentException($"Table `{group.TableName}` doesn't contain group field `{group.Field}`");
                    // Only tableName and the resolved caption are passed to the new GroupSpec. The
                    // table name keeps the casing the caller used.
                    var parsedSpec = new JObject
                    {
                        ["tableName"] = group.TableName,
                        ["field"] = field.Caption
                    };
                    canonicalGroups.Add(new GroupSpec(parsedSpec));
                }
            }

            // Results are written back only when the caller passed a mutable IList; otherwise the
            // canonical groups are discarded, but validation errors are still thrown.
            if (groupSpecs is IList<GroupSpec> groupList && !groupList.IsReadOnly)
            {
                groupList.Clear();
                foreach (var g in canonicalGroups)
                    groupList.Add(g);
            }

            // Canonicalize subtotal fields to TableName.FieldCaption
            if (subtotalFields != null)
            {
                var canonicalSubtotals = new List<string>();
                foreach (var spec in subtotalFields)
                {
                    // Blank entries are dropped, so the written-back list can be shorter than the
                    // input.
                    if (string.IsNullOrWhiteSpace(spec)) continue;
                    canonicalSubtotals.Add(ResolveFieldSpecToQualifiedCaption(spec, tablesDict, tablesSpecs, "subtotal"));
                }
                // As with groups, a read-only or non-IList collection is validated but left
                // unchanged.
                if (subtotalFields is IList<string> subtotalList && !subtotalList.IsReadOnly)
                {
                    subtotalList.Clear();
                    foreach (var s in canonicalSubtotals)
                        subtotalList.Add(s);
                }
            }

            if (aggregates != null)
            {
                foreach (var a in aggregates)
                {
                    // Aggregates are updated in place; null entries and blank fields are left as
                    // they are.
                    if (a != null && !string.IsNullOrWhiteSpace(a.Field))
                        a.Field = ResolveFieldSpecToQualifiedCaption(a.Field, tablesDict, tablesSpecs, "aggregate");
                }
            }
        }

        /// <summary>
        /// Resolves a field spec to canonical TableName.FieldCaption (qualified).
        /// </summary>
        private static string ResolveFieldSpecToQualifiedCaption(string spec, TableDictionary tablesDict, IEnumerable<TableSpec> tableSpecs, string contextForError)
        {
            // Callers filter out blanks beforehand, so the null return is not reached through
            // them.
            if (string.IsNullOrWhiteSpace(spec)) return null;
            spec = spec.Trim();
            // A spec such as "Customer.Name", where Customer is a listed table, resolves within
            // that table only, and any failure there throws rather than falling back.
            if (TryParseQualifiedSpec(spec, tablesDict, tableSpecs, out var tableName, out var fieldToken))
            {
                if (!tablesDict.TryGetSchemaObject(tableName, out var tableInfoQ))
                    throw new ArgumentException($"Unknown table: {tableName}");
                var field = tableInfoQ.Fields.FirstOrDefault(f =>
                    f.Caption.Equals(fieldToken, StringComparison.OrdinalIgnoreCase)) ??
                    tableInfoQ.Fields.FirstOrDefault(f =>
                        f.Name.Equals(fieldToken, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    throw new ArgumentException($"Table `{tableName}` doesn't contain {contextForError} field `{fieldToken}`");
                // The table part keeps the casing from the spec, while the field part becomes the
                // schema caption.
                return $"{tableName}.{field.Caption}";
            }
            // For an unqualified spec, listed tables are tried in order and the first one with a
            // matching caption or name wins. If "Amount" exists in two listed tables, the earlier
            // TableSpec is used. Listed tables missing from the schema are skipped.
            foreach (var ts in tableSpecs)
            {
                if (!tablesDict.TryGetSchemaObject(ts.TableName, out var tableInfo)) continue;
                var field = tableInfo.Fields.FirstOrDefault(f =>
                    f.Caption.Equals(spec, StringComparison.OrdinalIgnoreCase)) ??
                    tableInfo.Fields.FirstOrDefault(f =>
                        f.Name.Equals(spec, StringComparison.OrdinalIgnoreCase));
                if (field != null)
                    return $"{ts.TableName}.{field.Caption}";
            }
            throw new ArgumentException($"Unknown {contextForError} field: `{spec}`");
        }

        /// <summary>
        /// Parses a qualified TableName.Field spec. Returns true if the string looks like
        /// Table.Field and the table exists in the schema; outputs tableName and fieldToken (schema name, caption, or spaceless).
        /// </summary>
        private static bool TryParseQualifiedSpec(string spec, TableDictionary tablesDict,
            IEnumerable<TableSpec> tableSpecs, out string tableName, out string fieldToken)
        {
            tableName = null;
            fieldToken = null;
            if (string.IsNullOrWhiteSpace(spec)) return false;
            var firstDot = spec.IndexOf('.');
            // The dot must be neither the first nor the last character. "No." has its only dot at
            // the end, so it returns false and is treated as an unqualified caption.
            if (firstDot <= 0 || firstDot >= spec.Length - 1) return false;

            // Only the first dot splits the spec, so "A.B.C" gives the table "A" and the field
            // token "B.C".
            var candidateTable = spec.Substring(0, firstDot).Trim();
            var restAfterTable = spec.Substring(firstDot + 1).Trim();
            // The prefix must name a listed table, ignoring case. "Cust. Ledger" yields the
            // candidate "Cust"; unless that is a listed table, the spec falls through to the
            // unqualified search. A null tableSpecs also returns false.
            if (tableSpecs?.Any(t => t.TableName.Equals(candidateTable, StringComparison.OrdinalIgnoreCase)) != true)
                return false;

            // The table must also exist in the live schema, not just in the specs.
            if (!tablesDict.TryGetSchemaObject(candidateTable, out var _)) return false;

            tableName = candidateTable;
            fieldToken = restAfterTable;
            return true;
        }
    }
}
