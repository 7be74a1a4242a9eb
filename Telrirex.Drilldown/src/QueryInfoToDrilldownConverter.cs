using System;

using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;

namespace Telrirex.Drilldown
{
    /// <summary>
    /// Represents a helper class for converting QueryInfos to drilldownable ones.
    /// </summary>
    internal static class QueryInfoToDrilldownConverter
    {
        #region Public Static Methods

        /// <summary>
        /// Converts QueryInfos to drilldownable ones.
        /// </summary>
        /// <param name="queryInfo">The query info.</param>
        /// <param name="dataSource">The JetDataSource.</param>
        /// <returns>A converted QueryInfo.</returns>
        public static QueryInfo Convert(QueryInfo queryInfo, IJetDataSource dataSource)
        {
            if (queryInfo == null)
            {
                throw new ArgumentNullException("queryInfo");
            }

            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            if (dataSource.Info.Type == DataSourceType.Cube)
            {
                return ConvertCubeQuery(queryInfo, dataSource);
            }

            return ConvertQuery(queryInfo, dataSource);
        }

        #endregion
        #region Private Static Methods

        /// <summary>
        /// Converts a query info to drilldownable one.
        /// </summary>
        /// <param name="queryInfo">The QueryInfo to be converted.</param>
        /// <param name="dataSource">The IJetDataSource containing the data to convert.</param>
        /// <returns>A converted QueryInfo.</returns>
        private static QueryInfo ConvertQuery(QueryInfo queryInfo, IJetDataSource dataSource)
        {
            // The caller's query is cloned, and all changes go to the copy.
            var result = (QueryInfo)queryInfo.Clone();

            if (result.QueryType == QueryTypes.FullRecord)
            {
                // A full-record query is turned into a table query whose key values become
                // filters.
                result.Table = result.Key.Table;
                ConvertRecordKeyFilters(result.Key, result.StringFilters);
            }

            result.QueryType = GetQueryType(queryInfo, dataSource);
            // An empty field list selects all columns, unless the binary-filtering step below
            // fills in the non-binary fields.
            result.Fields.Clear();
            result.SortFields.Clear();
            result.ApplyDefaultSort = false;
            result.CalculateFlowFields = false;

            var dataSourceInfo = dataSource.Info as AdoDataSourceInfo;
            // The explicit field list is built only for ADO sources that hide binary fields, and
            // never for GP G/L queries.
            if (dataSourceInfo != null && !(bool)dataSourceInfo.ShowBinaryFieldsInDrilldown && queryInfo.GpGLInfo == null)
            {
                // Records the prior state, so a source the caller already had open is left open
                // afterwards.
                var state = dataSource.State;

                dataSource.Open();

                if (dataSourceInfo.SupportsCompanies)
                {
                    dataSource.OpenCompany();
                }

                try
                {
                    foreach (FieldInfo field in dataSource.Schema.Tables[result.Table].Fields)
                    {
                        if (!dataSource.Schema.FieldIsBinary(field))
                        {
                            result.Fields.Add(field.Name);
                        }
                    }
                }
                finally
                {
                    if (state == DataSourceState.Closed)
                    {
                        dataSource.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a query info to drilldownable one.
        /// </summary>
        /// <param name="queryInfo">The QueryInfo to be converted.</param>
        /// <param name="dataSource">The IJetDataSource containing the data to convert</param>
        /// <returns>A converted QueryInfo.</returns>
        private static QueryInfo ConvertCubeQuery(QueryInfo queryInfo, IJetDataSource dataSource)
        {
            var result = (QueryInfo)queryInfo.Clone();

            if (result.QueryType == QueryTypes.FullRecord)
            {
                result.Table = result.Key.Table;
                ConvertRecordKeyFilters(result.Key, result.StringFilters);
            }

            result.QueryType = GetQueryType(queryInfo, dataSource);
            // Cube queries keep the original field list.
            result.Fields.Clear();
            result.Fields.AddRange(queryInfo.Fields);
            result.SortFields.Clear();
            result.ApplyDefaultSort = false;
            result.CalculateFlowFields = false;

            return result;
        }

        /// <summary>
        /// Gets the drilldownable type of the query.
        /// </summary>
        /// <param name="queryInfo">The QueryInfo.</param>
        /// <param name="dataSource">The IJetDataSource containing the data to convert.</param>
        /// <returns>A drilldownable query type.</returns>
        private static QueryTypes GetQueryType(QueryInfo queryInfo, IJetDataSource dataSource)
        {
            if (dataSource.Info.Type == DataSourceType.Cube)
            {
                if (queryInfo.QueryType == QueryTypes.FlowField)
                {
                    return QueryTypes.FlowField;
                }
                else if (queryInfo.QueryType == QueryTypes.FullRecord)
                {
                    return QueryTypes.FullRecord;
                }

                return QueryTypes.FullTable;
            }

            return QueryTypes.FullTable;
        }
        
        /// <summary>
        /// Converts the record key filters to string filters.
        /// </summary>
        /// <param name="key">The record key.</param>
        /// <param name="filters">The string filters.</param>
        private static void ConvertRecordKeyFilters(RecordKey key, StringFilterCollection filters)
        {
            if (key != null)
            {
                foreach (var field in key.Fields)
                {
                    // The "@@" prefix marks each key value as an exact-match filter on that field
                    // id.
                    filters.Add(field.Id, "@@" + field.Value);
                }
            }
        }
        #endregion
    }
}
