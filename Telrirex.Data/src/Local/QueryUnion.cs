using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Local
{
    /// <summary>
    /// Unions multiple queries by converting them to subqueries
    /// and combining filters
    /// </summary>
    internal class QueryUnion
    {
        #region Properties

        /// <summary>
        /// Gets or sets the results of the query union
        /// </summary>
        private Dictionary<string, IQuery> Results
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a list of queries with link filters. This keeps track of link filters
        /// to make sure that the fields are added when iterating over results
        /// </summary>
        private List<IQuery> LinkFilterQueries
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a list of queries with query filters, which should be added last when iterating over results
        /// </summary>
        private List<IQuery> QueryFilterQueries
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value of whether a table has been added with a query
        /// where the type is not TableFields
        /// </summary>
        private Dictionary<string, bool> NonFieldQueryAdded
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum filter length
        /// </summary>
        private int MaxFilterLength
        {
            get;
            set;
        }

        private LocalFilterParser FilterParser
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the QueryUnion class
        /// </summary>
        public QueryUnion(int maxFilterLength, TryCompareLiteralFiltersDelegate tryCompareLiteralFilter)
        {
            // Results holds one merged FieldLookup query per table, keyed by table name.
            Results = new Dictionary<string, IQuery>();
            LinkFilterQueries = new List<IQuery>();
            QueryFilterQueries = new List<IQuery>();
            NonFieldQueryAdded = new Dictionary<string, bool>();
            // Filters longer than this are only handled in GetResults, after all merging is done.
            MaxFilterLength = maxFilterLength;
            FilterParser = new LocalFilterParser(tryCompareLiteralFilter);
        }

        #endregion 

        #region Methods

        /// <summary>
        /// Adds a query to the query union
        /// </summary>
        /// <param name="table">The query's table</param>
        /// <param name="query">The query to be added</param>
        public void Add(string table, IQuery query)
        {
            // only combine filters if it is not the first addition for the table, 
            // and the current query type is not TableFields
            bool unionFilters;
            // This must run before Results[table] is read, because it creates the table's entry on
            // first use.
            AddTable(table, query.QueryType, out unionFilters);

            var resultQuery = Results[table];

            // add the fields from the filter to the query fields if it is a special field query
            if (query.QueryType == QueryTypes.TableFields)
            {
                // TableFields queries add only fields; their filters are not merged into the
                // table's filters.
                AddFieldQuery(query, resultQuery);
                return;
            }

            // otherwise add the query's fields
            query.Fields.ForEach(f => resultQuery.Fields.Add(f));

            // convert any array filters to string filters, which will be combined with the other filters
            ConvertArrayFilters(query.ArrayFilters).ForEach<StringFilterPair>(f => query.StringFilters.Add(f));
            // Array filters are appended first so that they go through the same union and removal
            // rules as string filters.
            CombineFilters(resultQuery.Fields, resultQuery.StringFilters, query.StringFilters, unionFilters);

            if (query.LinkFilters.Count > 0)
            {
                // Link filters wait until GetResults, when all parent tables already have their
                // queries.
                LinkFilterQueries.Add(query);
            }

            var flowFields = from s in query.FlowFields
                select s;

            foreach (var field in flowFields)
            {
                resultQuery.FlowFields.Add(field);
            }

            // Query filters are moved out and added again in GetResults as separate queries for
            // their own tables.
            AddQueryFilters(resultQuery.Fields, resultQuery.StringFilters, query.QueryFilters);
        }

        /// <summary>
        /// Gets the results of all the queries that have been added to the query union
        /// </summary>
        /// <returns>The results of the query union</returns>
        public IEnumerable<IQuery> GetResults()
        {
            // Adds the fields for all queries with link filters
            foreach (var query in LinkFilterQueries)
            {
                // Link filters run before query filters, so the tables they add or extend are
                // present when query filters are merged.
                var linkFilters = from c in query.LinkFilters
                    select c;

                foreach (var filter in linkFilters)
                {
                    AddLinkFilter(query.Table, filter);
                }
            }

            // Perform the query filters last
            for (var i = 0; i < QueryFilterQueries.Count; ++i)
            {
                var query = QueryFilterQueries[i];
                var table = query.Table;

                // A query with a Key is merged into the key's table rather than its own.
                if (query.Key != null)
                {
                    table = query.Key.Table;
                }

                Add(table, query);
            }

            // Runs last, after all unions, since only the final combined filters can be too long.
            RemoveFiltersGreaterThanMaxLength();

            // Create the results
            return Results.Values;
        }

        /// <summary>
        /// Adds a table query type to the query union
        /// </summary>
        /// <param name="table">The query's table</param>
        /// <param name="queryType">The query's type</param>
        /// <param name="unionFilters">Whether the filters should be combined</param>
        private void AddTable(string table, QueryTypes queryType, out bool unionFilters)
        {
            // Filters are unioned only when an earlier non-TableFields query already set them for
            // this table.
            unionFilters = true;

            // if this is the first query for the table, don't union the filters
            if (!Results.ContainsKey(table))
            {
                unionFilters = false;
            }
            // if the current query type is TableFields, and there was already a query of a different query type, don't union the filters
            else if (!NonFieldQueryAdded[table] && queryType != QueryTypes.TableFields)
            {
                unionFilters = false;
            }

            if (!Results.ContainsKey(table))
            {
                NonFieldQueryAdded.Add(table, queryType != QueryTypes.TableFields);
                // Every merged query is a FieldLookup without default sort, whatever type the
                // added queries have.
                Results.Add(table, new QueryInfo(QueryTypes.FieldLookup, table) { ApplyDefaultSort = false });
            }
            else
            {
                NonFieldQueryAdded[table] = NonFieldQueryAdded[table] || queryType != QueryTypes.TableFields;
            }
        }

        /// <summary>
        /// Adds a query of query type TableFields to the query union
        /// </summary>
        /// <param name="query">The query of type TableFields to add</param>
        /// <param name="resultQuery">The query into which the table field query should be added</param>
        private void AddFieldQuery(IQuery query, IQuery resultQuery)
        {
            // add the key
            foreach (var field in query.Key.Fields)
            {
                resultQuery.Fields.Add(field.Id);
            }

            // if there is a filter on the field, create a special field and add it to the query
            if (query.StringFilters.Count > 0)
            {
                // A new GUID gives each filtered flow field a unique name, so two filters on the
                // same field do not collide.
                var field = new SpecialFieldInfo(Guid.NewGuid().ToString(), query.Fields[0], SpecialFieldType.FlowField, false);
                query.StringFilters.ForEach<StringFilterPair>(f => field.Filters.Add(f.Field, f.Value));
                resultQuery.FlowFields.Add(field); 
            }
            else
            {
                // otherwise just add the field
                resultQuery.Fields.Add(query.Fields[0]); 
            }
        }

        /// <summary>
        /// Renames array filters to string filters to be sent as a query
        /// </summary>
        /// <param name="filters">The array filters to rename</param>
        /// <returns>The string filters that have been renamed</returns>
        private StringFilterCollection ConvertArrayFilters(ArrayFilterCollection filters)
        {
            var stringFilters = new StringFilterCollection();

            // add every array filter to the string filters
            foreach (var filter in filters)
            {
                var filterValue = new StringBuilder();

                foreach (var value in filter.Value)
                {
                    if (filterValue.Length > 0)
                    {
                        // Array values become OR alternatives; for example, values 1 and 2 give
                        // "(1)|(2)".
                        filterValue.Append('|');
                    }

                    filterValue.Append(ConvertFilter(value));
                }

                stringFilters.Add(new StringFilterPair(filter.Field, filterValue.ToString(), false, false, false));
            }

            return stringFilters;
        }

        /// <summary>
        /// Returns whether the filter is an empty or wildcard filter
        /// </summary>
        /// <param name="filterValue">The filter value</param>
        /// <returns>True if the filter is empty or wildcard; otherwise, false</returns>
        private bool ShouldRemoveFilter(string filterValue)
        {
            // Empty and wildcard filters do not restrict rows, so they are dropped; the field is
            // still requested.
            return filterValue == "∛" || filterValue.IsWildcardFilter();
        }

        /// <summary>
        /// Combines the filters in the filters object and adds the updated combined filters to the resultFilters object
        /// </summary>
        /// <param name="resultFields">The combined fields collection</param>
        /// <param name="resultFilters">The combined filters collection</param>
        /// <param name="filters">The current query's filters</param>
        /// <param name="unionFilters">Indicates whether the filters should be unioned</param>
        private void CombineFilters(FieldCollection resultFields, StringFilterCollection resultFilters, StringFilterCollection filters, bool unionFilters)
        {
            // Filtered filters are combined by finding the common filter
            for (var i = 0; i < filters.Count; ++i)
            {
                var filter = filters[i];

                // Remove blank filters
                if (ShouldRemoveFilter(filter.Value))
                {
                    // Decrements i so the element that shifts into this index is not skipped.
                    filters.RemoveAt(i--);
                    resultFields.Add(filter.Field);
                    continue;
                }

                resultFields.Add(filter.Field);

                // The first query for a table sets its filters directly; there is nothing to union
                // with yet.
                if (!unionFilters)
                {
                    // dont union the filters, just add it
                    resultFilters.Add(filter.Field, ConvertFilter(filter.Value));
                    continue;
                }

                var resultFilter = resultFilters.FirstOrDefault<StringFilterPair>(f => f.Field == filter.Field);

                if (resultFilter != null)
                {
                    // Unioning ORs the new filter onto the existing one for the same field, so the
                    // combined query returns rows for either query.
                    resultFilter.Value = resultFilter.Value + '|' + ConvertFilter(filter.Value);
                }
                else
                {
                    // if the field doesn't exist in the collection, add it but don't add a filter
                    resultFields.Add(filter.Field);
                }
            }

            if (!unionFilters)
            {
                return;
            }

            // Remove any fields from the filteredFilters collection that no longer have matching currentFilters
            for (var i = 0; i < resultFilters.Count; ++i)
            {
                // A result filter on a field the new query leaves unfiltered must go, or rows this
                // query needs would be excluded.
                if (!filters.All<StringFilterPair>(f => f.Field != resultFilters[i].Field))
                {
                    continue;
                }

                resultFields.Add(resultFilters[i].Field);
                // Decrements i to stay on the element that shifts into the removed slot.
                resultFilters.RemoveAt(i--);
            }
        }

        /// <summary>
        /// Adds a table's link filters to the query
        /// </summary>
        /// <param name="parentTable">The table the link filter belongs to</param>
        /// <param name="baseQuery">The query from which the link filter fields are removed</param>
        /// <param name="linkFilter">The link filter to add</param>
        private void AddLinkFilter(string parentTable, LinkFilterInfo linkFilter, IQuery baseQuery = null)
        {
            // Get the query for the child table, and create one if it doesn't
            // already exist
            bool unionFilters;
            // The linked table is treated as a FieldLookup query, so link filters can union with
            // the table's earlier filters.
            AddTable(linkFilter.LinkTable, QueryTypes.FieldLookup, out unionFilters);
            var resultQuery = Results[linkFilter.LinkTable];

            var parentQuery = Results[parentTable];

            if (baseQuery == null)
            {
                baseQuery = parentQuery;
            }

            // Add the link filter fields to both tables
            foreach (var link in linkFilter.Links)
            {
                resultQuery.Fields.Add(link.Field);
                // Both sides of each link field pair are fetched so that parent and child rows can
                // be joined.
                parentQuery.Fields.Add(link.Value);
            }

            // Move the link filter fields from the base query to the linked query
            foreach (var f in linkFilter.Fields)
            {
                // Removal happens from baseQuery, which stays the outermost parent through nested
                // links, so those fields are fetched from the linked table instead.
                baseQuery.Fields.Remove(f.Id);
                resultQuery.Fields.Add(f.Name);
            }

            var fieldFilters = linkFilter.Fields.Select(f => f.Filters);
            var baseFilters = CombineFilters(resultQuery.Fields, linkFilter.StringFilters, fieldFilters);

            // Combine the fields filter with existing filters
            CombineFilters(resultQuery.Fields, resultQuery.StringFilters, baseFilters, unionFilters);
            
            // And do the rest of the link filters
            foreach (var nestedLinkFilter in linkFilter.NestedLinks)
            {
                // Nested links hang off this linked table; the original base query is passed down
                // so field removal still targets it.
                AddLinkFilter(linkFilter.LinkTable, nestedLinkFilter, baseQuery);
            }
        }

        /// <summary>
        /// Recursively combines field filters from nested link filters
        /// </summary>
        /// <param name="fields">The fields in the current query</param>
        /// <param name="baseFilters">The base string filters</param>
        /// <param name="allFieldFilters">Collections of filters from all fields</param>
        /// <returns>The combined filters</returns>
        private StringFilterCollection CombineFilters(FieldCollection fields, StringFilterCollection baseFilters, IEnumerable<StringFilterCollection> allFieldFilters)
        {
            var combinedFilters = new List<KeyValuePair<string, List<string>>>();

            // Remove empty or wildcard filters
            // Add any other filters to the temporary dictionary
            for (var i = 0; i < baseFilters.Count; ++i)
            {
                var filter = baseFilters[i];

                if (ShouldRemoveFilter(filter.Value))
                {
                    baseFilters.RemoveAt(i--);
                    fields.Add(filter.Field);
                    continue;
                }

                combinedFilters.Add(new KeyValuePair<string, List<string>>(filter.Field, new List<string> { filter.Value }));
            }

            // Combine the array filters with the string filters
            foreach (var filters in allFieldFilters)
            {
                foreach (var filter in filters)
                {
                    // Field filters only extend base filters on the same field; a field filter
                    // with no base filter is ignored.
                    var index = combinedFilters.Find(f => f.Key == filter.Field);

                    // Find returns a default pair with a null key when there is no match, so a
                    // match is detected by comparing to that default.
                    if (!index.Equals(default(KeyValuePair<string, List<string>>)))
                    {
                        index.Value.Add(filter.Value);
                    }
                }
            }

            var arrayFilters = new ArrayFilterCollection();
            // Each field's filter list becomes OR alternatives through ConvertArrayFilters.
            combinedFilters.ForEach(f => arrayFilters.Add(f.Key, f.Value.ToArray()));

            // Combine the array filters into string filters
            return ConvertArrayFilters(arrayFilters);
        }

        /// <summary>
        /// Adds query filters to the queries
        /// </summary>
        /// <param name="fields">The fields of the master query</param>
        /// <param name="resultFilters">The string filters of the master query</param>
        /// <param name="queryFilters">The query filters to add</param>
        private void AddQueryFilters(FieldCollection fields, StringFilterCollection resultFilters, QueryFilterCollection queryFilters)
        {
            // Add the query filters to their queries, and remove them from the master query
            foreach (var f in queryFilters)
            {
                var queryFilter = (QueryFilter)f;
                var sourceFilter = resultFilters.FirstOrDefault<StringFilterPair>(r => r.Field == queryFilter.Field);
                // The field's plain filter is removed here; the subquery added in GetResults takes
                // its place.
                resultFilters.Remove(sourceFilter);

                fields.Add(queryFilter.Field);

                QueryFilterQueries.Add(queryFilter.Query);
            }
        }

        /// <summary>
        /// Removes any filters whose length is greater than the max allowed length
        /// </summary>
        private void RemoveFiltersGreaterThanMaxLength()
        {
            foreach (var table in Results.Keys)
            {
                var query = Results[table];

                // convert filters longer than the maximum to ranges, or remove them
                for (var i = 0; i < query.StringFilters.Count; ++i)
                {
                    var filter = query.StringFilters[i];

                    // Filters at or under the limit are left as they are.
                    if (filter.Value.Length <= MaxFilterLength)
                    {
                        continue;
                    }

                    string newFilter;
                    if (FilterParser.TryParse(table, filter.Field, filter.Value, out newFilter))
                    {
                        filter.Value = newFilter;
                    }
                    else
                    {
                        // A filter that cannot become a range is dropped. The query then returns
                        // more rows than asked for, never fewer.
                        query.StringFilters.RemoveAt(i--);
                    }
                }
            }
        }

        /// <summary>
        /// Renames prefix filters and ranges to the correct filters for the query union
        /// </summary>
        /// <param name="filterValue">The filter to rename</param>
        /// <returns>The renamed filter</returns>
        private string ConvertFilter(string filterValue)
        {
            var builder = new StringBuilder();
            var tokenizer = new FilterTokenizer(filterValue);
            
            // An empty filter gives "()".
            if (tokenizer.MoveNext())
            {
                ParseTerm(tokenizer, builder);
            }

            // wrap entire filter in ()
            builder.Insert(0, FilterTokenizer.LeftParenthesisToken);
            builder.Append(FilterTokenizer.RightParenthesisToken);

            return builder.ToString();
        }

        /// <summary>
        /// Parses a term of the filter.
        /// Term := Factor | Factor | Factor
        /// </summary>
        private void ParseTerm(FilterTokenizer tokenizer, StringBuilder filter)
        {
            ParseFactor(tokenizer, filter);

            while (tokenizer.CurrentTokenIs(FilterTokenizer.OrToken))
            {
                tokenizer.MoveNext();
                filter.Append(FilterTokenizer.OrToken);
                ParseFactor(tokenizer, filter);
            }
        }

        /// <summary>
        /// Parses a factor of the filter.
        /// Factor := Parens | Parens & Parens
        /// </summary>
        private void ParseFactor(FilterTokenizer tokenizer, StringBuilder filter)
        {
            ParseParens(tokenizer, filter);

            while (tokenizer.CurrentTokenIs(FilterTokenizer.AndToken))
            {
                tokenizer.MoveNext();
                filter.Append(FilterTokenizer.AndToken);
                ParseParens(tokenizer, filter);
            }
        }

        /// <summary>
        /// Parses an opening and closing parenthesis
        /// Parens := (Term) | Compare
        /// </summary>
        private void ParseParens(FilterTokenizer tokenizer, StringBuilder filter)
        {
            if (tokenizer.CurrentTokenIs(FilterTokenizer.LeftParenthesisToken))
            {
                tokenizer.MoveNext();
                filter.Append(FilterTokenizer.LeftParenthesisToken);
                ParseTerm(tokenizer, filter);
                filter.Append(FilterTokenizer.RightParenthesisToken);

                // Steps past the closing parenthesis without checking it; this converter assumes
                // filters that are already well formed.
                tokenizer.MoveNext();
            }
            else
            {
                ParseCompare(tokenizer, filter);
            }
        }

        /// <summary>
        /// Parses a comparison filter.
        /// Compare := Operator Literal | Literal Operator Literal .. Operator Literal | Literal .. Literal .. Operator Literal
        /// </summary>
        private void ParseCompare(FilterTokenizer tokenizer, StringBuilder filter)
        {
            if (tokenizer.CurrentTokenIs(FilterTokenType.Operator) || tokenizer.CurrentTokenIs(FilterTokenType.Range))
            {
                var operatorFilter = tokenizer.Token.Value;
                filter.Append(operatorFilter);
                tokenizer.MoveNext();
                ParseLiteral(tokenizer, filter);
            }
            else
            {
                // One token of lookahead tells a plain literal from a literal..literal range.
                tokenizer.MoveNext();

                if (tokenizer.CurrentTokenIs(FilterTokenType.Range))
                {
                    tokenizer.MovePrevious();
                    ParseLiteral(tokenizer, filter);
                    filter.Append(FilterTokenizer.RangeToken);
                    tokenizer.MoveNext();

                    if (tokenizer.CurrentTokenIs(FilterTokenType.Literal))
                    {
                        ParseLiteral(tokenizer, filter);
                    }
                }
                else
                {
                    tokenizer.MovePrevious();
                    ParseLiteral(tokenizer, filter);
                }
            }
        }

        /// <summary>
        /// Parses a literal filter
        /// </summary>
        private void ParseLiteral(FilterTokenizer tokenizer, StringBuilder filter)
        {
            var literal = tokenizer.Token.Value.Trim();
            ParseSpecialCharacterEscape(ref literal);
            filter.Append(literal);
            tokenizer.MoveNext();
        }

        /// <summary>
        /// Parses the special character filter escape @@. Removes the escape, and quotes the literal if it is 
        /// a string
        /// </summary>
        /// <param name="literal">The literal filter to parse</param>
        private void ParseSpecialCharacterEscape(ref string literal)
        {
            if (!literal.StartsWith(FilterTokenizer.SpecialCharactersEscapeToken))
            {
                return;
            }

            // An escape with nothing after it becomes an empty quoted string rather than an empty
            // literal.
            if (literal.Length > FilterTokenizer.SpecialCharactersEscapeToken.Length)
            {
                literal = literal.Substring(FilterTokenizer.SpecialCharactersEscapeToken.Length);
                literal = literal.Quote("'");
            }
            else
            {
                literal = string.Empty.Quote("'");
            }
        }

        #endregion
    }
}
