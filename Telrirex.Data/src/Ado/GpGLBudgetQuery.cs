/*
 * Builds SQL text for general-ledger budget amounts. Two public static helpers query the GL00200
 * table for budget lists and current budget IDs. Build produces the main query against the budget
 * summary table and runs in a fixed order: it converts date bounds to fiscal periods (rewriting
 * Info), populates budgets, checks the What argument, then populates accounts. If those filters
 * cannot match any amount, it returns a constant "SELECT 0" query. Otherwise it picks the WHERE
 * clause by whether a budget filter was given, whether period bounds were given, and whether
 * several matching budgets need per-budget period terms.
 */
namespace Telrirex.Data.Ado
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Telrirex.Data.Shared;
    using Telrirex.Data.Shared.Ado;
    using GartaDex;

    /// <summary>
    /// Specialises the inherited GL SQL query for budget amounts. Schema, Info, Budgets, Accounts
    /// and the table and field members used below all come from the base class.
    /// </summary>
    internal class GpGLBudgetQuery : GpGLSqlQuery
    {
        #region Constructors

        public GpGLBudgetQuery(GpDataSourceSchema schema, GpGLInfo info, ExecuteSubQueryDelegate executeSubQuery)
            : base(schema, info, executeSubQuery)
        {
        }

        #endregion

        #region Methods

        #region BuildCurrentBudgetIdsQuery

        /// <summary>
        /// Builds a string containing an SQL query which returns a list of Budget Ids applicable to the current year.
        /// </summary>
        /// <param name="schema">The <see cref="GpDataSourceSchema"/> containing the connection to the data source.</param>
        public static string BuildCurrentBudgetIdsQuery(GpDataSourceSchema schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException(nameof(schema));
            }

            AdoTableInfo table = schema.Tables["GL00200"] as AdoTableInfo; // GL00200 is the Budget Master Table
            // The top-year query is nested inside IN (...), so only budget IDs tagged with the
            // greatest YEAR1 value are returned. With rows for two years, only the later year's
            // IDs appear.
            string topYearQuery = BuildTopBudgetYearQuery(schema);
            List<FieldInfo> fields = new List<FieldInfo>
                                     {
                                         table.Fields["BUDGETID"]
                                     };

            // Build the SELECT clause.
            string select = SqlQuery.BuildSelect(
                QueryTypes.Distinct,
                schema,
                table,
                fields,
                0,
                false,
                false);

            // Build the FROM clause.
            string from = SqlQuery.BuildFrom(schema, table, false);
            // The WHERE clause is assembled by hand because it embeds a subquery rather than a
            // plain field filter.
            StringBuilder where = new StringBuilder("WHERE ");
            where.Append(schema.FormatField(table.Fields["YEAR1"]));
            where.Append(" IN (");
            where.Append(topYearQuery);
            where.Append(")");

            return SqlQuery.BuildQuery(select, from, where.ToString(), null);
        }

        #endregion

        #region BuildBudgetsQuery

        /// <summary>
        /// Builds a string containing an SQL query which returns a list of Budgets.
        /// </summary>
        /// <param name="schema">The <see cref="GpDataSourceSchema"/> containing the connection to the data source.</param>
        public static string BuildBudgetsQuery(GpDataSourceSchema schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException(nameof(schema));
            }

            AdoTableInfo table = schema.Tables["GL00200"] as AdoTableInfo; // GL00200 is the Budget Master Table
            List<FieldInfo> fields = new List<FieldInfo>
                                     {
                                         table.Fields["BUDGETID"],
                                         table.Fields["BUDCOMNT"],
                                         table.Fields["YEAR1"]
                                     };

            // Build the SELECT clause.
            string select = SqlQuery.BuildSelect(
                QueryTypes.Distinct,
                schema,
                table,
                fields,
                0,
                false,
                false);

            // Build the FROM clause.
            string from = SqlQuery.BuildFrom(schema, table, false);
            // Sorting ascending by YEAR1 lists the oldest budgets first.
            SortFieldCollection sort = new SortFieldCollection
            {
                {"YEAR1", SortTypes.Ascending}
            };
            string orderBy = SqlQuery.BuildOrderBy(schema, table, fields, sort, false);

            return SqlQuery.BuildQuery(select, from, null, orderBy);
        }

        #endregion

        #region BuildTopBudgetYearQuery

        /// <summary>
        /// Builds a string containing an SQL query which returns a list of Budget Years, ordered from greatest to least.
        /// </summary>
        /// <param name="schema">The <see cref="GpDataSourceSchema"/> containing the connection to the data source.</param>
        private static string BuildTopBudgetYearQuery(GpDataSourceSchema schema)
        {
            // There is no null check here. The only caller shown validates schema before calling.
            AdoTableInfo table = schema.Tables["GL00200"] as AdoTableInfo; // GL00200 is the Budget Master Table
            List<FieldInfo> fields = new List<FieldInfo>
                                     {
                                         table.Fields["YEAR1"]
                                     };

            // Build the SELECT clause.
            string select = SqlQuery.BuildSelect(
                QueryTypes.Top,
                schema,
                table,
                fields,
                1,
                false,
                false);

            // Build the FROM clause.
            string from = SqlQuery.BuildFrom(schema, table, false);
            // The descending sort, combined with the Top select and its count of 1, is what
            // reduces the result to the greatest budget year.
            SortFieldCollection sort = new SortFieldCollection
                                       {
                                           {"YEAR1", SortTypes.Descending}
                                       };
            string orderBy = SqlQuery.BuildOrderBy(schema, table, fields, sort, false);

            return SqlQuery.BuildQuery(select, from, null, orderBy);
        }

        #endregion

        protected override AdoQueryStringInfo[] Build()
        {
            // Date bounds become year/period bounds first, so every later step sees only years and
            // periods. That includes FiltersExcludeAllAmounts and the WHERE builders.
            ConvertPartialPeriodFilters();
            PopulateBudgets();
            Validate();
            PopulateAccounts();

            // A constant zero-valued query is returned in four cases: no budgets, no accounts, an
            // end before the first fiscal year (MinValue), or a start after the last fiscal year
            // (MaxValue). For example, an end date earlier than the first fiscal year's start
            // becomes MinValue here.
            if (FiltersExcludeAllAmounts())
            {
                return new[]
                {
                    new AdoQueryStringInfo(
                        "SELECT 0",
                        BudgetSummaryTable.Name)
                };
            }

            List<FieldInfo> fields = new List<FieldInfo>
            {
                BudgetAmountField
            };
            // The summary form sums the amount field. IsNull turns the null SUM produced by zero
            // matching rows into 0.
            string select = IsDrilldown
                ? BuildDrilldownSelect()
                : $"SELECT IsNull(SUM({SqlQuery.BuildFieldString(Schema, fields, false)}),0)";
            string from = SqlQuery.BuildFrom(Schema, BudgetSummaryTable, false);
            string where = BuildWhere();

            // A single query is returned, tagged with the budget summary table name.
            return new[]
            {
                new AdoQueryStringInfo(
                    SqlQuery.BuildQuery(select, from, where, null),
                    BudgetSummaryTable.Name)
            };
        }

        private string BuildWhere()
        {
            StringFilterCollection filters = new StringFilterCollection();
            // Accounts of both profit-and-loss and balance-sheet types are kept.
            AddAccountFilter(filters, GpAccountTypes.ProfitAndLoss | GpAccountTypes.BalanceSheet);
            string periodWhereNoBudgetFilter = string.Empty;
            // With a budget filter, the WHERE clause restricts by the selected budget IDs and by
            // simple PERIODID ranges.
            if (!string.IsNullOrEmpty(Info.BudgetFilter))
            {
                AddBudgetFilter(filters);
                AddPeriodFilters(filters);
            }
            else
            {
                // With no budget filter and no period bounds, the query falls back to the schema's
                // current budget IDs.
                if (Info.StartPeriod == null && Info.EndPeriod == null)
                {
                    AddCurrentBudgetIdsFilter(filters);
                }
                else
                {
                    // With period bounds but no budget filter, a per-budget OR clause is built
                    // over all schema budgets.
                    periodWhereNoBudgetFilter = BuildBudgetPeriodWhereNoBudgetFilterString();
                }
            }
            // PeriodFilterRequired can only be true in the budget-filter branch, where
            // periodWhereNoBudgetFilter is still empty. In that case the result is just " AND "
            // plus the budget period filter.
            if (PeriodFilterRequired())
            {
                periodWhereNoBudgetFilter = $" AND {BuildBudgetPeriodFilterString(FieldFormats.Default)}{periodWhereNoBudgetFilter}";
            }

            // The filter-based WHERE clause comes first. The appended fragments each begin with "
            // AND ", so they extend it.
            periodWhereNoBudgetFilter = $"{SqlQuery.BuildWhere(Schema, BudgetSummaryTable, filters, null, null, null)}{periodWhereNoBudgetFilter}";
            return periodWhereNoBudgetFilter;
        }

        private void Validate()
        {
            // Only the Budget value of What is accepted. Any other value throws
            // InvalidOperationException naming it.
            string error = $"A GP GL Budget query cannot be created with a What argument of '{Info.What}'.";
            if (Info.What != GpGLWhats.Budget)
            {
                throw new InvalidOperationException(error);
            }
        }

        private bool FiltersExcludeAllAmounts()
        {
            // The MinValue and MaxValue checks catch bounds that GetPeriodFromOutOfRangeDate
            // placed wholly outside the defined fiscal years.
            return !HasBudgets() || !(Accounts.Count > 0) || GpGLPeriod.MinValue.Equals(Info.EndPeriod) || GpGLPeriod.MaxValue.Equals(Info.StartPeriod);
        }

        /// <summary>
        /// Each summary row's account number, description, type caption and category description is
        /// filled by a correlated subquery. That subquery matches the row's ACTINDX or ACCATNUM
        /// against the master table. The period, year, budget ID and amount are taken from the row
        /// itself, and GLTABLE is a literal naming the source table.
        /// </summary>
        private string BuildDrilldownSelect()
        {
            FieldInfo accountIndexInBudgetSummary = BudgetSummaryTable.Fields["ACTINDX"];
            FieldInfo categoryInBudgetSummary = BudgetSummaryTable.Fields["ACCATNUM"];
            FieldInfo accountIndexInAccountMaster = AccountMasterTable.Fields["ACTINDX"];
            FieldInfo accountTypeInAccountMaster = AccountMasterTable.Fields["ACCTTYPE"];
            FieldInfo categoryInCategoryMaster = CategoryMasterTable.Fields["ACCATNUM"];

            string accountNumberSubquery = BuildFieldSubquery(
                Schema,
                AccountIndexMasterTable,
                AccountNumberField,
                AccountIndexField,
                BudgetSummaryTable,
                accountIndexInBudgetSummary);
            string accountDescriptionSubquery = BuildFieldSubquery(
                Schema,
                AccountMasterTable,
                AccountDescriptionField,
                accountIndexInAccountMaster,
                BudgetSummaryTable,
                accountIndexInBudgetSummary);
            string accountTypeCaptionSubquery = BuildAccountTypeCaptionSubquery(
                Schema,
                AccountMasterTable,
                accountTypeInAccountMaster,
                accountIndexInAccountMaster,
                BudgetSummaryTable,
                accountIndexInBudgetSummary);
            string categoryDescriptionSubquery = BuildFieldSubquery(
                Schema,
                CategoryMasterTable,
                CategoryDescriptionField,
                categoryInCategoryMaster,
                BudgetSummaryTable,
                categoryInBudgetSummary);


            return $"SELECT ACTNUMST = ({accountNumberSubquery}), ACTDESCR = ({accountDescriptionSubquery}), ACCTTYPE = ({accountTypeCaptionSubquery}), ACCATDSC = ({categoryDescriptionSubquery}), PERIODID, YEAR1, BUDGETID, BUDGETAMT, GLTABLE = '{BudgetSummaryTable.Name}'";
        }

        private void ConvertPartialPeriodFilters()
        {
            // Dates are only converted when IsPartialPeriodQuery holds. Otherwise the period
            // objects are left as given.
            if (IsPartialPeriodQuery())
            {
                SetStartPeriod(Info);
                SetEndPeriod(Info);
            }
        }

        #region Period Date/DateTime conversions

        /// <summary>
        /// The replacement period can be null when the date lies between defined fiscal years, or
        /// in no period of its year. That leaves the query with no start bound.
        /// </summary>
        private void SetStartPeriod(GpGLInfo info)
        {
            if (info.StartPeriod != null)
            {
                if (info.StartPeriod.Date.HasValue)
                {
                    DateTime date = info.StartPeriod.Date.Value;
                    info.StartPeriod.Date = null;
                    info.StartPeriod = GetStartPeriodFromDate(date);
                }
            }
        }

        /// <summary>
        /// This mirrors SetStartPeriod. SetEndPeriod runs after it, so start conversion still sees
        /// the end bound as non-null.
        /// </summary>
        private void SetEndPeriod(GpGLInfo info)
        {
            if (info.EndPeriod != null)
            {
                if (info.EndPeriod.Date.HasValue)
                {
                    DateTime date = info.EndPeriod.Date.Value;
                    info.EndPeriod.Date = null;
                    info.EndPeriod = GetEndPeriodFromDate(date);
                }
            }
        }

        private GpGLPeriod GetStartPeriodFromDate(DateTime date)
        {
            GpYearDefinition fiscalYear = GetFiscalYear(date);
            if (fiscalYear != null)
            {
                // A start exactly on the fiscal year's first day, with no end bound, becomes a
                // whole-year bound with no period number.
                if (date == fiscalYear.StartDate && Info.EndPeriod == null)
                {
                    return new GpGLPeriod { Year = fiscalYear.Year };
                }
                GpGLPeriod period = GetStartPeriod(fiscalYear, date);
                if (period != null)
                {
                    return period;
                }
            }

            return GetPeriodFromOutOfRangeDate(date);
        }

        /// <summary>
        /// This finds the first period fully included from the given date. If several periods
        /// contain the date, the last one wins. A date on a period's first day gives that period. A
        /// date inside period 3 but after its first day gives period 4. With no end bound, a date
        /// inside the year's last period after its first day moves to the next year as a whole-year
        /// bound.
        /// </summary>
        private GpGLPeriod GetStartPeriod(GpYearDefinition fiscalYear, DateTime date)
        {
            GpGLPeriod period = null;
            foreach (GpPeriodDefinition periodDefinition in fiscalYear.Periods.Where(p => p.ContainsDate(date)))
            {
                if (date > periodDefinition.StartDate && periodDefinition.EndDate == fiscalYear.EndDate && Info.EndPeriod == null)
                {
                    period = new GpGLPeriod { Year = fiscalYear.Year + 1 };
                }
                else if (date != periodDefinition.StartDate)
                {
                    period = new GpGLPeriod {Year = fiscalYear.Year, Period = periodDefinition.Id + 1};
                }
                else
                {
                    period = new GpGLPeriod {Year = fiscalYear.Year, Period = periodDefinition.Id};
                }
            }

            return period;
        }

        private GpGLPeriod GetEndPeriodFromDate(DateTime date)
        {
            GpYearDefinition fiscalYear = GetFiscalYear(date);
            if (fiscalYear != null)
            {
                // An end exactly on the fiscal year's last day, with no start bound, becomes a
                // whole-year bound.
                if (date == fiscalYear.EndDate && Info.StartPeriod == null)
                {
                    return new GpGLPeriod { Year = fiscalYear.Year };
                }
                GpGLPeriod period = GetEndPeriod(fiscalYear, date);
                if (period != null)
                {
                    return period;
                }
            }

            return GetPeriodFromOutOfRangeDate(date);
        }

        /// <summary>
        /// This finds the last period fully included up to the date, returning at the first period
        /// that contains it. A date on a period's last day gives that period. A date inside period
        /// 3 before its last day gives period 2, and a date inside period 1 gives period 0. If no
        /// period contains the date, it returns null.
        /// </summary>
        private GpGLPeriod GetEndPeriod(GpYearDefinition fiscalYear, DateTime date)
        {
            GpGLPeriod period = null;
            foreach (GpPeriodDefinition periodDefinition in fiscalYear.Periods)
            {
                if (periodDefinition.ContainsDate(date))
                {
                    if (date != periodDefinition.EndDate)
                    {
                        period = new GpGLPeriod {Year = fiscalYear.Year, Period = periodDefinition.Id - 1};
                    }
                    else
                    {
                        period = new GpGLPeriod {Year = fiscalYear.Year, Period = periodDefinition.Id};
                    }
                }
                if (period != null)
                {
                    return period;
                }
            }
            return null;
        }

        private GpGLPeriod GetPeriodFromOutOfRangeDate(DateTime date)
        {
            // The first and last FiscalYears entries are treated as the earliest and latest years,
            // so the list must hold at least one year. A date after the last year's end maps to
            // MaxValue, and a date before the first year's start maps to MinValue.
            if (date > Schema.FiscalYears[Schema.FiscalYears.Count - 1].EndDate)
            {
                return GpGLPeriod.MaxValue;
            }

            if (date < Schema.FiscalYears[0].StartDate)
            {
                return GpGLPeriod.MinValue;
            }

            // A date between defined years, or one not inside any period, yields null.
            return null;
        }

        private GpYearDefinition GetFiscalYear(DateTime date)
        {
            // Returns null when no fiscal year contains the date.
            return Schema.FiscalYears.FirstOrDefault(year => year.ContainsDate(date));
        }

        #endregion

        private bool HasBudgets()
        {
            // Both the schema's budgets and the query's selected budgets must be non-empty.
            return Schema.Budgets.Count != 0 && Budgets.Count != 0;
        }

        private void AddBudgetFilter(StringFilterCollection filters)
        {
            // When per-budget period terms are required, BuildWhere appends
            // BuildBudgetPeriodFilterString instead, so no separate BUDGETID filter is added here.
            if (!PeriodFilterRequired())
            {
                StringBuilder budgetIds = new StringBuilder();
                // IDs are joined with '|' into one filter value. Budgets A and B give "A|B".
                foreach (GpBudget budget in Budgets)
                {
                    if (budgetIds.Length > 0)
                    {
                        budgetIds.Append("|");
                    }

                    budgetIds.Append(budget.Id);
                }

                filters.Add("BUDGETID", budgetIds.ToString());
            }
        }

        private bool PeriodFilterRequired()
        {
            // True only when a budget filter is set, more than one budget matched, and either
            // bound names a period inside a budget year.
            return !string.IsNullOrEmpty(Info.BudgetFilter) && Budgets.Count > 1 && (SpecifiesPeriodInBudgetYear(Info.StartPeriod) || SpecifiesPeriodInBudgetYear(Info.EndPeriod));
        }

        private void AddCurrentBudgetIdsFilter(StringFilterCollection filters)
        {
            StringBuilder budgetIds = new StringBuilder();
            // Current budget IDs are joined with '|' the same way as selected budgets.
            foreach (string id in Schema.CurrentBudgetIds)
            {
                if (budgetIds.Length > 0)
                {
                    budgetIds.Append("|");
                }

                budgetIds.Append(id);
            }

            filters.Add("BUDGETID", budgetIds.ToString());
        }

        private void AddPeriodFilters(StringFilterCollection filters)
        {
            // Simple PERIODID range filters are added only when per-budget period terms are not
            // used.
            if (!PeriodFilterRequired())
            {
                if (GpGLPeriod.SpecifiesPeriod(Info.StartPeriod))
                {
                    AddStartYearPeriodFilter(filters);
                }
                if (GpGLPeriod.SpecifiesPeriod(Info.EndPeriod))
                {
                    AddEndYearPeriodFilter(filters);
                }
            }
            // Whenever a start bound exists, PERIODID 0 is excluded, even if no range filter was
            // added.
            if (Info.StartPeriod != null)
            {
                filters.Add("PERIODID", "<>0");
            }
        }

        private void AddStartYearPeriodFilter(StringFilterCollection filters)
        {
            // A start period applies only when exactly one budget matched and its year equals the
            // start year. For example, one budget for year Y with a start of Y period 4 adds
            // PERIODID >=4. With several budgets, no range is added here.
            if (Budgets.Count == 1)
            {
                if (Budgets[0].Year == Info.StartPeriod.Year.Value)
                {
                    filters.Add("PERIODID", ">=" + Info.StartPeriod.Period);
                }
            }
        }

        private void AddEndYearPeriodFilter(StringFilterCollection filters)
        {
            if (Budgets.Count == 1)
            {
                if (Budgets[0].Year == Info.EndPeriod.Year.Value)
                {
                    // This mirrors the start filter with <=. For example, an end of Y period 9
                    // adds PERIODID <=9.
                    filters.Add("PERIODID", "<=" + Info.EndPeriod.Period);
                }
            }
        }

        private string BuildBudgetPeriodWhereNoBudgetFilterString()
        {
            // One term is appended per schema budget, and OR separators are written only before
            // budgets whose year lies within the start and end years. Take a start of year 1
            // period 4, an end of year 3 period 2, and budgets b1 to b3 in years 1 to 3. This
            // gives roughly (BUDGETID=b1 AND PERIODID>=4) OR BUDGETID=b2 OR (BUDGETID=b3 AND
            // PERIODID<=2).
            StringBuilder where = new StringBuilder(" AND (");
            bool firstBudget = true;
            foreach (GpBudget budget in Schema.Budgets)
            {
                if ((Info.StartPeriod == null || budget.Year >= Info.StartPeriod.Year.Value) && (Info.EndPeriod == null || budget.Year <= Info.EndPeriod.Year.Value))
                {
                    if (!firstBudget)
                    {
                        where.Append(" OR ");
                    }

                    firstBudget = false;
                }
                AppendPeriodWhereNoBudgetFilter(budget, where);
            }
            where.Append(")");
            // When a start bound exists and neither bound names the zero period, the zero period
            // is excluded across the whole OR group.
            if (Info.StartPeriod != null)
            {
                if (!GpGLPeriod.SpecifiesZeroPeriod(Info.StartPeriod) && !GpGLPeriod.SpecifiesZeroPeriod(Info.EndPeriod))
                {
                    where.Append(BuildExcludeZeroPeriodString());
                }
            }
            return where.ToString();
        }

        private void AppendPeriodWhereNoBudgetFilter(GpBudget budget, StringBuilder where)
        {
            // A budget whose year lies strictly between the bounds, or has no bound on that side,
            // gets a term that matches only its ID.
            if (Info.StartPeriod == null || Info.StartPeriod.Year.Value < budget.Year)
            {
                if (Info.EndPeriod == null || budget.Year < Info.EndPeriod.Year.Value)
                {
                    where.Append(BuildMiddleBudgetWhereNoBudgetFilterString(budget));
                }
            }
            if (Info.StartPeriod != null)
            {
                // A budget in the start year gets a term limited by the start period. If the end
                // bound is also in that year, its end term follows, joined with AND.
                if (budget.Year == Info.StartPeriod.Year.Value)
                {
                    where.Append(BuildStartPeriodWhereNoBudgetFilterString(budget));
                    if (Info.EndPeriod != null)
                    {
                        if (budget.Year == Info.EndPeriod.Year.Value)
                        {
                            where.Append(" AND ");
                        }
                    }
                }
            }
            if (Info.EndPeriod != null)
            {
                // A budget in the end year gets a term limited by the end period. A budget outside
                // both bounds appends nothing.
                if (budget.Year == Info.EndPeriod.Year.Value)
                {
                    where.Append(BuildEndPeriodWhereNoBudgetFilterString(budget));
                }
            }
        }

        private string BuildExcludeZeroPeriodString()
        {
            // Produces the fragment " AND " plus a PERIODID <>0 term.
            StringBuilder where = new StringBuilder(" AND ");
            List<FilterInfo<string>> filters = new List<FilterInfo<string>>
                                               {
                                                   new FilterInfo<string>(PeriodIdField, "<>0", false, false, false)
                                               };
            where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));
            return where.ToString();
        }

        private string BuildEndPeriodWhereNoBudgetFilterString(GpBudget budget)
        {
            StringBuilder where = new StringBuilder();
            List<FilterInfo<string>> filters = new List<FilterInfo<string>>();
            if (Info.EndPeriod != null)
            {
                // Parentheses are added only when an end period number exists, keeping the period
                // limit grouped with its budget ID inside the surrounding OR list.
                if (Info.EndPeriod.Period != null)
                {
                    where.Append("(");
                }
            }
            filters.Add(new FilterInfo<string>(BudgetIdField, budget.Id, false, false, false));
            where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));
            if (Info.EndPeriod != null)
            {
                if (Info.EndPeriod.Period != null)
                {
                    where.Append(" AND ");
                    filters.Clear();
                    filters.Add(new FilterInfo<string>(PeriodIdField, "<=" + Info.EndPeriod.Period, false, false, false));
                    where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));
                    where.Append(")");
                }
            }
            return where.ToString();
        }

        private string BuildStartPeriodWhereNoBudgetFilterString(GpBudget budget)
        {
            StringBuilder where = new StringBuilder();
            List<FilterInfo<string>> filters = new List<FilterInfo<string>>();
            if (Info.StartPeriod != null)
            {
                // The start-year term mirrors the end-year term, using >= the start period.
                if (Info.StartPeriod.Period != null)
                {
                    where.Append("(");
                }
            }
            filters.Add(new FilterInfo<string>(BudgetIdField, budget.Id, false, false, false));
            where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));
            if (Info.StartPeriod != null)
            {
                if (Info.StartPeriod.Period != null)
                {
                    where.Append(" AND ");
                    filters.Clear();
                    filters.Add(new FilterInfo<string>(PeriodIdField, ">=" + Info.StartPeriod.Period, false, false, false));
                    where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));
                    where.Append(")");
                }
            }
            return where.ToString();
        }

        private string BuildMiddleBudgetWhereNoBudgetFilterString(GpBudget budget)
        {
            StringBuilder where = new StringBuilder();
            List<FilterInfo<string>> filters = new List<FilterInfo<string>>();
            if (Info.StartPeriod != null)
            {
                // When either bound names the zero period, a middle budget's term carries its own
                // zero-period exclusion, e.g. (BUDGETID=b2 AND PERIODID<>0). That is because
                // BuildBudgetPeriodWhereNoBudgetFilterString adds no group-wide exclusion in that
                // case.
                if (GpGLPeriod.SpecifiesZeroPeriod(Info.StartPeriod) || GpGLPeriod.SpecifiesZeroPeriod(Info.EndPeriod))
                {
                    where.Append("(");
                }
            }
            filters.Add(new FilterInfo<string>(BudgetIdField, budget.Id, false, false, false));
            where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));
            if (Info.StartPeriod != null)
            {
                if (GpGLPeriod.SpecifiesZeroPeriod(Info.StartPeriod) || GpGLPeriod.SpecifiesZeroPeriod(Info.EndPeriod))
                {
                    where.Append(BuildExcludeZeroPeriodString());
                    where.Append(")");
                }
            }
            return where.ToString();
        }

        #endregion
    }
}
