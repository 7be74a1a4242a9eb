/*
 * Turns GL function arguments into a table query. The what argument picks balance, budget, credits
 * or debits, and a view argument that is not empty switches to a different table, value field and
 * filter field numbering. ParseArgs, run from the base constructor, first sets company and data
 * source, then creates the query and fills it through SetTable, SetField and SetFilters. Each
 * filter is added only for a non-empty argument. View dimension values become nested subqueries
 * that look up the value through the view's dimension code.
 */
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Text;

namespace Telrirex.Functions
{
    internal class NavGLFunction : JetFunction
    {
        #region Methods

        public NavGLFunction(object[] args)
            : base(args)
        {

        }

        public override string Name
        {
            get { return GL; }
        }

        protected override void ParseArgs()
        {
            // Arguments are read by fixed position; an array in any of these positions throws, and
            // the error names the captioned parameter.
            string what = GetArg(0, false, () => StringResources.WhatCaption).ExtractString();
            string account = GetArg(1, false, () => StringResources.AccountCaption).ExtractString();
            string startDate = GetArg(2, false, () => StringResources.StartDateCaption).ExtractString();
            string endDate = GetArg(3, false, () => StringResources.EndDateCaption).ExtractString();
            string view = GetArg(4, false, () => StringResources.ViewCaption).ExtractString();
            string dim1 = GetArg(5, false, () => string.Format(StringResources.GlobalDimCaption, 1)).ExtractString();
            string dim2 = GetArg(6, false, () => string.Format(StringResources.GlobalDimCaption, 2)).ExtractString();
            string dim3 = GetArg(7, false, () => string.Format(StringResources.ViewDimCaption, 3)).ExtractString();
            string dim4 = GetArg(8, false, () => string.Format(StringResources.ViewDimCaption, 4)).ExtractString();
            string businessUnit = GetArg(9, false, () => StringResources.BusinessUnitCaption).ExtractString();
            string budget = GetArg(10, false, () => StringResources.BudgetCaption).ExtractString();
            string company = GetArg(11, false, () => StringResources.CompanyCaption).ExtractString();
            // Argument 22 is the newer data source position; SetDataSource prefers it over
            // argument 12 when it is not empty.
            var dataSource = GetArg(22, false, () => StringResources.DataSourceCaption).ExtractString();
            string legacyDataSource = GetArg(12, false, () => StringResources.DataSourceCaption).ExtractString();

            // A missing exclude-close argument means false; text that cannot be read as a boolean
            // throws.
            bool excludeClose = ParseBooleanArgument(GetArg(13, false, () => StringResources.ExcludeCloseCaption), StringResources.InvalidExcludeCloseMessage);
            bool? glCacheTables = ParseGLCacheTablesArgument(GetArg(19, false, () => StringResources.CacheTablesCaption));
            GLQueryType = NavGLUtility.ParseQueryType(what);
            TelemetryWhat = GLQueryType.ToString();
            // Company and data source must be set before SetFilters, because AddAccountFilter
            // builds its record key from them.
            CompanyName = company;
            SetDataSource(legacyDataSource, dataSource);
            // Replaces any lazily created default query; SetTable, SetField and SetFilters all
            // write into this object, so they must come after it.
            QueryInfo = new QueryInfo(QueryTypes.Table)
            {
                CacheTables = glCacheTables,
                ResultType = ParseResultType()
            };
            SetTable(GLQueryType, view);
            SetField(GLQueryType, view);
            SetFilters(GLQueryType, account, startDate, endDate, view, dim1,
                dim2, dim3, dim4, businessUnit, budget, excludeClose);
        }

        public GLQueryTypes GLQueryType { get; private set; }

        /// <summary>
        /// True when the query built in ParseArgs is a table query.
        /// </summary>
        public override bool CanQueryMultipleCompanies
        {
            get { return QueryInfo.QueryType == QueryTypes.Table; }
        }

        /// <summary>
        /// Argument 20 selects replicated results only when JetTags.IsTrue accepts it; empty or
        /// other values give a single result.
        /// </summary>
        private ResultTypes ParseResultType()
        {
            string result = GetArg(20).ExtractString();
            if (!JetTags.IsTrue(result))
            {
                return ResultTypes.SingleResult;
            }

            return ResultTypes.ReplicateResult;
        }

        /// <summary>
        /// The newer argument wins when it is not empty. Any data source at all throws for the
        /// express and financials editions, whether actual or simulated.
        /// </summary>
        private void SetDataSource(string legacyDataSource, string dataSource)
        {
            DataSourceName = string.IsNullOrEmpty(dataSource) ? legacyDataSource : dataSource;
            if (!string.IsNullOrEmpty(DataSourceName))
            {
                if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress ||
                    ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials)
                {
                    throw new BelroTiaException(string.Format(StringResources.DataSourceEqualsNotAllowedMessage, ProductManager.Instance.Edition));
                }
            }
        }

