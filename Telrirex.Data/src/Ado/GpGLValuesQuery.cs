/*
 * Builds the SQL text that lists distinct general ledger values for a GpGLInfo request: account
 * numbers, one of ten account segment columns, or account categories. Each query is returned as
 * AdoQueryStringInfo entries tagged with the tables it reads. Build validates the request and,
 * when there is a budget filter, resolves budgets first. It then takes the accounts/segments path
 * or the categories path, and the categories path reads the category master, account master with
 * activity, or budget summary rows. Period ranges become an IN subquery on the account index:
 * partial periods read transaction tables by date, full periods read open or historical summary
 * tables by YEAR1 and PERIODID, and the pieces are joined with UNION. Info is shared state:
 * SetFullPeriods overwrites its StartPeriod and EndPeriod, so partial-period pieces must be built
 * before that call, and every later step sees the widened periods.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;

namespace Telrirex.Data.Ado
{
    /// <summary>
    /// Each result pairs one SQL string with a table name, so a query that reads two tables is
    /// returned twice, once per table.
    /// </summary>
    internal class GpGLValuesQuery : GpGLSqlQuery
    {
        /// <summary>
        /// Passes schema, request info and the sub-query delegate to the base class; this class
        /// declares no fields and works through the inherited Info, Schema and Budgets.
        /// </summary>
        public GpGLValuesQuery(GpDataSourceSchema schema, GpGLInfo info, ExecuteSubQueryDelegate executeSubQuery)
            : base(schema, info, executeSubQuery)
        { }

        /// <summary>
        /// Validate runs first so unsupported What values throw before any SQL is built. With a
        /// budget filter, periods are widened and Budgets assigned before the early-exit check
        /// reads Budgets.Count.
        /// </summary>
        protected override AdoQueryStringInfo[] Build()
        {
            Validate();

            if (!string.IsNullOrEmpty(Info.BudgetFilter))
            {
                // Widening turns date bounds into whole periods so PopulateBudgets and the later
                // budget filter see whole periods; it rewrites Info.StartPeriod and Info.EndPeriod
                // for the rest of the build.
                if (IsPartialPeriodQuery())
                    SetFullPeriods();

                // A reversed range, for example 2024 period 5 to 2024 period 3, gets an empty
                // budget list instead of a lookup; with a non-wildcard filter this leads to the
                // placeholder query below.
                if (StartPeriodBeforeEndPeriod())
                    PopulateBudgets();
                else
                    Budgets = new List<GpBudget>();
            }

            // Budgets is read only when BudgetFilter is non-empty, and in that case it was
            // assigned just above. A non-wildcard budget filter that resolved to no budgets
            // short-circuits to a constant SELECT '' query instead of the full SQL.
            if (!string.IsNullOrEmpty(Info.BudgetFilter)
                && !Info.BudgetFilter.IsWildcardFilter()
                && Budgets.Count == 0)
            {
                // The placeholder is tagged with the table the normal query for this What reads
                // first: budget summary for categories, account index master otherwise.
                string forTable = (Info.What == GpGLWhats.Categories) ? BudgetSummaryTable.Name : AccountIndexMasterTable.Name;
                return new[] { new AdoQueryStringInfo("SELECT ''", forTable) };
            }

            // Accounts and every segment share one query shape keyed on the account index master;
            // only Categories goes to the category path.
            if (Info.What != GpGLWhats.Categories)
                return BuildAccountsSegmentsQuery();

            return BuildCategoriesQuery();
        }

        /// <summary>
        /// Categories come from three sources in priority order: the category master when nothing
        /// narrows the list, accounts with activity when the budget filter is empty or a wildcard,
        /// and budget summary rows otherwise.
        /// </summary>
        private AdoQueryStringInfo[] BuildCategoriesQuery()
        {
            if (UseCategoryMaster())
                return BuildCategoryMasterQuery(false);

            if (string.IsNullOrEmpty(Info.BudgetFilter) || Info.BudgetFilter.IsWildcardFilter())
                return BuildCategoryWithActivityQuery();

            return BuildCategoryBudgetQuery();
        }

        /// <summary>
        /// Lists distinct categories used by accounts that pass the filters, limited to categories
        /// that also exist in the category master. Account index master is joined to account master
        /// on the account index.
        /// </summary>
        private AdoQueryStringInfo[] BuildCategoryWithActivityQuery()
        {
            AdoTableInfo table = AccountMasterTable;
            string segmentField = Schema.FormatField(table, AccountCategoryField);
            // Drilldown selects every column instead of the distinct category column.
            string selectString = (IsDrilldown) ? "SELECT *" : BuildSelect(QueryTypes.Distinct, Schema, table, segmentField, 0, true, false);
            string joinString = BuildJoin(AccountIndexMasterTable, AccountMasterTable, AccountIndexField, AccountIndexField);
            StringBuilder whereString = new StringBuilder(BuildWhere());
            // This limits the account categories to those present in the category master.
            // BuildWhere never returns an empty string here because UseCategoryMaster has already
            // failed, but it may hold no term, and then the leading " AND " is dropped.
            string categoryMasterFilter = BuildCategoryMasterFilter();
            if (whereString.ToString().Trim() == "WHERE")
                categoryMasterFilter = categoryMasterFilter.Substring(" AND ".Length);
            whereString.Append(categoryMasterFilter);
            string orderByString = string.Format("ORDER BY {0}", segmentField);
            string queryString = SqlQuery.BuildQuery(selectString, joinString, whereString.ToString(), orderByString);
            // The same SQL is reported once for each of the two joined tables.
            return new[] { new AdoQueryStringInfo(queryString, AccountMasterTable.Name), new AdoQueryStringInfo(queryString, AccountIndexMasterTable.Name) };
        }

        /// <summary>
        /// True only when no account, segment, period or budget constraint is set. The category
        /// filter does not count here, because the category master query applies it itself.
        /// </summary>
        private bool UseCategoryMaster()
        {
            return string.IsNullOrEmpty(Info.AccountFilter)
                && !SegmentsFiltered()
                && Info.StartPeriod == null
                && Info.EndPeriod == null
                && string.IsNullOrEmpty(Info.BudgetFilter);
        }

        /// <summary>
        /// Reaching this method means the budget filter is neither empty nor a wildcard. Categories
        /// are taken from budget summary rows, joined to account index master only when account or
        /// segment filters need its columns.
        /// </summary>
        private AdoQueryStringInfo[] BuildCategoryBudgetQuery()
        {
            string segmentField = Schema.FormatField(BudgetSummaryTable, AccountCategoryField);
            string selectString = (IsDrilldown) ? "SELECT *" : BuildSelect(QueryTypes.Distinct, Schema, BudgetSummaryTable, segmentField, 0, true, false);
            // The out array names every table in the FROM clause, and one result entry is produced
            // per table.
            string fromString = BuildCategoryBudgetFrom(out string[] tables);
            string whereString = BuildCategoryBudgetWhere();
            string orderByString = string.Format("ORDER BY {0}", segmentField);
            string queryString = SqlQuery.BuildQuery(selectString, fromString, whereString, orderByString);

            var results = new List<AdoQueryStringInfo>();
            foreach (string table in tables)
                results.Add(new AdoQueryStringInfo(queryString, table));

            return results.ToArray();
        }

        /// <summary>
        /// An account filter wins over segment filters. Their columns are qualified with account
        /// index master, which BuildCategoryBudgetFrom joins in exactly when one of these filters
        /// is present. The budget term gets a leading AND only when an account or segment term was
        /// produced.
        /// </summary>
        private string BuildCategoryBudgetWhere()
        {
            var where = new StringBuilder("WHERE ");
            bool hasFilter = false;
            string filterString;

            if (!string.IsNullOrEmpty(Info.AccountFilter))
            {
                var filters = new StringFilterCollection { { AccountNumberField.Name, Info.AccountFilter } };
                filterString = WhereTerm.Build(AccountIndexMasterTable, filters, null, FieldFormats.Qualified, null);
                where.Append(filterString);
                hasFilter = !string.IsNullOrEmpty(filterString);
            }
            else if (SegmentsFiltered())
            {
                var filters = new StringFilterCollection();
                AddSegmentFilters(filters);
                filterString = WhereTerm.Build(AccountIndexMasterTable, filters, null, FieldFormats.Qualified, null);
                where.Append(filterString);
                hasFilter = !string.IsNullOrEmpty(filterString);
            }

            filterString = BuildBudgetFilter();
            if (hasFilter && !string.IsNullOrEmpty(filterString))
                where.Append(" AND ");
            where.Append(filterString);

            // BuildCategoryFilter qualifies this term with the budget summary table, since a
            // non-wildcard budget filter is always set on this path.
            if (!string.IsNullOrEmpty(Info.CategoryFilter))
            {
                where.Append(" AND ");
                where.Append(BuildCategoryFilter());
            }

            return where.ToString();
        }

        /// <summary>
        /// Joins account index master only when account or segment filters need its columns;
        /// otherwise budget summary is read alone.
        /// </summary>
        private string BuildCategoryBudgetFrom(out string[] tables)
        {
            string fromString;
            if (string.IsNullOrEmpty(Info.AccountFilter)
                && !SegmentsFiltered())
            {
                fromString = SqlQuery.BuildFrom(Schema, BudgetSummaryTable, false);
                tables = new[] { BudgetSummaryTable.Name };
            }
            else
            {
                fromString = BuildJoin(BudgetSummaryTable, AccountIndexMasterTable, AccountIndexField, AccountIndexField);
                tables = new[] { BudgetSummaryTable.Name, AccountIndexMasterTable.Name };
            }

            return fromString;
        }

        /// <summary>
        /// With isSubQuery true, the result is only SELECT DISTINCT category FROM category master,
        /// with no category filter and no ORDER BY, so it can sit inside IN (...). Drilldown SELECT
        /// * is suppressed there because an IN subquery must return a single column.
        /// </summary>
        private AdoQueryStringInfo[] BuildCategoryMasterQuery(bool isSubQuery)
        {
            // The category field is both the selected column and the ORDER BY column.
            List<FieldInfo> fields = new List<FieldInfo> { AccountCategoryField };

            string selectString = (IsDrilldown && !isSubQuery) ? "SELECT *" : SqlQuery.BuildSelect(QueryTypes.Distinct, Schema, CategoryMasterTable, fields, 0);
            string fromString   = SqlQuery.BuildFrom(Schema, CategoryMasterTable, false);
            string whereString  = null;
            if (!isSubQuery && !string.IsNullOrEmpty(Info.CategoryFilter))
            {
                var filters = new StringFilterCollection { { AccountCategoryField.Name, Info.CategoryFilter } };
                whereString = SqlQuery.BuildWhere(Schema, CategoryMasterTable, filters, null, null);
            }
            string orderByString = null;
            if (!isSubQuery)
            {
                var sortFields = new SortFieldCollection { { AccountCategoryField.Name, SortTypes.Ascending } };
                orderByString = SqlQuery.BuildOrderBy(Schema, CategoryMasterTable, fields, sortFields, false);
            }
            string queryString = SqlQuery.BuildQuery(selectString, fromString, whereString, orderByString);

            return new[] { new AdoQueryStringInfo(queryString, CategoryMasterTable.Name) };
        }

        /// <summary>
        /// Lists account numbers or one segment column from account index master. It is joined to
        /// budget summary when a budget filter is present and to account master otherwise.
        /// </summary>
        private AdoQueryStringInfo[] BuildAccountsSegmentsQuery()
        {
            string segmentField = GetAccountsSegmentsField();
            // DISTINCT is requested for segments, whose values repeat across accounts, and for
            // accounts joined to budget summary, where one account can match several rows.
            string selectString = (IsDrilldown) ? "SELECT *" : BuildSelect(QueryTypes.Distinct, Schema, AccountIndexMasterTable, segmentField, 0, IsDistinctQuery(), false);
            string fromString = BuildAccountsSegmentsFrom(out string[] tables);
            string whereString = BuildWhere();
            // A wildcard budget filter alone leaves a bare WHERE with no term, which is dropped.
            if (whereString.Trim() == "WHERE")
                whereString = string.Empty;
            string orderByString = string.Format("ORDER BY {0}", segmentField);
            string queryString = SqlQuery.BuildQuery(selectString, fromString, whereString, orderByString);

            var results = new List<AdoQueryStringInfo>();
            foreach (string table in tables)
                results.Add(new AdoQueryStringInfo(queryString, table));

            return results.ToArray();
        }

        /// <summary>
        /// Even a wildcard budget filter switches the join from account master to budget summary.
        /// </summary>
        private string BuildAccountsSegmentsFrom(out string[] tables)
        {
            string fromString;
            if (!string.IsNullOrEmpty(Info.BudgetFilter))
            {
                fromString = BuildJoin(AccountIndexMasterTable, BudgetSummaryTable, AccountIndexField, AccountIndexField);
                tables = new[] { AccountIndexMasterTable.Name, BudgetSummaryTable.Name };
            }
            else
            {
                fromString = BuildJoin(AccountIndexMasterTable, AccountMasterTable, AccountIndexField, AccountIndexField);
                tables = new[] { AccountIndexMasterTable.Name, AccountMasterTable.Name };
            }

            return fromString;
        }

        /// <summary>
        /// Accounts select and sort on the qualified account number; segment requests map to the
        /// matching ACTNUMBR column.
        /// </summary>
        private string GetAccountsSegmentsField()
        {
            return (Info.What == GpGLWhats.Accounts)
                ? Schema.FormatField(AccountIndexMasterTable, AccountNumberField)
                : GetSegmentField();
        }

        /// <summary>
        /// Maps Segment1 to Segment10 onto ACTNUMBR_1 to ACTNUMBR_10, passing the segment number
        /// along so it can be checked against the schema.
        /// </summary>
        private string GetSegmentField()
        {
            switch (Info.What)
            {
                case (GpGLWhats.Segment1): return GetSegmentField(1, "ACTNUMBR_1");
                case (GpGLWhats.Segment2): return GetSegmentField(2, "ACTNUMBR_2");
                case (GpGLWhats.Segment3): return GetSegmentField(3, "ACTNUMBR_3");
                case (GpGLWhats.Segment4): return GetSegmentField(4, "ACTNUMBR_4");
                case (GpGLWhats.Segment5): return GetSegmentField(5, "ACTNUMBR_5");
                case (GpGLWhats.Segment6): return GetSegmentField(6, "ACTNUMBR_6");
                case (GpGLWhats.Segment7): return GetSegmentField(7, "ACTNUMBR_7");
                case (GpGLWhats.Segment8): return GetSegmentField(8, "ACTNUMBR_8");
                case (GpGLWhats.Segment9): return GetSegmentField(9, "ACTNUMBR_9");
                case (GpGLWhats.Segment10): return GetSegmentField(10, "ACTNUMBR_10");
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Rejects segments the schema does not define. With AccountSegmentCount 4, a Segment5
        /// request throws InvalidGpGlSegmentException instead of selecting that column.
        /// </summary>
        private string GetSegmentField(int segment, string segmentFieldName)
        {
            int segmentCount = Schema.AccountSegmentCount;
            if (segment > segmentCount)
                throw new InvalidGpGlSegmentException(segment, segmentCount);

            // The column is looked up by name in the account index master field list.
            FieldInfo field = AccountIndexMasterTable.Fields[segmentFieldName];
            return Schema.FormatField(AccountIndexMasterTable, field);
        }

        private bool IsDistinctQuery()
        {
            return (IsSegmentsQuery())
                || ((Info.What == GpGLWhats.Accounts) && !string.IsNullOrEmpty(Info.BudgetFilter));
        }

        private bool IsSegmentsQuery()
        {
            switch (Info.What)
            {
                case (GpGLWhats.Segment1):
                case (GpGLWhats.Segment2):
                case (GpGLWhats.Segment3):
                case (GpGLWhats.Segment4):
                case (GpGLWhats.Segment5):
                case (GpGLWhats.Segment6):
                case (GpGLWhats.Segment7):
                case (GpGLWhats.Segment8):
                case (GpGLWhats.Segment9):
                case (GpGLWhats.Segment10): return true;
                default: return false;
            }
        }

        /// <summary>
        /// These What values name combined or source lists that this query does not produce; they
        /// throw InvalidOperationException before any SQL is built.
        /// </summary>
        private void Validate()
        {
            if (Info.What == GpGLWhats.SummarySource
                || Info.What == GpGLWhats.AccountsAndSubAccounts
                || Info.What == GpGLWhats.AccountsAndSegments
                || Info.What == GpGLWhats.SegmentsOnly)
            {
                throw new InvalidOperationException($"GP GL Values query cannot be created with a What argument of '{ Info.What }'.");
            }
        }

        private bool HasPeriodFilter()
        {
            return (Info.StartPeriod != null || Info.EndPeriod != null);
        }

        /// <summary>
        /// Returns an empty string when no filter is set. Otherwise the result starts with "WHERE "
        /// and adds terms joined by AND. A wildcard budget filter on its own leaves a bare "WHERE
        /// ", which callers detect and strip.
        /// </summary>
        private string BuildWhere()
        {
            if (!FiltersExist())
                return string.Empty;

            var where = new StringBuilder("WHERE ");
            var filters = new StringFilterCollection();

            // An account filter replaces the segment filters entirely; segment filters apply only
            // when no account filter is given.
            if (!string.IsNullOrEmpty(Info.AccountFilter))
                filters.Add(AccountNumberField.Name, Info.AccountFilter);
            else
                AddSegmentFilters(filters);
            string filter = WhereTerm.Build(AccountIndexMasterTable, filters, null, FieldFormats.Qualified, null);
            bool hasFilter = !string.IsNullOrEmpty(filter);
            where.Append(filter);

            // A wildcard budget filter adds no term here.
            if (!string.IsNullOrEmpty(Info.BudgetFilter)
                && !Info.BudgetFilter.IsWildcardFilter())
            {
                filter = BuildBudgetFilter();
                if (!string.IsNullOrEmpty(filter) && hasFilter)
                    where.Append(" AND ");
                where.Append(filter);

                hasFilter = (hasFilter || !string.IsNullOrEmpty(filter));
            }

            if (!string.IsNullOrEmpty(Info.CategoryFilter))
            {
                filter = BuildCategoryFilter();
                if (!string.IsNullOrEmpty(filter) && hasFilter)
                    where.Append(" AND ");
                where.Append(filter);

                hasFilter = (hasFilter || !string.IsNullOrEmpty(filter));
            }

            // The period subquery is used only when there is no budget filter. With a budget
            // filter, the periods were widened in Build and reach the SQL only through
            // BuildBudgetFilter.
            if (HasPeriodFilter()
                && string.IsNullOrEmpty(Info.BudgetFilter))
            {
                if (hasFilter)
                    where.Append(" AND ");
                where.Append(BuildAccountTransactionFilter());
            }

            return where.ToString();
        }

        /// <summary>
        /// Mirrors the inputs BuildWhere can turn into terms; when it returns false, BuildWhere
        /// returns an empty string and the query has no WHERE clause.
        /// </summary>
        private bool FiltersExist()
        {
            return (
                (SegmentsFiltered())
                ||
                (!string.IsNullOrEmpty(Info.AccountFilter))
                ||
                (!string.IsNullOrEmpty(Info.BudgetFilter))
                ||
                (!string.IsNullOrEmpty(Info.CategoryFilter))
                ||
                (Info.EndPeriod != null) || (Info.StartPeriod != null)
                );
        }

        /// <summary>
        /// Produces " AND &lt;account master category&gt; IN (&lt;category master subquery&gt;)".
        /// The leading " AND " assumes an earlier term and is removed by the caller when there is
        /// none.
        /// </summary>
        private string BuildCategoryMasterFilter()
        {
            var filterString = new StringBuilder(" AND ");
            filterString.Append(Schema.FormatField(AccountMasterTable, AccountCategoryField));
            filterString.Append(" IN (");
            filterString.Append(BuildCategoryMasterQuery(true)[0].QueryString);
            filterString.Append(")");
            return filterString.ToString();
        }

        /// <summary>
        /// Picks the table whose category column is in the caller's FROM clause. Account master is
        /// used when there is no budget filter and on the categories-with-activity path (wildcard
        /// budget); budget summary is used whenever a budget join is used instead.
        /// </summary>
        private string BuildCategoryFilter()
        {
            AdoTableInfo table = (string.IsNullOrEmpty(Info.BudgetFilter)
                    || (Info.What == GpGLWhats.Categories && Info.BudgetFilter.IsWildcardFilter()))
                ? AccountMasterTable
                : BudgetSummaryTable;
            var filters = new StringFilterCollection { { AccountCategoryField.Name, Info.CategoryFilter } };
            return WhereTerm.Build(table, filters, null, FieldFormats.Qualified, null);
        }

        /// <summary>
        /// Builds "&lt;account index&gt; IN (...)", where the list is partial-period transaction
        /// subqueries unioned with a full-period summary subquery. SetFullPeriods runs in between,
        /// so the partial pieces must be built first, from the original dates.
        /// </summary>
        private string BuildAccountTransactionFilter()
        {
            var filter = new StringBuilder();
            string indexField = Schema.FormatField(AccountIndexMasterTable, AccountIndexField);

            filter.Append(indexField);
            filter.Append(" IN (");

            string partialPeriodQuery = string.Empty;
            string outOfFiscalYearRangeQuery = string.Empty;
            if (IsPartialPeriodQuery())
            {
                // If the range lies wholly outside the defined fiscal years, "SELECT NULL"
                // replaces the partial query and the full-period part is skipped, so the IN list
                // matches nothing.
                outOfFiscalYearRangeQuery = BuildDatesOutOfFiscalYearsRangeQuery();
                partialPeriodQuery = BuildPartialPeriodQuery();

                if (string.IsNullOrEmpty(outOfFiscalYearRangeQuery))
                    filter.Append(partialPeriodQuery);
                else
                    filter.Append(outOfFiscalYearRangeQuery);

                // Widening happens after the partial pieces have read the original dates, so the
                // full-period part below covers only whole periods.
                SetFullPeriods();
            }

            if (StartPeriodBeforeEndPeriod()
                && string.IsNullOrEmpty(outOfFiscalYearRangeQuery))
            {
                filter.Append(BuildFullPeriodTransactionFilter(partialPeriodQuery));
            }

            // If nothing was appended, "SELECT NULL" keeps the SQL valid; IN (SELECT NULL) matches
            // no account index.
            if (filter.ToString().EndsWith(" IN ("))
                filter.Append("SELECT NULL");

            filter.Append(")");
            return filter.ToString();
        }

        /// <summary>
        /// A missing bound on either side counts as ordered. Dates are compared when both bounds
        /// have one; otherwise years are compared, then periods within the same year, and a missing
        /// period counts as ordered. Example: 2023 period 12 to 2024 period 1 gives true, while
        /// 2024 period 5 to 2024 period 3 gives false.
        /// </summary>
        private bool StartPeriodBeforeEndPeriod()
        {
            if ((Info.StartPeriod == null) || (Info.EndPeriod == null))
                return true;

            if ((Info.StartPeriod.Date != null) && (Info.EndPeriod.Date != null))
                return (Info.StartPeriod.Date <= Info.EndPeriod.Date);

            if (Info.EndPeriod.Year > Info.StartPeriod.Year)
                return true;
            if (Info.EndPeriod.Year == Info.StartPeriod.Year)
            {
                if ((Info.StartPeriod.Period == null) || (Info.EndPeriod.Period == null))
                    return true;
                if (Info.StartPeriod.Period <= Info.EndPeriod.Period)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces each non-null bound with the result of GetStartPeriod or GetEndPeriod. The
        /// change is written into Info, so every later step sees the replaced periods.
        /// </summary>
        private void SetFullPeriods()
        {
            if (Info.StartPeriod != null)
            {
                Info.StartPeriod = GetStartPeriod();
            }

            if (Info.EndPeriod != null)
            {
                Info.EndPeriod = GetEndPeriod();
            }
        }

        /// <summary>
        /// With a start bound, the accounts with net change in the range are listed; with only an
        /// end bound, the accounts in summary rows up to it. The " UNION " prefix is added only
        /// when a partial-period subquery comes before it.
        /// </summary>
        private string BuildFullPeriodTransactionFilter(string partialQuery)
        {
            var filter = new StringBuilder();

            if (!string.IsNullOrEmpty(partialQuery))
                filter.Append(" UNION ");

            if (Info.StartPeriod != null)
            {
                filter.Append(BuildNetChangeQuery());
            }
            else
            {
                filter.Append(BuildBalanceQuery(Info));
            }

            return filter.ToString();
        }

        /// <summary>
        /// When IntraPeriodRequired holds, one date-range query is returned. Otherwise a start
        /// piece and/or an end piece is built, joined with UNION when both exist.
        /// </summary>
        private string BuildPartialPeriodQuery()
        {
            var periodQuery = new StringBuilder();

            if (IntraPeriodRequired())
                return BuildIntraPeriodQuery();

            string partialStartPeriodQuery = string.Empty;
            string partialEndPeriodQuery = string.Empty;

            if (PartialStartPeriodRequired())
                partialStartPeriodQuery = BuildPartialStartPeriodQuery();

            if (PartialEndPeriodRequired())
                partialEndPeriodQuery = BuildPartialEndPeriodQuery();

            periodQuery.Append(partialStartPeriodQuery);
            if (!string.IsNullOrEmpty(partialStartPeriodQuery) && !string.IsNullOrEmpty(partialEndPeriodQuery))
                periodQuery.Append(" UNION ");
            periodQuery.Append(partialEndPeriodQuery);
            return periodQuery.ToString();
        }

        /// <summary>
        /// Returns "SELECT NULL" when the start date is after the last fiscal year's end or the end
        /// date is before the first fiscal year's start; otherwise returns an empty string.
        /// </summary>
        private string BuildDatesOutOfFiscalYearsRangeQuery()
        {
            GpYearDefinition firstYear = GetFirstFiscalYear();
            GpYearDefinition lastYear = GetLastFiscalYear();

            if (Info.StartPeriod != null && Info.StartPeriod.Date > lastYear.EndDate)
                return "SELECT NULL";

            if (Info.EndPeriod != null && Info.EndPeriod.Date < firstYear.StartDate)
                return "SELECT NULL";

            return string.Empty;
        }

        /// <summary>
        /// The open or historical transaction table is chosen from the start date alone; the query
        /// lists distinct account indexes with transactions dated from the start date to the end
        /// date.
        /// </summary>
        private string BuildIntraPeriodQuery()
        {
            AdoTableInfo table = (DateIsOpen(Info.StartPeriod.Date.Value))
                ? OpenGLTransactionTable
                : HistoricalGLTransactionTable;

            List<FieldInfo> fields = new List<FieldInfo> { AccountIndexField };
            string selectString = SqlQuery.BuildSelect(QueryTypes.Distinct, Schema, table, fields, 0, false, false);
            string fromString = SqlQuery.BuildFrom(Schema, table, false);
            string whereString = BuildIntraPeriodWhere(table);
            return SqlQuery.BuildQuery(selectString, fromString, whereString, null);
        }

        private string BuildIntraPeriodWhere(AdoTableInfo table)
        {
            // The SOURCDOC term takes its value from ExcludePeriodZeroTransactions; the
            // transaction date field is bounded by the formatted start and end dates.
            var filters = new StringFilterCollection { { "SOURCDOC", ExcludePeriodZeroTransactions } };

            string startDate = DateUtility.DateToString(Info.StartPeriod.Date.Value);
            string endDate = DateUtility.DateToString(Info.EndPeriod.Date.Value);
            string dateFilter = DateUtility.BuildDateFilter(startDate, endDate);
            filters.Add(TransactionDateField.Name, dateFilter);

            return SqlQuery.BuildWhere(Schema, table, filters, null, null);
        }

        /// <summary>
        /// Lists account indexes with transactions from the start date to the end of its period,
        /// reading the open or historical table by that date. Duplicates do no harm inside IN, and
        /// UNION removes them where it is used.
        /// </summary>
        private string BuildPartialStartPeriodQuery()
        {
            AdoTableInfo table = (DateIsOpen(Info.StartPeriod.Date.Value))
                ? OpenGLTransactionTable
                : HistoricalGLTransactionTable;

            List<FieldInfo> fields = new List<FieldInfo> { AccountIndexField };
            string selectItem = SqlQuery.BuildFieldString(Schema, fields, false);
            string selectString = string.Format("SELECT {0} ", selectItem);
            string fromString = SqlQuery.BuildFrom(Schema, table, false);
            string whereString = BuildPartialStartPeriodWhere(table);
            return SqlQuery.BuildQuery(selectString, fromString, whereString, null);
        }

        /// <summary>
        /// Same shape as the start piece, but covers the first day of the period containing the end
        /// date through the end date.
        /// </summary>
        private string BuildPartialEndPeriodQuery()
        {
            AdoTableInfo table = (DateIsOpen(Info.EndPeriod.Date.Value))
                ? OpenGLTransactionTable
                : HistoricalGLTransactionTable;

            List<FieldInfo> fields = new List<FieldInfo> { AccountIndexField };
            string selectItem = SqlQuery.BuildFieldString(Schema, fields, false);
            string selectString = string.Format("SELECT {0} ", selectItem);
            string fromString = SqlQuery.BuildFrom(Schema, table, false);
            string whereString = BuildPartialEndPeriodWhere(table);
            return SqlQuery.BuildQuery(selectString, fromString, whereString, null);
        }

        private string BuildPartialStartPeriodWhere(AdoTableInfo table)
        {
            var filters = new StringFilterCollection { { "SOURCDOC", ExcludePeriodZeroTransactions } };

            // Example: a start date of 2024-03-10, in a period running 2024-03-01 to 2024-03-31,
            // gives a TRXDATE range from 2024-03-10 to 2024-03-31. When GetPeriodFromDate returns
            // null, no date term is added.
            GpPeriodDefinition period = GetPeriodFromDate(Info.StartPeriod.Date.Value);
            if (period != null)
            {
                string startDate = DateUtility.DateToString(Info.StartPeriod.Date.Value);
                string endDate = DateUtility.DateToString(period.EndDate);

                string fieldName = "TRXDATE";
                if (Info.StartPeriod.Date == period.StartDate)
                    filters.Add(fieldName, startDate);
                else
                    filters.Add(fieldName, DateUtility.BuildDateFilter(startDate, endDate));
            }

            return SqlQuery.BuildWhere(Schema, table, filters, null, null);
        }

        private string BuildPartialEndPeriodWhere(AdoTableInfo table)
        {
            var filters = new StringFilterCollection { { "SOURCDOC", ExcludePeriodZeroTransactions } };

            // Example: an end date of 2024-03-20, in a period starting 2024-03-01, gives
            // 2024-03-01 to 2024-03-20. An end date on the period's first day becomes a
            // single-date match.
            GpPeriodDefinition period = GetPeriodFromDate(Info.EndPeriod.Date.Value);
            if (period != null)
            {
                string startDate = DateUtility.DateToString(period.StartDate);
                string endDate = DateUtility.DateToString(Info.EndPeriod.Date.Value);

                string fieldName = "TRXDATE";
                if (Info.EndPeriod.Date == period.StartDate)
                    filters.Add(fieldName, endDate);
                else
                    filters.Add(fieldName, DateUtility.BuildDateFilter(startDate, endDate));
            }

            return SqlQuery.BuildWhere(Schema, table, filters, null, null);
        }

        /// <summary>
        /// For a balance up to the end bound, history years read the historical summary table and
        /// all other years read the open summary table.
        /// </summary>
        private string BuildBalanceQuery(GpGLInfo info)
        {
            if (Schema.IsHistoryYear(info.EndPeriod.Year.Value))
                return BuildHistoricalBalanceQuery(info);
            return BuildOpenBalanceQuery(info);
        }

        /// <summary>
        /// Covers one year only: YEAR1 equals the end year and, when a period is given, PERIODID is
        /// at most the end period.
        /// </summary>
        private string BuildHistoricalBalanceQuery(GpGLInfo info)
        {
            AdoTableInfo table = HistoricalGLSummaryTable;
            List<FieldInfo> fields = new List<FieldInfo> { AccountIndexField };
            string selectString = SqlQuery.BuildSelect(QueryTypes.Distinct, Schema, table, fields, 0);
            string fromString = SqlQuery.BuildFrom(Schema, table, false);

            var filters = new StringFilterCollection { { "YEAR1", info.EndPeriod.Year.Value.ToString() } };
            if (GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
                filters.Add("PERIODID", "<=" + info.EndPeriod.Period.Value.ToString());

            var where = new StringBuilder("WHERE ");
            where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));

            return SqlQuery.BuildQuery(selectString, fromString, where.ToString(), null);
        }

        /// <summary>
        /// Example: an end of 2024 period 6 gives YEAR1 = 2024 with PERIODID &lt;= 6, OR YEAR1 &lt;
        /// 2024, so earlier years in the open table are included too.
        /// </summary>
        private string BuildOpenBalanceQuery(GpGLInfo info)
        {
            AdoTableInfo table = OpenGLSummaryTable;
            List<FieldInfo> fields = new List<FieldInfo> { AccountIndexField };
            string selectString = SqlQuery.BuildSelect(QueryTypes.Distinct, Schema, table, fields, 0);
            string fromString = SqlQuery.BuildFrom(Schema, table, false);

            var filters = new StringFilterCollection { { "YEAR1", info.EndPeriod.Year.Value.ToString() } };
            if (GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
                filters.Add("PERIODID", "<=" + info.EndPeriod.Period.Value.ToString());

            var whereString = new StringBuilder("WHERE ");
            whereString.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));

            whereString.Append(" OR ");
            filters.Clear();
            filters.Add("YEAR1", "<" + info.EndPeriod.Year.Value.ToString());
            whereString.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));

            return SqlQuery.BuildQuery(selectString, fromString, whereString.ToString(), null);
        }

        /// <summary>
        /// If the end year is a history year, the range is read from the historical table. If the
        /// start year is not a history year, it is read from the open table. Any other range spans
        /// both tables and is split by BuildOpenClosedNetChangeQuery.
        /// </summary>
        private string BuildNetChangeQuery()
        {
            if (GpGLPeriod.SpecifiesYear(Info.EndPeriod) && Schema.IsHistoryYear(Info.EndPeriod.Year.Value))
                return BuildHistoricalNetChangeQuery(Info);

            if (GpGLPeriod.SpecifiesYear(Info.StartPeriod) && !Schema.IsHistoryYear(Info.StartPeriod.Year.Value))
                return BuildOpenNetChangeQuery(Info);

            return BuildOpenClosedNetChangeQuery();
        }

        /// <summary>
        /// The single-year form is used only when the end names a year equal to the start year; a
        /// missing end year or differing years use the multi-year form.
        /// </summary>
        private string BuildHistoricalNetChangeQuery(GpGLInfo info)
        {
            AdoTableInfo table = HistoricalGLSummaryTable;
            List<FieldInfo> fields = new List<FieldInfo> { AccountIndexField };
            string selectString = SqlQuery.BuildSelect(QueryTypes.Distinct, Schema, table, fields, 0);
            string fromString = SqlQuery.BuildFrom(Schema, table, false);

            string whereString;
            if (!GpGLPeriod.SpecifiesYear(info.EndPeriod) || info.StartPeriod.Year.Value != info.EndPeriod.Year.Value)
                whereString = BuildMultiYearNetChangeWhere(info, HistoricalGLSummaryTable);
            else
                whereString = BuildSingleYearNetChangeWhere(info, HistoricalGLSummaryTable);

            return SqlQuery.BuildQuery(selectString, fromString, whereString, null);
        }

        private string BuildOpenNetChangeQuery(GpGLInfo info)
        {
            AdoTableInfo table = OpenGLSummaryTable;
            List<FieldInfo> fields = new List<FieldInfo> { AccountIndexField };
            string selectString = SqlQuery.BuildSelect(QueryTypes.Distinct, Schema, table, fields, 0);
            string fromString = SqlQuery.BuildFrom(Schema, table, false);

            string whereString;
            if (!GpGLPeriod.SpecifiesYear(info.EndPeriod) || info.StartPeriod.Year.Value != info.EndPeriod.Year.Value)
                whereString = BuildMultiYearNetChangeWhere(info, OpenGLSummaryTable);
            else
                whereString = BuildSingleYearNetChangeWhere(info, OpenGLSummaryTable);

            return SqlQuery.BuildQuery(selectString, fromString, whereString, null);
        }

        /// <summary>
        /// Splits a range that runs from history into open years. The historical half drops the end
        /// bound, so it runs from the start onward; the open half starts at Schema.FirstOpenYear
        /// and keeps the original end. Each half works on a clone of Info.
        /// </summary>
        private string BuildOpenClosedNetChangeQuery()
        {
            var queryString = new StringBuilder("(");

            var histFilter = Info.Clone();
            histFilter.EndPeriod = null;
            queryString.Append(BuildHistoricalNetChangeQuery(histFilter));

            queryString.Append(") UNION (");

            var openFilter = Info.Clone();
            // The open half's start has a year but no period.
            openFilter.StartPeriod = new GpGLPeriod { Year = Schema.FirstOpenYear };
            queryString.Append(BuildOpenNetChangeQuery(openFilter));

            queryString.Append(")");

            return queryString.ToString();
        }

        /// <summary>
        /// Example: 2024 period 3 to 2024 period 5 gives YEAR1 = 2024, PERIODID &gt;= 3 and
        /// PERIODID &lt;= 5, while period 4 to period 4 gives PERIODID = 4.
        /// </summary>
        private string BuildSingleYearNetChangeWhere(GpGLInfo info, AdoTableInfo table)
        {
            var where = new StringBuilder("WHERE ");
            var filters = new StringFilterCollection { { "YEAR1", info.StartPeriod.Year.Value.ToString() } };

            if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod) && GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
            {
                if (info.StartPeriod.Period.Value == info.EndPeriod.Period.Value)
                    filters.Add("PERIODID", info.StartPeriod.Period.Value.ToString());
                else
                {
                    filters.Add("PERIODID", ">=" + info.StartPeriod.Period.Value.ToString());
                    filters.Add("PERIODID", "<=" + info.EndPeriod.Period.Value.ToString());
                }
            }
            else
            {
                // Without a start period, PERIODID > 0 excludes period 0 rows, unless the end
                // bound itself names period 0.
                if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod))
                    filters.Add("PERIODID", ">=" + info.StartPeriod.Period.Value.ToString());
                else if (!GpGLPeriod.SpecifiesZeroPeriod(info.EndPeriod))
                    filters.Add("PERIODID", ">0");
                if (GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
                    filters.Add("PERIODID", "<=" + info.EndPeriod.Period.Value.ToString());
            }

            where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));
            return where.ToString();
        }

        /// <summary>
        /// Unless either bound names period 0, a leading PERIODID &gt; 0 term is ANDed in front of
        /// the parenthesised year and period conditions.
        /// </summary>
        private string BuildMultiYearNetChangeWhere(GpGLInfo info, AdoTableInfo table)
        {
            var where = new StringBuilder("WHERE ");
            var filters = new StringFilterCollection();

            if (!GpGLPeriod.SpecifiesZeroPeriod(info.StartPeriod) && !GpGLPeriod.SpecifiesZeroPeriod(info.EndPeriod))
            {
                filters.Add("PERIODID", ">0");
                where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));
                where.Append(" AND ");
            }

            if (info.EndPeriod != null)
                AppendMultiYearNetChangeBoundedWhere(info, table, where);
            else
                AppendMultiYearNetChangeUnboundedWhere(info, table, where);

            return where.ToString();
        }

        /// <summary>
        /// With no end bound, the result covers the start year from its start period plus every
        /// later year, or every year from the start year when no period is given. Example: start
        /// 2022 period 4 gives (YEAR1 = 2022, PERIODID &gt;= 4) OR (YEAR1 &gt; 2022, PERIODID &gt;
        /// 0).
        /// </summary>
        private void AppendMultiYearNetChangeUnboundedWhere(GpGLInfo info, AdoTableInfo table, StringBuilder where)
        {
            var filters = new StringFilterCollection();
            where.Append("(");

            if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod))
            {
                filters.Add("YEAR1", info.StartPeriod.Year.Value.ToString());
                filters.Add("PERIODID", ">=" + info.StartPeriod.Period.Value.ToString());
                where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));

                where.Append(" OR ");
                filters.Clear();
                filters.Add("YEAR1", ">" + info.StartPeriod.Year.Value.ToString());
                filters.Add("PERIODID", ">0");
                where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));
            }
            else
            {
                filters.Add("YEAR1", ">=" + info.StartPeriod.Year.Value.ToString());
                where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));
            }

            where.Append(")");
        }

        /// <summary>
        /// When neither bound has a period, the result is a plain year range; for example 2021 to
        /// 2023 gives YEAR1 &gt;= 2021 and YEAR1 &lt;= 2023.
        /// </summary>
        private void AppendMultiYearNetChangeBoundedWhere(GpGLInfo info, AdoTableInfo table, StringBuilder where)
        {
            var filters = new StringFilterCollection();
            where.Append("(");

            if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod) || GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
                AppendMultiYearNetChangeBoundedPeriodWhere(info, table, where);
            else
            {
                filters.Add("YEAR1", ">=" + info.StartPeriod.Year.Value.ToString());
                filters.Add("YEAR1", "<=" + info.EndPeriod.Year.Value.ToString());
                where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));
            }

            where.Append(")");
        }

        /// <summary>
        /// Builds three alternatives: the start year from its period, the end year up to its
        /// period, and the years in between. Example: 2021 period 10 to 2024 period 2 gives YEAR1 =
        /// 2021 with PERIODID &gt;= 10, YEAR1 = 2024 with PERIODID &lt;= 2, and YEAR1 &gt; 2021 and
        /// &lt; 2024 with PERIODID &gt; 0. The middle term is skipped when YearsAreSequential
        /// holds.
        /// </summary>
        private void AppendMultiYearNetChangeBoundedPeriodWhere(GpGLInfo info, AdoTableInfo table, StringBuilder where)
        {
            var filters = new StringFilterCollection { { "YEAR1", info.StartPeriod.Year.Value.ToString() } };
            if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod))
                filters.Add("PERIODID", ">=" + info.StartPeriod.Period.Value.ToString());
            where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));

            where.Append(" OR ");
            filters.Clear();
            filters.Add("YEAR1", info.EndPeriod.Year.Value.ToString());
            if (GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
                filters.Add("PERIODID", "<=" + info.EndPeriod.Period.Value.ToString());
            where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));

            if (!YearsAreSequential(info))
            {
                where.Append(" OR ");
                filters.Clear();
                filters.Add("YEAR1", ">" + info.StartPeriod.Year.Value.ToString());
                filters.Add("YEAR1", "<" + info.EndPeriod.Year.Value.ToString());
                filters.Add("PERIODID", ">0");
                where.Append(WhereTerm.Build(table, filters, null, FieldFormats.Default, null));
            }
        }

        /// <summary>
        /// When neither bound names a period in a budget year, the filter is only the budget id
        /// list. Otherwise BuildBudgetPeriodFilterString builds a period-aware term with
        /// table-qualified columns.
        /// </summary>
        private string BuildBudgetFilter()
        {
            if (!SpecifiesPeriodInBudgetYear(Info.StartPeriod) && !SpecifiesPeriodInBudgetYear(Info.EndPeriod))
                return BuildAllBudgetsFilter();

            return BuildBudgetPeriodFilterString(FieldFormats.Qualified);
        }

        /// <summary>
        /// Joins every budget id with "|" into a single BUDGETID filter value, qualified with the
        /// budget summary table; for example, budgets A and B give "A|B". An empty Budgets list
        /// gives an empty value.
        /// </summary>
        private string BuildAllBudgetsFilter()
        {
            var filters = new StringFilterCollection();
            StringBuilder idFilterString = new StringBuilder();
            foreach (GpBudget budget in Budgets)
            {
                if (idFilterString.Length > 0)
                    idFilterString.Append("|");
                idFilterString.Append(budget.Id);
            }
            filters.Add("BUDGETID", idFilterString.ToString());

            return WhereTerm.Build(BudgetSummaryTable, filters, null, FieldFormats.Qualified, null);
        }
    }
}
