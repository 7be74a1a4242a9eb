/*
 * Rewrites the filter values of one or more queries in place, passing each value to the subclass's
 * ParseFilter together with the table and field it belongs to. ConvertFilters handles each query's
 * string filters, array filters, link filters and flow-field filters in turn. Link filters use
 * their own LinkTable rather than the query's table, and they recurse into nested links.
 * Subclasses reach the schema through Schema, which the constructor requires to be non-null.
 */
using System;

using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data
{
    abstract class RemoteDataServiceQueryConverter
    {
        #region Methods

        /// <summary>
        /// Returns the value that replaces the given filter; it is called once for every single
        /// filter value, including each element of an array filter.
        /// </summary>
        protected abstract string ParseFilter(string table, string field, string filter);

        public void ConvertFilters(params IQuery[] queries)
        {
            if (queries == null)
                throw new ArgumentNullException("queries");

            foreach (IQuery query in queries)
            {
                string table = GetTable(query);

                ConvertStringFilters(table, query.StringFilters);
                ConvertArrayFilters(table, query.ArrayFilters);
                ConvertLinkFilters(query.LinkFilters);
                ConvertFlowFields(table, query.FlowFields);
            }
        }

        /// <summary>
        /// A link-details query that has a key is resolved against the key's table, so its filters
        /// are parsed against that table instead of query.Table.
        /// </summary>
        private string GetTable(IQuery query)
        {
            if (query.QueryType == QueryTypes.LinkDetails && query.Key != null)
                return query.Key.Table;
            return query.Table;
        }

        private void ConvertStringFilters(string table, StringFilterCollection filters)
        {
            for (int i = 0; i < filters.Count; i++)
            {
                FilterPair<string> pair = filters[i];
                pair.Value = ParseFilter(table, pair.Field, pair.Value);
            }
        }

        private void ConvertArrayFilters(string table, ArrayFilterCollection filters)
        {
            for (int i = 0; i < filters.Count; i++)
            {
                FilterPair<string[]> pair = filters[i];
                for (int j = 0; j < pair.Value.Length; j++)
                {
                    // Each element is replaced on its own, so an array filter holding three values
                    // leads to three ParseFilter calls with the same table and field.
                    pair.Value[j] = ParseFilter(table, pair.Field, pair.Value[j]);
                }
            }
        }

        private void ConvertLinkFilters(LinkFilterCollection filters)
        {
            foreach (LinkFilterInfo filter in filters)
            {
                foreach (SpecialFieldInfo flow in filter.Fields)
                {
                    // Filters on a link's special fields belong to the linked table, so they are
                    // parsed against LinkTable.
                    ConvertStringFilters(filter.LinkTable, flow.Filters);
                }

                ConvertStringFilters(filter.LinkTable, filter.StringFilters);
                // The recursion goes as deep as the link filters are nested; a link with no nested
                // links ends it.
                ConvertLinkFilters(filter.NestedLinks);
            }
        }
        private void ConvertFlowFields(string table, SpecialFieldCollection flowFields)
        {
            foreach (SpecialFieldInfo flow in flowFields)
            {
                ConvertStringFilters(table, flow.Filters);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Available to ParseFilter implementations for resolving tables and fields; never null
        /// after construction.
        /// </summary>
        protected DataSourceSchema Schema { get; }

        #endregion

        #region Constructors

        protected RemoteDataServiceQueryConverter(DataSourceSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException(nameof(schema));

            Schema = schema;
        }

        #endregion
    }
}