        /// <summary>
        /// Balance, credits and debits share one table pair and budget uses another. A query type
        /// outside these four leaves Table unset.
        /// </summary>
        private void SetTable(GLQueryTypes what, string view)
        {
            switch (what)
            {
                case GLQueryTypes.Balance:
                case GLQueryTypes.Credits:
                case GLQueryTypes.Debits:
                    QueryInfo.Table = string.IsNullOrEmpty(view) ? "17" : "365";
                    break;
                case GLQueryTypes.Budget:
                    QueryInfo.Table = string.IsNullOrEmpty(view) ? "96" : "366";
                    break;
            }
        }

        /// <summary>
        /// The value field depends on both the type and the view; for example, Credits gives "12"
        /// with a view and "54" without one.
        /// </summary>
        private void SetField(GLQueryTypes what, string view)
        {
            bool isView = !string.IsNullOrEmpty(view);
            switch (what)
            {
                case GLQueryTypes.Balance:
                    QueryInfo.Fields.Add(isView ? "10" : "17");
                    break;
                case GLQueryTypes.Budget:
                    QueryInfo.Fields.Add(isView ? "11" : "7");
                    break;
                case GLQueryTypes.Credits:
                    QueryInfo.Fields.Add(isView ? "12" : "54");
                    break;
                case GLQueryTypes.Debits:
                    QueryInfo.Fields.Add(isView ? "11" : "53");
                    break;
            }
        }

        /// <summary>
        /// Without a view, only two dimensions are applied; with a view, all four are. The budget
        /// code is used only for Budget queries.
        /// </summary>
        private void SetFilters(GLQueryTypes what, string account, string startDate, string endDate, string view, string dim1,
            string dim2, string dim3, string dim4, string businessUnit, string budget, bool excludeClose)
        {
            switch (what)
            {
                case GLQueryTypes.Balance:
                case GLQueryTypes.Credits:
                case GLQueryTypes.Debits:
                    if (string.IsNullOrEmpty(view))
                    {
                        BuildGLEntryQuery(account, startDate, endDate, dim1, dim2, businessUnit, excludeClose);
                    }
                    else
                    {
                        BuildAnalysisViewEntryQuery(account, startDate, endDate, view, dim1, dim2, dim3, dim4, businessUnit, excludeClose);
                    }
                    break;
                case GLQueryTypes.Budget:
                    if (string.IsNullOrEmpty(view))
                    {
                        BuildGLBudgetEntryQuery(account, startDate, endDate, dim1, dim2, businessUnit, budget, excludeClose);
                    }
                    else
                    {
                        BuildAnalysisViewBudgetEntryQuery(account, startDate, endDate, view, dim1, dim2, dim3, dim4,
                            businessUnit, budget, excludeClose);
                    }
                    break;
            }
        }

        /// <summary>
        /// dim3 and dim4 are not used here, because these filters apply only when there is no view.
        /// </summary>
        private void BuildGLEntryQuery(string account, string startDate, string endDate, string dim1, string dim2, string businessUnit, bool excludeClose)
        {
            AddAccountFilter("3", account);
            AddDateFilter("4", startDate, endDate, excludeClose);
            AddFilter("23", dim1);
            AddFilter("24", dim2);
            AddFilter("45", businessUnit);
        }

        /// <summary>
        /// Filters on the view code itself (field "1") and adds each dimension as a subquery tied
        /// to that view.
        /// </summary>
        private void BuildAnalysisViewEntryQuery(string account, string startDate, string endDate, string view,
            string dim1, string dim2, string dim3, string dim4, string businessUnit, bool excludeClose)
        {
            AddAccountFilter("3", account);
            AddDateFilter("8", startDate, endDate, excludeClose);
            AddFilter("1", view);
            AddViewDimFilter(view, "4", dim1, 1);
            AddViewDimFilter(view, "5", dim2, 2);
            AddViewDimFilter(view, "6", dim3, 3);
            AddViewDimFilter(view, "7", dim4, 4);
            AddFilter("2", businessUnit);
        }

        private void BuildGLBudgetEntryQuery(string account, string startDate, string endDate, string dim1, string dim2,
            string businessUnit, string budget, bool excludeClose)
        {
            AddAccountFilter("3", account);
            AddDateFilter("4", startDate, endDate, excludeClose);
            AddFilter("5", dim1);
            AddFilter("6", dim2);
            AddFilter("10", businessUnit);
            AddFilter("2", budget);
        }

        /// <summary>
        /// Uses the same steps as BuildAnalysisViewEntryQuery, but the account, date, dimension and
        /// business unit fields are each numbered one higher, and budget goes on field "2".
        /// </summary>
        private void BuildAnalysisViewBudgetEntryQuery(string account, string startDate, string endDate, string view,
            string dim1, string dim2, string dim3, string dim4, string businessUnit, string budget, bool excludeClose)
        {
            AddAccountFilter("4", account);
            AddDateFilter("9", startDate, endDate, excludeClose);
            AddFilter("1", view);
            AddViewDimFilter(view, "5", dim1, 1);
            AddViewDimFilter(view, "6", dim2, 2);
            AddViewDimFilter(view, "7", dim3, 3);
            AddViewDimFilter(view, "8", dim4, 4);
            AddFilter("3", businessUnit);
            AddFilter("2", budget);
        }

