/*
 * Builds the SQL that yields general ledger balances or net change for the accounts the base class
 * selects. In drilldown mode it returns rows; otherwise it returns one scalar sum. Build validates
 * the request, loads Accounts, then takes one of three routes: single-period transactions, a
 * date-based partial-period path, or a full-period path over the summary tables. Each route writes
 * into the shared DrilldownSummaryQueryString, DrilldownTransactionsQueryString and
 * CombinedQueryString properties. Scalar pieces are joined as "SELECT (a) + (b)" and row pieces
 * with UNION ALL. Several steps replace Info.StartPeriod and Info.EndPeriod, so every later step
 * sees the rewritten periods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Info, Schema, Accounts, IsDrilldown and the table and field descriptors come from the base
	/// class. Build changes Info's periods and the three query properties, and nothing in this
	/// class resets them afterwards.
	/// </summary>
	internal class GpGLBalanceQuery : GpGLSqlQuery
	{

		/// <summary>
		/// Summary query used for querying an individual record set
		/// </summary>
		private Shared.Ado.AdoQueryStringInfo DrilldownSummaryQueryString { get; set; }
		/// <summary>
		/// Transactions query used for querying an individual record set
		/// </summary>
		private Shared.Ado.AdoQueryStringInfo DrilldownTransactionsQueryString { get; set; }
		/// <summary>
		/// Query that will return all result fields for consolidation
		/// </summary>
		private Shared.Ado.AdoQueryStringInfo CombinedQueryString { get; set; }
		#region constructors

		/// <summary>
		/// GpGL Get Balance query object creation. Creates and builds appropriate balance query string
		/// accoriding to the GetBalance parameters.
		/// </summary>
		/// <param name="schema">Ado Data source schema</param>
		/// <param name="info">Gp Gl information</param>
		/// <param name="executeSubQuery">CallBack function to execute a subquery</param>
		public GpGLBalanceQuery(GpDataSourceSchema schema, GpGLInfo info, ExecuteSubQueryDelegate executeSubQuery)
			: base(schema, info, executeSubQuery)
		{
		}
		#endregion

		#region methods
		/// <summary>
		/// Validate throws before any SQL is built. PopulateAccounts must fill Accounts before any
		/// account-type helper runs, because GetAccountType and the Specifies helpers all read that
		/// list.
		/// </summary>
		protected override Shared.Ado.AdoQueryStringInfo[] Build()
		{
			Validate();
			PopulateAccounts();

			// With no accounts there is nothing to sum, so a constant zero Summary query is
			// returned and none of the other queries is built.
			if (Accounts.Count == 0)
			{
				return (new[]{
				                 new Shared.Ado.AdoQueryStringInfo("SELECT 0", "Summary")
				             });
			}
			// The periods are cloned before any branch rewrites Info's periods, so the unposted
			// filter and the range check below see the caller's own periods; a null period stays
			// null through the ?. operator.
			GpGLPeriod startPeriod = Info.StartPeriod?.Clone();
			GpGLPeriod endPeriod = Info.EndPeriod?.Clone();

			bool datesOutOfFiscalYearsRange = false;
			// Validate has already required a single year and period on both ends here, so that
			// period can be turned into its start and end dates and queried from one transaction
			// table.
			if (Info.ReturnTransactions)
			{
				ConvertPeriodsToTransactionDates();
				BuildIntraPeriodQuery();
			}
			else
			{
				// Partial-period requests go through the date-based path, which can also report
				// that the dates fall outside the fiscal years. Otherwise whole periods are read
				// from the summary tables.
				if (IsPartialPeriodQuery())
				{
					BuildPartialPeriodQuery(out datesOutOfFiscalYearsRange);
				}
				else
				{
					BuildFullPeriodQuery();
				}
			}

			// Even when the build above did not take the out-of-range branch, a year missing from
			// Schema.FiscalYears, or a non-zero period missing from its year, still marks the
			// request out of range. This check uses the original clones.
			datesOutOfFiscalYearsRange = PeriodsOutOfFiscalYearsRange(startPeriod, endPeriod, datesOutOfFiscalYearsRange);

			// Unposted work-table amounts are added only when asked for and only when the request
			// lies inside the fiscal years.
			if (Info.IncludeUnposted && !datesOutOfFiscalYearsRange)
			{
				string unpostedTransactionsQuery = BuildUnpostedTransactionsQuery(startPeriod, endPeriod);
				if (IsDrilldown)
				{
					// Both transaction SELECTs list the same columns in the same order, ending
					// with POSTED and GLTABLE, which lets posted and unposted rows be stacked with
					// UNION ALL.
					DrilldownTransactionsQueryString = UnionQueries(DrilldownTransactionsQueryString, new Shared.Ado.AdoQueryStringInfo(unpostedTransactionsQuery, "Transactions"));
				}
				else
				{
					// Outside drilldown both sides are single sums, so they are added. For
					// example, a posted sum of 1200 and an unposted sum of -200 give 1000.
					CombinedQueryString.QueryString = "SELECT (" + CombinedQueryString.QueryString + ") + (" + unpostedTransactionsQuery + ")";
				}
			}

			return BuildQueryStringsResult();
		}

		/// <summary>
		/// Covers dates that fall inside periods. The leftover days at either boundary come from
		/// transaction tables, and the whole periods between them come from the full-period route.
		/// The out flag tells Build to skip the unposted query.
		/// </summary>
		private void BuildPartialPeriodQuery(out bool datesOutOfFiscalYearsRange)
		{
			// When this returns true, the out-of-range helper has already built its own query, so
			// nothing else is built here.
			datesOutOfFiscalYearsRange = TryBuildDatesOutOfFiscalYearsRangeQuery();
			if (datesOutOfFiscalYearsRange)
			{
				return;
			}
			// When IntraPeriodRequired reports true, a single date-range transaction query
			// replaces the summary route entirely.
			if (IntraPeriodRequired())
			{
				BuildIntraPeriodQuery();
			}
			else
			{
				Shared.Ado.AdoQueryStringInfo partialEndQuery = null;
				Shared.Ado.AdoQueryStringInfo partialStartQuery = null;
				// The two partial builders read Info.StartPeriod.Date and Info.EndPeriod.Date, so
				// they must run before those periods are replaced below.
				if (Info.StartPeriod != null)
				{
					partialStartQuery = BuildPartialStartPeriodQuery();
				}
				if (Info.EndPeriod != null)
				{
					partialEndQuery = BuildPartialEndPeriodQuery();
				}
				if (Info.StartPeriod != null)
				{
					// Each boundary is replaced with what GetStartPeriod or GetEndPeriod returns
					// before BuildFullPeriodQuery runs, so the full-period query reads the
					// replaced periods.
					Info.StartPeriod = GetStartPeriod();
				}
				if (Info.EndPeriod != null)
				{
					Info.EndPeriod = GetEndPeriod();
				}
				BuildFullPeriodQuery();
				// In drilldown, the partial builders have already unioned their rows into
				// DrilldownTransactionsQueryString. Only the scalar form needs the partial sums
				// folded in here.
				if (partialStartQuery != null || partialEndQuery != null)
				{
					if (!IsDrilldown)
					{
						BuildCombinedPartialPeriodQuery(partialStartQuery, partialEndQuery);
					}
				}
			}
		}
		/// <summary>
		/// With both parts present the text becomes SELECT ((full) + (start) + (end)); with only
		/// the end part it becomes SELECT ((full) + (end)). The result overwrites
		/// CombinedQueryString.QueryString in place.
		/// </summary>
		private void BuildCombinedPartialPeriodQuery(Shared.Ado.AdoQueryStringInfo partialStartQuery, Shared.Ado.AdoQueryStringInfo partialEndQuery)
		{
			StringBuilder combinedQueryBuilder = new StringBuilder("SELECT ((");
			combinedQueryBuilder.Append(CombinedQueryString.QueryString);
			combinedQueryBuilder.Append(") + (");
			if (partialStartQuery != null)
			{
				combinedQueryBuilder.Append(partialStartQuery.QueryString);
				if (partialEndQuery != null)
				{
					combinedQueryBuilder.Append(") + (");
				}
			}
			if (partialEndQuery != null)
			{
				combinedQueryBuilder.Append(partialEndQuery.QueryString);
			}
			combinedQueryBuilder.Append("))");
			CombinedQueryString.QueryString = combinedQueryBuilder.ToString();
		}
		/// <summary>
		/// Returns null when PartialStartPeriodRequired reports no leftover days at the start.
		/// Otherwise it returns a Transactions query covering the days from the start date to the
		/// end of that date's period.
		/// </summary>
		private Shared.Ado.AdoQueryStringInfo BuildPartialStartPeriodQuery()
		{
			if (PartialStartPeriodRequired())
			{
				// The table is chosen from the boundary date alone: the open table when DateIsOpen
				// reports that date open, otherwise the historical table.
				var table = DateIsOpen(Info.StartPeriod.Date.Value) ? OpenGLTransactionTable : HistoricalGLTransactionTable;
				var selectClause = BuildSelectForPostedTransactionTable(table);
				var fromClause = SqlQuery.BuildFrom(Schema, table);
				var whereClause = BuildPartialStartPeriodWhere(table);
				Shared.Ado.AdoQueryStringInfo queryInfo = new Shared.Ado.AdoQueryStringInfo(SqlQuery.BuildQuery(selectClause, fromClause, whereClause), "Transactions");
				if (IsDrilldown)
				{
					DrilldownTransactionsQueryString = UnionQueries(DrilldownTransactionsQueryString, queryInfo);
				}
				return queryInfo;
			}
			return null;
		}
		/// <summary>
		/// Mirrors the start builder. It covers the days from the beginning of the end date's
		/// period up to the end date, and returns null when PartialEndPeriodRequired reports none.
		/// </summary>
		private Shared.Ado.AdoQueryStringInfo BuildPartialEndPeriodQuery()
		{
			if (PartialEndPeriodRequired())
			{
				var table = DateIsOpen(Info.EndPeriod.Date.Value) ? OpenGLTransactionTable : HistoricalGLTransactionTable;
				var selectClause = BuildSelectForPostedTransactionTable(table);
				var fromClause = SqlQuery.BuildFrom(Schema, table);
				var whereClause = BuildPartialEndPeriodWhere(table);
				Shared.Ado.AdoQueryStringInfo queryInfo = new Shared.Ado.AdoQueryStringInfo(SqlQuery.BuildQuery(selectClause, fromClause, whereClause), "Transactions");
				if (IsDrilldown)
				{
					DrilldownTransactionsQueryString = UnionQueries(DrilldownTransactionsQueryString, queryInfo);
				}
				return queryInfo;
			}
			return null;
		}
		/// <summary>
		/// Queries one transaction table for the whole range from the start date to the end date on
		/// TransactionDateField. The table is picked from the start date only.
		/// </summary>
		private void BuildIntraPeriodQuery()
		{
			var table = DateIsOpen(Info.StartPeriod.Date.Value) ? OpenGLTransactionTable : HistoricalGLTransactionTable;
			var selectClause = BuildSelectForPostedTransactionTable(table);
			var fromClause = SqlQuery.BuildFrom(Schema, table);
			var whereClause = BuildIntraPeriodWhere(table);
			// Both properties now refer to the same object. UnionQueries edits its first argument
			// in place, so a later union through either property changes the other as well.
			DrilldownTransactionsQueryString = CombinedQueryString = new Shared.Ado.AdoQueryStringInfo(SqlQuery.BuildQuery(selectClause, fromClause, whereClause), "Transactions");
		}
		/// <summary>
		/// Builds query when the startPeriod and endPeriod are completely outside the fiscal years range
		/// Ex: GP data is present from
		///		- 2012-06-01
		///		- 2012-01-07
		///		- startPeriod = 2012-07-01
		///		- endPeriod = 2012-07-31
		/// Note: Returns true if able to successfully build query.
		/// Builds for the periods before or after the fiscal year range are ignored.
		/// Ex: In the above example we ignore all data for monht of June and Jan.
		/// </summary>
		/// <returns></returns>
		private bool TryBuildDatesOutOfFiscalYearsRangeQuery()
		{
			// This has three outcomes. A range entirely outside the fiscal years gives a constant
			// zero. A range reaching past both ends is clamped to the first and last fiscal years.
			// Any other range returns false so the caller continues. Either true result also makes
			// Build skip the unposted query.
			GpYearDefinition firstYear = GetFirstFiscalYear();
			GpYearDefinition lastYear = GetLastFiscalYear();

			// A start after the last year's end, or an end before the first year's start, can
			// match no fiscal period, so the result is a constant zero.
			if ((Info.StartPeriod != null && Info.StartPeriod.Date.Value > lastYear.EndDate)
				|| (Info.EndPeriod != null && Info.EndPeriod.Date.Value < firstYear.StartDate))
			{
				DrilldownTransactionsQueryString = CombinedQueryString = new Shared.Ado.AdoQueryStringInfo("SELECT 0", "Transactions");
				return true;
			}
			// Period is partially outside the periodic range
			if (Info.StartPeriod != null && Info.StartPeriod.Date.Value < firstYear.StartDate
				&& Info.EndPeriod != null && Info.EndPeriod.Date.Value > lastYear.EndDate)
			{
				// Year-only periods stand for whole fiscal years. The range becomes first year
				// through last year, and the full-period route then builds it from the summary
				// tables.
				Info.StartPeriod = new GpGLPeriod
				{
					Year = firstYear.Year
				};
				Info.EndPeriod = new GpGLPeriod
				{
					Year = lastYear.Year
				};

				BuildFullPeriodQuery();
				return true;
			}
			// A range that reaches past only one end of the fiscal years also lands here and is
			// left unchanged.
			return false;
		}
		private void ConvertPeriodsToTransactionDates()
		{
			// The start period is used for both ends because Validate guarantees that start and
			// end name the same year and period.
			GpYearDefinition yearDefinition = Schema.FiscalYears.FirstOrDefault(f => f.Year == Info.StartPeriod.Year.Value);

			if (yearDefinition == null)
			{
				// An undefined year or period throws InvalidOperationException instead of building
				// a query with no dates.
				throw new InvalidOperationException(string.Format("The year {0} is not a fiscal year in GP.", Info.StartPeriod.Year.Value));
			}

			GpPeriodDefinition period = yearDefinition.Periods.FirstOrDefault(p => p.Id == Info.StartPeriod.Period.Value);

			if (period == null)
			{
				throw new InvalidOperationException(string.Format("The period {0} is not a fiscal period in GP.", Info.StartPeriod.Period.Value));
			}

			Info.StartPeriod.Date = period.StartDate;
			Info.EndPeriod.Date = period.EndDate;

			// Year and Period are cleared so the periods are now expressed only by Date, which
			// BuildIntraPeriodQuery reads next.
			Info.StartPeriod.Year = Info.StartPeriod.Period = null;
			Info.EndPeriod.Year = Info.EndPeriod.Period = null;
		}
		#region general where clause helpers
		/// <summary>
		/// Filters by account type, by SOURCDOC with ExcludePeriodZeroTransactions, and by TRXDATE
		/// from the start date through the end of the period that contains it.
		/// </summary>
		private string BuildPartialStartPeriodWhere(AdoTableInfo table)
		{
			StringFilterCollection filters = new StringFilterCollection();

			AddAccountFilter(filters, GetAccountType());
			filters.Add("SOURCDOC", ExcludePeriodZeroTransactions);
			GpPeriodDefinition period = GetPeriodFromDate(Info.StartPeriod.Date.Value);
			// If GetPeriodFromDate finds no period, no TRXDATE filter is added, and only the
			// account and source filters apply.
			if (period != null)
			{
				string startDateString = Info.StartPeriod.Date.Value.DateToString();
				string periodFieldName = "TRXDATE";
				// When the start date is the last day of its period, the range would hold a single
				// day, so an equality filter on that date is used instead.
				if (Info.StartPeriod.Date.Value == period.EndDate)
				{
					filters.Add(periodFieldName, startDateString);
				}
				else
				{
					filters.Add(periodFieldName, DateUtility.BuildDateFilter(startDateString, period.EndDate.DateToString()));
				}
			}
			return SqlQuery.BuildWhere(Schema, table, filters);
		}
		/// <summary>
		/// Mirrors the start variant. TRXDATE runs from the first day of the end date's period
		/// through the end date, and becomes a single-date filter when the end date is that
		/// period's first day.
		/// </summary>
		private string BuildPartialEndPeriodWhere(AdoTableInfo table)
		{
			StringFilterCollection filters = new StringFilterCollection();

			AddAccountFilter(filters, GetAccountType());
			filters.Add("SOURCDOC", ExcludePeriodZeroTransactions);
			GpPeriodDefinition period = GetPeriodFromDate(Info.EndPeriod.Date.Value);
			if (period != null)
			{
				string endDateString = Info.EndPeriod.Date.Value.DateToString();
				string periodFieldName = "TRXDATE";
				if (Info.EndPeriod.Date.Value == period.StartDate)
				{
					filters.Add(periodFieldName, endDateString);
				}
				else
				{
					filters.Add(periodFieldName, DateUtility.BuildDateFilter(period.StartDate.DateToString(), endDateString));
				}
			}
			return SqlQuery.BuildWhere(Schema, table, filters);
		}
		/// <summary>
		/// Uses the full start-to-end date range on TransactionDateField rather than the literal
		/// TRXDATE name used by the partial builders.
		/// </summary>
		private string BuildIntraPeriodWhere(AdoTableInfo table)
		{
			StringFilterCollection filters = new StringFilterCollection();

			AddAccountFilter(filters, GetAccountType());
			filters.Add("SOURCDOC", ExcludePeriodZeroTransactions);
			var transactionDateField = TransactionDateField.Name;
			string start = Info.StartPeriod.Date.Value.DateToString();
			string end = Info.EndPeriod.Date.Value.DateToString();
			var filterString = DateUtility.BuildDateFilter(start, end);
			filters.Add(transactionDateField, filterString);
			return SqlQuery.BuildWhere(Schema, table, filters);
		}
		#endregion
		#region balance sql builder helpers

		/// <summary>
		/// The case is chosen by the end period. With no end period, the current balance comes from
		/// the open summary table. An end year the schema treats as history reads the historical
		/// summary table. Any other end year reads the open table with a year and period cutoff.
		/// </summary>
		private void BuildBalanceQuery()
		{
			string selectClause;
			string fromClause;
			string whereClause;
			if (Info.EndPeriod == null) //Open Balance
			{
				selectClause = BuildSelectForSummaryTable(OpenGLSummaryTable);
				fromClause = SqlQuery.BuildFrom(Schema, OpenGLSummaryTable);
				whereClause = BuildCurrentBalanceWhere();
			}
			else if (Schema.IsHistoryYear(Info.EndPeriod.Year.Value))
			{
				selectClause = BuildSelectForSummaryTable(HistoricalGLSummaryTable);
				fromClause = SqlQuery.BuildFrom(Schema, HistoricalGLSummaryTable);
				whereClause = BuildClosedBalanceWhere();
			}
			else
			{
				selectClause = BuildSelectForSummaryTable(OpenGLSummaryTable);
				fromClause = SqlQuery.BuildFrom(Schema, OpenGLSummaryTable);
				whereClause = BuildOpenBalanceWhere();
			}

			DrilldownSummaryQueryString = CombinedQueryString = new Shared.Ado.AdoQueryStringInfo(SqlQuery.BuildQuery(selectClause, fromClause, whereClause), "Summary");
		}
		/// <summary>
		/// In drilldown, each row gets account number, description, type caption and category
		/// description through lookup subqueries keyed by the table's ACTINDX and ACCATNUM. GLTABLE
		/// records which summary table the row came from. Otherwise it sums PeriodBalanceField, and
		/// IsNull turns an empty match into 0.
		/// </summary>
		private string BuildSelectForSummaryTable(AdoTableInfo table)
		{
			if (IsDrilldown)
			{
				var actindxField = table.Fields["ACTINDX"];
				var accatnumField = table.Fields["ACCATNUM"];
				var accountIndexField = AccountMasterTable.Fields["ACTINDX"];
				var acctTypeField = AccountMasterTable.Fields["ACCTTYPE"];
				var categoryIndexField = CategoryMasterTable.Fields["ACCATNUM"];
				string ACTNUMST = BuildFieldSubquery(Schema, AccountIndexMasterTable, AccountNumberField, AccountIndexField, table, actindxField);
				string ACTDESCR = BuildFieldSubquery(Schema, AccountMasterTable, AccountDescriptionField, accountIndexField, table, actindxField);
				string ACCTTYPE = BuildAccountTypeCaptionSubquery(Schema, AccountMasterTable, acctTypeField, accountIndexField, table, actindxField);
				string ACCATDSC = BuildFieldSubquery(Schema, CategoryMasterTable, CategoryDescriptionField, categoryIndexField, table, accatnumField);
				return "SELECT ACTNUMST = (" + ACTNUMST + "), ACTDESCR = (" + ACTDESCR + "), ACCTTYPE = (" + ACCTTYPE + "), ACCATDSC = (" + ACCATDSC + "), PERIODID, YEAR1, DEBITAMT, CRDTAMNT, PERDBLNC"
					+ ", GLTABLE = '" + table.Name + "'";
			}
			else
			{
				var fields = new List<FieldInfo>(new[] {
													  PeriodBalanceField
												  });
				return "SELECT IsNull(SUM(" + SqlQuery.BuildFieldString(Schema, table, fields) + "),0)";
			}
		}
		/// <summary>
		/// In drilldown, the rows are marked POSTED = 'Yes', and the category description is
		/// reached through the account master's category field. Otherwise it sums debit minus
		/// credit: debits of 500 and credits of 200 give 300, and no matching rows give 0.
		/// </summary>
		private string BuildSelectForPostedTransactionTable(AdoTableInfo table)
		{
			if (IsDrilldown)
			{
				var actindxField = table.Fields["ACTINDX"];
				var accountIndexField = AccountMasterTable.Fields["ACTINDX"];
				var acctTypeField = AccountMasterTable.Fields["ACCTTYPE"];
				var categoryIndexField = CategoryMasterTable.Fields["ACCATNUM"];
				string ACTNUMST = BuildFieldSubquery(Schema, AccountIndexMasterTable, AccountNumberField, AccountIndexField, table, actindxField);
				string ACTDESCR = BuildFieldSubquery(Schema, AccountMasterTable, AccountDescriptionField, accountIndexField, table, actindxField);
				string ACCTTYPE = BuildAccountTypeCaptionSubquery(Schema, AccountMasterTable, acctTypeField, accountIndexField, table, actindxField);
				string ACCATDSC = BuildFieldSubquery(Schema, CategoryMasterTable, CategoryDescriptionField, categoryIndexField, AccountMasterTable, AccountCategoryField, accountIndexField, table, actindxField);
				return "SELECT JRNENTRY, ACTNUMST = (" + ACTNUMST + "), ACTDESCR = (" + ACTDESCR + "), ACCTTYPE = (" + ACCTTYPE + "), ACCATDSC = (" + ACCATDSC + "), REFRENCE, DSCRIPTN, TRXDATE, SOURCDOC, ORDOCNUM, ORMSTRID, ORMSTRNM, DEBITAMT, CRDTAMNT, CURNCYID, XCHGRATE, ORDBTAMT, ORCRDAMT, POSTED = 'Yes'"
					+ ", GLTABLE = '" + table.Name + "'";
			}
			else
			{
				var creditFields = new List<FieldInfo>(new[]{
				                                            	CreditAmountField
				                                            });
				string creditAmountQuery = SqlQuery.BuildFieldString(Schema, table, creditFields);
				var debitFields = new List<FieldInfo>(new[]{
				                                            	DebitAmountField
				                                            });
				string debitAmountQuery = SqlQuery.BuildFieldString(Schema, table, debitFields);
				return "SELECT IsNull(SUM(" + debitAmountQuery + " - " + creditAmountQuery + "),0)";
			}
		}
		/// <summary>
		/// Matches the posted transaction SELECT column for column, but marks rows POSTED = 'No'.
		/// JRNENTRY and XCHGRATE are named through the amounts table alias because the FROM clause
		/// joins two tables.
		/// </summary>
		private string BuildSelectForUnpostedTransactionTable(FieldFormats format = FieldFormats.Default)
		{
			if (IsDrilldown)
			{
				var actindxField = UnpostedTransactionWorkAmountsTable.Fields["ACTINDX"];
				var accountIndexField = AccountMasterTable.Fields["ACTINDX"];
				var acctTypeField = AccountMasterTable.Fields["ACCTTYPE"];
				var categoryIndexField = CategoryMasterTable.Fields["ACCATNUM"];
				string ACTNUMST = BuildFieldSubquery(Schema, AccountIndexMasterTable, AccountNumberField, AccountIndexField, UnpostedTransactionWorkAmountsTable, actindxField);
				string ACTDESCR = BuildFieldSubquery(Schema, AccountMasterTable, AccountDescriptionField, accountIndexField, UnpostedTransactionWorkAmountsTable, actindxField);
				string ACCTTYPE = BuildAccountTypeCaptionSubquery(Schema, AccountMasterTable, acctTypeField, accountIndexField, UnpostedTransactionWorkAmountsTable, actindxField);
				string ACCATDSC = BuildFieldSubquery(Schema, CategoryMasterTable, CategoryDescriptionField, categoryIndexField, AccountMasterTable, AccountCategoryField, accountIndexField, UnpostedTransactionWorkAmountsTable, actindxField);
				return "SELECT \"" + UnpostedTransactionWorkAmountsTable.Alias + "\".JRNENTRY, ACTNUMST = (" + ACTNUMST + "), ACTDESCR = (" + ACTDESCR + "), ACCTTYPE = (" + ACCTTYPE + "), ACCATDSC = (" + ACCATDSC + "), REFRENCE, DSCRIPTN, TRXDATE, SOURCDOC, ORDOCNUM, ORMSTRID, ORMSTRNM, DEBITAMT, CRDTAMNT, CURNCYID, \"" + UnpostedTransactionWorkAmountsTable.Alias + "\".XCHGRATE, ORDBTAMT, ORCRDAMT, POSTED = 'No'"
					+ ", GLTABLE = '" + UnpostedTransactionWorkAmountsTable.Name + "'";
			}
			else
			{
				var creditFields = new List<FieldInfo>(new[]{
				                                            	CreditAmountField
				                                            });
				// The format argument is passed through so that BuildUnpostedTransactionsQuery can
				// ask for qualified field names in the scalar form.
				string creditAmountQuery = SqlQuery.BuildFieldString(Schema, UnpostedTransactionWorkAmountsTable, creditFields, format);
				var debitFields = new List<FieldInfo>(new[]{
				                                            	DebitAmountField
				                                            });
				string debitAmountQuery = SqlQuery.BuildFieldString(Schema, UnpostedTransactionWorkAmountsTable, debitFields, format);
				return "SELECT IsNull(SUM(" + debitAmountQuery + " - " + creditAmountQuery + "),0)";
			}
		}
		/// <summary>
		/// Keeps only the end year, plus periods up to the end period when one is named. For
		/// example, end year Y and period 6 give YEAR1 = Y and PERIODID &lt;= 6.
		/// </summary>
		private string BuildClosedBalanceWhere()
		{
			StringFilterCollection filters = new StringFilterCollection();

			AddAccountFilter(filters, GetAccountType());
			filters.Add("YEAR1", Info.EndPeriod.Year.ToString());
			if (GpGLPeriod.SpecifiesPeriod(Info.EndPeriod))
			{
				filters.Add("PERIODID", "<=" + Info.EndPeriod.Period.Value.ToString());
			}
			return SqlQuery.BuildWhere(Schema, HistoricalGLSummaryTable, filters);
		}

		/// <summary>
		/// When both account types are present, the P&amp;L and balance sheet terms are joined with
		/// OR, so each type keeps its own year rules.
		/// </summary>
		private string BuildOpenBalanceWhere()
		{
			var where = string.Empty;
			if (SpecifiesPnLAndBalanceSheetAccounts())
			{
				where = "WHERE (" + BuildOpenBalancePnLWhere() + ") OR (" + BuildOpenBalanceBSWhere() + ")";
			}
			else if (SpecifiesPnLAccount())
			{
				where = "WHERE " + BuildOpenBalancePnLWhere();
			}
			else if (SpecifiesBalanceSheetAccount())
			{
				where = "WHERE " + BuildOpenBalanceBSWhere();
			}
			return where;
		}
		/// <summary>
		/// P&amp;L accounts count only the end year's rows, up to the end period when one is given.
		/// Balance sheet accounts also take in earlier years.
		/// </summary>
		private string BuildOpenBalancePnLWhere()
		{
			//Add Year filter for PnL accounts
			StringFilterCollection filters = new StringFilterCollection();
			AddAccountFilter(filters, GpAccountTypes.ProfitAndLoss);
			filters.Add("YEAR1", Info.EndPeriod.Year.Value.ToString());
			if (GpGLPeriod.SpecifiesPeriod(Info.EndPeriod))
			{
				filters.Add("PERIODID", "<=" + Info.EndPeriod.Period.Value.ToString());
			}

			return WhereTerm.Build(OpenGLSummaryTable, filters);
		}
		/// <summary>
		/// Balance sheet totals run from all earlier years up to the cutoff. For example, with end
		/// year E and period 3, and E not the first open year, this gives (YEAR1 = E AND PERIODID
		/// &lt;= 3) OR YEAR1 &lt; E.
		/// </summary>
		private string BuildOpenBalanceBSWhere()
		{
			// Add additional filter for BS accounts
			// - query current open year up to endPeriod, and query all historical years
			StringBuilder where = new StringBuilder();
			StringFilterCollection filters = new StringFilterCollection();
			AddAccountFilter(filters, GpAccountTypes.BalanceSheet);

			where.Append(WhereTerm.Build(OpenGLSummaryTable, filters));
			// When the end year is the first open year or no period is named, a single YEAR1 <= E
			// filter is used, with PERIODID <= p added when a period is named.
			if (Schema.FirstOpenYear != Info.EndPeriod.Year.Value
				&& GpGLPeriod.SpecifiesPeriod(Info.EndPeriod))
			{
				where.Append(" AND ((");
				filters.Clear();
				filters.Add("YEAR1", Info.EndPeriod.Year.Value.ToString());
				filters.Add("PERIODID", "<=" + Info.EndPeriod.Period.Value.ToString());
				where.Append(WhereTerm.Build(OpenGLSummaryTable, filters));
				where.Append(") OR ");
				filters.Clear();
				filters.Add("YEAR1", "<" + Info.EndPeriod.Year.Value.ToString());
				where.Append(WhereTerm.Build(OpenGLSummaryTable, filters));
				where.Append(")");
			}
			else
			{
				where.Append(" AND ");
				filters.Clear();
				filters.Add("YEAR1", "<=" + Info.EndPeriod.Year.Value.ToString());
				if (GpGLPeriod.SpecifiesPeriod(Info.EndPeriod))
				{
					filters.Add("PERIODID", "<=" + Info.EndPeriod.Period.Value.ToString());
				}
				where.Append(WhereTerm.Build(OpenGLSummaryTable, filters));
			}
			return where.ToString();
		}

		/// <summary>
		/// Used when there is no end period. P&amp;L accounts are limited to Schema.CurrentYear,
		/// while balance sheet accounts get no year filter at all.
		/// </summary>
		private string BuildCurrentBalanceWhere()
		{
			var where = string.Empty;
			if (SpecifiesPnLAndBalanceSheetAccounts())
			{
				where = "WHERE (" + BuildCurrentBalancePnLWhere() + ") OR (" + BuildCurrentBalanceBSWhere() + ")";
			}
			else if (SpecifiesPnLAccount())
			{
				where = "WHERE " + BuildCurrentBalancePnLWhere();
			}
			else if (SpecifiesBalanceSheetAccount())
			{
				where = "WHERE " + BuildCurrentBalanceBSWhere();
			}
			return where;
		}
		private string BuildCurrentBalancePnLWhere()
		{
			//Add Year filter for PnL accounts
			StringFilterCollection filters = new StringFilterCollection();
			AddAccountFilter(filters, GpAccountTypes.ProfitAndLoss);
			filters.Add("YEAR1", Schema.CurrentYear.ToString());

			return WhereTerm.Build(OpenGLSummaryTable, filters);
		}
		private string BuildCurrentBalanceBSWhere()
		{
			//Add No Year filter for BS accounts
			StringFilterCollection filters = new StringFilterCollection();
			AddAccountFilter(filters, GpAccountTypes.BalanceSheet);
			return WhereTerm.Build(OpenGLSummaryTable, filters);
		}
		#endregion
		#region net change builder helpers
		/// <summary>
		/// If the start year is not a history year, the whole range is read from the open summary
		/// table. If both ends name history years, it is read from the historical table. Otherwise
		/// the range crosses from history into open years and is split in two.
		/// </summary>
		private void BuildNetChangeQuery()
		{
			GpGLPeriod startPeriod = Info.StartPeriod;
			if (!Schema.IsHistoryYear(startPeriod.Year.Value))
			{
				DrilldownSummaryQueryString = CombinedQueryString = new Shared.Ado.AdoQueryStringInfo(BuildOpenNetChangeQuery(Info), "Summary");
			}
			else if (GpGLPeriod.SpecifiesYear(Info.EndPeriod) && Schema.IsHistoryYear(Info.EndPeriod.Year.Value))
			{
				DrilldownSummaryQueryString = CombinedQueryString = new Shared.Ado.AdoQueryStringInfo(BuildClosedNetChangeQuery(Info), "Summary");
			}
			else
			{
				BuildOpenClosedNetChangeQuery();
			}
		}
		/// <summary>
		/// Info is cloned twice so neither half changes Info itself. The closed half runs from the
		/// start with no end, and the open half runs to the end with no start. Because UnionQueries
		/// returns the second argument when the first is null, a property that is still null is
		/// simply assigned.
		/// </summary>
		private void BuildOpenClosedNetChangeQuery()
		{
			//Build the closed and open queries
			GpGLInfo closedInfo = Info.Clone();
			closedInfo.EndPeriod = null;
			GpGLInfo openInfo = Info.Clone();
			openInfo.StartPeriod = null;
			string closedQueryString = BuildClosedNetChangeQuery(closedInfo, true);
			string openQueryString = BuildOpenNetChangeQuery(openInfo, true);
			if (IsDrilldown)
			{
				DrilldownSummaryQueryString = UnionQueries(DrilldownSummaryQueryString, new Shared.Ado.AdoQueryStringInfo(closedQueryString, "Summary"));
				DrilldownSummaryQueryString = UnionQueries(DrilldownSummaryQueryString, new Shared.Ado.AdoQueryStringInfo(openQueryString, "Summary"));
			}
			else
			{
				CombinedQueryString = UnionQueries(CombinedQueryString, new Shared.Ado.AdoQueryStringInfo("SELECT (" + closedQueryString + ") + (" + openQueryString + ")", "Summary"));
			}
		}
		/// <summary>
		/// Uses the single-year filter only when the end period names the same year as the start;
		/// every other case goes through the multi-year filter.
		/// </summary>
		private string BuildClosedNetChangeQuery(GpGLInfo info, bool includeFields = false)
		{
			string selectClause;
			string fromClause;
			string whereClause;
			if (IsDrilldown)
			{
				selectClause = BuildSelectForSummaryTable(HistoricalGLSummaryTable);
			}
			else
			{
				var amountFields = new List<FieldInfo>(new[]{
															 PeriodBalanceField
														 });
				selectClause = "SELECT IsNull(SUM(" + SqlQuery.BuildFieldString(Schema, amountFields) + "),0)";
			}
			fromClause = SqlQuery.BuildFrom(Schema, HistoricalGLSummaryTable);
			whereClause = (!GpGLPeriod.SpecifiesYear(info.EndPeriod) || info.StartPeriod.Year.Value != info.EndPeriod.Year.Value)
								 ? BuildNetChangeMultiYearWhere(info)
								  : BuildNetChangeSingleYearWhere(info);
			return SqlQuery.BuildQuery(selectClause, fromClause, whereClause);
		}
		/// <summary>
		/// For year Y and periods 2 to 5, the filters are YEAR1 = Y, PERIODID &gt;= 2, PERIODID
		/// &lt;= 5 and PERIODID &gt; 0. The last filter is dropped when either boundary names
		/// period zero.
		/// </summary>
		private string BuildNetChangeSingleYearWhere(GpGLInfo info)
		{
			StringFilterCollection filters = new StringFilterCollection();
			AddAccountFilter(filters, GetAccountType());
			filters.Add("YEAR1", info.StartPeriod.Year.Value.ToString());
			if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod))
			{
				filters.Add("PERIODID", ">=" + info.StartPeriod.Period.Value.ToString());
			}
			if (GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
			{
				filters.Add("PERIODID", "<=" + info.EndPeriod.Period.Value.ToString());
			}
			if (!GpGLPeriod.SpecifiesZeroPeriod(info.StartPeriod) && !GpGLPeriod.SpecifiesZeroPeriod(info.EndPeriod))
			{
				filters.Add("PERIODID", ">0");
			}

			return SqlQuery.BuildWhere(Schema, HistoricalGLSummaryTable, filters);
		}
		/// <summary>
		/// Year filters are added here only for year-only boundaries. Boundaries that name a period
		/// are handled by BuildYearPeriodWhere, which appends its own clause after this one.
		/// </summary>
		private string BuildNetChangeMultiYearWhere(GpGLInfo info)
		{
			StringBuilder where = new StringBuilder("WHERE ");
			StringFilterCollection filters = new StringFilterCollection();
			AddAccountFilter(filters, GetAccountType());
			// add year filters
			if (GpGLPeriod.SpecifiesYearOnly(info.EndPeriod) && info.StartPeriod == null)
			{
				filters.Add("YEAR1", "<=" + info.EndPeriod.Year.ToString());
			}
			if (GpGLPeriod.SpecifiesYearOnly(info.StartPeriod))
			{
				if (GpGLPeriod.SpecifiesYearOnly(info.EndPeriod) || info.EndPeriod == null)
				{
					filters.Add("YEAR1", ">=" + info.StartPeriod.Year.ToString());
					if (info.EndPeriod != null)
					{
						filters.Add("YEAR1", "<=" + info.EndPeriod.Year.ToString());
					}
				}
			}
			if (!GpGLPeriod.SpecifiesZeroPeriod(info.StartPeriod) && !GpGLPeriod.SpecifiesZeroPeriod(info.EndPeriod))
			{
				filters.Add("PERIODID", ">0");
			}
			where.Append(WhereTerm.Build(HistoricalGLSummaryTable, filters));
			BuildYearPeriodWhere(info, where);
			return where.ToString();
		}
		/// <summary>
		/// Chooses the multi-year filter whenever either boundary is null or the two years differ;
		/// the single-year filter is used only for one shared year.
		/// </summary>
		private string BuildOpenNetChangeQuery(GpGLInfo info, bool includeFields = false)
		{
			string selectClause;
			string fromClause;
			string whereClause;
			if (IsDrilldown)
			{
				selectClause = BuildSelectForSummaryTable(OpenGLSummaryTable);
			}
			else
			{
				var amountFields = new List<FieldInfo>(new[]{
															 PeriodBalanceField
														 });
				selectClause = "SELECT IsNull(SUM(" + SqlQuery.BuildFieldString(Schema, amountFields) + "),0)";
			}
			fromClause = SqlQuery.BuildFrom(Schema, OpenGLSummaryTable);
			whereClause = (info.EndPeriod == null || info.StartPeriod == null || info.StartPeriod.Year.Value != info.EndPeriod.Year.Value)
								 ? BuildNetChangeMultiYearWhere(info)
								  : BuildNetChangeSingleYearWhere(info);
			return SqlQuery.BuildQuery(selectClause, fromClause, whereClause);
		}

		/// <summary>
		/// Joins the unposted work table to its amounts table on JournalEntryField. The date filter
		/// uses the periods passed in, which Build takes from its clones of the caller's periods.
		/// </summary>
		private string BuildUnpostedTransactionsQuery(GpGLPeriod startPeriod, GpGLPeriod endPeriod)
		{
			string selectClause = BuildSelectForUnpostedTransactionTable(FieldFormats.Qualified);
			string fromClause = BuildJoin(UnpostedTransactionWorkTable, UnpostedTransactionWorkAmountsTable, JournalEntryField, JournalEntryField);
			var accountFilters = new StringFilterCollection();
			// Both type flags are passed together here, rather than the value from GetAccountType.
			AddAccountFilter(accountFilters, GpAccountTypes.ProfitAndLoss | GpAccountTypes.BalanceSheet);
			string accountWhereTerm = WhereTerm.Build(UnpostedTransactionWorkAmountsTable, accountFilters, null, FieldFormats.Qualified);

			string dateWhereTerm = BuildUnpostedTransactionDateFilter(startPeriod, endPeriod);

			string whereClause = BuildUnpostedTransactionWhere(accountWhereTerm, dateWhereTerm);
			return SqlQuery.BuildQuery(selectClause, fromClause, whereClause);
		}
		/// <summary>
		/// Produces "WHERE a AND b", or "WHERE" with whichever term is present, or an empty string
		/// when both terms are empty.
		/// </summary>
		private string BuildUnpostedTransactionWhere(string accountWhereTerm, string dateWhereTerm)
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(accountWhereTerm) || !string.IsNullOrEmpty(dateWhereTerm))
			{
				sb.Append("WHERE ");
			}
			if (!string.IsNullOrEmpty(accountWhereTerm))
			{
				sb.Append(accountWhereTerm);
				if (!string.IsNullOrEmpty(dateWhereTerm))
				{
					sb.Append(" AND ");
				}
			}
			if (!string.IsNullOrEmpty(dateWhereTerm))
			{
				sb.Append(dateWhereTerm);
			}
			return sb.ToString();
		}
		private string BuildUnpostedTransactionDateFilter(GpGLPeriod startPeriod, GpGLPeriod endPeriod)
		{
			string dateWhereTerm = string.Empty;
			// With no boundaries there is no date term. A missing side is passed to
			// BuildDateFilter as an empty string.
			if (endPeriod != null || startPeriod != null)
			{
				string start = string.Empty, end = string.Empty;
				if (startPeriod != null)
				{
					start = GetStartDate(startPeriod).DateTimeToString();
				}
				if (endPeriod != null)
				{
					end = GetEndDate(endPeriod).DateTimeToString();
				}
				var dateFilter = new StringFilterCollection { { "TRXDATE", DateUtility.BuildDateFilter(start, end) } };
				dateWhereTerm = WhereTerm.Build(UnpostedTransactionWorkTable, dateFilter, null, FieldFormats.Qualified);
			}
			return dateWhereTerm;
		}
		/// <summary>
		/// An explicit Date takes priority. A year with no period gives the fiscal year's start,
		/// period 0 gives the first listed period's start, and any other period gives that period's
		/// start. If nothing can be resolved, the result is DateTime.MaxValue.
		/// </summary>
		private DateTime GetStartDate(GpGLPeriod startPeriod)
		{
			if (startPeriod.Date != null)
			{
				return startPeriod.Date.Value;
			}

			if (GpGLPeriod.SpecifiesYear(startPeriod))
			{
				GpYearDefinition fiscalYear = GetYearDefinition(startPeriod.Year.Value);

				if (fiscalYear != null)
				{
					if (startPeriod.Period == null)
					{
						return fiscalYear.StartDate;
					}
					if (startPeriod.Period.Value == 0)
					{
						return fiscalYear.Periods[0].StartDate;
					}

					GpPeriodDefinition fiscalPeriod = GetPeriodDefinition(fiscalYear, startPeriod.Period.Value);

					if (fiscalPeriod != null)
					{
						return fiscalPeriod.StartDate;
					}
				}
			}
			return DateTime.MaxValue;
		}
		/// <summary>
		/// Mirrors GetStartDate but uses end dates, and returns DateTime.MinValue when nothing can
		/// be resolved.
		/// </summary>
		private DateTime GetEndDate(GpGLPeriod endPeriod)
		{
			if (endPeriod.Date != null)
			{
				return endPeriod.Date.Value;
			}

			if (GpGLPeriod.SpecifiesYear(endPeriod))
			{
				GpYearDefinition fiscalYear = GetYearDefinition(endPeriod.Year.Value);

				if (fiscalYear != null)
				{
					if (endPeriod.Period == null)
					{
						return fiscalYear.EndDate;
					}
					if (endPeriod.Period.Value == 0)
					{
						return fiscalYear.Periods[0].EndDate;
					}
					GpPeriodDefinition fiscalPeriod = GetPeriodDefinition(fiscalYear, endPeriod.Period.Value);

					if (fiscalPeriod != null)
					{
						return fiscalPeriod.EndDate;
					}
				}
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Returns the first fiscal year whose Year matches, or null when none does.
		/// </summary>
		private GpYearDefinition GetYearDefinition(int year)
		{
			GpYearDefinition fiscalYear = null;

			foreach (GpYearDefinition fy in Schema.FiscalYears)
			{
				if (fy.Year == year)
				{
					fiscalYear = fy;
					break;
				}
			}

			return fiscalYear;
		}
		/// <summary>
		/// Returns the first period in the year whose Id matches, or null when none does.
		/// </summary>
		private GpPeriodDefinition GetPeriodDefinition(GpYearDefinition fiscalYear, int period)
		{
			GpPeriodDefinition fiscalPeriod = null;
			foreach (GpPeriodDefinition fp in fiscalYear.Periods)
			{
				if (fp.Id == period)
				{
					fiscalPeriod = fp;
					break;
				}
			}

			return fiscalPeriod;
		}

		/// <summary>
		/// A true value from the date-based check wins without looking at the periods at all.
		/// </summary>
		private bool PeriodsOutOfFiscalYearsRange(GpGLPeriod startPeriod, GpGLPeriod endPeriod, bool datesOutOfFiscalYearsRange)
		{
			if (datesOutOfFiscalYearsRange)
			{
				return true;
			}
			return PeriodOutOfFiscalYearsRange(startPeriod) || PeriodOutOfFiscalYearsRange(endPeriod);
		}
		/// <summary>
		/// Returns true when the year is not a fiscal year, or when a non-zero period is not
		/// defined in that year. For example, period 13 in a year with periods 1 to 12 returns
		/// true. Period 0 and periods without a year never count as out of range.
		/// </summary>
		private bool PeriodOutOfFiscalYearsRange(GpGLPeriod startPeriod)
		{
			if (GpGLPeriod.SpecifiesYear(startPeriod))
			{
				GpYearDefinition fiscalYear = GetYearDefinition(startPeriod.Year.Value);

				if (fiscalYear == null)
				{
					return true;
				}

				if (startPeriod.Period.HasValue &&
					(startPeriod.Period.Value != 0 && GetPeriodDefinition(fiscalYear, startPeriod.Period.Value) == null))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With no start period the result is a balance as of the end period, or the current
		/// balance when there is no end either; with a start period it is a net change.
		/// </summary>
		private void BuildFullPeriodQuery()
		{
			if (Info.StartPeriod == null)
			{
				BuildBalanceQuery();
			}
			else
			{
				BuildNetChangeQuery();
			}
		}
		/// <summary>
		/// Edits query1's string in place and returns that same object, so every property that
		/// refers to it sees the union, for example "(A UNION ALL B)". When either argument is
		/// null, the other is returned.
		/// </summary>
		private Shared.Ado.AdoQueryStringInfo UnionQueries(Shared.Ado.AdoQueryStringInfo query1, Shared.Ado.AdoQueryStringInfo query2)
		{
			if (query1 != null && query2 != null)
			{
				query1.QueryString = "(" + query1.QueryString + " UNION ALL " + query2.QueryString + ")";
				return query1;
			}
			return query1 ?? query2;
		}
		#endregion
		#region validation
		/// <summary>
		/// A Balance query must have What set to Balance and no budget filter. A transactions
		/// request must name both periods fully.
		/// </summary>
		private void Validate()
		{
			if (Info.What != GpGLWhats.Balance)
			{
				throw new InvalidOperationException(string.Concat("A GP GL Balance query cannot be created with a What argument of '", Info.What, "'."));
			}
			if (!string.IsNullOrEmpty(Info.BudgetFilter))
			{
				throw new InvalidOperationException(string.Concat("A budget filter cannot be specified with a What argument of '", Info.What, "'."));
			}
			// For example, year Y period 4 to year Y period 4 passes, while period 4 to period 5,
			// or any missing year or period, throws.
			if (Info.ReturnTransactions && (Info.StartPeriod == null || Info.StartPeriod.Year == null || Info.StartPeriod.Period == null || Info.EndPeriod == null || Info.EndPeriod.Year == null || Info.EndPeriod.Period == null || Info.StartPeriod.Year != Info.EndPeriod.Year || Info.StartPeriod.Period != Info.EndPeriod.Period))
			{
				throw new InvalidOperationException("Transactions can only be returned from a single period.");
			}
		}
		/// <summary>
		/// A mix of types, or no accounts at all, returns both flags. Only balance sheet accounts
		/// return BalanceSheet, and only P&amp;L accounts return ProfitAndLoss.
		/// </summary>
		private GpAccountTypes GetAccountType()
		{
			// If any of the accounts are Balance Sheet retrieved all accounts as Balance Sheet accounts
			if (SpecifiesBalanceSheetAccount() && SpecifiesPnLAccount())
			{
				return GpAccountTypes.BalanceSheet | GpAccountTypes.ProfitAndLoss;
			}
			if (SpecifiesBalanceSheetAccount())
			{
				return GpAccountTypes.BalanceSheet;
			}

			return SpecifiesPnLAccount() ? GpAccountTypes.ProfitAndLoss : GpAccountTypes.BalanceSheet | GpAccountTypes.ProfitAndLoss;
		}
		#region account type helpers
		private bool SpecifiesPnLAccount()
		{
			return Accounts.Exists(account => account.IsPnLAccount);
		}
		/// <summary>
		/// Any account whose IsPnLAccount is false counts as a balance sheet account.
		/// </summary>
		private bool SpecifiesBalanceSheetAccount()
		{
			return Accounts.Exists(account => !account.IsPnLAccount);
		}
		private bool SpecifiesPnLAndBalanceSheetAccounts()
		{
			return SpecifiesPnLAccount() && SpecifiesBalanceSheetAccount();
		}

		#endregion
		#endregion
		// is provides year and period ranges that cross multiple fiscal years
		// in this case we need to filter the year and period to look like the following:
		// year between Info.StartPeriod.Year and Info.EndPeriod.Year
		// and ((year= Info.StartPeriod.Year and period > Info.StartPeriod.Period) or (year = Info.EndPeriod.Year and period <= Info.EndPeriod.Period))
		private void BuildYearPeriodWhere(GpGLInfo info, StringBuilder where)
		{
			// The clause is appended only when a boundary names a period. It takes the form AND
			// (start part [AND end part] [OR middle part]), and the middle part is added when
			// YearsAreSequential reports false.
			if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod) || GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
			{
				where.Append(" AND (");
				if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod))
				{
					AppendStartYearPeriodWhere(info, where);
				}

				if (GpGLPeriod.SpecifiesPeriod(info.EndPeriod))
				{
					if (GpGLPeriod.SpecifiesPeriod(info.StartPeriod))
					{
						where.Append(" AND ");
					}
					AppendEndYearPeriodWhere(info, where);
				}

				if (!YearsAreSequential(info))
				{
					where.Append(" OR ");
					AppendMiddleYearPeriodWhere(info, where);
				}
				where.Append(")");
			}
		}
		#endregion

		/// <summary>
		/// Evaluate queries depending on if IsDrilldown and IsConsolidate
		/// </summary>
		/// <returns></returns>
		private Shared.Ado.AdoQueryStringInfo[] BuildQueryStringsResult()
		{
			// Outside drilldown the result is a single query, with CombinedQueryString falling
			// back to the summary query when it is null. In drilldown the result holds the summary
			// query, then the transactions query, leaving out either one that is null.
			List<Shared.Ado.AdoQueryStringInfo> queryStrings = new List<Shared.Ado.AdoQueryStringInfo>();
			if (!IsDrilldown)
			{
				CombinedQueryString = CombinedQueryString ?? DrilldownSummaryQueryString;
				queryStrings.Add(CombinedQueryString);
				return queryStrings.ToArray();
			}
			if (DrilldownSummaryQueryString != null)
			{
				queryStrings.Add(DrilldownSummaryQueryString);
			}
			if (DrilldownTransactionsQueryString != null)
			{
				queryStrings.Add(DrilldownTransactionsQueryString);
			}
			return queryStrings.ToArray();
		}
	}
}
