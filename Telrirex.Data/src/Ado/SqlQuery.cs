/*
 * Turns table query descriptions into SQL text for count, sum and value queries, including inner
 * joins, filters, correlated link-filter subqueries, link-field subselects, ORDER BY, GROUP BY and
 * HAVING. Each public builder opens a SqlQueryContext and registers a cloned QueryTable for the
 * base table. It then gives join tables GUID aliases, converts link filter infos into a LinkFilter
 * tree, builds each clause and joins them with BuildQuery. The ambient SqlQueryContext.Current
 * carries the shared state: query tables by id, aliases by table or field id, and the field
 * format. The protected wrappers make a temporary context only when none is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Ado {
    /// <summary>
    /// The nested types hold the converted form of link filters. A LinkFilter owns its Links
    /// (equalities to the table it correlates with), its Fields (values selected through it), plain
    /// and special filters, and nested LinkFilters whose subqueries run inside its own.
    /// </summary>
    internal class SqlQuery {
        #region SQL Formats
        private const string SumFormatString = "SUM({0})";
        private const string AverageFormatString = "AVG({0})";
        private const string CountFormatString = "COUNT({0})";
        private const string MaxFormatString = "MAX({0})";
        private const string MinFormatString = "MIN({0})";
        private const string SelectAll = "*";
        /// <summary>
        /// Arguments are the subquery, the value when rows exist and the value when none do;
        /// swapping the last two is how ReverseSign inverts an Exist result.
        /// </summary>
        private const string ExistsCaseStatement = "(CASE WHEN (EXISTS({0})) THEN {1} ELSE {2} END)";
        /// <summary>
        /// Wraps an aggregate subselect so that a subquery with no matching rows yields 0; the date
        /// variant takes the blank date literal as its fallback instead.
        /// </summary>
        private const string IsNullStatement = "ISNULL(({0}), 0)";
        private const string IsNullStatementSqlMinDate = "ISNULL(({0}), {1})";
        private const string ReverseSignStatement = "-{0}";
        /// <summary>
        /// Appended after a sort expression only for text-type fields on a SQLite schema, see
        /// AppendSortField.
        /// </summary>
        private const string CollateUnicode = "COLLATE UNICODE";
        #endregion

        /// <summary>
        /// LinkTable is the table queried in the subselect and BaseTable the table it correlates
        /// with: the outer query table for a top-level filter, or the parent's link table for a
        /// nested one. The list properties are created on first read, so they are never null.
        /// </summary>
        protected class LinkFilter {
            private List<FilterInfo<string>> myFilters;
	        private List<SpecialFilterInfo> mySpecialFilters;
	        private List<Link> myLinks;
	        private List<LinkField> myFields;
	        private List<LinkFilter> myNestedLinks;
            private TableJoinCollection myJoinTables;

            public QueryTable BaseTable { get; private set; }
            public QueryTable LinkTable { get; private set; }

            public List<FilterInfo<string>> Filters {
                get { return myFilters ?? (myFilters = new List<FilterInfo<string>>()); }
            }

            public List<SpecialFilterInfo> SpecialFilters {
                get { return mySpecialFilters ?? (mySpecialFilters = new List<SpecialFilterInfo>()); }
            }

            public List<Link> Links {
                get { return myLinks ?? (myLinks = new List<Link>()); }
            }

            public List<LinkField> Fields {
                get { return myFields ?? (myFields = new List<LinkField>()); }
            }

            public List<LinkFilter> NestedLinks {
                get { return myNestedLinks ?? (myNestedLinks = new List<LinkFilter>()); }
            }

            /// <summary>
            /// An IsInclusive filter adds no EXISTS test to a WHERE clause but still serves link
            /// fields and special filters. MatchesBlanks makes the EXISTS test also pass when no
            /// linked rows exist once the last filter is ignored.
            /// </summary>
            public bool IsInclusive { get; }
            public bool MatchesBlanks { get; }
            public bool TableIsIndexedView { get; }

            public TableJoinCollection JoinTables {
                get { return myJoinTables ?? (myJoinTables = new TableJoinCollection()); }
            }

            /// <summary>
            /// Only linkTable is checked for null; baseTable may be null.
            /// </summary>
            public LinkFilter(QueryTable baseTable, QueryTable linkTable, string schemaName, bool isInclusive, bool matchesBlanks, bool tableIsIndexedView) {
                if (linkTable == null) {
                    throw new ArgumentNullException("linkTable");
                }

                BaseTable = baseTable;
                LinkTable = linkTable;
                IsInclusive = isInclusive;
                MatchesBlanks = matchesBlanks;
                TableIsIndexedView = tableIsIndexedView;
            }

            /// <summary>
            /// Reports whether this filter or any nested one owns a link field with the given id,
            /// and derives the SQL type that field will have. Count fields take the schema's
            /// numeric type and Exist fields its boolean type, because those fields carry no
            /// underlying FieldInfo; other types copy the underlying field's type. fieldType is 0
            /// whenever false is returned.
            /// </summary>
            public bool ContainsLinkField(AdoDataSourceSchema schema, string id, out int fieldType) {
                fieldType = 0;
                LinkField linkField;
                if (TryFindLinkField(id, out linkField)) {
                    if(linkField.Type == SpecialFieldType.Count)
                        fieldType = schema.CreateField(id, FieldCategories.Numeric).Type;
                    else if (linkField.Type == SpecialFieldType.Exist)
                        fieldType = schema.CreateField(id, FieldCategories.Boolean).Type;
                    else
                        fieldType = linkField.Field.Type;

                    return true;
                }

                // Nested filters are checked only when this filter has no field with that id, so a
                // shallower match wins.
                foreach (var nestedLink in NestedLinks) {
                    if (nestedLink.ContainsLinkField(schema, id, out fieldType)) {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Searches the whole nested tree by reference, not just the direct children; a filter
            /// does not count as nested in itself.
            /// </summary>
            public bool ContainsNestedLink(LinkFilter linkFilter) {
                return NestedLinks.Exists(
                    nestedLink => (nestedLink == linkFilter) || nestedLink.ContainsNestedLink(linkFilter));
            }

            /// <summary>
            /// Matches on the exact Id and returns the first field with it; linkField is null on
            /// failure.
            /// </summary>
            public bool TryFindLinkField(string id, out LinkField linkField) {
                linkField = null;
                var foundField = Fields.Find(f => f.Id == id);
                if (foundField == null) {
                    return false;
                }

                linkField = foundField;
                return true;
            }
        }

        /// <summary>
        /// One equality in a link subquery. ConvertLinkFilter fills Field from the link table and
        /// ForeignField from the outer table, so BuildLinks renders them as '&lt;link side&gt; =
        /// &lt;outer side&gt;'.
        /// </summary>
        protected class Link {
            public QueryField Field { get; private set; }
            public QueryField ForeignField { get; private set; }

            /// <summary>
            /// Throws ArgumentNullException with no parameter name when either field is null.
            /// </summary>
            public Link(QueryField field, QueryField linkField) {
                if (field == null || linkField == null) {
                    throw new ArgumentNullException();
                }

                Field = field;
                ForeignField = linkField;
            }
        }

        /// <summary>
        /// A value computed through a link filter, such as a looked-up column or an aggregate.
        /// Field is null for the Count and Exist types, which need no source column. Filters are
        /// extra conditions that are merged into this field's own subselect.
        /// </summary>
        protected class LinkField {
            public string Id { get; private set; }
            public FieldInfo Field { get; private set; }

            private List<FilterInfo<string>> myFilters;
            public List<FilterInfo<string>> Filters {
                get { return myFilters ?? (myFilters = new List<FilterInfo<string>>()); }
            }

            public SpecialFieldType Type { get; private set; }

            public bool ReverseSign { get; private set; }

            public LinkField(string id, FieldInfo field, SpecialFieldType type, bool reverseSign) {
                if (string.IsNullOrEmpty(id)) {
                    throw new ArgumentNullException("id");
                }
                Id = id;
                Field = field;
                Type = type;
                ReverseSign = reverseSign;
            }

            /// <summary>
            /// Equality and hash use only Id, so two LinkFields with the same id compare equal
            /// whatever their Field, Type or filters.
            /// </summary>
            public override bool Equals(object obj) {
                if ((obj == null) || (GetType() != obj.GetType())) {
                    return false;
                }

                var target = (LinkField)obj;

                return Id.Equals(target.Id);
            }

            public override int GetHashCode() {
                return Id.GetHashCode();
            }
        }

        /// <summary>
        /// A condition on an aggregate or an existence test over the link table, compared against
        /// Value. Field may be null, in which case the aggregate runs over '*'.
        /// </summary>
        protected class SpecialFilterInfo : FilterInfo<string> {
            public SpecialFilterType Type { get; private set; }
            public bool ReverseSign { get; private set; }

            public SpecialFilterInfo(FieldInfo field, string value, SpecialFilterType type, bool reverseSign) {
                Type = type;
                ReverseSign = reverseSign;
                Field = field;
                Value = value;
            }

            /// <summary>
            /// Equal only when the base FilterInfo comparison holds and Type and ReverseSign also
            /// match; the hash XORs the same three parts, so equal objects hash alike.
            /// </summary>
            public override bool Equals(object obj) {
                if ((obj == null) || (GetType() != obj.GetType())) {
                    return false;
                }

                var target = (SpecialFilterInfo)obj;

                if (!base.Equals(target)) {
                    return false;
                }

                return ((Type == target.Type) && (ReverseSign == target.ReverseSign));
            }

            public override int GetHashCode() {
                return 0
                    ^ base.GetHashCode()
                    ^ Type.GetHashCode()
                    ^ ReverseSign.GetHashCode();
            }

            public override string ToString() {
                return $"{Field.Name}, {Value}, {Type}, {(ReverseSign ? "-" : "+")}";
            }
        }

        #region Class Methods

        /// <summary>
        /// Produces 'SELECT COUNT(*) FROM ...' with optional joins and WHERE, and no ORDER BY. The
        /// step that sets FieldFormat for joins comes after ConvertLinkFilters, because that call
        /// resets FieldFormat to Default or Qualified from the link filter count; setting Qualified
        /// earlier would be overwritten.
        /// </summary>
        public static string BuildCountQuery(AdoDataSourceSchema schema, ITableQuery query) {
            using (new SqlQueryContext(schema)) {
                ValidateArguments(query);

                var table = GetQueryTable(query.Table, query.Schema);

                // With joins, the base table gets an alias first so that joined field references
                // can be qualified against it.
                if (query.JoinTables.Count > 0) {
                    AddTableAlias(table);
                    AddJoinTables(query.JoinTables, table);
                }

                var linkFilters = ConvertLinkFilters(table, query.LinkFilters, query.Schema);
                if (query.JoinTables.Count > 0) {
                    SqlQueryContext.Current.FieldFormat = FieldFormats.Qualified;
                }
                var selectClause = string.Format(GetSelectFormatString(QueryTypes.Count, false), SelectAll);
                var fromClause = BuildFrom(SqlQueryContext.Current.Schema, table);
                // The join text starts with the FROM text, so when joins exist it replaces FROM
                // entirely.
                var joinClause = BuildJoin(SqlQueryContext.Current.Schema, query.Schema, table, fromClause, query.JoinTables);
                if (query.JoinTables.Count > 0) {
                    fromClause = joinClause;
                }

                var whereClause = BuildWhere(SqlQueryContext.Current.Schema, table, query.StringFilters, query.ArrayFilters, linkFilters);
                return BuildQuery(selectClause, fromClause, whereClause);
            }
        }

        /// <summary>
        /// Only the first entry of query.Fields is summed. It must resolve on the base table or a
        /// join table and be numeric, or InvalidFieldException or InvalidSumFieldException is
        /// thrown. With isLocalDatasource the sum is wrapped as Round(SUM(x),9).
        /// </summary>
        public static string BuildSumQuery(AdoDataSourceSchema schema, IListQuery query, bool isLocalDatasource = false) {
            using (new SqlQueryContext(schema)) {
                ValidateArguments(query);

                var table = GetQueryTable(query.Table, query.Schema);
                if (query.JoinTables.Count > 0) {
                    AddTableAlias(table);
                    AddJoinTables(query.JoinTables, table);
                }

                // FindField registers the field on whichever table it resolves to, so its TableId
                // later picks the right table for formatting.
                var sumField = FindField(query.Fields[0], table);
                if (sumField == null) {
                    throw new InvalidFieldException(query.Fields[0]);
                }

                if (!SqlQueryContext.Current.Schema.FieldIsNumeric(sumField)) {
                    throw new InvalidSumFieldException(sumField.Name);
                }


                var linkFilters = ConvertLinkFilters(table, query.LinkFilters, query.Schema);

                if (query.JoinTables.Count > 0) {
                    SqlQueryContext.Current.FieldFormat = FieldFormats.Qualified;
                }

                // The sum field may live on a join table; formatting it against its own registered
                // table keeps that table's alias.
                var queryTable = SqlQueryContext.Current.QueryTables[sumField.TableId];
                var selectField = SqlQueryContext.Current.Schema.FormatField(queryTable, sumField, SqlQueryContext.Current.FieldFormat);
                var selectClause = string.Format(GetSelectFormatString(QueryTypes.Sum, false, isLocalDatasource), selectField);
                var fromClause = BuildFrom(SqlQueryContext.Current.Schema, table, query.TableIsIndexedView);
                var joinClause = BuildJoin(SqlQueryContext.Current.Schema, query.Schema, table, fromClause, query.JoinTables);
                var whereClause = BuildWhere(SqlQueryContext.Current.Schema, table, query.StringFilters, query.ArrayFilters, linkFilters);
                if (query.JoinTables.Count > 0) {
                    fromClause = joinClause;
                }
                return BuildQuery(selectClause, fromClause, whereClause);
            }
        }

        /// <summary>
        /// A limit of 0 means no TOP clause is written.
        /// </summary>
        public static string BuildValueQuery(AdoDataSourceSchema schema, IListQuery query, bool distinct, bool usePrimaryKey) {
            return BuildValueQuery(schema, query, 0, distinct, usePrimaryKey);
        }

        /// <summary>
        /// Builds 'SELECT [DISTINCT] [top] fields FROM ... [joins] [WHERE ...] [GROUP BY ... HAVING
        /// ...] [ORDER BY ...]'. usePrimaryKey replaces the requested fields with the table's
        /// primary key. RequireBinaryData decides whether binary fields may be selected or raise
        /// BinaryFieldNotSupportedException.
        /// </summary>
        public static string BuildValueQuery(AdoDataSourceSchema schema, IListQuery query, int limit, bool distinct, bool usePrimaryKey) {
            using (new SqlQueryContext(schema)) {
                ValidateArguments(query);

                var table = GetQueryTable(query.Table, query.Schema);
                
                if (query.JoinTables.Count > 0) {
                    AddTableAlias(table);
                    AddJoinTables(query.JoinTables, table);
                }

                var linkFilters = ConvertLinkFilters(table, query.LinkFilters, query.Schema);

                if (query.JoinTables.Count > 0) {
                    SqlQueryContext.Current.FieldFormat = FieldFormats.Qualified;
                }

                // Select fields are resolved before ORDER BY is built, because BuildOrderBy
                // compares the sort fields with this list to reuse link field aliases, to enforce
                // DISTINCT and to form GROUP BY.
                var selectFields = GetSelectFields(table, query.Fields, linkFilters, usePrimaryKey);
                var selectClause = BuildSelect(QueryTypes.Value, SqlQueryContext.Current.Schema, table, selectFields, 
                    linkFilters, SqlQueryContext.Current.FieldFormat, limit, distinct, query.RequireBinaryData);
                var fromClause = BuildFrom(SqlQueryContext.Current.Schema, table);
                var joinClause = BuildJoin(SqlQueryContext.Current.Schema, query.Schema, table, fromClause, query.JoinTables);
                var orderByClause = BuildOrderBy(SqlQueryContext.Current.Schema, table, selectFields,
                    query.SortFields, linkFilters, SqlQueryContext.Current.FieldFormat, distinct, query.JoinTables);
                var whereClause = BuildWhere(SqlQueryContext.Current.Schema, table, query.StringFilters, query.ArrayFilters, linkFilters, query.JoinTables);

                if (query.JoinTables.Count > 0) {
                    fromClause = joinClause;
                }

                return BuildQuery(selectClause, fromClause, whereClause, orderByClause);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// True for six fixed field type codes; AppendSortField uses it to add COLLATE UNICODE when
        /// such fields are sorted on a SQLite schema.
        /// </summary>
        public static bool IsUnicodeCollationRequired(FieldInfo field) {
            return (field.Type == 201) ||
                   (field.Type == 203) ||
                   (field.Type == 200) ||
                   (field.Type == 202) ||
                   (field.Type == 129) ||
                   (field.Type == 130);
        }

        /// <summary>
        /// Joins the clauses with single spaces and skips a null or empty WHERE or ORDER clause.
        /// For example, 'SELECT *', 'FROM T', 'WHERE a = 1' and no order give 'SELECT * FROM T
        /// WHERE a = 1'.
        /// </summary>
        protected static string BuildQuery(string selectClause, string fromClause, string whereClause = null, string orderClause = null) {
            var queryStringBuilder = new StringBuilder();
            queryStringBuilder.AppendFormat("{0} {1}", selectClause, fromClause);
            if (!string.IsNullOrEmpty(whereClause)) {
                queryStringBuilder.AppendFormat(" {0}", whereClause);
            }
            if (!string.IsNullOrEmpty(orderClause)) {
                queryStringBuilder.AppendFormat(" {0}", orderClause);
            }

            return queryStringBuilder.ToString();
        }

        /// <summary>
        /// Shortcut with no link filters and the default field format.
        /// </summary>
        protected static string BuildSelect(QueryTypes type, AdoDataSourceSchema schema, AdoTableInfo table,
            IList<FieldInfo> fields, int limit, bool distinct = false, bool allowBinary = false) {
            return BuildSelect(type, schema, table, fields, null, FieldFormats.Default, limit, distinct, allowBinary);
        }

        /// <summary>
        /// Entry point for a plain AdoTableInfo and FieldInfo list. Converting the table may clone
        /// and register a new QueryTable, and each field that is not yet a QueryField is registered
        /// on it. A context created here, when none is open, is disposed in finally even if
        /// building throws.
        /// </summary>
        protected static string BuildSelect(QueryTypes type, AdoDataSourceSchema schema, AdoTableInfo table,
            IList<FieldInfo> fields, IEnumerable<LinkFilter> linkFilters, FieldFormats format,
            int limit, bool distinct, bool allowBinary) {
            SqlQueryContext context = null;
            bool createContext = false;
            if (SqlQueryContext.Current == null) {
                context = new SqlQueryContext(schema) { FieldFormat = format };
                createContext = true;
            }

            try {
                var queryTable = ConvertToQueryTable(table);

                var queryFields = new List<QueryField>(
                    fields.Select(f => ConvertToQueryField(queryTable, f)));

                return BuildSelect(type, schema, queryTable, queryFields, linkFilters, format, limit, distinct, allowBinary);
            }
            finally {
                if (createContext) {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// A zero or negative limit yields no TOP clause; otherwise the schema renders its own
        /// row-limit text.
        /// </summary>
        protected static string BuildTopClause(AdoDataSourceSchema schema, int limit) {
            return limit <= 0 ? string.Empty : schema.TopClause(limit);
        }

        /// <summary>
        /// Count and Sum ignore distinct. BuildCountQuery formats Count with '*', giving 'SELECT
        /// COUNT(*)'. The local data source sum becomes 'SELECT Round(SUM(x),9)', rounded to nine
        /// decimal places.
        /// </summary>
        protected static string GetSelectFormatString(QueryTypes type, bool distinct, bool isLocalDatasource = false) {
            switch (type) {
                case QueryTypes.Count:
                    return "SELECT COUNT({0})";
                case QueryTypes.Sum:
                    if (isLocalDatasource) return "SELECT Round(SUM({0}),9)";
                    return "SELECT SUM({0})";
                default:
                    return (distinct) ? "SELECT DISTINCT {0}" : "SELECT {0}";
            }
        }

		/// <summary>
		/// Without a table, each field is wrapped as a QueryField bound to no table.
		/// </summary>
		protected static string BuildFieldString(AdoDataSourceSchema schema, IList<FieldInfo> fields, bool allowBinary = false) {
			return BuildFieldString(schema, null, fields, FieldFormats.Default, allowBinary);
		}

        /// <summary>
        /// With a table, the converted query table takes the caller's alias so that qualified field
        /// names use it. Link filters are passed through so that link fields can render as
        /// subselects.
        /// </summary>
        protected static string BuildFieldString(AdoDataSourceSchema schema, AdoTableInfo table, IList<FieldInfo> fields, 
            FieldFormats format = FieldFormats.Default, bool allowBinary = false, IEnumerable<LinkFilter> linkFilters = null) {
            bool createContext = false;
            SqlQueryContext context = null;
            if (SqlQueryContext.Current == null) {
                context = new SqlQueryContext(schema) { FieldFormat = format };
                createContext = true;
            }

            try {
                QueryTable queryTable = null;
                List<QueryField> queryFields;
                if (table == null) {
                    queryFields = new List<QueryField>();
                    foreach(var field in fields) {
                        queryFields.Add(new QueryField(field));
                    }
                } else {
                    queryTable = ConvertToQueryTable(table);
                    queryTable.Alias = table.Alias;
                    queryFields = new List<QueryField>(
                        fields.Select(f => ConvertToQueryField(queryTable, f)));
                }

                return BuildFieldString(schema, queryTable, queryFields, format, allowBinary, linkFilters);
            }
            finally {
                if (createContext) {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies the caller's alias onto the converted table, since ConvertToQueryTable may return
        /// a fresh clone that has none.
        /// </summary>
        protected static string BuildFrom(AdoDataSourceSchema schema, AdoTableInfo table, bool tableIsIndexedView = false) {
            bool createContext = false;
            SqlQueryContext context = null;
            if (SqlQueryContext.Current == null) {
                context = new SqlQueryContext(schema);
                createContext = true;
            }

            try {
                var queryTable = ConvertToQueryTable(table);
                queryTable.Alias = table.Alias;
                return BuildFrom(schema, queryTable, tableIsIndexedView);
            }
            finally {
                if (createContext) {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// A null joinTables is replaced by an empty collection before the QueryTable overload
        /// runs.
        /// </summary>
        protected static string BuildWhere(AdoDataSourceSchema schema, AdoTableInfo table, StringFilterCollection stringFilters,
            ArrayFilterCollection arrayFilters = null, List<LinkFilter> linkFilters = null, TableJoinCollection joinTables = null) {
            bool createContext = false;
            SqlQueryContext context = null;
            if (SqlQueryContext.Current == null) {
                context = new SqlQueryContext(schema);
                createContext = true;
            }

            try {
                if (joinTables == null) {
                    joinTables = new TableJoinCollection();
                }
                return BuildWhere(schema, ConvertToQueryTable(table), stringFilters, arrayFilters, linkFilters, joinTables);
            }
            finally {
                if (createContext) {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Shortcut with no link filters and the default format.
        /// </summary>
        protected static string BuildOrderBy(AdoDataSourceSchema schema, AdoTableInfo table, IList<FieldInfo> fields, SortFieldCollection sortFields, bool distinct) {
            return BuildOrderBy(schema, table, fields, sortFields, new List<LinkFilter>(), FieldFormats.Default, distinct);
        }

        /// <summary>
        /// Converts the table and fields into registered query objects, then defers to the
        /// QueryTable overload; as in the other wrappers, a context is created here only if none is
        /// open.
        /// </summary>
        protected static string BuildOrderBy(AdoDataSourceSchema schema, AdoTableInfo table, IList<FieldInfo> fields, 
            SortFieldCollection sortFields, IEnumerable<LinkFilter> linkFilters, FieldFormats format, bool distinct, TableJoinCollection joinTables = null) {
            bool createContext = false;
            SqlQueryContext context = null;
            if (SqlQueryContext.Current == null) {
                context = new SqlQueryContext(schema) { FieldFormat = format };
                createContext = true;
            }

            try {
                if (joinTables == null) {
                    joinTables = new TableJoinCollection();
                }
                var queryTable = ConvertToQueryTable(table);
                var queryFields = new List<QueryField>(
                    fields.Select(f => ConvertToQueryField(queryTable, f)));

                return BuildOrderBy(schema, queryTable, queryFields, sortFields, linkFilters, format, distinct, joinTables);
            }
            finally {
                if (createContext) {
                    context.Dispose();
                }
            }
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Looks up the schema table by name and clones it, with the given schema name when one is
        /// set. The clone is wrapped in a new QueryTable that is registered under its Id, so each
        /// call gives a separate QueryTable even for the same table name. The cast expects the
        /// schema's table to be an AdoTableInfo.
        /// </summary>
        private static QueryTable GetQueryTable(string tableName, string schemaName) {
            var tableInfo = (AdoTableInfo)SqlQueryContext.Current.Schema.Tables[tableName];
            tableInfo = !string.IsNullOrEmpty(schemaName) ? tableInfo.Clone(schemaName) : tableInfo.Clone();
            var queryTable = new QueryTable(tableInfo);
            SqlQueryContext.Current.QueryTables.Add(queryTable.Id, queryTable);
            return queryTable;
        }

        /// <summary>
        /// When usePrimaryKey is set, the requested names are ignored. The query table's key is
        /// used, or the schema table's key if the clone has none. Each name resolves through
        /// GetQueryField, and a field already in the list is not added again.
        /// </summary>
        private static IList<QueryField> GetSelectFields(QueryTable table, IList<string> fields,
            IEnumerable<LinkFilter> linkFilters, bool usePrimaryKey) {
            var queryFields = new List<QueryField>();

            if (usePrimaryKey) {
                if (table.PrimaryKey.Count == 0) {
                    fields = SqlQueryContext.Current.Schema.Tables[table.Name].PrimaryKey;
                } else {
                    fields = table.PrimaryKey;
                }
            }

            foreach(var field in fields) {
                var queryField = GetQueryField(table, linkFilters, field);
                if(!queryFields.Contains(queryField)) {
                    queryFields.Add(queryField);
                }
            }
            
            return queryFields;
        }

        /// <summary>
        /// Link fields render as their subselect, aliased when alias is true. A field with an alias
        /// entry was registered from a join or other table, so it is formatted against its own
        /// table taken from the context, not against the table passed in.
        /// </summary>
        private static string GetFormattedFieldString(AdoDataSourceSchema schema, QueryTable table,
            QueryField field, FieldFormats format, IEnumerable<LinkFilter> linkFilters, bool alias) {
            if (field.Class == FieldClass.LinkField) {
                return BuildLinkFieldQuery(schema, linkFilters, field, alias);
            }

            string fieldAlias;
            if (SqlQueryContext.Current.Aliases.TryGetValue(field.Id, out fieldAlias)) {
                //The field must belong to a Join table. Get the table definition for this query.
                var queryTable = SqlQueryContext.Current.QueryTables[field.TableId];
                return schema.FormatField(queryTable, field, format);
            }

            return schema.FormatField(table, field, format);
        }

        /// <summary>
        /// Builds the HAVING condition for a summed sort field: a numeric pseudo-field named
        /// 'SUM(&lt;field&gt;)', compared with the sort field's SumFilter. The field must exist in
        /// the given table's schema fields.
        /// </summary>
        private static FilterInfo<string> GetHavingFilter(AdoDataSourceSchema schema, AdoTableInfo table, SortField sortField, FieldFormats format) {
            var field = table.Fields[sortField.Name];
            var formattedField = string.Format(SumFormatString, schema.FormatField(table, field, format));
            return new FilterInfo<string>(schema.CreateField(formattedField, FieldCategories.Numeric), sortField.SumFilter);
        }

        /// <summary>
        /// Produces 'GROUP BY f1,f2 ' or 'GROUP BY f1,f2 HAVING &lt;terms&gt; ' without field
        /// aliases. The trailing space matters: BuildOrderBy inserts this text before its ORDER BY
        /// text and then drops the last character, which is this space when no ORDER BY term
        /// follows.
        /// </summary>
        private static string BuildGroupBy(AdoDataSourceSchema schema, QueryTable table,
            List<QueryField> groupByFields, IEnumerable<FilterInfo<string>> havingFilters, 
            FieldFormats format, IEnumerable<LinkFilter> linkFilters) {
            var groupByClause = new StringBuilder("GROUP BY ");
            groupByClause.Append(BuildFieldString(schema, table, groupByFields, format, false, linkFilters, false));
            var formatter = new SqlWhereTerm(schema);
            // FieldFormats.None keeps the SUM(...) names from GetHavingFilter unchanged.
            var havingStatement = formatter.Build(havingFilters, null, FieldFormats.None);
            if (string.IsNullOrEmpty(havingStatement)) {
                groupByClause.Append(" ");
            }
            else {
                groupByClause.AppendFormat(" HAVING {0} ", havingStatement);
            }
            return groupByClause.ToString();
        }

        /// <summary>
        /// Appends one ORDER BY term followed by a comma, which the caller strips after the last
        /// term. A sort type that is exactly Sum appends nothing and only reports an aggregate, so
        /// the field takes part in GROUP BY and HAVING but not in the ordering. Sum combined with
        /// other flags wraps the field; for example Sum|Descending gives 'SUM(&lt;field&gt;)
        /// DESC,'.
        /// </summary>
        private static void AppendSortField(string sortField, SortTypes sortType, StringBuilder orderBy, out bool isAggregate, AdoDataSourceSchema schema, QueryField queryField) {
            isAggregate = false;
            if(sortType == SortTypes.Sum) {
                isAggregate = true;
                return;
            }

            if((sortType & SortTypes.Sum) == SortTypes.Sum) {
                isAggregate = true;
                sortField = string.Format(SumFormatString, sortField);
            } 

            orderBy.Append(sortField);

            // SQLite gets a Unicode collation for text-type fields that are not code fields.
            if (schema.IsSqliteSchema && !queryField.IsCodeField && IsUnicodeCollationRequired(queryField)) {
                orderBy.Append(" " + CollateUnicode);
            }

            if ((sortType & SortTypes.Descending) == SortTypes.Descending) {
                orderBy.Append(" DESC");
            }
            
            orderBy.Append(",");
        }

        /// <summary>
        /// Reads the schema from the current context, so it must run inside the context opened by
        /// the caller.
        /// </summary>
        private static void ValidateArguments(object query) {
            if (SqlQueryContext.Current.Schema == null) {
                throw new ArgumentNullException("schema");
            }

            if (query == null) {
                throw new ArgumentNullException("query");
            }
        }

        /// <summary>
        /// Converts each info and drops those that yield no filter; a null list gives an empty one.
        /// Aliases are assigned only after all filters exist, so that the whole tree is visited at
        /// once.
        /// </summary>
        private static List<LinkFilter> ConvertLinkFilters(QueryTable table, IEnumerable<LinkFilterInfo> linkFilters, string schemaName) {
            var linkFilterCollection = new List<LinkFilter>();
            if (linkFilters != null) {
                foreach (var linkFilterInfo in linkFilters) {
                    var linkFilter = ConvertLinkFilter(table, linkFilterInfo, linkFilters, schemaName);
                    if (linkFilter != null) {
                        linkFilterCollection.Add(linkFilter);
                    }
                }
            }

            AssignAliases(table, linkFilterCollection);

            //When link filters are used, the query will include a sub-select referencing the query table, so we must format
            //the query with fully qualified table.field names.
            SqlQueryContext.Current.FieldFormat = linkFilterCollection.Count > 0 ? FieldFormats.Qualified : FieldFormats.Default;

            return linkFilterCollection;
        }

        /// <summary>
        /// Returns null for a null info or for one with neither links nor fields. Otherwise it
        /// registers the link table with its own aliases and joins, resolves string and special
        /// filters against it, and builds each Link with its Field from the link table and its
        /// value from the outer table. It then converts the selected link fields together with
        /// their own filters.
        /// </summary>
        private static LinkFilter ConvertLinkFilter(QueryTable table, LinkFilterInfo linkFilterInfo, IEnumerable<LinkFilterInfo> linkFilters, string schemaName) {
            if (linkFilterInfo != null) {
                if (linkFilterInfo.Links.Count > 0 || linkFilterInfo.Fields.Count > 0) {
                    var foreignTable = GetQueryTable(linkFilterInfo.LinkTable, schemaName);
                    if (linkFilterInfo.JoinTables.Count > 0) {
                        AddTableAlias(foreignTable);
                        AddJoinTables(linkFilterInfo.JoinTables, foreignTable);
                    }

                    var linkFilter = new LinkFilter(table, foreignTable, schemaName, 
                        linkFilterInfo.IsInclusive, linkFilterInfo.MatchesBlanks, linkFilterInfo.TableIsIndexedView);
                    linkFilter.Filters.AddRange(ConvertStringFilters(linkFilterInfo.StringFilters, foreignTable));
                    linkFilter.SpecialFilters.AddRange(ConvertSpecialFilters(foreignTable, linkFilterInfo.SpecialFilters));
                    linkFilter.JoinTables.AddRange(linkFilterInfo.JoinTables);
                    foreach (StringFilterPair field in linkFilterInfo.Links) {
                        // The sibling infos are passed so that a link may name another filter's
                        // link field, which ConvertLink turns into a placeholder.
                        var queryField = ConvertLink(foreignTable, field.Field, linkFilters);
                        var queryValue = ConvertLink(table, field.Value, linkFilters);

                        linkFilter.Links.Add(new Link(queryField, queryValue));
                    }
                    foreach (var field in linkFilterInfo.Fields) {
                        var queryField = ConvertLinkField(foreignTable, field, linkFilterInfo.JoinTables);
						queryField.Filters.AddRange(ConvertStringFilters(field.Filters, foreignTable));
                        linkFilter.Fields.Add(queryField);
                    }
                    // Nested filters are built against this filter's link table. A nested info
                    // with no links or fields produces no filter and is dropped, as at the top level.
                    linkFilter.NestedLinks.AddRange(linkFilterInfo.NestedLinks.Select(
                        nestedLink => ConvertLinkFilter(linkFilter.LinkTable, nestedLink, linkFilterInfo.NestedLinks, schemaName))
                        .Where(nestedLink => nestedLink != null));

                    return linkFilter;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a link column through TryFindField. If no table has it but some link filter
        /// info declares a link field of that name, a LinkField placeholder of type 0 is registered
        /// on the table so that it can later render as a subselect. Otherwise InvalidFieldException
        /// is thrown.
        /// </summary>
        private static QueryField ConvertLink(QueryTable table, string fieldName, IEnumerable<LinkFilterInfo> linkFilters) {
            QueryField queryField;
            if (!TryFindField(fieldName, table, out queryField)) {
                if (linkFilters.Any(lf => lf.ContainsLinkField(fieldName))) {
                    queryField = new QueryField(new FieldInfo(fieldName, 0, FieldClass.LinkField)) { TableId = table.Id };
                    table.QueryFields.Add(queryField.Id, queryField);
                }
                else {
                    throw new InvalidFieldException(fieldName);
                }
            }

            return queryField;
        }

        /// <summary>
        /// Resolves the source column of a selected link field. The candidates are the link table,
        /// then a newly registered query table for each join whose TableId equals the link table's
        /// name. The first table that has the field wins, and its alias, if any, is recorded for
        /// the new field.
        /// </summary>
        private static LinkField ConvertLinkField(QueryTable linkTable, SpecialFieldInfo field, TableJoinCollection joinTables) {
            FieldInfo foundField = null;
            var tables = new List<QueryTable> { linkTable };
            tables.AddRange(joinTables.Where(jt => jt.TableId == linkTable.Name)
                                      .Select(jt => GetQueryTable(SqlQueryContext.Current.Schema.Tables[jt.ForeignTableId].Name,null)));
            //Special link fields do not have to exist since they can be resolved at a higher level in the data model.
            if ((field.Type != SpecialFieldType.Count) && (field.Type != SpecialFieldType.Exist)) {
                foreach (var table in tables) {
                    if (table.Fields.TryGetSchemaObject(field.Name, out foundField)) {
                        var queryField = new QueryField(new FieldInfo(foundField.Name, foundField.Type, FieldClass.LinkField)) { TableId = table.Id };
                        table.QueryFields.Add(queryField.Id, queryField);
                        if (!string.IsNullOrEmpty(table.Alias)) {
                            SqlQueryContext.Current.Aliases.Add(queryField.Id, table.Alias);
                        }
                        break;
                    }
                }

                // Count and Exist skip the search and keep a null Field; any other type must be
                // found or InvalidFieldException is raised.
                if (foundField == null) {
                    throw new InvalidFieldException(field.Name);
                }
            }

            // The LinkField keeps the requested Id, which may differ from the column name.
            return new LinkField(field.Id, foundField, field.Type, field.ReverseSign);
        }

        /// <summary>
        /// Each filter's field is resolved with FindField against the link table and its joins; an
        /// unknown name throws InvalidFieldException. The cast expects every pair to be a
        /// StringFilterPair.
        /// </summary>
        private static IEnumerable<FilterInfo<string>> ConvertStringFilters(IEnumerable<FilterPair<string>> filters, QueryTable table) {
            return filters.Cast<StringFilterPair>().Select(filter => new FilterInfo<string>(FindField(filter.Field, table), filter.Value));
        }

		/// <summary>
		/// Compares two names by the part before their last '$', after removing a trailing '$ext'.
		/// For example, 'A$B$ext' and 'A$C' reduce to 'A$B' and 'A$C', whose prefixes 'A' match.
		/// Each name must still contain a '$' after the suffix is removed.
		/// </summary>
		private static bool IsSameNavTable(string table1, string table2) {
			if (table1.EndsWith("$ext")) {
				table1 = table1.Substring(0, table1.LastIndexOf("$ext", StringComparison.Ordinal));
			}

			if (table2.EndsWith("$ext")) {
				table2 = table2.Substring(0, table2.LastIndexOf("$ext", StringComparison.Ordinal));
			}
			return string.CompareOrdinal(table1.Substring(0, table1.LastIndexOf('$')), table2.Substring(0, table2.LastIndexOf('$'))) == 0;
		}

        /// <summary>
        /// The search order is: the table's registered query fields, then its schema fields, then
        /// each join table in the same '$' family (or any join table when neither name has a '$').
        /// After that come the registered fields and finally the schema fields of every context
        /// table, in reverse enumeration order.
        /// </summary>
        private static bool TryFindField(string field, QueryTable table, out QueryField queryField) {
            //Search local fields first.
            if (table.QueryFields.TryGetValue(field, out queryField)) {
                return true;
            }

            //Search schema fields.
            FieldInfo fieldInfo;
            if (table.Fields.TryGetSchemaObject(field, out fieldInfo)) {
                queryField = ConvertToQueryField(table, fieldInfo);
                return true;
            }

            //Search Nav tables;
            if (table.JoinTables != null) {
                foreach (var joinTableId in table.JoinTables) {
                    QueryTable joinTable;
                    if (SqlQueryContext.Current.QueryTables.TryGetValue(joinTableId, out joinTable)) {
						if (((joinTable.Name.LastIndexOf ('$') >= 0) && (table.Name.LastIndexOf ('$') >= 0) && IsSameNavTable(joinTable.Name, table.Name)) ||
							(table.Name.LastIndexOf ('$') < 0 && joinTable.Name.LastIndexOf('$') < 0)) {
                            //Search local fields first.
                            if (joinTable.QueryFields.TryGetValue(field, out queryField)) {
                                return true;
                            }

                            //Search schema fields.
                            if (joinTable.Fields.TryGetSchemaObject(field, out fieldInfo)) {
                                // A join table yields a normal field; any other table yields a
                                // LinkField placeholder of type 0.
                                queryField = ConvertToQueryField(joinTable, fieldInfo, !joinTable.IsJoinTable);
                                return true;
                            }
                        }
                    }
                }
            }

            //The tile might be an expanded name. If anyone includes the entire name prefix somewhere else in the query just search on suffix.
            foreach (QueryTable foreignTable in SqlQueryContext.Current.QueryTables.Values.Reverse()) {
				if (foreignTable.Name.LastIndexOf('$') >= 0 && table.Name.LastIndexOf('$') >= 0 && IsSameNavTable(foreignTable.Name, table.Name) && foreignTable.QueryFields.TryGetValue(field, out queryField)) {
					return true;
                } else if (foreignTable.QueryFields.TryGetValue(field, out queryField)) {
                    return true;
                }
            }

            //If not found like above we need to search from the beginning since any query able table that we reference later got thrown to the back of the line.
            foreach (QueryTable foreignTable in SqlQueryContext.Current.QueryTables.Values.Reverse()) {
				if (foreignTable.Name.LastIndexOf('$') >= 0 && table.Name.LastIndexOf('$') >= 0 && IsSameNavTable(foreignTable.Name, table.Name) && foreignTable.Fields.TryGetSchemaObject(field, out fieldInfo)) {
					queryField = ConvertToQueryField(foreignTable, fieldInfo, !foreignTable.IsJoinTable);
					return true;
				}

				if (foreignTable.Fields.TryGetSchemaObject(field, out fieldInfo)) {
                    queryField = ConvertToQueryField(foreignTable, fieldInfo, !foreignTable.IsJoinTable);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves by field Name, not by key. It checks the table's registered fields, then its
        /// join tables' registered fields, then its join tables' schema fields, then its own schema
        /// fields. New matches are registered on the table that owns them. Because join schemas are
        /// searched before the base schema, a name present in both resolves to the join table
        /// unless it is already registered on the base table. Unknown names throw
        /// InvalidFieldException.
        /// </summary>
        private static QueryField FindField(string fieldId, QueryTable table) {
            if (table.QueryFields.Any(f => f.Value.Name == fieldId)) {
                var pair = table.QueryFields.FirstOrDefault(f => f.Value.Name == fieldId);
                return pair.Value;
            } 
            foreach(var join in table.JoinTables)
            {
                var t = SqlQueryContext.Current.QueryTables[join];
                if (t.QueryFields.Any(f => f.Value.Name == fieldId))
                {
                    var p = t.QueryFields.FirstOrDefault(f => f.Value.Name == fieldId);
                    return p.Value;
                }
            }
            foreach (var join in table.JoinTables)
            {
                var t = SqlQueryContext.Current.QueryTables[join];
                FieldInfo fieldInfo;
                if (t.Fields.TryGetSchemaObject(fieldId, out fieldInfo)) {
                    var field = new QueryField(fieldInfo) {
                        TableId = t.Id
                    };
                    t.QueryFields.Add(field.Id, field);
                    return field;
                }
            }
            
            FieldInfo info;
            if (table.Fields.TryGetSchemaObject(fieldId, out info)) {
                var field = new QueryField(info) {
                    TableId = table.Id
                };
                table.QueryFields.Add(field.Id, field);
                return field;
            }
            throw new InvalidFieldException(fieldId);
        }

        /// <summary>
        /// Resolves a select or sort name. The first join table whose schema has it wins, then the
        /// base table's schema, then the link fields of the converted filters, whose type comes
        /// from ContainsLinkField. As a last resort, any registered table with that schema field is
        /// aliased and the field is registered there. An existing query field with the same name on
        /// the chosen table is reused, so repeated names map to one object.
        /// </summary>
        private static QueryField GetQueryField(QueryTable table, IEnumerable<LinkFilter> linkFilters, string field) {
            var asTable = table;
            FieldInfo selectField = null;
            bool joinTable = false;
            foreach (var joinTableId in table.JoinTables) {
                var joinedTable = SqlQueryContext.Current.QueryTables[joinTableId];
                if (joinedTable.Fields.TryGetSchemaObject(field, out selectField)) {
                    joinTable = true;
                    asTable = joinedTable;
                    break;
                }
            }
            if (!joinTable && !table.Fields.TryGetSchemaObject(field, out selectField)) {
                int fieldType = 0;
                var found = false;
                foreach (var linkFilter in linkFilters) {
                    if (linkFilter.ContainsLinkField(SqlQueryContext.Current.Schema, field, out fieldType))
                    {
                        selectField = new FieldInfo(field, fieldType, FieldClass.LinkField);
                        found = true;
                        break;
                    }
                }

                //This would happen if someone put a link filter on a LinkField instead of a SpecialField
                if (!found) {
                    // This path returns at once, so the reuse check below does not apply to it.
                    foreach (QueryTable dataTable in SqlQueryContext.Current.QueryTables.Values) {
                        if (dataTable.Fields.TryGetSchemaObject(field, out selectField)) {
                            AddTableAlias(dataTable);
                            var dataField = new QueryField(selectField) { TableId = dataTable.Id };
                            dataTable.QueryFields.Add(dataField.Id, dataField);
                            SqlQueryContext.Current.Aliases.Add(dataField.Id, dataTable.Alias);
                            asTable = dataTable;
                            return dataField;
                        }
                    }

                    throw new InvalidFieldException(field);
                }
            }

            QueryField queryField;

            // The chosen table's ContainsField decides between reusing the registered field and
            // creating one; a new field on a join table gets that table's alias.
            if (asTable.ContainsField(selectField.Name)) {
                queryField = asTable.QueryFields.FirstOrDefault(f => f.Value.Name == selectField.Name).Value;
            }
            else {
                queryField = new QueryField(selectField) { TableId = asTable.Id };
                if (joinTable) {
                    SqlQueryContext.Current.Aliases.Add(queryField.Id, asTable.Alias);
                }
                asTable.QueryFields.Add(queryField.Id, queryField);
            }

            return queryField;
        }

		/// <summary>
		/// An empty field name gives a null Field, for aggregates or existence tests over whole
		/// rows such as COUNT(*).
		/// </summary>
		private static IEnumerable<SpecialFilterInfo> ConvertSpecialFilters(QueryTable linkTable, SpecialFilterCollection filters) {
            return filters.Cast<SpecialFilterPair>().Select(filter => new SpecialFilterInfo(string.IsNullOrEmpty(filter.Field) ? null : FindField(filter.Field, linkTable), filter.Value, filter.Type, filter.ReverseSign));
        }

        #endregion

        #region Assign Aliases

        /// <summary>
        /// Numbering starts at 1 for each query, and the base table is listed first so that a link
        /// filter on the same table can be told apart from it. Filters are visited depth first,
        /// with nested ones right after their parent.
        /// </summary>
        private static void AssignAliases(QueryTable table, List<LinkFilter> linkFilters) {
            if (linkFilters.Count > 0) {
                int aliasNumber = 1;
                var referencedTables = new List<AdoTableInfo> { table };
                foreach (var linkFilter in linkFilters) {
                    AssignAlias(referencedTables, linkFilter, ref aliasNumber);
                }
            }
        }

        /// <summary>
        /// The first occurrence of a table needs no alias. A later filter whose link table is
        /// already in the list gets the next 'AliasN', unless an alias is already registered for
        /// its id.
        /// </summary>
        private static void AssignAlias(List<AdoTableInfo> existingTables, LinkFilter linkFilter, ref int aliasNumber) {
            if (existingTables.Contains(linkFilter.LinkTable)) {
                if (!SqlQueryContext.Current.Aliases.ContainsKey(linkFilter.LinkTable.Id)) {
                    var alias = "Alias" + aliasNumber;
                    SqlQueryContext.Current.Aliases.Add(linkFilter.LinkTable.Id, alias);
                    linkFilter.LinkTable.Alias = alias;
                    aliasNumber++;
                }
            }
            else {
                existingTables.Add(linkFilter.LinkTable);
            }

            foreach (var nestedLink in linkFilter.NestedLinks) {
                AssignAlias(existingTables, nestedLink, ref aliasNumber);
            }
        }

        #endregion

        #region SQL Where Clause

        /// <summary>
        /// Depth first: a filter's own fields are checked before its nested filters, and the first
        /// owner found is returned with the matching field.
        /// </summary>
        private static bool TryFindAssociatedLinkFilter(IEnumerable<LinkFilter> linkFilters, string linkFieldId, out LinkFilter associatedLinkFilter, out LinkField linkField) {
            linkField = null;
            associatedLinkFilter = null;
            foreach (var linkFilter in linkFilters) {
                if (linkFilter.TryFindLinkField(linkFieldId, out linkField)) {
                    associatedLinkFilter = linkFilter;
                    return true;
                }

                if (TryFindAssociatedLinkFilter(linkFilter.NestedLinks, linkFieldId, out associatedLinkFilter, out linkField)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins with AND an EXISTS term for each non-inclusive filter and a term for each special
        /// filter of every filter, in list order; a null list gives an empty string.
        /// </summary>
        private static string BuildLinkFilterWhere(AdoDataSourceSchema schema, IEnumerable<LinkFilter> linkFilters) {
            var whereTermBuilder = new StringBuilder();
            if (linkFilters != null) {
                foreach (var linkFilter in linkFilters) {
                    if (!linkFilter.IsInclusive) {
                        BuildLinkFilterExpression(schema, whereTermBuilder, linkFilter, linkFilters);
                    }

                    BuildSpecialLinkFilterExpression(schema, whereTermBuilder, linkFilter, linkFilters);
                }
            }

            return whereTermBuilder.ToString();
        }

        /// <summary>
        /// Throws if the schema lacks special link filter support and this filter has any special
        /// filters. Otherwise it appends each special filter term, preceded by AND when the builder
        /// already has text.
        /// </summary>
        private static void BuildSpecialLinkFilterExpression(AdoDataSourceSchema schema,
            StringBuilder whereTerm, LinkFilter linkFilter, IEnumerable<LinkFilter> baseLinkFilters) {
            if (!schema.SupportsSpecialLinkFilters) {
                if (linkFilter.SpecialFilters.Count > 0) {
                    throw new InvalidOperationException("This data source does not support special link filters.");
                }
            }

            foreach (var specialFilter in linkFilter.SpecialFilters) {
                string specialFilterQuery = BuildSpecialLinkFilterSubQuery(schema, linkFilter, baseLinkFilters, specialFilter);

                if (whereTerm.Length > 0) {
                    whereTerm.Append(" AND ");
                }

                whereTerm.Append(specialFilterQuery);
            }
        }

        /// <summary>
        /// Builds one comparison of the form 'ISNULL((SELECT SUM(&lt;qualified field&gt;) FROM
        /// &lt;link table&gt; WHERE ...), 0)' against the filter value. The subselect is correlated
        /// directly to its base through the links, because no parent filter is passed. Exist
        /// becomes a CASE over EXISTS, date fields fall back to the blank date literal instead of
        /// 0, and ReverseSign negates. The expression is used as a field name, so SqlWhereTerm
        /// compares it unchanged with the value.
        /// </summary>
        private static string BuildSpecialLinkFilterSubQuery(AdoDataSourceSchema schema, LinkFilter linkFilter, IEnumerable<LinkFilter> baseLinkFilters, SpecialFilterInfo specialFilter) {
            // The alias is refreshed from the context; a null result clears any alias left on the
            // table.
            linkFilter.LinkTable.Alias = GetTableAlias(linkFilter);
            // A resolved field may belong to a join table of the link table, so its own table is
            // used for qualification.
            var linkTable = specialFilter.Field is QueryField
                                ? SqlQueryContext.Current.QueryTables[((QueryField)specialFilter.Field).TableId]
                                : linkFilter.LinkTable;

            var formattedField = FormatSpecialFilterField(schema, linkTable, specialFilter);
            var returnBool = specialFilter.Type == SpecialFilterType.Exist;
            var selectQuery = BuildLinkFieldSubSelect(schema, null, linkFilter, baseLinkFilters, formattedField, true, returnBool);
            if (specialFilter.Type == SpecialFilterType.Exist)
            {
                selectQuery = specialFilter.ReverseSign
                    ? string.Format(ExistsCaseStatement, selectQuery, schema.Literals.DBFalse, schema.Literals.DBTrue)
                    : string.Format(ExistsCaseStatement, selectQuery, schema.Literals.DBTrue, schema.Literals.DBFalse);
            }
            else {
                var isDateUnderlyingType = false;
                if (specialFilter.Field != null) {
                    isDateUnderlyingType = schema.FieldIsDate(specialFilter.Field);
                }
                
                if (isDateUnderlyingType) {
                    var blankSqlDate = schema.Literals.FormatDate(schema.Literals.BlankDateValue) ?? "";
                    selectQuery = string.Format(IsNullStatementSqlMinDate, selectQuery, blankSqlDate);
                }
                else {
                    selectQuery = string.Format(IsNullStatement, selectQuery);
                }

                if (specialFilter.ReverseSign) {
                    selectQuery = string.Format(ReverseSignStatement, selectQuery);
                }
            }

            var specialFieldInfo = GetSpecialFilterField(schema, specialFilter, selectQuery);
            var filter = new FilterInfo<string>(specialFieldInfo, specialFilter.Value);
            var formatter = new SqlWhereTerm(schema);
            return formatter.Build(new[] { filter }, null, FieldFormats.None);
        }

        /// <summary>
        /// Type of the pseudo-field that SqlWhereTerm compares against: boolean for Exist, the
        /// source field's type for Min and Max, decimal for Sum and Average, and numeric otherwise,
        /// as for Count. Min and Max need a non-null Field.
        /// </summary>
        private static FieldInfo GetSpecialFilterField(AdoDataSourceSchema schema, SpecialFilterInfo specialFilter, string subQuery) {
            FieldInfo field;

            switch (specialFilter.Type) {
                case SpecialFilterType.Exist:
                    field = schema.CreateField(subQuery, FieldCategories.Boolean);
                    break;
                case SpecialFilterType.Min:
                case SpecialFilterType.Max:
                    field = new FieldInfo(subQuery, specialFilter.Field.Type, FieldClass.Normal);
                    break;
                case SpecialFilterType.Sum:
                case SpecialFilterType.Average:
                    field = schema.CreateField(subQuery, FieldCategories.Decimal);
                    break;
                default:
                    field = schema.CreateField(subQuery, FieldCategories.Numeric);
                    break;
            }

            return field;
        }

        /// <summary>
        /// Wraps the qualified field, or '*' when there is none, in the aggregate for the filter
        /// type; for example, Count with no field gives 'COUNT(*)'. Exist leaves the text
        /// unchanged.
        /// </summary>
        private static string FormatSpecialFilterField(AdoDataSourceSchema schema, AdoTableInfo linkTable, SpecialFilterInfo specialFilter) {
            var formattedField = SelectAll;
            if (specialFilter.Field != null) {
                formattedField = schema.FormatField(linkTable, specialFilter.Field, FieldFormats.Qualified);
            }

            switch (specialFilter.Type) {
                case SpecialFilterType.Sum:
                    formattedField = string.Format(SumFormatString, formattedField);
                    break;
                case SpecialFilterType.Average:
                    formattedField = string.Format(AverageFormatString, formattedField);
                    break;
                case SpecialFilterType.Count:
                    formattedField = string.Format(CountFormatString, formattedField);
                    break;
                case SpecialFilterType.Min:
                    formattedField = string.Format(MinFormatString, formattedField);
                    break;
                case SpecialFilterType.Max:
                    formattedField = string.Format(MaxFormatString, formattedField);
                    break;
            }

            return formattedField;
        }

        /// <summary>
        /// Appends 'EXISTS (subselect)', or the MatchesBlanks form, after AND when the builder
        /// already has text.
        /// </summary>
        private static void BuildLinkFilterExpression(AdoDataSourceSchema schema,
            StringBuilder whereTerm, LinkFilter linkFilter, IEnumerable<LinkFilter> baseLinkFilters) {
            var linkFilterQuery = BuildLinkFilterSubSelect(schema, linkFilter, baseLinkFilters);

            if (whereTerm.Length > 0) {
                whereTerm.Append(" AND ");
            }

            if (linkFilter.MatchesBlanks) {
                FilterInfo<string> lastFilter = null;
                if (linkFilter.Filters.Count > 0) {
                    // With MatchesBlanks, the last filter is removed before the second subselect
                    // is built. The NOT EXISTS branch is therefore the subquery without that
                    // filter, and the first subselect was already built with it. The filter is
                    // put back afterwards, so a filter built again gives the same subqueries.
                    lastFilter = linkFilter.Filters[linkFilter.Filters.Count - 1];
                    linkFilter.Filters.RemoveAt(linkFilter.Filters.Count - 1);
                }

                whereTerm.AppendFormat("(EXISTS ({0}) OR NOT EXISTS ({1}))", linkFilterQuery, BuildLinkFilterSubSelect(schema, linkFilter, baseLinkFilters));
                if (lastFilter != null) {
                    linkFilter.Filters.Add(lastFilter);
                }
            }
            else {
                whereTerm.AppendFormat("EXISTS ({0})", linkFilterQuery);
            }
        }

        /// <summary>
        /// Renders each link as '&lt;link side&gt; = &lt;outer side&gt;', joined with AND. The link
        /// side is expanded against this filter's nested filters and the outer side against the
        /// filters of the enclosing level, so a placeholder link field on either side becomes its
        /// own subselect. Each side uses the link or base table when the ids match, or else the
        /// registered table with that id.
        /// </summary>
        private static string BuildLinks(AdoDataSourceSchema schema, LinkFilter linkFilter, IEnumerable<LinkFilter> linkFilters) {
            var filters = new StringBuilder();
            foreach (var link in linkFilter.Links) {
                var baseTable = link.Field.TableId == linkFilter.LinkTable.Id ? linkFilter.LinkTable : SqlQueryContext.Current.QueryTables[link.Field.TableId];
                var field = BuildLinkFieldExpression(schema, link.Field, baseTable, linkFilter.NestedLinks);

                var linkTable = link.ForeignField.TableId == linkFilter.BaseTable.Id ? linkFilter.BaseTable : SqlQueryContext.Current.QueryTables[link.ForeignField.TableId];
                var linkField = BuildLinkFieldExpression(schema, link.ForeignField, linkTable, linkFilters);

                if (filters.Length > 0) {
                    filters.Append(" AND ");
                }
                filters.AppendFormat("{0} = {1}", field, linkField);
            }

            return filters.ToString();
        }

        /// <summary>
        /// Normal fields are formatted with the schema's default format; placeholders become
        /// unaliased subselects.
        /// </summary>
        private static string BuildLinkFieldExpression(AdoDataSourceSchema schema, QueryField field, AdoTableInfo table, IEnumerable<LinkFilter> linkFilters) {
            return field.Class == FieldClass.LinkField ? BuildLinkFieldQuery(schema, linkFilters, field, false) : schema.FormatField(table, field);
        }

        /// <summary>
        /// Renders a link field as a scalar subselect. Its owning filter must exist among
        /// linkFilters or their nested filters, else ArgumentException is thrown. Without special
        /// link field support, only the Lookup, FlowField and Sum types are allowed. parentFilter
        /// is the top-level filter that nests the owner, and it decides how the subselect
        /// correlates back to the outer query.
        /// </summary>
        private static string BuildLinkFieldQuery(AdoDataSourceSchema schema, IEnumerable<LinkFilter> linkFilters, QueryField field, bool alias) {
            LinkFilter linkFilter;
            LinkField linkField;

            var fieldBuilder = new StringBuilder();

            if (!TryFindAssociatedLinkFilter(linkFilters, field.Name, out linkFilter, out linkField)) {
                throw new ArgumentException(string.Format("The associated link filter for link field {0} was not found", field.Name));
            }

            if (!schema.SupportsSpecialLinkFields) {
                if(linkField.Type != SpecialFieldType.Lookup &&
                   linkField.Type != SpecialFieldType.FlowField &&
                   linkField.Type != SpecialFieldType.Sum)
                throw new InvalidOperationException("Special link fields other than Field, FlowField, and Sum are not supported in this data source type.");
            }

            var parentFilter = linkFilters.FirstOrDefault(l => l.ContainsNestedLink(linkFilter));

            // The alias is refreshed from the context before formatting, as in the other subselect
            // builders.
            linkFilter.LinkTable.Alias = GetTableAlias(linkFilter);
            var linkTable = linkFilter.LinkTable;

			// If the column is not in the link table's schema, the first join table of the link
			// table that has it is used instead.
			if (linkField.Field != null && !linkFilter.LinkTable.Fields.Contains(linkField.Field.Name)) {
				foreach (var joinTableId in linkFilter.LinkTable.JoinTables) {
                    var joinedTable = SqlQueryContext.Current.QueryTables[joinTableId];

                    if (joinedTable.Fields.Contains(linkField.Field.Name)) {
                        linkTable = joinedTable;
                        break;
                    }
                }
            }
            var formattedField = FormatLinkField(schema, linkTable, linkField);
            // Lookup, FlowField and Exist pass useTop, which makes nested link correlations use
            // '=' with a one-row subquery instead of IN.
            var returnBool = linkField.Type == SpecialFieldType.Lookup ||
                             linkField.Type == SpecialFieldType.FlowField ||
                             linkField.Type == SpecialFieldType.Exist;
            var selectSubQuery = BuildLinkFieldSubSelect(schema, parentFilter, linkFilter, 
                linkFilters, formattedField, true, returnBool, linkField.Filters);

            // Exist renders as a CASE over EXISTS, with true and false literals cast to the
            // schema's boolean type; ReverseSign swaps them.
            if (linkField.Type == SpecialFieldType.Exist) {
                var boolField = schema.CreateField("Bool", FieldCategories.Boolean);
                var trueValue = schema.CastValue(boolField.Type, schema.Literals.DBTrue);
                var falseValue = schema.CastValue(boolField.Type, schema.Literals.DBFalse);

                selectSubQuery = linkField.ReverseSign
                    ? string.Format(ExistsCaseStatement, selectSubQuery, falseValue, trueValue)
                    : string.Format(ExistsCaseStatement, selectSubQuery, trueValue, falseValue);

                fieldBuilder.Append(selectSubQuery);
            }
			else {
                // Aggregates and numeric values, other than Lookup, are wrapped in ISNULL(..., 0)
                // when the schema supports special link fields, so a subselect with no rows gives
                // 0.
                if(linkField.Type != SpecialFieldType.Lookup &&
                   (linkField.Field == null || schema.FieldIsNumeric(linkField.Field))) {
					if (schema.SupportsSpecialLinkFields) {
						selectSubQuery = string.Format (IsNullStatement, selectSubQuery);
					}

                }
				// Lookup and FlowField are negated inside FormatLinkField, so only the other types
				// are negated here, and no value is negated twice.
				if (linkField.ReverseSign && linkField.Type != SpecialFieldType.Lookup && linkField.Type != SpecialFieldType.FlowField) {
					selectSubQuery = string.Format (ReverseSignStatement, selectSubQuery);
				}
                fieldBuilder.AppendFormat("({0})", selectSubQuery);
            }

            if (alias) {
                fieldBuilder.AppendFormat(" AS {0}", BuildLinkFieldAlias(schema, field.Id));
            }

            return fieldBuilder.ToString();
        }

        /// <summary>
        /// Builds the select expression of a link field subselect from the qualified column, or
        /// from '*' when there is no column. Aggregate types wrap it. Lookup and FlowField negate
        /// it for ReverseSign and put the schema's one-row TOP clause in front when it has one, as
        /// in '&lt;top 1&gt; -&lt;field&gt;'. Exist returns the bare text.
        /// </summary>
        private static string FormatLinkField(AdoDataSourceSchema schema, AdoTableInfo linkTable, LinkField linkField) {
            string formattedField = SelectAll;
            if (linkField.Field != null) {
                formattedField = schema.FormatField(linkTable, linkField.Field, FieldFormats.Qualified);
            }

            switch (linkField.Type) {
                case SpecialFieldType.Sum:
                    return string.Format(SumFormatString, formattedField);
                case SpecialFieldType.Average:
                    return string.Format(AverageFormatString, formattedField);
                case SpecialFieldType.Count:
                    return string.Format(CountFormatString, formattedField);
                case SpecialFieldType.Max:
                    return string.Format(MaxFormatString, formattedField);
                case SpecialFieldType.Min:
                    return string.Format(MinFormatString, formattedField);
                case SpecialFieldType.Lookup:
                case SpecialFieldType.FlowField:
                    var topClause = schema.TopClause(1);

                    if (linkField.ReverseSign) {
                        formattedField = string.Format(ReverseSignStatement, formattedField);
                    }

                    if (!string.IsNullOrEmpty(topClause)) {
                        return string.Format("{0} {1}", topClause, formattedField);
                    }                            
                    return formattedField;                        

                default:
                    return formattedField;
            }
        }

        /// <summary>
        /// The alias, a GUID in 32-digit form plus 'Alias', is kept under the link field id in the
        /// context's Aliases. BuildOrderBy calls this again to refer to the SELECT alias instead of
        /// repeating the subselect.
        /// </summary>
        private static string BuildLinkFieldAlias(AdoDataSourceSchema schema, string linkFieldId) {
            var alias = SqlQueryContext.Current.Aliases.TryAdd(linkFieldId, () => Guid.NewGuid().ToString("N") + "Alias");
            return schema.QuoteIdentifier(alias);
        }

        /// <summary>
        /// Builds 'SELECT * FROM &lt;link table&gt; [joins] WHERE ...' for EXISTS tests; filters,
        /// links to the base table and nested filter terms all go into the WHERE clause.
        /// </summary>
        private static string BuildLinkFilterSubSelect(AdoDataSourceSchema schema, LinkFilter linkFilter, IEnumerable<LinkFilter> baseLinkFilters) {
            var selectClause = string.Format(GetSelectFormatString(QueryTypes.Value, false), SelectAll);
            linkFilter.LinkTable.Alias = GetTableAlias(linkFilter);
            var fromClause = BuildFrom(schema, linkFilter.LinkTable);
            var joinClause = BuildJoin(schema, linkFilter.LinkTable.Schema, linkFilter.LinkTable, fromClause, linkFilter.JoinTables);
            if (linkFilter.JoinTables.Count > 0) {
                fromClause = joinClause;
            }
            var whereClause = BuildSubSelectWhere(schema, linkFilter, baseLinkFilters, linkFilter.Filters, true, true);

            return BuildQuery(selectClause, fromClause, whereClause);
        }

        /// <summary>
        /// Returns null when the link table has no alias in the context.
        /// </summary>
        private static string GetTableAlias(LinkFilter linkFilter) {
            string tableAlias;
            return SqlQueryContext.Current.Aliases.TryGetValue(linkFilter.LinkTable.Id, out tableAlias) ? tableAlias : null;
        }

        /// <summary>
        /// Builds 'SELECT &lt;selectField&gt; FROM &lt;link table&gt; ...' for a link field or a
        /// special filter. The filter's own conditions are merged with the link field's conditions.
        /// The subselect is correlated either directly through its links or, for a nested filter,
        /// through a chain of subqueries up to the top-level filter.
        /// </summary>
        private static string BuildLinkFieldSubSelect(AdoDataSourceSchema schema,
            LinkFilter baseLinkFilter, LinkFilter linkFilter, 
            IEnumerable<LinkFilter> baseLinkFilters, string selectField, 
            bool filterNestedLinks, bool useTop, IEnumerable<FilterInfo<string>> sumFilters = null) {
            var selectClause = string.Format(GetSelectFormatString(QueryTypes.Value, false), selectField);
            var fromClause = BuildFrom(schema, linkFilter.LinkTable, linkFilter.TableIsIndexedView);
            var joinClause = BuildJoin(schema, linkFilter.LinkTable.Schema, linkFilter.LinkTable, fromClause, linkFilter.JoinTables);
            if (linkFilter.JoinTables.Count > 0) {
                fromClause = joinClause;
            }
            // Filters are matched by field name, and Union keeps the first occurrence, so a link
            // field filter on a name replaces the link filter's own filter on that name.
            var equalityComparer = new EqualityEvaluator<FilterInfo<string>>((filter1, filter2) => (filter1.Field.Name == filter2.Field.Name), filter => filter.Field.GetHashCode());
            var filters = sumFilters != null ? 
                sumFilters.Union(linkFilter.Filters, equalityComparer) : 
                linkFilter.Filters as IEnumerable<FilterInfo<string>>;
            var whereClause = BuildSubSelectWhere(schema, linkFilter, baseLinkFilters, filters, false, filterNestedLinks);

            // A top-level filter (no parent, or the filter is its own parent) correlates directly
            // with the outer table through its links.
            if (baseLinkFilter == null || baseLinkFilter == linkFilter) {
                var linkFilters = BuildLinks(schema, linkFilter, baseLinkFilters);
                if (!string.IsNullOrEmpty(linkFilters)) {
                    whereClause = AppendToWhere(whereClause, linkFilters);
                }
            }
            else if (baseLinkFilter != null) {
                // A nested filter ties each link field to the matching value fetched through its
                // parent chain, as 'f = (sub)' with useTop or 'f IN (sub)' otherwise. From the
                // second link on, each term is wrapped as ' AND (...)', for example 'a IN (q1) AND
                // (b IN (q2))'.
                var linksWhere = new StringBuilder();
                foreach (var link in linkFilter.Links) {
                    var hasLink = linksWhere.Length != 0;
                    if (hasLink) {
                        linksWhere.Append(" AND (");
                    }

                    var baseTable = link.Field.TableId == linkFilter.LinkTable.Id ? linkFilter.LinkTable : SqlQueryContext.Current.QueryTables[link.Field.TableId];
                    linksWhere.Append(schema.FormatField(baseTable, link.Field, FieldFormats.Qualified));

                    if (!useTop) {
                        linksWhere.Append(" IN (");
                    }
                    else {
                        linksWhere.Append(" = (");
                    }

                    linksWhere.Append(BuildLinkFieldSubQuery(schema, baseLinkFilter, baseLinkFilter, linkFilter, baseLinkFilters, link.ForeignField, useTop));
                    linksWhere.Append(")");
                    if (hasLink) {
                        linksWhere.Append(")");
                    }
                }

                whereClause = AppendToWhere(whereClause, linksWhere.ToString());
            }
            return BuildQuery(selectClause, fromClause, whereClause);
        }

        /// <summary>
        /// Adds a term to a WHERE clause, creating 'WHERE ' when the clause is empty. A clause
        /// longer than the six characters of 'WHERE ' already has a term, so ' AND ' is inserted:
        /// '' plus 'x=y' gives 'WHERE x=y', and 'WHERE a=1' plus 'x=y' gives 'WHERE a=1 AND x=y'.
        /// An empty term leaves the clause unchanged.
        /// </summary>
        private static string AppendToWhere(string whereClause, string toAppend) {
            if (!string.IsNullOrEmpty(toAppend)) {
                if (string.IsNullOrEmpty(whereClause)) {
                    whereClause = "WHERE ";
                }

                if (whereClause.Length > 6) {
                    whereClause += " AND " + toAppend;
                }
                else {
                    whereClause += toAppend;
                }
            }
            return whereClause;
        }

        /// <summary>
        /// Finds linkFilter among parentLinkFilter's nested filters, descending into the branch
        /// that contains it. At the direct parent it selects the parent's copy of linkField, with a
        /// one-row TOP when useTop is set, from the parent's subselect, which is itself correlated
        /// back toward baseLinkFilter. Returns an empty string if linkFilter is not in that tree.
        /// </summary>
        private static string BuildLinkFieldSubQuery(AdoDataSourceSchema schema,
            LinkFilter baseLinkFilter, LinkFilter parentLinkFilter, LinkFilter linkFilter, IEnumerable<LinkFilter> baseLinkFilters, QueryField linkField, bool useTop) {
            foreach (var nestedLink in parentLinkFilter.NestedLinks) {
                if (nestedLink == linkFilter) {
                    var baseTable = linkField.TableId == parentLinkFilter.LinkTable.Id ? parentLinkFilter.LinkTable : SqlQueryContext.Current.QueryTables[linkField.TableId];
                    var formattedField = schema.FormatField(baseTable, linkField, FieldFormats.Qualified);

                    if (useTop) {
                        var topClause = BuildTopClause(schema, 1);
                        formattedField = string.Format("{0} {1}", topClause, formattedField);
                    }
                    return BuildLinkFieldSubSelect(schema, baseLinkFilter, parentLinkFilter, baseLinkFilters, formattedField, true, useTop, null);
                }

                if (nestedLink.ContainsNestedLink(linkFilter)) {
                    // The recursion passes the parent's nested list as the filters of the
                    // enclosing level.
                    return BuildLinkFieldSubQuery(schema, baseLinkFilter, nestedLink, linkFilter, parentLinkFilter.NestedLinks, linkField, useTop);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Combines the filters, qualified against the link table and its join tables, with the
        /// links to the base table when asked. When asked, it also adds EXISTS and special terms
        /// for the nested filters, each built with its siblings as the enclosing filters. 'WHERE '
        /// is added only if something was written.
        /// </summary>
        private static string BuildSubSelectWhere(AdoDataSourceSchema schema,
            LinkFilter linkFilter, IEnumerable<LinkFilter> baseLinkFilters, IEnumerable<FilterInfo<string>> filters,
            bool appendLinks, bool appendNestedLinkFilters) {
            var whereClauseBuilder = new StringBuilder();
            var builder = new SqlWhereTerm(schema);
            var tables = linkFilter.LinkTable.JoinTables.Select(id => SqlQueryContext.Current.QueryTables[id]);
            whereClauseBuilder.Append(builder.Build(linkFilter.LinkTable, filters, null, FieldFormats.Qualified, tables));

            if (appendLinks) {
                var linkFilters = BuildLinks(schema, linkFilter, baseLinkFilters);
                if (!string.IsNullOrEmpty(linkFilters)) {
                    if (whereClauseBuilder.Length <= 0) {
                        whereClauseBuilder.Append(linkFilters);
                    }
                    else {
                        whereClauseBuilder.AppendFormat(" AND {0}", linkFilters);
                    }

                }
            }

            if (appendNestedLinkFilters) {
                foreach (var nestedLinkFilter in linkFilter.NestedLinks) {
                    if (!nestedLinkFilter.IsInclusive) {
                        BuildLinkFilterExpression(schema, whereClauseBuilder, nestedLinkFilter, linkFilter.NestedLinks);
                    }
                    BuildSpecialLinkFilterExpression(schema, whereClauseBuilder, nestedLinkFilter, linkFilter.NestedLinks);
                }
            }

            if (whereClauseBuilder.Length > 0) {
                whereClauseBuilder.Insert(0, "WHERE ");
            }

            return whereClauseBuilder.ToString();

        }

        #endregion

        #region SQL Join Clause

        /// <summary>
        /// For each join table id on the base table, finds the registered table with that id whose
        /// name matches a join definition. It appends 'INNER JOIN &lt;table&gt; ON b.F1 = f.G1 AND
        /// b.F2 = f.G2 ...' from that definition's field pairs. The result starts with fromTerm, so
        /// it replaces FROM when joins exist.
        /// </summary>
        private static string BuildJoin(AdoDataSourceSchema schema, string schemaName,
            QueryTable baseTable, string fromTerm, TableJoinCollection joinTables) {
            var builder = new StringBuilder(fromTerm);
            foreach (var joinTableId in baseTable.JoinTables) {
                foreach (var joinTable in joinTables) {
                    var foreignTable = SqlQueryContext.Current.QueryTables.FirstOrDefault(qt => (qt.Value.Name == joinTable.ForeignTableId) && (qt.Key == joinTableId)).Value;
                    if (foreignTable != null) {
                        builder.Append(" INNER JOIN");
                        builder.Append(" " + schema.QualifyTable(foreignTable, true, false, foreignTable.Alias));
                        builder.Append(" ON ");
                        for (int i = 0; i < joinTable.FieldLinks.Count; i++) {
                            var field = joinTable.FieldLinks[i];
                            if (i > 0) {
                                builder.Append(" AND ");
                            }
                            builder.Append(schema.FormatField(baseTable, baseTable.Fields[field.FieldId]) + " = " + schema.FormatField(foreignTable, foreignTable.Fields[field.ForeignFieldId]));
                        }

                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Aliases.TryAdd takes a factory, and the GUID alias in 32-digit form is made and stored
        /// on the table inside that factory, keyed by the table id.
        /// </summary>
        private static void AddTableAlias(QueryTable table) {
            SqlQueryContext.Current.Aliases.TryAdd(table.Id, () => {
                table.Alias = Guid.NewGuid().ToString("N");
                return table.Alias;
            });
        }

        /// <summary>
        /// Only definitions whose TableId equals the primary table's name are used. Each one
        /// registers a new query table for the foreign table, marks it as a join table, records its
        /// id on the primary table and aliases it; BuildJoin, FindField and GetQueryField read that
        /// id list.
        /// </summary>
        private static void AddJoinTables(TableJoinCollection joinTables, QueryTable primaryTable) {
            foreach (var join in joinTables) {
                if (primaryTable.Name == join.TableId) {
                    var table = GetQueryTable(join.ForeignTableId, null);
                    table.IsJoinTable = true;
                    primaryTable.JoinTables.Add(table.Id);
                    AddTableAlias(table);
                }
            }
        }

        #endregion

        #region Type Conversion

        /// <summary>
        /// A QueryTable passes through unchanged; any other table is replaced by a new registered
        /// clone found by name, so its alias is not carried over.
        /// </summary>
        private static QueryTable ConvertToQueryTable(AdoTableInfo table) {
            var queryTable = table as QueryTable;

            if (queryTable == null) {
                queryTable = GetQueryTable(table.Name, table.Schema);
            }

            return queryTable;
        }

        /// <summary>
        /// A QueryField passes through; a plain FieldInfo is wrapped, bound to the table and
        /// registered on it. makeLinkField replaces it with a LinkField placeholder of the same
        /// name and type 0.
        /// </summary>
        private static QueryField ConvertToQueryField(QueryTable table, FieldInfo field, bool makeLinkField = false) {
            var queryField = field as QueryField;
            if (queryField == null) {
                queryField = new QueryField(makeLinkField ? new FieldInfo(field.Name, 0, FieldClass.LinkField) : field) { TableId = table.Id };
                table.QueryFields.Add(queryField.Id, queryField);
            }

            return queryField;
        }

        #endregion

        #region String Builder Helpers

        /// <summary>
        /// The TOP clause goes inside the format slot, after DISTINCT, as in 'SELECT DISTINCT
        /// &lt;top&gt; a,b'; a zero limit leaves it out.
        /// </summary>
        private static string BuildSelect(QueryTypes type, AdoDataSourceSchema schema, QueryTable table, 
            IList<QueryField> fields, IEnumerable<LinkFilter> linkFilters, FieldFormats format, int limit, bool distinct, bool allowBinary) {
            var selectBuilder = new StringBuilder();
            var topClause = BuildTopClause(schema, limit);
            var formatString = GetSelectFormatString(type, distinct);
            var selectFields = BuildFieldString(schema, table, fields, format, allowBinary, linkFilters);

            if (!string.IsNullOrEmpty(topClause)) {
                selectBuilder.AppendFormat(formatString, string.Format("{0} {1}", topClause, selectFields));
            }
            else {
                selectBuilder.AppendFormat(formatString, selectFields);
            }

            return selectBuilder.ToString();
        }

        /// <summary>
        /// Builds a comma-separated list of formatted fields, each formatted against its own
        /// registered table when it has a TableId. Binary fields throw
        /// BinaryFieldNotSupportedException unless allowed. An empty or null list gives '*'.
        /// </summary>
        private static string BuildFieldString(AdoDataSourceSchema schema, QueryTable table, IList<QueryField> fields,
            FieldFormats format, bool allowBinary, IEnumerable<LinkFilter> linkFilters = null, bool alias = true) {
            var selectFieldsBuilder = new StringBuilder();

            if ((fields != null) && (fields.Count > 0)) {
                foreach(var field in fields) {
                    if (!allowBinary && schema.FieldIsBinary(field)) {
                        throw new BinaryFieldNotSupportedException(field.Caption);
                    }

                    if (selectFieldsBuilder.Length > 0) {
                        selectFieldsBuilder.Append(",");
                    }

                    QueryTable queryTable = table;
                    if (!string.IsNullOrEmpty(field.TableId)) {
                        queryTable = SqlQueryContext.Current.QueryTables[field.TableId];
                    }
                    selectFieldsBuilder.Append(GetFormattedFieldString(schema, queryTable, field, format, linkFilters, alias));
                }
            }

            if (selectFieldsBuilder.Length > 0) {
                return selectFieldsBuilder.ToString();
            }

            return SelectAll;
        }

        /// <summary>
        /// Uses the alias registered for the table id in the context, if there is one.
        /// </summary>
        private static string BuildFrom(AdoDataSourceSchema schema, QueryTable table, bool tableIsIndexedView = false) {
            var fromClausebuilder = new StringBuilder("FROM ");
            string alias;
            if (!SqlQueryContext.Current.Aliases.TryGetValue(table.Id, out alias)) {
                fromClausebuilder.Append(schema.QualifyTable(table, true, tableIsIndexedView));
            }
            else {
                fromClausebuilder.Append(schema.QualifyTable(table, true, tableIsIndexedView, alias));
            }
            return fromClausebuilder.ToString();
        }

        /// <summary>
        /// Combines the base filter terms and the link filter terms into 'WHERE a AND b', uses
        /// either part alone when the other is empty, and returns an empty string when both are
        /// empty.
        /// </summary>
        private static string BuildWhere(AdoDataSourceSchema schema, QueryTable table,
                StringFilterCollection stringFilters, ArrayFilterCollection arrayFilters = null, List<LinkFilter> linkFilters = null, TableJoinCollection tableJoins = null) {
            bool createContext = false;
            SqlQueryContext context = null;
            if (SqlQueryContext.Current == null) {
                context = new SqlQueryContext(schema);
                createContext = true;
            }

            try {
                var builder = new SqlWhereTerm(schema);
                var whereTerm = builder.Build(table, stringFilters, arrayFilters, SqlQueryContext.Current.FieldFormat, SqlQueryContext.Current.QueryTables.Values);
                var linkFilterWhereTerm = BuildLinkFilterWhere(schema, linkFilters);

                if (!string.IsNullOrEmpty(whereTerm) || !string.IsNullOrEmpty(linkFilterWhereTerm)) {
                    var whereClause = new StringBuilder("WHERE ");

                    if (!string.IsNullOrEmpty(whereTerm)) {
                        whereClause.Append(whereTerm);
                        if (!string.IsNullOrEmpty(linkFilterWhereTerm)) {
                            whereClause.Append(" AND ");
                        }
                    }

                    if (!string.IsNullOrEmpty(linkFilterWhereTerm)) {
                        whereClause.Append(linkFilterWhereTerm);
                    }

                    return whereClause.ToString();
                }

                return string.Empty;
            }
            finally {
                if (createContext) {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the ORDER BY clause and, when any sort is an aggregate, a GROUP BY/HAVING prefix.
        /// Non-aggregate sort fields that are not selected join the GROUP BY list, and aggregate
        /// sorts with a SumFilter add HAVING terms. For example, fields [Name] with sorts Name
        /// ascending and Amount Sum|Descending give 'GROUP BY &lt;Name&gt; ORDER BY
        /// &lt;Name&gt;,SUM(&lt;Amount&gt;) DESC'. Empty or null sort fields return an empty
        /// string.
        /// </summary>
        private static string BuildOrderBy(AdoDataSourceSchema schema, QueryTable table,
                IList<QueryField> fields, SortFieldCollection sortFields, IEnumerable<LinkFilter> linkFilters, FieldFormats format, bool distinct, TableJoinCollection joinTables = null) {

            if ((sortFields != null) && (sortFields.Count > 0)) {
                var containsAggregateFunction = false;
                var baseTable = ConvertToQueryTable(table);
                var sortQueryFields = new List<QueryField>();
                var selectFields = new List<QueryField>(fields);
                var havingFilters = new List<FilterInfo<string>>();
                var orderByBuilder = new StringBuilder();
                // 'ORDER BY ' is written only if some sort is not a pure Sum; pure Sum sorts add
                // nothing to the ordering.
                if(sortFields.Any(sortField => (sortField.SortType != SortTypes.Sum))) {
                    orderByBuilder.Append("ORDER BY ");
                }

                var queryTable = baseTable;
                foreach (var sortField in sortFields) {
                    var queryField = GetQueryField(baseTable, linkFilters, sortField.Name);
                    // With DISTINCT, every sort field must be among the selected fields.
                    if (distinct && !fields.Contains(queryField))
                    {
                        throw new ArgumentException("A query cannot select distinct values when sorting on a field that is not being selected.");
                    }
                    if (!sortQueryFields.Contains(queryField)) {
                        if(queryField.Class == FieldClass.LinkField && !schema.SupportsSpecialLinkFilters) {
                            throw new InvalidOperationException("This data source does not support sorting by link fields.");
                        }

                        string sortFieldStr;

                        //Link fields included in the select are aliased. Just reference that instead of repeating the entire link field select subquery.
                        if (queryField.Class == FieldClass.LinkField && fields.Contains(queryField)) {
                            sortFieldStr = BuildLinkFieldAlias(schema, queryField.Id);
                        }
                        else {
                            // Otherwise the field may move to a join table that has it; queryTable
                            // is reset to the base table after each sort field.
                            SetSortField(baseTable, ref queryTable, sortField, ref queryField);
                            sortFieldStr = GetFormattedFieldString(schema, queryTable, queryField, format, linkFilters, false);
                        }

                        bool isAggregate;
                        AppendSortField(sortFieldStr, sortField.SortType, orderByBuilder, out isAggregate, schema, queryField);
                        if (!isAggregate && !selectFields.Contains(queryField)) {
                            selectFields.Add(queryField);
                        }
                        else if (isAggregate && !string.IsNullOrEmpty(sortField.SumFilter)) {
                            havingFilters.Add(GetHavingFilter(schema, queryTable, sortField, format));
                        }

                        containsAggregateFunction = containsAggregateFunction || isAggregate;

                        // GROUP BY needs at least one selected field, so an aggregate sort with no
                        // fields throws.
                        if (containsAggregateFunction && fields.Count == 0) {
                            throw new ArgumentException("At least one field must be selected in order to use a GROUP BY clause.");
                        }

                        sortQueryFields.Add(queryField);
                    }
                    queryTable = baseTable;
                }

                // queryTable is the base table again at this point, so GROUP BY fields are
                // formatted against it unless they carry their own TableId.
                if (containsAggregateFunction) {
                    orderByBuilder.Insert(0, BuildGroupBy(schema, queryTable, selectFields, havingFilters, format, linkFilters));
                }           

                // Drops the trailing comma of the last term, or the trailing space of GROUP BY
                // when no ORDER BY term follows.
                orderByBuilder.Remove(orderByBuilder.Length - 1, 1);
                return orderByBuilder.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// If a join table's schema has the sort field's name, switches sortTable to the first such
        /// table and resolves the field there again with FindField; otherwise both stay unchanged.
        /// </summary>
        private static void SetSortField(QueryTable queryTable, ref QueryTable sortTable, SortField sortField, ref QueryField field) {
            if (queryTable.JoinTables.Count > 0) {
                foreach (var joinTableId in queryTable.JoinTables) {
                    QueryTable joinTable = SqlQueryContext.Current.QueryTables[joinTableId];
                    FieldInfo fieldFound;
                    if (joinTable.Fields.TryGetSchemaObject(sortField.Name, out fieldFound)) {
                        sortTable = joinTable;
                        field = FindField(fieldFound.Name, sortTable);
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