        /// <summary>
        /// Skips an empty value. Otherwise it builds a subquery filtered by the "@@"-prefixed value
        /// and, through a second subquery, by the view's code field for this dimension number. It
        /// then attaches the subquery to the main query at the given field.
        /// </summary>
        private void AddViewDimFilter(string view, string field, string dimValue, int dimNumber)
        {
            if (!string.IsNullOrEmpty(dimValue))
            {
                var dimValueQuery = new QueryInfo(QueryTypes.NoCase, "349", "5");
                dimValueQuery.StringFilters.Add("2", "@@" + dimValue);

                QueryInfo dimCodeQuery = GetDimCodeQuery(view, dimNumber);
                dimValueQuery.QueryFilters.Add("1", "@@", dimCodeQuery, false);

                QueryInfo.QueryFilters.Add(field, dimValue, dimValueQuery, false);
            }
        }

        private QueryInfo GetDimCodeQuery(string view, int dimNumber)
        {
            string field = GetDimCodeField(dimNumber);
            var query = new QueryInfo(QueryTypes.NoCase, "363", field);
            query.StringFilters.Add("1", "@@" + view);
            return query;
        }

        /// <summary>
        /// Maps dimensions 1 to 4 onto fields "13" to "16"; any other number throws
        /// ArgumentException.
        /// </summary>
        private string GetDimCodeField(int dimNumber)
        {
            switch (dimNumber)
            {
                case 1:
                    return "13";
                case 2:
                    return "14";
                case 3:
                    return "15";
                case 4:
                    return "16";
                default:
                    throw new ArgumentException("Dimension number must be from 1 to 4.", "dimNumber");
            }
        }

        /// <summary>
        /// An empty account adds nothing. Otherwise a field subquery keyed on the account, the data
        /// source and the company supplies the filter.
        /// </summary>
        private void AddAccountFilter(string field, string account)
        {
            if (!string.IsNullOrEmpty(account))
            {
                var key = new RecordKey(DataSourceName, CompanyName, "15");
                key.Fields.Add("1", account);
                var query = new QueryInfo(QueryTypes.Field, key, "34");
                QueryInfo.QueryFilters.Add(field, account, query, true);
            }
        }

        /// <summary>
        /// Checks both dates first. A wildcard date filter is dropped. Excluding close gives
        /// "&lt;&gt;C" alone, or "&lt;&gt;C&amp;" placed before the date filter, so a filter F
        /// becomes "&lt;&gt;C&amp;F". With no dates and no exclusion, the filter is empty and
        /// AddFilter skips it.
        /// </summary>
        private void AddDateFilter(string field, string startDate, string endDate, bool excludeClose)
        {
            ValidateDate(startDate, StringResources.StartDateCaption);
            ValidateDate(endDate, StringResources.EndDateCaption);
            var builder = new StringBuilder();
            string dateFilter = DateUtility.BuildDateFilter(startDate, endDate);
            if (!dateFilter.IsWildcardFilter())
            {
                builder.Append(dateFilter);
            }

            if (excludeClose)
            {
                if (builder.Length <= 0)
                {
                    builder.Append("<>C");
                }
                else
                {
                    builder.Insert(0, "<>C&");
                }
            }

            AddFilter(field, builder.ToString());
        }

        /// <summary>
        /// Empty values, wildcards and "∛" are not checked. Other values must parse as a date or a
        /// serial date, either as given or after dropping their first character.
        /// </summary>
        private void ValidateDate(string dateFilter, string argumentCaption)
        {
            if (!string.IsNullOrEmpty(dateFilter) && !dateFilter.IsWildcardFilter() && dateFilter != "∛")
            {
                if (!DateUtility.TryParseDate(dateFilter, out _) && !DateUtility.TryParseSerialDate(dateFilter, out _))
                {
                    // The error message shows the text after its first character has been removed.
                    dateFilter = dateFilter.Substring(1);
                    if (!DateUtility.TryParseDate(dateFilter, out _) && !DateUtility.TryParseSerialDate(dateFilter, out _))
                    {
                        throw new BelroTiaException(string.Format(StringResources.InvalidDateArgumentMessage,
                            dateFilter, argumentCaption));
                    }
                }
            }
        }

        /// <summary>
        /// Empty filters are skipped, so missing arguments add no condition.
        /// </summary>
        private void AddFilter(string field, string filter)
        {
            if (!string.IsNullOrEmpty(filter))
            {
                QueryInfo.StringFilters.Add(field, filter);
            }
        }
        #endregion
    }
}
