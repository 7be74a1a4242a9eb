/*
 * Translates filter expressions into SQL WHERE text with a recursive-descent parser over a
 * FilterTokenizer. '|' becomes OR and '&' becomes AND, which binds tighter; parentheses are
 * copied, and each comparison, range or bare literal becomes a comparison on the current field,
 * with wildcard, case and null handling. Build resets the format and table, parses string filters
 * and then array filters, and joins each filter as a parenthesised clause with AND. Per-filter
 * state (field, table, flags, quoting) lives in instance properties that the parse steps set and
 * read in sequence, so one instance must not run two builds at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Ado
{
    internal class SqlWhereTerm
    {
        private FilterTokenizer Tokenizer { get; set; }
        private AdoDataSourceSchema Schema { get; set; }
        private AdoTableInfo Table { get; set; }
        private FieldInfo FilterField { get; set; }
        private FieldFormats FieldFormat { get; set; }
        /// <summary>
        /// Set by ParseLiteral for quoted or "@@"-escaped literals, so their * and ? stay literal;
        /// CheckReplaceWildcard reads it and clears it.
        /// </summary>
        private bool LastLiteralQuoted { get; set; }
        /// <summary>
        /// Set by ParseLiteral and read by BuildFieldExpression to wrap the field in the upper-case
        /// function; AppendSqlExpression clears it after each comparison.
        /// </summary>
        private bool CaseInsensitive { get; set; }
        private bool IsTimeFilter { get; set; }
        private bool IsCodeFilter { get; set; }
        private bool IsSqliteDataSource { get; }

        public SqlWhereTerm(AdoDataSourceSchema schema)
        {
            Schema = schema ?? throw new ArgumentNullException(nameof(schema));
            Tokenizer = new FilterTokenizer();
            IsSqliteDataSource = schema.IsSqliteSchema;
        }

        public string Build(AdoTableInfo table, StringFilterCollection stringFilters, ArrayFilterCollection arrayFilters = null, FieldFormats fieldFormat = FieldFormats.Default, IEnumerable<QueryTable> joinTables = null)
        {
            if (table == null)
                throw new ArgumentNullException(nameof(table));

            StringBuilder whereTerm = new StringBuilder();
            // FieldFormat is reset on every call, but GetTable may switch it to Qualified, and it
            // then stays Qualified for every later filter in the same call.
            FieldFormat = fieldFormat;
            Table = table;

            // Table must already be assigned here, because GetField falls back to Table.Fields
            // when there are no join tables.
            ParseStringFilters(whereTerm, table, stringFilters, joinTables);
            ParseArrayFilters(whereTerm, table, arrayFilters);

            // Each filter is followed by " AND ", which is exactly five characters, so removing
            // the last five strips the trailing one; "(A) AND (B) AND " becomes "(A) AND (B)".
            // With no filters, an empty string is returned.
            return whereTerm.Length > 0 ? whereTerm.Remove(whereTerm.Length - 5, 5).ToString() : string.Empty;
        }

        public string Build(AdoTableInfo table, IEnumerable<FilterInfo<string>> stringFilters, IEnumerable<FilterInfo<string[]>> arrayFilters = null, FieldFormats fieldFormat = FieldFormats.Default, IEnumerable<QueryTable> joinTables = null)
        {
            StringBuilder whereTerm = new StringBuilder();
            FieldFormat = fieldFormat;
            Table = table;

            ParseStringFilters(whereTerm, stringFilters, joinTables);
            ParseArrayFilters(whereTerm, arrayFilters);

            return whereTerm.Length > 0 ? whereTerm.Remove(whereTerm.Length - 5, 5).ToString() : string.Empty;
        }

        public string Build(IEnumerable<FilterInfo<string>> stringFilters, IEnumerable<FilterInfo<string[]>> arrayFilters = null, FieldFormats fieldFormat = FieldFormats.Default)
        {
            return Build(null, stringFilters, arrayFilters, fieldFormat);
        }

        private void ParseStringFilters(StringBuilder whereTerm, AdoTableInfo table, StringFilterCollection stringFilters, IEnumerable<QueryTable> queryTables)
        {
            if (stringFilters == null)
                return;

            List<FilterInfo<string>> filters = new List<FilterInfo<string>>();
            // Each field name is resolved now, across the join tables if any are given, and an
            // unknown name throws InvalidFieldException.
            foreach (StringFilterPair filterPair in stringFilters)
                filters.Add(new FilterInfo<string>(GetField(filterPair.Field, queryTables), filterPair.Value, false, filterPair.IsTimeFilter, filterPair.IsCodeFilter));

            ParseStringFilters(whereTerm, filters, queryTables);
        }

        private void ParseStringFilters(StringBuilder whereTerm, IEnumerable<FilterInfo<string>> filters, IEnumerable<QueryTable> queryTables)
        {
            if (filters == null)
                return;

            foreach (FilterInfo<string> filter in filters)
            {
                // Null filters, empty values and pure wildcard filters add nothing to the clause.
                if (filter != null && !string.IsNullOrEmpty(filter.Value) && !filter.Value.IsWildcardFilter())
                {
                    string filterString = filter.Value.StartsWith("||")
                                              ? ParseSubQueryFilter(filter, queryTables)
                                              : ParseStringFilter(filter, queryTables);

                    // An empty result is skipped, so no "() AND " is ever emitted.
                    if (filterString.Length > 0)
                    {
                        whereTerm.Append("(");
                        whereTerm.Append(filterString);
                        whereTerm.Append(") AND ");
                    }
                }
            }
        }

        /// <summary>
        /// Turns a "||" filter into "field IN (rest of the value)"; for example, "||SELECT Id FROM
        /// Orders" gives "Field IN (SELECT Id FROM Orders)". Table is switched to the query table
        /// owning the field only while the field expression is built, then restored.
        /// </summary>
        private string ParseSubQueryFilter(FilterInfo<string> filter, IEnumerable<QueryTable> queryTables = null)
        {
            var currentTable = Table;
            string subQueryFilterString = null;

            if (queryTables != null)
                Table = GetTable(filter.Field.Name, queryTables) ?? currentTable;

            if (IsSubQuery(filter))
            {
                FilterField = filter.Field;
                IsTimeFilter = filter.IsTimeFilter;
                IsCodeFilter = filter.IsCodeFilter;
                // remove the || from the beginning of the filter term
                subQueryFilterString = BuildFieldExpression() + " IN (" + filter.Value.Substring(2) + ")";
            }

            if (queryTables != null)
                Table = currentTable;

            return subQueryFilterString ?? string.Empty;
        }

        private bool IsSubQuery(FilterInfo<string> filter)
        {
            return !(filter == null
                     || string.IsNullOrEmpty(filter.Value)
                     || filter.Value.IsWildcardFilter()
                     || !filter.Value.StartsWith("||"));
        }

        /// <summary>
        /// The instance state is set before the callback is created because the callback reads
        /// Tokenizer, FilterField and the flags. The parse is handed to Schema.TryAddParsedFilter
        /// together with the table, field, format and raw value, and this method returns whatever
        /// that call returns.
        /// </summary>
        private string ParseStringFilter(FilterInfo<string> filter, IEnumerable<QueryTable> queryTables)
        {
            Tokenizer.Filter = filter.Value;
            FilterField = filter.Field;
            IsTimeFilter = filter.IsTimeFilter;
            IsCodeFilter = filter.IsCodeFilter;

            var currentTable = Table;
            if (queryTables != null)
                Table = GetTable(filter.Field.Name, queryTables) ?? currentTable;

            var result = Schema.TryAddParsedFilter(Table, FilterField, FieldFormat, IsTimeFilter, filter.Value, filter.IsCodeFilter, () =>
                {
                    StringBuilder innerWhereTerm = new StringBuilder();
                    if (Tokenizer.MoveNext())
                        ParseTerm(innerWhereTerm);

                    // Tokens left after a complete term, such as an unmatched ")", make the whole
                    // filter invalid.
                    return Tokenizer.HasToken
                               ? throw new InvalidFilterException(Tokenizer.Filter)
                               : innerWhereTerm.ToString();
                });

            if (queryTables != null)
                Table = currentTable;

            return result;
        }

        /// <summary>
        /// Searches the query tables in order, checking each table's own fields and then its join
        /// tables. A match anywhere other than a first table without joins switches FieldFormat to
        /// Qualified, so the field is emitted with its table name. Returns null when no table has
        /// the field.
        /// </summary>
        private QueryTable GetTable(string fieldName, IEnumerable<QueryTable> queryTables)
        {
            FieldInfo field = null;
            var pastFirstTable = false;

            foreach (QueryTable queryTable in queryTables)
            {
                if (queryTable.Fields.TryGetSchemaObject(fieldName, out field))
                {
                    // if we are going to go one table deep then
                    // we need qualified table and field names
                    if (pastFirstTable || queryTable.JoinTables.Count > 0)
                    {
                        FieldFormat = FieldFormats.Qualified;
                    }
                    return queryTable;
                }

                foreach (string joinTableId in queryTable.JoinTables)
                {
                    QueryTable joinTable = queryTables.FirstOrDefault(qt => qt.Id == joinTableId);
                    if (joinTable != null && joinTable.Fields.TryGetSchemaObject(fieldName, out field))
                    {
                        FieldFormat = FieldFormats.Qualified;
                        return joinTable;
                    }
                }
                // we've gone one loop so now all following tables
                // will be joins
                pastFirstTable = true;
            }

            return null;
        }
     
        /// <summary>
        /// Array fields are looked up directly on the given table with no join search, and their
        /// time and code flags are always false.
        /// </summary>
        private void ParseArrayFilters(StringBuilder whereTerm, AdoTableInfo table, ArrayFilterCollection arrayFilters)
        {
            if (arrayFilters == null)
                return;

            List<FilterInfo<string[]>> filters = new List<FilterInfo<string[]>>();
            foreach (FilterPair<string[]> filterTuple in arrayFilters)
                filters.Add(new FilterInfo<string[]>(table.Fields[filterTuple.Field], filterTuple.Value, false, false, false));

            ParseArrayFilters(whereTerm, filters);
        }

        private void ParseArrayFilters(StringBuilder whereTerm, IEnumerable<FilterInfo<string[]>> filters)
        {
            if (filters == null)
                return;

            foreach (FilterInfo<string[]> filter in filters)
            {
                // Empty arrays are skipped, so they add no clause at all.
                if (filter != null && filter.Value.Length > 0)
                {
                    ParseArrayFilter(whereTerm, filter);
                    whereTerm.Append(" AND ");
                }
            }
        }

        /// <summary>
        /// Emits "(field IN (v1, v2, ...))" with each value formatted as a literal for the field.
        /// </summary>
        private void ParseArrayFilter(StringBuilder whereTerm, FilterInfo<string[]> filter)
        {
            IsTimeFilter = filter.IsTimeFilter;
            FilterField = filter.Field;
            IsCodeFilter = filter.IsCodeFilter;

            whereTerm.Append("(");
            whereTerm.AppendFormat("{0} IN ({1})", BuildFieldExpression(), ArrayToSubQuery(filter.Value));
            whereTerm.Append(")");
        }

        /// <summary>
        /// Lowest precedence: '|' separates factors joined with OR. "1|2&amp;3" becomes "f = 1 OR f
        /// = 2 AND f = 3", which SQL's AND-before-OR precedence reads the same way.
        /// </summary>
        private void ParseTerm(StringBuilder term)
        {
            ParseFactor(term);

            while (Tokenizer.CurrentTokenIs("|"))
            {
                Tokenizer.MoveNext();
                term.Append(" OR ");
                ParseFactor(term);
            }
        }

        /// <summary>
        /// '&amp;' binds tighter than '|' because each AND chain is parsed as a single operand of
        /// ParseTerm.
        /// </summary>
        private void ParseFactor(StringBuilder term)
        {
            ParseParens(term);

            while (Tokenizer.CurrentTokenIs("&"))
            {
                Tokenizer.MoveNext();
                term.Append(" AND ");
                ParseParens(term);
            }
        }

        /// <summary>
        /// A "(" starts a nested full term; a missing ")" after it makes the filter invalid.
        /// </summary>
        private void ParseParens(StringBuilder term)
        {
            if (Tokenizer.CurrentTokenIs("("))
            {
                Tokenizer.MoveNext();
                term.Append("(");
                ParseTerm(term);
                if (!Tokenizer.CurrentTokenIs(")"))
                    throw new InvalidFilterException(Tokenizer.Filter);
                Tokenizer.MoveNext();
                term.Append(")");
            }
            else
                ParseCompare(term);
        }

        /// <summary>
        /// Handles three forms: a leading operator with a literal ("&gt;3" becomes "&gt; 3"), a
        /// leading ".." ("..5" becomes "&lt;= 5"), or a literal optionally followed by a range.
        /// </summary>
        private void ParseCompare(StringBuilder term)
        {
            if (Tokenizer.CurrentTokenIs(FilterTokenType.Compare) || Tokenizer.CurrentTokenIs(FilterTokenType.Range))
            {
                string comparison = Tokenizer.Token.Value;
                if (comparison == "..")
                    comparison = "<=";
                
                Tokenizer.MoveNext();
                if (!Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                    throw new InvalidFilterException(Tokenizer.Filter);

                string literal = ParseLiteral();
                AppendSqlExpression(term, comparison, literal);

                return;
            }

            if (!Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                throw new InvalidFilterException(Tokenizer.Filter);

            // Looks one token ahead to tell a range start such as "1..5" from a plain value; when
            // the next token is not a range, it steps back and treats the value as equality.
            Tokenizer.MoveNext();

            if (Tokenizer.CurrentTokenIs(FilterTokenType.Range))
            {
                ParseRange(term);
                return;
            }

            Tokenizer.MovePrevious();
            string literal1 = ParseLiteral();
            AppendSqlExpression(term, "=", literal1);
        }

        /// <summary>
        /// Entered positioned on the ".." token: it steps back to read the lower bound, then the
        /// token after the range. "1..5" gives BETWEEN, or "&gt;= 1 AND &lt;= 5" when the schema
        /// lacks BETWEEN; "1.." with no upper bound gives "&gt;= 1".
        /// </summary>
        private void ParseRange(StringBuilder term)
        {
            Tokenizer.MovePrevious();
            string literal1 = ParseLiteral();

            Tokenizer.MoveNext();
            if (Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
            {
                string literal2 = ParseLiteral();
                // Text fields may use an empty bound such as "''..M"; for other types both bounds
                // must be non-empty.
                if (!Schema.FieldIsText(FilterField))
                {
                    if (string.IsNullOrEmpty(literal1) || string.IsNullOrEmpty(literal2))
                        throw new InvalidFilterException(Tokenizer.Filter);
                }

                if (Schema.Literals.SupportsBetween)
                    AppendSqlExpression(term, "BETWEEN", literal1, literal2);
                else
                {
                    AppendSqlExpression(term, ">=", literal1);
                    term.Append(" AND ");
                    AppendSqlExpression(term, "<=", literal2);
                }
            }
            else
                AppendSqlExpression(term, ">=", literal1);
        }

        /// <summary>
        /// Reads the current literal and advances past it. "@@" takes the rest verbatim as quoted
        /// text. "@" requests case-insensitive matching, applied only to text fields on schemas
        /// with an upper function. Surrounding quotes are stripped and doubled quotes unescaped, so
        /// "'O''Brien'" becomes O'Brien.
        /// </summary>
        private string ParseLiteral()
        {
            string literal = Tokenizer.Token.Value;

            if (literal.StartsWith("@@"))
            {
                LastLiteralQuoted = true;
                literal = literal.Substring(2);
            }
            else
            {
                if (literal.StartsWith("@"))
                {
                    CaseInsensitive = Schema.FieldIsText(FilterField) && Schema.Literals.SupportsToUpper;
                    literal = literal.Substring(1);
                }

                if (literal.StartsWith(@"'") && literal.EndsWith(@"'"))
                {
                    // A lone "'" both starts and ends with a quote, so it is rejected here instead
                    // of being cut to a negative length.
                    if (literal.Length < 2 || literal == "'")
                        throw new InvalidFilterException(Tokenizer.Filter);

                    LastLiteralQuoted = true;
                    literal = literal.Substring(1, literal.Length - 2);
                    literal = literal.Replace("''", "'");
                }
            }

            // Code filters always compare case-insensitively, whatever the prefix.
            if (IsCodeFilter)
            {
                CaseInsensitive = true;
            }
            
            Tokenizer.MoveNext();
            return literal;
        }

        private void AppendSqlExpression(StringBuilder term, string comparison, string literal1, string literal2 = null)
        {
            StringBuilder whereTerm = new StringBuilder();

            var origComparison = comparison;
            // When wildcards are found, the value is already formatted as a LIKE pattern and the
            // operator is changed, so FormatLiteral is skipped.
            if (!CheckReplaceWildcard(ref literal1, ref comparison))
                literal1 = FormatLiteral(literal1);

            if (CaseInsensitive)
                literal1 = literal1.ToUpper();

            // An empty value emits no comparison, which leaves only the null test added below.
            if (!string.IsNullOrEmpty(literal1))
                whereTerm.AppendFormat("{0} {1} {2}", BuildFieldExpression(), comparison, literal1);

            // The upper bound gets its own wildcard check; if it contains wildcards, the result
            // becomes "(f BETWEEN a AND b OR f LIKE b)".
            if (comparison == "BETWEEN")
            {
                origComparison = "=";
                if (!CheckReplaceWildcard(ref literal2, ref origComparison))
                    literal2 = FormatLiteral(literal2);

                if (CaseInsensitive)
                    literal2 = literal2.ToUpper();

                whereTerm.AppendFormat(" AND {0}", literal2);

                if (origComparison == "LIKE")
                {
                    whereTerm = new StringBuilder(string.Format("({0} OR {1} LIKE {2})", whereTerm, BuildFieldExpression(), literal2));
                }
            }
            else if (comparison == "LIKE")
            {
                // A wildcard bound from ">=" or "<=" keeps its strict part as well: "a*.." yields
                // "(f LIKE x OR f > x)", where x is the formatted pattern.
                if (origComparison == ">=" || origComparison == "<=")
                {
                    origComparison = origComparison.Replace("=", string.Empty);
                    whereTerm = new StringBuilder(string.Format("({0} OR {1} {2} {3})", whereTerm, BuildFieldExpression(), origComparison, literal1));
                }
            }

            // When blanks match null, null tests are added. Otherwise an empty value has produced
            // no comparison at all, so it is rejected.
            if (Schema.BlankMatchesNull)
                AppendNullFilterExpression(whereTerm, origComparison, literal1);
            else if (string.IsNullOrEmpty(literal1))
                throw new InvalidBlankFilterException();

            // Cleared only after every BuildFieldExpression call for this comparison, so an "@"
            // affects only its own literal.
            CaseInsensitive = false;
            term.Append(whereTerm);
        }

        /// <summary>
        /// The field is formatted without the time flag or upper-case wrapper. An empty quoted
        /// literal or empty GUID adds "AND f IS NOT NULL" for "&lt;&gt;" or "OR f IS NULL" for
        /// equality-style operators. A value that produced no comparison becomes a bare IS NULL or
        /// IS NOT NULL test. "&lt;" and "&lt;=" on other values also match nulls.
        /// </summary>
        private void AppendNullFilterExpression(StringBuilder term, string op, string literal1)
        {
            var fieldString = Schema.FormatField(Table, FilterField, FieldFormat, false);
            var nullString = string.Format("{0} IS NULL", fieldString);
            var notNullString = string.Format("{0} IS NOT NULL", fieldString);

            if (literal1 == "''" || IsEmptyGuid(literal1))
            {
                if (op == "<>")
                    AppendExpression(term, "AND", notNullString);
                else if (op.Contains("=") || op == "BETWEEN")
                    AppendExpression(term, "OR", nullString);
            }
            else if (string.IsNullOrEmpty(literal1))
            {
                if (op == "<>")
                    term.Append(notNullString);
                else if (op.Contains("="))
                    term.Append(nullString);
            }
            else if (op == "<" | op == "<=")
            {
                AppendExpression(term, "OR", nullString);
            }
        }

        /// <summary>
        /// Inserting "(" at position 0 wraps the whole existing expression, so "x" becomes "(x OR f
        /// IS NULL)".
        /// </summary>
        private void AppendExpression(StringBuilder term, string keyword, string expression)
        {
            term.Insert(0, "(");
            term.Append(" ");
            term.Append(keyword);
            term.Append(" ");
            term.Append(expression);
            term.Append(")");
        }

        private string BuildFieldExpression()
        {
            string fieldExpression = Schema.FormatField(Table, FilterField, FieldFormat, IsTimeFilter);

            // SQLite code filters use the JETCODE collation in place of the upper-case wrapper;
            // SQLite accepts that name only if a collation of that name is defined on the
            // connection.
            if (IsCodeFilter && IsSqliteDataSource)
            {
                fieldExpression = fieldExpression + " COLLATE JETCODE";
            }
            else if (CaseInsensitive)
            {
                fieldExpression = Schema.Literals.ToUpperFunction + "(" + fieldExpression + ")";
            }
            
            return fieldExpression;
        }

        /// <summary>
        /// Only unquoted values containing * or ? are turned into LIKE patterns. "&lt;&gt;" becomes
        /// NOT LIKE, and operators containing "=" become LIKE; "&lt;" and "&gt;" keep their
        /// operator. The quoted flag is cleared on every call, so it never carries over to the next
        /// literal.
        /// </summary>
        private bool CheckReplaceWildcard(ref string value, ref string op)
        {
            bool newOp = false;
            if (!LastLiteralQuoted && (value.Contains("*") || value.Contains("?")))
            {
                value = Schema.FormatLikeString(value, FilterField.Type);
                if (op == "<>")
                    op = "NOT LIKE";
                else if (op.Contains("="))
                    op = "LIKE";

                newOp = true;
            }

            LastLiteralQuoted = false;
            return newOp;
        }

        /// <summary>
        /// For numeric fields, a caption is replaced by its code first; if a caption "Open" maps to
        /// 1, the literal "Open" becomes "1" before the schema formats it.
        /// </summary>
        private string FormatLiteral(string literal)
        {
            if (Schema.FieldIsNumeric(FilterField))
            {
                int? code = FilterField.GetCaptionValue(literal);

                if (code != null)
                    literal = code.ToString();
            }

            return Schema.FormatLiteral(FilterField, literal, IsTimeFilter);
        }

        /// <summary>
        /// Null and empty entries are skipped, and the trailing ", " is removed, so ["a", "", "b"]
        /// yields the two formatted literals separated by ", ".
        /// </summary>
        private string ArrayToSubQuery(string[] filterValues)
        {
            StringBuilder subquery = new StringBuilder();

            for (int i = 0; i < filterValues.Length; i++ )
            {
                if (!string.IsNullOrEmpty(filterValues[i]))
                {
                    subquery.Append(FormatLiteral(filterValues[i]));

                    subquery.Append(", ");
                }
            }

            if (subquery.Length > 2)
                subquery.Remove(subquery.Length - 2, 2);

            return subquery.ToString();
        }

        /// <summary>
        /// Applies only to GUID fields. Surrounding quotes are stripped and the text compared with
        /// Guid.Empty's string form, so an empty GUID gets the same null handling as a blank value.
        /// </summary>
        private bool IsEmptyGuid(string literal)
        {
            if (Schema.FieldIsGuid(FilterField))
            {
                var trimmedLiteral = literal.Trim(new[] {'\''});
                return trimmedLiteral == Guid.Empty.ToString();
            }

            return false;
        }

        /// <summary>
        /// Uses the same search order as GetTable, but leaves FieldFormat unchanged and throws
        /// InvalidFieldException instead of returning null.
        /// </summary>
        private FieldInfo GetField(string fieldName, IEnumerable<QueryTable> queryTables)
        {
            FieldInfo field = null;

            if (queryTables == null)
                return Table.Fields[fieldName];

            foreach (QueryTable queryTable in queryTables)
            {
                if (queryTable.Fields.TryGetSchemaObject(fieldName, out field))
                    return field;

                foreach (string joinTableId in queryTable.JoinTables)
                {
                    QueryTable joinTable = queryTables.FirstOrDefault(qt => qt.Id == joinTableId);
                    if (joinTable != null && joinTable.Fields.TryGetSchemaObject(fieldName, out field))
                        return field;
                }
            }

            throw new InvalidFieldException(fieldName);
        }
    }
}
