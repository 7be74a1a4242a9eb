/*
 * Expands a user-supplied "SQL=" SELECT template into runnable SQL. The raw text is checked
 * against a SELECT-only pattern and a keyword blacklist, then the prefix is stripped. Next,
 * %FilterN% tags are replaced by WHERE terms built from the caller's filters, and the %Sort% tag
 * is replaced by a field list. Field names arrive coded as group digit, category letter, '=' and
 * column, which ParseField turns into a group id and a schema FieldInfo. Filters are bucketed into
 * FilterGroup objects keyed by digits found in the template, and a group yielding no term has its
 * tag removed with the neighbouring AND, OR or WHERE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;
using Regex = GartaDex.Regex;

namespace Telrirex.Data.Ado
{
    /// <summary>
    /// Evaluates the SQL Equals Filter. This class is static.
    /// </summary>
    internal static class SqlEquals
    {
        /// <summary>
        /// Defines the SQL Equals Prefix.
        /// </summary>
        public static string Prefix = "SQL=";

        /// <summary>
        /// Shared by every pattern in this class. Matching ignores case under the invariant
        /// culture, so tags, keywords and the prefix match in any casing.
        /// </summary>
        private static readonly RegexOptions RegexOptions = RegexOptions.IgnoreCase 
                                                          | RegexOptions.CultureInvariant;
        /// <summary>
        /// Formats the specified schema, string filters, and query.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="stringFilters">The string filters.</param>
        /// <param name="arrayFilters">The array filters.</param>
        /// <param name="sortFields">The sort fields.</param>
        /// <param name="sqlQuery">The SQL query.</param>
        public static string Format(AdoDataSourceSchema schema, StringFilterCollection stringFilters, ArrayFilterCollection arrayFilters, SortFieldCollection sortFields, string sqlQuery)
        {
            // An empty query is also rejected with ArgumentNullException, not only a null one.
            if (schema == null) {
                throw new ArgumentNullException("schema");
            }

            if (String.IsNullOrEmpty(sqlQuery)) {
                throw new ArgumentNullException("sqlQuery");
            }

            // The prefix test is case-insensitive, so "sql=" is accepted. Validation then runs
            // before the prefix is stripped, because its pattern expects the leading SQL= to be
            // present.
            if (sqlQuery.StartsWith(Prefix, StringComparison.InvariantCultureIgnoreCase) == false) {
                throw new ArgumentException(String.Format("The query must begin with \"{0}\".", Prefix), "sqlQuery");
            }

            // First, enforce SELECT ... SQL ONLY
            // Exclude anything that might lead to SQL injection
            ValidateSqlQuery(sqlQuery);

            // Strip out the SQL= prefix.
            sqlQuery = sqlQuery.Substring(Prefix.Length).Trim();

            // Parse out the filter groups and substitute the filters.
            sqlQuery = SubstituteFilters(schema, stringFilters, arrayFilters, sqlQuery);

            // Perform the sort field substitution.
            sqlQuery = SubstituteSortFields(schema, sortFields, sqlQuery);

            // The returned text has the prefix removed and its filter and sort tags expanded.
            return sqlQuery;
        }

        private static void ValidateSqlQuery(string sqlQuery)
        {
            // The whole string, prefix included, must read SQL=, optional whitespace, SELECT, then
            // whitespace or '('. For example, "SQL= SELECT(a) ..." passes, while "SQL=WITH x AS
            // ..." throws InvalidSqlEqualsSyntaxException.
            if (Regex.IsMatch(sqlQuery, @"^SQL=[\s]*SELECT[\s(]+.*$", RegexOptions) == false) {
                throw new InvalidSqlEqualsSyntaxException();
            }

            // Any semicolon, or any listed keyword standing as a whole word, rejects the query,
            // and the exception carries the matched text. Because of the word boundaries, a column
            // named LastUpdate does not trip UPDATE, but a bare UPDATE anywhere does.
            Match redflag = Regex.Match(sqlQuery, @"([;]+|\b(ALTER|CREATE|DELETE|DROP|INSERT|UPDATE|TRUNCATE|GRANT|REVOKE)\b)", RegexOptions);
            if (redflag.Success) {
                throw new InvalidSqlEqualsKeywordException(redflag.Value);
            }
        }

        private static string SubstituteFilters(AdoDataSourceSchema schema, StringFilterCollection stringFilters, ArrayFilterCollection arrayFilters, string sqlQuery)
        {
            // Groups exist only for digits found in tags. Filters whose group digit has no tag in
            // the template are therefore dropped while being grouped.
            FilterGroupCollection filterGroups = GetFilterGroups(sqlQuery);

            GroupStringFilters(schema, stringFilters, filterGroups);
            GroupArrayFilters(schema, arrayFilters, filterGroups);
            
            SqlWhereTerm sqlWhereTerm = new SqlWhereTerm(schema);

            foreach (FilterGroup filterGroup in filterGroups) {
                // Each call builds one term from all string and array filters of a single group
                // together, with FieldFormats.None every time.
                string value = sqlWhereTerm.Build(filterGroup.GetStringFilters(), filterGroup.GetArrayFilters(), FieldFormats.None);

                if (String.IsNullOrEmpty(value) == false) {
                    // A non-empty term is wrapped in parentheses before it replaces the tag. This
                    // way a term such as "a = 1 OR b = 2" keeps its own grouping next to the
                    // template's AND/OR.
                    value = String.Format("({0})", value);
                    sqlQuery = JetTags.Replace(sqlQuery, value, "%Filter{0}%", filterGroup.Id);
                } else {
                    // An empty group removes its tag: first the form where the tag precedes
                    // AND/OR, then the form where it follows WHERE/AND/OR. Trace: in "... FROM t
                    // WHERE %Filter1% ORDER BY x" no AND/OR follows the tag, so the second pass
                    // removes " WHERE %Filter1%", leaving "... FROM t ORDER BY x".
                    sqlQuery = SubtituteEmptyFilter(sqlQuery, filterGroup.Id, true);
                    sqlQuery = SubtituteEmptyFilter(sqlQuery, filterGroup.Id, false);
                }
            }

            return sqlQuery;
        }

        private static string SubtituteEmptyFilter(string sqlQuery, int filterGroupId, bool leftOfKeyword)
        {
            // openTag matches any %word% tag; whether it belongs to the wanted group is checked
            // afterwards through JetTags.AreEqual.
            const string openTag = @"(?<tag>%[\w]+%)";

            // The left form consumes the tag, any parentheses around it, and the following AND/OR
            // with one trailing whitespace character. The right form consumes one leading
            // whitespace character, the preceding WHERE/AND/OR, and the tag with its parentheses.
            string pattern = leftOfKeyword ? String.Format(@"(?<leftParens>(\(+\s*)*){0}(?<rightParens>(\s*\)+)*)[\s]+(AND|OR)\s", openTag)
                                           : String.Format(@"\s(WHERE|AND|OR)[\s]+(?<leftParens>(\(+\s*)*){0}(?<rightParens>(\s*\)+)*)", openTag);

            foreach (Match match in Regex.Matches(sqlQuery, pattern, RegexOptions)) {
                if (match.Success && JetTags.AreEqual(match.Groups["tag"].Value, "%Filter{0}%", filterGroupId)) {
                    // The generic tag group is swapped for this tag's literal text, so the replace
                    // below hits only this group's tag and not other tags in the same position.
                    pattern = pattern.Replace(openTag, match.Groups["tag"].Value);

                    int leftParenthesisCount = match.Groups["leftParens"].Value.Count(c => c == '(');
                    int rightParenthesisCount = match.Groups["rightParens"].Value.Count(c => c == ')');

                    // Unbalanced parentheses removed with the tag are put back. Left form: "WHERE
                    // ((%Filter1% AND a=1) OR b=2)" has two '(' and no ')', so delta 2 gives
                    // "WHERE ((a=1) OR b=2)". Right form: "a=1 AND %Filter1%)" has delta 1 and
                    // becomes "a=1)".
                    var delta = leftOfKeyword ? leftParenthesisCount - rightParenthesisCount : rightParenthesisCount - leftParenthesisCount;
                    // A negative delta stops without changing the query, so this pass leaves the
                    // tag where it is.
                    if (delta < 0) {
                        break;
                    }

                    string replacement = new String(leftOfKeyword ? '(' : ')', delta);

                    sqlQuery = Regex.Replace(sqlQuery, pattern, replacement, RegexOptions);
                    // Only the first match belonging to this group is examined, but the replace
                    // runs over the whole query with the specialised pattern.
                    break;
                }
            }

            return sqlQuery;
        }

        private static FilterGroupCollection GetFilterGroups(string sqlQuery)
        {
            FilterGroupCollection filterGroups = new FilterGroupCollection();

            // The last digit before the closing % is read as the group id, so ids range from 0 to
            // 9. JetTags.AreEqual then confirms the tag is that group's filter tag: "%Filter3%"
            // gives group 3, and %Sort% never matches because it has no digit.
            foreach(Match match in Regex.Matches(sqlQuery, @"%[\w]+(?<groupId>\d)%", RegexOptions)) {
                int groupId = Int32.Parse(match.Groups["groupId"].Value);
                if (JetTags.AreEqual(match.Value, "%Filter{0}%", groupId)) {
                    filterGroups.Add(groupId);
                }
            }

            return filterGroups;
        }

        private static void GroupStringFilters(AdoDataSourceSchema schema, StringFilterCollection stringFilters, FilterGroupCollection filterGroups)
        {
            // Casting to object forces a reference null check that bypasses any == overload on the
            // collection. A null collection simply adds nothing.
            if ((object)stringFilters != null) {
                foreach (StringFilterPair stringFilter in stringFilters) {
                    FilterField filterField = ParseField(schema, stringFilter.Field);
                    // Each pair's Field is the coded string parsed by ParseField, and its value is
                    // passed in unchanged. The filter is kept only if its group exists.
                    FilterInfo<string> filterInfo = new FilterInfo<string>(filterField.Field, stringFilter.Value, false, false, false);
                    filterGroups.AddFilterTo(filterField.GroupId, filterInfo);
                }
            }
        }

        private static void GroupArrayFilters(AdoDataSourceSchema schema, ArrayFilterCollection arrayFilters, FilterGroupCollection filterGroups)
        {
            if ((object)arrayFilters != null) {
                // Mirrors GroupStringFilters, except each value is a string array and lands in the
                // group's array list.
                foreach (ArrayFilterPair arrayFilter in arrayFilters) {
                    FilterField filterField = ParseField(schema, arrayFilter.Field);
                    FilterInfo<string[]> filterInfo = new FilterInfo<string[]>(filterField.Field, arrayFilter.Value, false, false, false);
                    filterGroups.AddFilterTo(filterField.GroupId, filterInfo);
                }
            }
        }

        private static string SubstituteSortFields(AdoDataSourceSchema schema, SortFieldCollection sortFields, string sqlQuery)
        {
            StringBuilder fieldInfo = new StringBuilder();

            // Builds a comma-separated sort list. Trace: "1S=Name" ascending then "1D=Created"
            // descending gives "Name, Created DESC". The group digit and type letter must be
            // present, but only the column name is used here.
            if (sortFields != null && sortFields.Count > 0) {
                int count = 1;
                foreach (SortField sortField in sortFields) {
                    // Any sort field with the Sum flag set aborts the whole substitution with an
                    // exception.
                    if ((sortField.SortType & SortTypes.Sum) == SortTypes.Sum) {
                        throw new InvalidSqlEqualsSortBySumException();
                    }

                    FilterField filterField = ParseField(schema, sortField.Name);
                    // The column must be a plain or dotted identifier; anything else, such as
                    // "Name DESC" with its space, throws.
                    if (IsColumnIdentifier(filterField.Field.Name) == false) {
                        throw new InvalidSqlEqualsFilterFieldFormatException(sortField.Name);
                    }

                    fieldInfo.Append(filterField.Field.Name);

                    // DESC is written only when SortType equals Descending exactly. Any other
                    // value, including Descending combined with another flag, sorts ascending.
                    if (sortField.SortType == SortTypes.Descending) {
                        fieldInfo.Append(" DESC");
                    }

                    // The running count is compared with the collection size, so no separator
                    // follows the last field.
                    if (count < sortFields.Count) {
                        fieldInfo.Append(", ");
                    }

                    count++;
                }

                sqlQuery = JetTags.Replace(sqlQuery, fieldInfo.ToString(), "%Sort%");
            }

            // A %Sort% tag still present throws. This happens, for example, when the template
            // contains the tag but no sort fields were passed.
            if (Regex.IsMatch(sqlQuery, @"%Sort%", RegexOptions)) {
                throw new InvalidSqlEqualsSortTagException();
            }

            return sqlQuery;
        }

        private static bool IsColumnIdentifier(string name)
        {
            // An identifier part is one of three forms: word characters plus @, # and $; a
            // [bracketed] name with ]] as an escaped bracket; or a "quoted" name with doubled
            // quotes. Parts may be joined by dots with optional spaces, so dbo.[Order Date] passes
            // while Name; DROP fails.
            const string part = @"(?:[\w@#$]+|\[(?:[^\]]|\]\])+\]|""(?:[^""]|"""")+"")";

            // A null or empty name fails before the pattern runs.
            return String.IsNullOrEmpty(name) == false
                && Regex.IsMatch(name, String.Format(@"\A{0}(?:\s*\.\s*{0})*\z", part), RegexOptions);
        }

        private static FilterField ParseField(AdoDataSourceSchema schema, string fieldString)
        {
            if (String.IsNullOrEmpty(fieldString)) {
                throw new ArgumentNullException("fieldString");
            }

            // The expected form is one digit, one category letter from S, D, N, B or G, '=', then
            // the column. Trace: "2D=OrderDate" gives group 2, the Date category and field
            // "OrderDate". Case is ignored, so "2d=OrderDate" parses too.
            Match match = Regex.Match(fieldString, @"^(?<group>\d{1})(?<type>[SDNBG]{1})=(?<field>.+)$", RegexOptions);
            if (match.Success) {
                int groupId = Convert.ToInt32(match.Groups["group"].Value);
                string fieldName = match.Groups["field"].Value;
                FieldCategories fieldCategory = GetFieldCategory(match.Groups["type"].Value);

                // The schema's CreateField turns the category into the concrete field type;
                // SqlDataSourceSchema, for instance, maps D to SqlDbType.Date.
                FieldInfo fieldInfo = schema.CreateField(fieldName, fieldCategory);

                return new FilterField(groupId, fieldInfo);
            }

            // A string outside the coded form, such as a bare column name, throws.
            throw new InvalidSqlEqualsFilterFieldFormatException(fieldString);
        }

        private static FieldCategories GetFieldCategory(string category)
        {
            // Letters are compared case-insensitively to match the regex. No letter maps to
            // FieldCategories.Decimal, and the final throw is reached only for letters outside the
            // set.
            if (String.Compare(category, "S", StringComparison.InvariantCultureIgnoreCase) == 0) {
                return FieldCategories.String;
            } else if (String.Compare(category, "D", StringComparison.InvariantCultureIgnoreCase) == 0) {
                return FieldCategories.Date;
            } else if (String.Compare(category, "B", StringComparison.InvariantCultureIgnoreCase) == 0) {
                return FieldCategories.Boolean;
            } else if (String.Compare(category, "N", StringComparison.InvariantCultureIgnoreCase) == 0) {
                return FieldCategories.Numeric;
            } else if (String.Compare(category, "G", StringComparison.InvariantCultureIgnoreCase) == 0) {
                return FieldCategories.Guid;
            }

            throw new ArgumentException(String.Format("Field category {0} is unrecognized.", category));
        }

        /// <summary>
        /// Holds the groups keyed by their single-digit id, and enumerates the FilterGroup values
        /// of that dictionary.
        /// </summary>
        private class FilterGroupCollection : IEnumerable<FilterGroup>
        {
            private LargeDictionary<int, FilterGroup> FilterGroups { get; set; }

            public FilterGroupCollection()
            {
                FilterGroups = new LargeDictionary<int, FilterGroup>();
            }

            public void Add(int group)
            {
                // GetFilterGroups calls this for every matching tag occurrence, so the same id can
                // arrive more than once. Registration goes through TryAdd, with the group built by
                // the factory.
                FilterGroups.TryAdd(group, () => new FilterGroup(group), null);
            }

            public void AddFilterTo(int group, FilterInfo<string> filter)
            {
                // Filters for a group with no tag in the template are discarded without error.
                if (FilterGroups.ContainsKey(group)) {
                    FilterGroups[group].AddFilter(filter);
                }
            }

            public void AddFilterTo(int group, FilterInfo<string[]> filter)
            {
                if (FilterGroups.ContainsKey(group)) {
                    FilterGroups[group].AddFilter(filter);
                }
            }

            public IEnumerator<FilterGroup> GetEnumerator()
            {
                return FilterGroups.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Collects one group's string and array filters so SqlWhereTerm can build them into a
        /// single term.
        /// </summary>
        private class FilterGroup
        {
            public int Id { get; private set; }
            private List<FilterInfo<string>> StringFilters { get; set; }
            private List<FilterInfo<string[]>> ArrayFilters { get; set; }

            public FilterGroup(int id)
            {
                Id = id;
                StringFilters = new List<FilterInfo<string>>();
                ArrayFilters = new List<FilterInfo<string[]>>();
            }

            public void AddFilter(FilterInfo<string> filter)
            {
                StringFilters.Add(filter);
            }

            public void AddFilter(FilterInfo<string[]> filter)
            {
                ArrayFilters.Add(filter);
            }

            public FilterInfo<string>[] GetStringFilters()
            {
                // ToArray returns a copy, so callers cannot alter the group's own lists.
                return StringFilters.ToArray();
            }

            public FilterInfo<string[]>[] GetArrayFilters()
            {
                return ArrayFilters.ToArray();
            }
        }

        /// <summary>
        /// Result of ParseField: the group digit together with the FieldInfo built by the schema.
        /// </summary>
        private class FilterField
        {
            public int GroupId { get; private set; }
            public FieldInfo Field { get; private set; }

            public FilterField(int groupId, FieldInfo field)
            {
                GroupId = groupId;
                Field = field;
            }
        }
    }
}
