/*
 * Turns the positional arguments of a function call into a QueryInfo and a ReplicatorInfo.
 * ParseArgs reads arguments by index: where 0, what 1, account or category 2, periods 3 and 4,
 * category 5, segments 6 to 15, budget 16, unposted 17, cache tables 19, replicate flag 20,
 * company 21 and data source 22. The where and what values choose the query type. A GpGLInfo is
 * filled with filters and periods, passed to GpGLUtility.Validate, and attached to QueryInfo last.
 */
using System;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Functions
{
    internal class GpGLFunction : TelrirexFunction
    {
        public override string Name => GL;
        /// <summary>
        /// This reads QueryInfo, so it only has a meaningful value after ParseArgs has run;
        /// ParseQueryType gives the trial-balance type only for a Cell where with Balance or
        /// Budget.
        /// </summary>
        public override bool CanQueryMultipleCompanies => QueryInfo.QueryType == QueryTypes.GpGLTrialBalance;

        public GpGLFunction(object[] args)
            : base(args)
        {
        }

        protected override void ParseArgs()
        {
            object whereObj = GetArg(0, caption: () => StringResources.WhereCaption);
            object whatObj = GetArg(1, caption: () => StringResources.WhatCaption);
            object startPeriodObj = GetArg(3, caption: () => StringResources.StartPeriodCaption);
            object endPeriodObj = GetArg(4, caption: () => StringResources.EndPeriodCaption);

            // The raw where text is parsed twice: ParseWhere uses it for the query type, and
            // InitReplicator uses it again for the operation and region.
            string where = whereObj.ExtractString();
            string what = whatObj.ExtractString();
            string startPeriod = GetPeriodString(startPeriodObj);
            string endPeriod = GetPeriodString(endPeriodObj);

            GpGLWheres gpGLWhere = ParseWhere(where);
            GpGLWhats gpGLWhat = GpGLUtility.ParseWhat(what);
            TelemetryWhat = gpGLWhat.ToString();

            // InitReplicator can throw for a Sheets where with a region above 1, and this happens
            // before QueryInfo is created.
            InitReplicator(where);

            QueryInfo = new QueryInfo(ParseQueryType(gpGLWhere, gpGLWhat))
            {
                ResultType = ParseResultType(),
                CacheTables = ParseGLCacheTablesArgument(GetArg(19, caption: () => StringResources.CacheTablesCaption)),
            };

            GpGLInfo gpGLInfo = new GpGLInfo(gpGLWhat);
            // The filter parsers branch on info.What, so the what value must already be given to
            // GpGLInfo here.
            ParseAccountFilter(gpGLInfo);

            // An empty period string leaves StartPeriod or EndPeriod unset, but Validate still
            // receives the raw strings.
            if (!string.IsNullOrEmpty(startPeriod))
            {
                gpGLInfo.StartPeriod = GpGLPeriod.Parse(startPeriod);
            }

            if (!string.IsNullOrEmpty(endPeriod))
            {
                gpGLInfo.EndPeriod = GpGLPeriod.Parse(endPeriod);
            }

            // Argument 2 is read by exactly one parser: ParseAccountFilter skips it for
            // CategoryName, and only then can ParseCategoryFilter fall back to it.
            ParseCategoryFilter(gpGLInfo);
            ParseSegmentFilters(gpGLInfo);

            string budget = GetArg(16, caption: () => StringResources.BudgetCaption).ExtractString();
            // A wildcard budget is stored as an empty string, the same rule used for the account,
            // category and segment filters.
            gpGLInfo.BudgetFilter = !budget.IsWildcardFilter() ? budget : string.Empty;
            gpGLInfo.IncludeUnposted = TelrirexTags.IsTrue(GetArg(17, caption: () => StringResources.IncludeUnpostedCaption).ExtractString());

            CompanyName = GetArg(21, caption: () => StringResources.CompanyCaption).ExtractString();
            DataSourceName = GetArg(22, caption: () => StringResources.DataSourceCaption).ExtractString();
            // GpGLInfo is attached only after Validate returns, so if validation throws, QueryInfo
            // never holds a GpGLInfo.
            GpGLUtility.Validate(gpGLInfo, startPeriod, endPeriod);

            QueryInfo.GpGLInfo = gpGLInfo;
        }

        private void InitReplicator(string where)
        {
            string operation = ParseOperation(where);
            int region = ParseRegion(where);

            // ReplicatorTypes.None is passed as the fallback for an operation that ParseEnumValue
            // does not match.
            ReplicatorTypes replicatorType = TelrirexTags.ParseEnumValue(operation, ReplicatorTypes.None);

            // A Sheets replicator accepts a region of at most 1. For example, a region of 2
            // throws, while 0 or 1 is accepted.
            if (replicatorType == ReplicatorTypes.Sheets && region > 1)
            {
                throw new TelrirexFunctionArgumentException(StringResources.InvalidSheetsRegionMessage);
            }

            ReplicatorInfo = new ReplicatorInfo(replicatorType, region);
        }

        /// <summary>
        /// Period arguments may arrive as a DateTime or as text, and both become a string for
        /// GpGLPeriod.Parse.
        /// </summary>
        private string GetPeriodString(object period)
        {
            DateTime date;
            if (period is DateTime)
            {
                date = (DateTime)period;
            }
            else
            {
                // Anything other than a date is treated as a string.
                return period.ExtractString();
            }

            // Dates are converted to a string using the standard date format.
            return date.DateToString();
        }

        /// <summary>
        /// Only a Cell where gives different query types. For example, Cell with Balance gives
        /// trial balance, Cell with Name gives descriptions, and Rows with Balance gives
        /// transactions.
        /// </summary>
        private QueryTypes ParseQueryType(GpGLWheres where, GpGLWhats what)
        {
            switch (where)
            {
                case GpGLWheres.Cell:
                    switch (what)
                    {
                        case GpGLWhats.Balance:
                        case GpGLWhats.Budget:
                            return QueryTypes.GpGLTrialBalance;
                        case GpGLWhats.Name:
                        case GpGLWhats.CategoryName:
                            return QueryTypes.GpGLDescriptions;
                        default:
                            return QueryTypes.GpGLTrans;
                    }
                // Rows, Columns and Sheets always map to the transaction query, whatever the what
                // value is.
                default:
                    return QueryTypes.GpGLTrans;
            }
        }

        private ResultTypes ParseResultType()
        {
            // Argument 20 is read without a caption. Any text that IsTrue rejects, including empty
            // text, gives a single result.
            return TelrirexTags.IsTrue(GetArg(20).ExtractString()) ? ResultTypes.ReplicateResult : ResultTypes.SingleResult;
        }

        /// <summary>
        /// Empty text or "Cell" gives Cell, and "Rows", "Columns" and "Sheets" map to their values.
        /// Any other operation, such as "Diagonal", throws a BelroTiaException naming it, not the
        /// argument exception used by InitReplicator.
        /// </summary>
        private GpGLWheres ParseWhere(string where)
        {
            where = ParseOperation(where);

            if (!TelrirexTags.AreEqual(where, "Cell") && !string.IsNullOrEmpty(where))
            {
                if (TelrirexTags.AreEqual(where, "Rows"))
                {
                    return GpGLWheres.Rows;
                }

                if (TelrirexTags.AreEqual(where, "Columns"))
                {
                    return GpGLWheres.Columns;
                }

                if (TelrirexTags.AreEqual(where, "Sheets"))
                {
                    return GpGLWheres.Sheets;
                }

                throw new BelroTiaException(string.Format(StringResources.InvalidWhereMessage, where));
            }

            return GpGLWheres.Cell;
        }

        /// <summary>
        /// Arguments 6 to 15 fill Segment1Filter to Segment10Filter. The caption number is the
        /// argument index minus 5, so argument 9 is segment 4.
        /// </summary>
        private void ParseSegmentFilters(GpGLInfo info)
        {
            string segmentFilter = GetArg(6, caption: () => string.Format(StringResources.SegmentCaption, 1)).ExtractString();
            info.Segment1Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(7, caption: () => string.Format(StringResources.SegmentCaption, 2)).ExtractString();
            info.Segment2Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(8, caption: () => string.Format(StringResources.SegmentCaption, 3)).ExtractString();
            info.Segment3Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(9, caption: () => string.Format(StringResources.SegmentCaption, 4)).ExtractString();
            info.Segment4Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(10, caption: () => string.Format(StringResources.SegmentCaption, 5)).ExtractString();
            info.Segment5Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(11, caption: () => string.Format(StringResources.SegmentCaption, 6)).ExtractString();
            info.Segment6Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(12, caption: () => string.Format(StringResources.SegmentCaption, 7)).ExtractString();
            info.Segment7Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(13, caption: () => string.Format(StringResources.SegmentCaption, 8)).ExtractString();
            info.Segment8Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(14, caption: () => string.Format(StringResources.SegmentCaption, 9)).ExtractString();
            info.Segment9Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;

            segmentFilter = GetArg(15, caption: () => string.Format(StringResources.SegmentCaption, 10)).ExtractString();
            info.Segment10Filter = !segmentFilter.IsWildcardFilter() ? segmentFilter : string.Empty;
        }

        private void ParseCategoryFilter(GpGLInfo info)
        {
            string categoryFilter = GetArg(5, caption: () => StringResources.CategoryFilterCaption).ExtractString();

            info.CategoryFilter = !categoryFilter.IsWildcardFilter() ? categoryFilter : string.Empty;

            // If we are viewing 'CategoryName', check for Account arg in position 2.
            if (info.What == GpGLWhats.CategoryName && string.IsNullOrEmpty(info.CategoryFilter))
            {
                // The fallback reads argument 2 with the category caption instead of the account
                // caption, because here that argument holds a category.
                categoryFilter = GetArg(2, caption: () => StringResources.CategoryFilterCaption).ExtractString();
                info.CategoryFilter = !categoryFilter.IsWildcardFilter() ? categoryFilter : string.Empty;
            }
        }

        private void ParseAccountFilter(GpGLInfo info)
        {
            // For CategoryName, AccountFilter is left unassigned and argument 2 is left for
            // ParseCategoryFilter.
            if (info.What != GpGLWhats.CategoryName)
            {
                string accountFilter = GetArg(2, caption: () => StringResources.AccountCaption).ExtractString();
                info.AccountFilter = !accountFilter.IsWildcardFilter() ? accountFilter : string.Empty;
            }
        }
    }
}
