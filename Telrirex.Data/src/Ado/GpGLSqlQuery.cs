using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Provides GP GL query functionality.
	/// </summary>
	internal abstract class GpGLSqlQuery : SqlQuery
	{
		/// <summary>
		/// Filter value in the filter syntax used by the where builders. It excludes two journal
		/// values from period-zero rows; the "&amp;" joins both "&lt;&gt;" tests so that both must
		/// hold.
		/// </summary>
		protected const string ExcludePeriodZeroTransactions = "<>BBF&<>P/L";

		private AdoTableInfo myAccountIndexMasterTable;
		private AdoTableInfo myAccountMasterTable;
		private AdoTableInfo myBudgetSummaryTable;
		private AdoTableInfo myCategoryMasterTable;
		private AdoTableInfo myOpenGLSummaryTable;
		private AdoTableInfo myHistoricalGLSummaryTable;
		private AdoTableInfo myOpenGLTransactionTable;
		private AdoTableInfo myHistoricalGLTransactionTable;
		private AdoTableInfo myUnpostedTransactionWorkTable;
		private AdoTableInfo myUnpostedTransactionWorkAmountsTable;

		private FieldInfo myAccountIndexField;
		private FieldInfo myAccountNumberField;
		private FieldInfo myAccountDescriptionField;
		private FieldInfo myAccountCategoryField;
		private FieldInfo myCategoryDescriptionField;
		private FieldInfo myPeriodBalance;
		private FieldInfo myBudgetAmount;
		private FieldInfo myBudgetIdField;
		private FieldInfo myPeriodIdField;
		private FieldInfo myCreditAmountField;
		private FieldInfo myDebitAmountField;
		private FieldInfo myTransactionDateField;
		private FieldInfo myJournalEntryField;
	
		private SqlWhereTerm myWhereTerm;

		/// <summary>
		/// Each subclass produces its statements here. Callers go through Build(bool) so that
		/// IsDrilldown is set first.
		/// </summary>
		protected abstract Telrirex.Data.Shared.Ado.AdoQueryStringInfo[] Build();

		#region Public Properties

		/// <summary>
		/// List of accounts to include in query.
		/// </summary>
		protected List<GpAccount> Accounts { get; set; }

		/// <summary>
		/// List of budgets to include in query.
		/// </summary>
		protected List<GpBudget> Budgets { get; set; }

		/// <summary>
		/// The query delegate used to execute subqueries.
		/// </summary>
		protected ExecuteSubQueryDelegate ExecuteSubQuery { get; set; }

		/// <summary>
		/// The schema for which the query will execute.
		/// </summary>
		protected GpDataSourceSchema Schema { get; set; }

		/// <summary>
		/// The GL information object for which the query will gather data.
		/// </summary>
		protected Telrirex.Data.Shared.GpGLInfo Info { get; set; }

		/// <summary>
		/// The table of GL accounts containing both the account number and account index.
		/// </summary>
		protected AdoTableInfo AccountIndexMasterTable
		{
			// Resolved once and cached. Later accesses return the same AdoTableInfo instance, so
			// changes made to it are shared.
			get
			{
				if (myAccountIndexMasterTable == null)
				{
					myAccountIndexMasterTable = Schema.Tables["GL00105"] as AdoTableInfo;
				}

				return myAccountIndexMasterTable;
			}
		}

		/// <summary>
		/// The table of GL Accounts and their attributes.
		/// </summary>
		protected AdoTableInfo AccountMasterTable
		{
			get
			{
				if (myAccountMasterTable == null)
				{
					myAccountMasterTable = Schema.Tables["GL00100"] as AdoTableInfo;
				}

				return myAccountMasterTable;
			}
		}

		/// <summary>
		/// The table of Budget data, only available if forecasting has been enabled in
		/// GP Administration.
		/// </summary>
		protected AdoTableInfo BudgetSummaryTable
		{
			// The alias is set only on first access. Subqueries quote the alias as "Alias".Field,
			// so the alias must stay fixed once a statement that uses it has been built.
			get
			{
				if (myBudgetSummaryTable == null)
				{
					myBudgetSummaryTable = Schema.Tables["GL00201"] as AdoTableInfo;
					// This mutates the schema's table object, so every later user of GL00201 from
					// this schema sees this alias too.
					myBudgetSummaryTable.Alias = "BudgetSummary";
				}

				return myBudgetSummaryTable;
			}
		}

		/// <summary>
		/// The table of Categories to which accounts belong.
		/// </summary>
		protected AdoTableInfo CategoryMasterTable
		{
			get
			{
				return myCategoryMasterTable ??
					   (myCategoryMasterTable = Schema.Tables["GL00102"] as AdoTableInfo);
			}
		}

		/// <summary>
		/// The table initialized with open year summaries of GL transactions.
		/// </summary>
		protected AdoTableInfo OpenGLSummaryTable
		{
			get
			{
				if (myOpenGLSummaryTable == null)
				{
					myOpenGLSummaryTable = Schema.Tables["GL10110"] as AdoTableInfo;
					// Other members refer to this table by its alias when they build correlated
					// subqueries.
					myOpenGLSummaryTable.Alias = "OpenGLSummary";
				}

				return myOpenGLSummaryTable;
			}
		}

		/// <summary>
		/// The table initialized with historical year summaries of GL transactions.
		/// </summary>
		protected AdoTableInfo HistoricalGLSummaryTable
		{
			get
			{
				if (myHistoricalGLSummaryTable == null)
				{
					myHistoricalGLSummaryTable =
						Schema.Tables["GL10111"] as AdoTableInfo;
					myHistoricalGLSummaryTable.Alias = "HistoricalGLSummary";
				}

				return myHistoricalGLSummaryTable;
			}
		}

		/// <summary>
		/// The table initialized with open year GL Transactions.
		/// </summary>
		protected AdoTableInfo OpenGLTransactionTable
		{
			get
			{
				if (myOpenGLTransactionTable == null)
				{
					myOpenGLTransactionTable =
						Schema.Tables["GL20000"] as AdoTableInfo;
					myOpenGLTransactionTable.Alias = "OpenGLTransactions";
				}

				return myOpenGLTransactionTable;
			}
		}

		/// <summary>
		/// The table initialized with historical year GL Transactions.
		/// </summary>
		protected AdoTableInfo HistoricalGLTransactionTable
		{
			get
			{
				if (myHistoricalGLTransactionTable == null)
				{
					myHistoricalGLTransactionTable =
						Schema.Tables["GL30000"] as AdoTableInfo;
					myHistoricalGLTransactionTable.Alias = "HistoricalGLTransactions";
				}

				return myHistoricalGLTransactionTable;
			}
		}

		/// <summary>
		/// The table initialized with unposted transactions.
		/// </summary>
		protected AdoTableInfo UnpostedTransactionWorkTable
		{
			get
			{
				if (myUnpostedTransactionWorkTable == null)
				{
					myUnpostedTransactionWorkTable =
						Schema.Tables["GL10000"] as AdoTableInfo;
					myUnpostedTransactionWorkTable.Alias = "UnpostedTransactionWork";
				}

				return myUnpostedTransactionWorkTable;
			}
		}

		/// <summary>
		/// The table initialized with unposted transaction amounts.
		/// </summary>
		protected AdoTableInfo UnpostedTransactionWorkAmountsTable
		{
			get
			{
				if (myUnpostedTransactionWorkAmountsTable == null)
				{
					myUnpostedTransactionWorkAmountsTable =
						Schema.Tables["GL10001"] as AdoTableInfo;
					myUnpostedTransactionWorkAmountsTable.Alias = "UnpostedTransactionWorkAmounts";
				}

				return myUnpostedTransactionWorkAmountsTable;
			}
		}

		/// <summary>
		/// AccountIndex Field in the Master Account Table.
		/// </summary>
		protected FieldInfo AccountIndexField
		{
			get
			{
				return myAccountIndexField ??
					   (myAccountIndexField = AccountIndexMasterTable.Fields["ACTINDX"]);
			}
		}

		/// <summary>
		/// String representation of Account Fields.
		/// </summary>
		protected FieldInfo AccountNumberField
		{
			get
			{
				return myAccountNumberField ??
					   (myAccountNumberField = AccountIndexMasterTable.Fields["ACTNUMST"]);
			}
		}

		/// <summary>
		/// String description of account.
		/// </summary>
		protected FieldInfo AccountDescriptionField
		{
			get
			{
				return myAccountDescriptionField ??
					   (myAccountDescriptionField = AccountMasterTable.Fields["ACTDESCR"]);
			}
		}

		/// <summary>
		/// Account's category number.
		/// </summary>
		protected FieldInfo AccountCategoryField
		{
			get
			{
				return myAccountCategoryField ??
					   (myAccountCategoryField = AccountMasterTable.Fields["ACCATNUM"]);
			}
		}

		/// <summary>
		/// String description of category.
		/// </summary>
		protected FieldInfo CategoryDescriptionField
		{
			get
			{
				return myCategoryDescriptionField ??
					   (myCategoryDescriptionField = CategoryMasterTable.Fields["ACCATDSC"]);
			}
		}

		/// <summary>
		/// Account balance during period.
		/// </summary>
		protected FieldInfo PeriodBalanceField
		{
			// Bound to the open-year summary table. Queries that read the historical summary table
			// must resolve the field from that table themselves.
			get { return myPeriodBalance ?? (myPeriodBalance = OpenGLSummaryTable.Fields["PERDBLNC"]); }
		}

		/// <summary>
		/// Account's budgeted amount.
		/// </summary>
		protected FieldInfo BudgetAmountField
		{
			get { return myBudgetAmount ?? (myBudgetAmount = BudgetSummaryTable.Fields["BUDGETAMT"]); }
		}

		/// <summary>
		/// Budget identifier field.
		/// </summary>
		protected FieldInfo BudgetIdField
		{
			get { return myBudgetIdField ?? (myBudgetIdField = BudgetSummaryTable.Fields["BUDGETID"]); }
		}

		/// <summary>
		/// Period identifier field.
		/// </summary>
		protected FieldInfo PeriodIdField
		{
			get { return myPeriodIdField ?? (myPeriodIdField = BudgetSummaryTable.Fields["PERIODID"]); }
		}

		/// <summary>
		/// Credit amount in currency of transaction.
		/// </summary>
		protected FieldInfo CreditAmountField
		{
			get
			{
				// Resolved against the open-year transaction table only, and qualified with that
				// table when formatted.
				return myCreditAmountField ?? (myCreditAmountField = OpenGLTransactionTable.Fields["CRDTAMNT"]);
			}
		}

		/// <summary>
		/// Debit amount in currency of transaction.
		/// </summary>
		protected FieldInfo DebitAmountField
		{
			get
			{
				return myDebitAmountField ?? (myDebitAmountField = OpenGLTransactionTable.Fields["DEBITAMT"]);
			}
		}

		/// <summary>
		/// Transaction entry date field.
		/// </summary>
		protected FieldInfo TransactionDateField
		{
			get
			{
				return myTransactionDateField ??
					   (myTransactionDateField = OpenGLTransactionTable.Fields["TRXDATE"]);
			}
		}

		/// <summary>
		/// Journal entry field.
		/// </summary>
		protected FieldInfo JournalEntryField
		{
			get
			{
				return myJournalEntryField ??
					   (myJournalEntryField = UnpostedTransactionWorkTable.Fields["JRNENTRY"]);
			}
		}

		/// <summary>
		/// Where clause builder.
		/// </summary>
		protected SqlWhereTerm WhereTerm
		{
			// One builder per query instance, created on first use against the same schema.
			get { return myWhereTerm ?? (myWhereTerm = new SqlWhereTerm(Schema)); }
		}

		/// <summary>
		/// Determines if we are executing a drill down from a GrashQuery.
		/// </summary>
		protected bool IsDrilldown { get; private set; }

		#endregion

		#region Constructor

		protected GpGLSqlQuery(GpDataSourceSchema schema, Telrirex.Data.Shared.GpGLInfo info, ExecuteSubQueryDelegate subQuery)
		{
			this.Schema = schema;
			this.Info = info;
			this.ExecuteSubQuery = subQuery;
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Create a new GL query.
		/// </summary>
		public static GpGLSqlQuery CreateQuery(GpDataSourceSchema schema, Telrirex.Data.Shared.GpGLInfo info,
											   ExecuteSubQueryDelegate subQuery)
		{
			if (schema == null)
			{
				throw new ArgumentNullException("schema");
			}

			if (info == null)
			{
				throw new ArgumentNullException("info");
			}

			if (subQuery == null)
			{
				throw new ArgumentNullException("subQuery");
			}

			// BeginningBalance and EndingBalance share one single-value query. Any What value not
			// listed here falls through to the multi-value query, including AccountIndex, which
			// PopulateFilteredAccounts relies on.
			switch (info.What)
			{
				case Telrirex.Data.Shared.GpGLWhats.Balance:
					return new GpGLBalanceQuery(schema, info, subQuery);
				case Telrirex.Data.Shared.GpGLWhats.Budget:
					return new GpGLBudgetQuery(schema, info, subQuery);
				case Telrirex.Data.Shared.GpGLWhats.Name:
				case Telrirex.Data.Shared.GpGLWhats.CategoryName:
					return new GpGLValueQuery(schema, info, subQuery);
				default:
					return new GpGLValuesQuery(schema, info, subQuery);
			}
		}

		/// <summary>
		/// Creates a query that returns a list of all GL accounts.
		/// </summary>
		public static string BuildAllAccountsQuery(GpDataSourceSchema schema)
		{
			if (schema == null)
			{
				throw new ArgumentNullException("schema");
			}

			// The direct casts throw if either table is missing or is not an AdoTableInfo. Unlike
			// the instance properties, this method does not fail later with a null.
			var accountIndexMasterTable = (AdoTableInfo)schema.Tables["GL00105"];
			var masterAccountTable = (AdoTableInfo)schema.Tables["GL00100"];
			FieldInfo stringAccountField = accountIndexMasterTable.Fields["ACTNUMST"];
			FieldInfo accountIndexField = accountIndexMasterTable.Fields["ACTINDX"];
			var accountTypeField = masterAccountTable.Fields["PSTNGTYP"];
			FieldInfo accountDescriptionField = masterAccountTable.Fields["ACTDESCR"];

			var fieldNames = new List<FieldInfo> { stringAccountField, accountIndexField };
			// The account-index table's fields come first. The second call appends the master
			// table's fields to the same comma list, so the column order is ACTNUMST, ACTINDX,
			// PSTNGTYP, ACTDESCR.
			string fieldString = BuildFieldString(schema, accountIndexMasterTable, fieldNames, string.Empty, false);

			fieldNames.Clear();
			fieldNames.Add(accountTypeField);
			fieldNames.Add(accountDescriptionField);

			fieldString = BuildFieldString(schema, masterAccountTable, fieldNames, fieldString, false);

			string select = BuildSelect(Telrirex.Data.Shared.QueryTypes.Simple, schema, accountIndexMasterTable,
										fieldString, 0, false, false);
			// Joins on ACTINDX, formatted once against each table.
			string from = BuildJoin(schema, accountIndexMasterTable,
									masterAccountTable, accountIndexField, accountIndexField);

			return BuildQuery(select, from, null, null);
		}

		/// <summary>
		/// Returns the lowest YEAR1 among rows with HISTORYR = 0, using TOP 1 with an ascending
		/// sort. It differs from BuildCurrentYearQuery only in sort direction.
		/// </summary>
		public static string BuildFirstOpenYearQuery(GpDataSourceSchema schema)
		{
			if (schema == null)
			{
				throw new ArgumentNullException("schema");
			}

			var fiscalYearTable = (AdoTableInfo)schema.Tables["SY40101"];
			FieldInfo yearField = fiscalYearTable.Fields["YEAR1"];
			FieldInfo historyYearField = fiscalYearTable.Fields["HISTORYR"];
			var fields = new List<FieldInfo> { yearField };
			var filters = new StringFilterCollection
			{
				{historyYearField.Name, "0"}
			};

			var orderFields = new SortFieldCollection
			{
				{yearField.Name, SortTypes.Ascending}
			};

			string select = BuildSelect(Telrirex.Data.Shared.QueryTypes.Standard, schema, fiscalYearTable,
										fields, 1, true, false);
			string from = BuildFrom(schema, fiscalYearTable, false);
			string where = BuildWhere(schema, fiscalYearTable, filters, null);
			string orderBy = BuildOrderBy(schema, fiscalYearTable, fields, orderFields, true);

			return BuildQuery(select, from, where, orderBy);
		}

		/// <summary>
		/// Same filter as BuildFirstOpenYearQuery, but the descending sort makes TOP 1 pick the
		/// latest non-history year.
		/// </summary>
		public static string BuildCurrentYearQuery(GpDataSourceSchema schema)
		{
			if (schema == null)
			{
				throw new ArgumentNullException("schema");
			}

			var fiscalYearTable = (AdoTableInfo)schema.Tables["SY40101"];
			FieldInfo yearField = fiscalYearTable.Fields["YEAR1"];
			FieldInfo historyYearField = fiscalYearTable.Fields["HISTORYR"];
			var fields = new List<FieldInfo> { yearField };
			var filters = new StringFilterCollection
			{
				{historyYearField.Name, "0"}
			};

			var orderFields = new SortFieldCollection
			{
				{yearField.Name, SortTypes.Descending}
			};

			string select = BuildSelect(Telrirex.Data.Shared.QueryTypes.Standard, schema, fiscalYearTable,
										fields, 1, true, false);
			string from = BuildFrom(schema, fiscalYearTable, false);
			string where = BuildWhere(schema, fiscalYearTable, filters, null);
			string orderBy = BuildOrderBy(schema, fiscalYearTable, fields, orderFields, true);

			return BuildQuery(select, from, where, orderBy);
		}

		public static string BuildAllYearsQuery(GpDataSourceSchema schema)
		{
			if (schema == null)
			{
				throw new ArgumentNullException("schema");
			}

			var fiscalYearTable = (AdoTableInfo)schema.Tables["SY40101"];
			FieldInfo yearField = fiscalYearTable.Fields["YEAR1"];
			FieldInfo firstFiscalDayField = fiscalYearTable.Fields["FSTFSCDY"];
			FieldInfo lastFiscalDayField = fiscalYearTable.Fields["LSTFSCDY"];
			var fields = new List<FieldInfo> { yearField, firstFiscalDayField, lastFiscalDayField };
			// An empty filter collection, so every fiscal year is returned, history years
			// included, oldest first.
			var filters = new StringFilterCollection();
			var orderFields = new SortFieldCollection
			{
				{yearField.Name, SortTypes.Ascending}
			};

			string select = BuildSelect(Telrirex.Data.Shared.QueryTypes.Standard, schema, fiscalYearTable,
										fields, 0, true, false);
			string from = BuildFrom(schema, fiscalYearTable, false);
			string where = BuildWhere(schema, fiscalYearTable, filters, null);
			string orderBy = BuildOrderBy(schema, fiscalYearTable, fields, orderFields, true);

			return BuildQuery(select, from, where, orderBy);
		}

		/// <summary>
		/// Builds a SQL string that will retrieve all sales fiscal periods in first year
		/// </summary>
		public static string BuildPeriodsQuery(GpDataSourceSchema schema, int periodYear)
		{
			if (schema == null)
			{
				throw new ArgumentNullException("schema");
			}

			var periodTable = (AdoTableInfo)schema.Tables["SY40100"];
			FieldInfo periodYearField = periodTable.Fields["YEAR1"];
			FieldInfo periodSeriesField = periodTable.Fields["SERIES"];
			FieldInfo periodIdField = periodTable.Fields["PERIODID"];
			FieldInfo startDateField = periodTable.Fields["PERIODDT"];
			FieldInfo endDateField = periodTable.Fields["PERDENDT"];

			var fields = new List<FieldInfo> { periodIdField, startDateField, endDateField };

			// SERIES "2" and PERIODID "<>0" leave out period zero, so only the year's real periods
			// are returned, in Id order.
			var filters = new StringFilterCollection
			{
				{periodSeriesField.Name, "2"},
				{periodYearField.Name, periodYear.ToString()},
				{periodIdField.Name, "<>0"}
			};

			var orderFields = new SortFieldCollection
			{
				{periodIdField.Name, SortTypes.Ascending}
			};

			string select = BuildSelect(Telrirex.Data.Shared.QueryTypes.Standard, schema, periodTable, fields, 0, true, false);
			string from = BuildFrom(schema, periodTable, false);
			string where = BuildWhere(schema, periodTable, filters, null);
			string orderBy = BuildOrderBy(schema, periodTable, fields, orderFields, true);

			return BuildQuery(select, from, where, orderBy);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Build the query string.
		/// </summary>
		public Telrirex.Data.Shared.Ado.AdoQueryStringInfo[] Build(bool isDrilldown = false)
		{
			// This must be set before the abstract Build runs, because subclasses read IsDrilldown
			// while they build.
			this.IsDrilldown = isDrilldown;
			return this.Build();
		}

		#endregion

		#region Static Helper Methods

		/// <summary>
		/// Builds a string containing the a list of fields, delimeted by commas.
		/// </summary>
		/// <param name="schema"></param>
		/// <param name="table"></param>
		/// <param name="fields"></param>
		/// <param name="fieldString"></param>
		/// <param name="allowBinary"></param>
		/// <returns></returns>
		private static string BuildFieldString(AdoDataSourceSchema schema, AdoTableInfo table, IList<FieldInfo> fields,
											   string fieldString, bool allowBinary)
		{
			// Fields are appended after any text already in fieldString, so callers can build one
			// list across several tables.
			var sql = new StringBuilder(fieldString);

			if (fields != null && fields.Count > 0)
			{
				foreach (FieldInfo field in fields)
				{
					// A binary field throws before anything is appended, so no partial list is
					// returned.
					if (!allowBinary && schema.FieldIsBinary(field))
					{
						throw new BinaryFieldNotSupportedException(field.Caption);
					}

					if (sql.Length > 0)
					{
						sql.Append(",");
					}

					sql.Append(schema.FormatField(table, field));
				}
			}

			// With no fields and an empty seed, the result is "*" rather than an empty select
			// list.
			if (sql.Length > 0)
			{
				return sql.ToString();
			}
			else
			{
				return "*";
			}
		}

		/// <summary>
		/// Builds a 'FROM x JOIN y ON z' string.
		/// </summary>
		/// <param name="schema"></param>
		/// <param name="table1"></param>
		/// <param name="table2"></param>
		/// <param name="field1"></param>
		/// <param name="field2"></param>
		/// <returns></returns>
		private static string BuildJoin(AdoDataSourceSchema schema, AdoTableInfo table1, AdoTableInfo table2,
										FieldInfo field1, FieldInfo field2)
		{
			string tableName1 = schema.QualifyTable(table1, true, false, null);
			string tableName2 = schema.QualifyTable(table2, true, false, null);
			string fieldName1 = schema.FormatField(table1, field1);
			string fieldName2 = schema.FormatField(table2, field2);

			return string.Format("FROM {0} JOIN {1} ON {2} = {3}",
								 tableName1, tableName2, fieldName1, fieldName2);
		}

		#endregion

		#region Helper Methods

		#region Period Methods

		/// <summary>
		/// Gets the GP accounting period associated with the provided date.
		/// </summary>
		protected GpPeriodDefinition GetPeriodFromDate(DateTime date)
		{
			GpYearDefinition fiscalYear = GetFiscalYearFromDate(date);

			// Returns null when the date falls outside every fiscal year, or inside a year but in
			// none of its periods.
			return fiscalYear == null
					   ? null
					   : fiscalYear.Periods.FirstOrDefault(period => period.ContainsDate(date));
		}

		/// <summary>
		/// Gets the GP fiscal year containing the provided date.
		/// </summary>
		protected GpYearDefinition GetFiscalYearFromDate(DateTime date)
		{
			// The first year whose range holds the date wins, in the order of Schema.FiscalYears.
			return Schema.FiscalYears.FirstOrDefault(year => year.ContainsDate(date));
		}

		/// <summary>
		/// Gets the earliest possible fiscal period by the specified info.
		/// </summary>
		protected Telrirex.Data.Shared.GpGLPeriod GetStartPeriod()
		{
			// Date.Value throws if StartPeriod or its Date is null. Callers must check first.
			DateTime dateTime = Info.StartPeriod.Date.Value;
			GpYearDefinition fiscalYear = GetFiscalYearFromDate(dateTime);

			if (fiscalYear == null)
			{
				// For a date outside all fiscal years: a date after the last year yields MaxValue,
				// so nothing matches. A date before the first year starts at the first year.
				// GetFirstFiscalYear throws when no years are loaded.
				return GetLastFiscalYear().EndDate < dateTime
						   ? Telrirex.Data.Shared.GpGLPeriod.MaxValue
						   : new Telrirex.Data.Shared.GpGLPeriod { Year = GetFirstFiscalYear().Year };
			}

			if (dateTime == fiscalYear.StartDate)
			{
				return new Telrirex.Data.Shared.GpGLPeriod { Year = fiscalYear.Year };
			}

			// Start-date equality is tested before containment, so a date exactly on a period's
			// first day keeps that period instead of skipping it.
			foreach (GpPeriodDefinition period in fiscalYear.Periods)
			{
				if (dateTime == period.StartDate)
				{
					return new Telrirex.Data.Shared.GpGLPeriod { Year = fiscalYear.Year, Period = period.Id };
				}

				if (period.ContainsDate(dateTime))
				{
					return period.EndDate == fiscalYear.EndDate
							   ? new Telrirex.Data.Shared.GpGLPeriod { Year = fiscalYear.Year + 1 }
							   : new Telrirex.Data.Shared.GpGLPeriod { Year = fiscalYear.Year, Period = period.Id + 1 };
				}
			}

			// Reached only when the year contains the date but none of its periods do.
			return null;
		}

		/// <summary>
		/// Gets the latest possible fiscal period specified by the specified info.
		/// </summary>
		protected Telrirex.Data.Shared.GpGLPeriod GetEndPeriod()
		{
			DateTime dateTime = Info.EndPeriod.Date.Value;
			GpYearDefinition fiscalYear = GetFiscalYearFromDate(dateTime);

			if (fiscalYear == null)
			{
				// A date before the first year yields MinValue. A date after the last year yields
				// null, not MaxValue.
				return GetFirstFiscalYear().StartDate > dateTime ? Telrirex.Data.Shared.GpGLPeriod.MinValue : null;
			}

			if (dateTime == fiscalYear.EndDate)
			{
				return new Telrirex.Data.Shared.GpGLPeriod { Year = fiscalYear.Year };
			}

			foreach (GpPeriodDefinition period in fiscalYear.Periods)
			{
				if (dateTime == period.EndDate)
				{
					return new Telrirex.Data.Shared.GpGLPeriod { Year = fiscalYear.Year, Period = period.Id };
				}

				if (period.ContainsDate(dateTime))
				{
					// Inside the first period of a year, the range steps back to the whole
					// previous year, but only when a start period also exists. Otherwise the
					// period Id minus one is returned, which is 0 for period 1.
					return Info.StartPeriod != null && period.StartDate == fiscalYear.StartDate
							   ? new Telrirex.Data.Shared.GpGLPeriod { Year = fiscalYear.Year - 1 }
							   : new Telrirex.Data.Shared.GpGLPeriod { Year = fiscalYear.Year, Period = period.Id - 1 };
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the oldest GP accounting period.
		/// </summary>
		protected GpYearDefinition GetFirstFiscalYear()
		{
			// Throws when no fiscal years are loaded. Index 0 is taken as the oldest, so
			// Schema.FiscalYears is assumed to be in ascending order.
			if (Schema.FiscalYears.Count <= 0)
			{
				throw new InvalidOperationException("No Fiscal Years found in database.");
			}

			return Schema.FiscalYears[0];
		}

		/// <summary>
		/// Gets the latest GP accounting period.
		/// </summary>
		protected GpYearDefinition GetLastFiscalYear()
		{
			// With zero years this falls through to GetFirstFiscalYear and throws. With one year,
			// first and last are the same.
			return Schema.FiscalYears.Count > 1
					   ? Schema.FiscalYears[Schema.FiscalYears.Count - 1]
					   : GetFirstFiscalYear();
		}

		/// <summary>
		/// Determines if a partial GP accounting period is required by the specified info.
		/// </summary>
		protected bool PartialStartPeriodRequired()
		{
			// A start date on a year start or on any period start is already a whole-period
			// boundary, so no partial piece is needed. A date outside all years also returns
			// false.
			if (Info.StartPeriod == null || !Info.StartPeriod.Date.HasValue)
			{
				return false;
			}

			GpYearDefinition fiscalYear = GetFiscalYearFromDate(Info.StartPeriod.Date.Value);

			return fiscalYear != null &&
				   Info.StartPeriod.Date.Value != fiscalYear.StartDate &&
				   fiscalYear.Periods.All(period => Info.StartPeriod.Date.Value != period.StartDate);
		}

		/// <summary>
		/// Determines if a partial GP accounting period is required by the specified info.
		/// </summary>
		protected bool PartialEndPeriodRequired()
		{
			// Same rule as the start, tested against year and period end dates.
			if (Info.EndPeriod == null || !Info.EndPeriod.Date.HasValue)
			{
				return false;
			}

			GpYearDefinition fiscalYear = GetFiscalYearFromDate(Info.EndPeriod.Date.Value);

			return fiscalYear != null &&
				   Info.EndPeriod.Date.Value != fiscalYear.EndDate &&
				   fiscalYear.Periods.All(period => Info.EndPeriod.Date.Value != period.EndDate);
		}

		/// <summary>
		/// Determines if the specified date is still in an open GP accounting period.
		/// </summary>
		protected bool DateIsOpen(DateTime date)
		{
			DateTime firstOpenDate = DateTime.MinValue;

			// Only the fiscal year whose Year equals Schema.FirstOpenYear is used. Its start date
			// is the first open date.
			foreach (GpYearDefinition fiscalYear in Schema.FiscalYears)
			{
				if (fiscalYear.Year == Schema.FirstOpenYear)
				{
					firstOpenDate = fiscalYear.StartDate;
					break;
				}
			}

			// Throws when FirstOpenYear matches no loaded fiscal year. DateTime.MinValue serves as
			// the "not found" marker here.
			if (firstOpenDate == DateTime.MinValue)
			{
				throw new InvalidOperationException();
			}

			return date >= firstOpenDate;
		}

		/// <summary>
		/// Determines if a a date starting and ending in the same GP accounting period has been specified.
		/// </summary>
		protected bool IntraPeriodRequired()
		{
			// True only when both dates exist and the end date falls in the same fiscal period as
			// the start date. A missing Date on either side returns false.
			if (Info.StartPeriod != null && Info.EndPeriod != null &&
				Info.StartPeriod.Date.HasValue && Info.EndPeriod.Date.HasValue)
			{
				if (GetFiscalYearFromDate(Info.StartPeriod.Date.Value) != null)
				{
					GpPeriodDefinition period = GetPeriodFromDate(Info.StartPeriod.Date.Value);

					if (period != null)
					{
						if (period.ContainsDate(Info.EndPeriod.Date.Value))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Populates the Accounts property with all GP Accounts.
		/// </summary>
		protected void PopulateAccounts()
		{
			// The list is always replaced, so repeated calls do not accumulate accounts.
			Accounts = new List<GpAccount>();

			// Any account, category or segment filter routes through the filtered path.
			if (AccountsFiltered())
			{
				PopulateFilteredAccounts();
			}
			else
			{
				PopulateAllAccounts();
			}
		}

		/// <summary>
		/// Populates the Budgets property with the GP Budgets.
		/// </summary>
		protected void PopulateBudgets()
		{
			Budgets = new List<GpBudget>();

			// An empty or null budget filter selects every budget that falls inside the requested
			// years.
			if (!string.IsNullOrEmpty(Info.BudgetFilter))
			{
				PopulateFilteredBudgets();
			}
			else
			{
				PopulateAllValidBudgets();
			}
		}

		/// <summary>
		/// Determine if specified <paramref name="period"/> represents a period in a historical year.
		/// </summary>
		/// <param name="period">The period to evaluate.</param>
		/// <returns><c>[true]</c> if the <paramref name="period"/> is a historical year and has specified <c>zero</c> period;
		/// otherwise, <c>[false]</c>.</returns>
		protected bool SpecifiesHistoricalZeroPeriod(Telrirex.Data.Shared.GpGLPeriod period)
		{
			// True only for an explicit period zero in a year that the schema marks as history.
			return Telrirex.Data.Shared.GpGLPeriod.SpecifiesZeroPeriod(period) && period.Year.HasValue && Schema.IsHistoryYear(period.Year.Value);
		}
		#region Query Helpers

		#region Where Clauses

		/// <summary>
		/// Builds a where clause designed to select all periodic data contained in the beginning year.
		/// </summary>
		protected void AppendStartYearPeriodWhere(Telrirex.Data.Shared.GpGLInfo info, StringBuilder @where)
		{
			// Produces ((YEAR1 = start AND PERIODID >= p) OR YEAR1 > start). The OR branch is
			// added only when an end period exists; without one, only the start year's tail is
			// selected. The field names come from GL10110 and are formatted without a table
			// prefix.
			@where.Append("((");

			var filters = new List<FilterInfo<string>>();
			var table = (AdoTableInfo)Schema.Tables["GL10110"];

			filters.Add(new FilterInfo<string>(table.Fields["YEAR1"], info.StartPeriod.Year.ToString()));
			// If StartPeriod.Period is null, this concatenates to just ">=".
			filters.Add(new FilterInfo<string>(table.Fields["PERIODID"], ">=" + info.StartPeriod.Period));
			@where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));

			@where.Append(")");

			// Opening "((" and the closing ")" after this block must stay paired, whether or not
			// the OR branch is written.
			if (info.EndPeriod != null)
			{
				@where.Append(" OR ");

				filters.Clear();

				filters.Add(new FilterInfo<string>(table.Fields["YEAR1"],
												   ">" + info.StartPeriod.Year.ToString()));
				@where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));
			}

			@where.Append(")");
		}

		/// <summary>
		/// Builds a where clause designed to select all periodic data contained in the ending year.
		/// </summary>
		protected void AppendEndYearPeriodWhere(Telrirex.Data.Shared.GpGLInfo info, StringBuilder @where)
		{
			// Produces ((YEAR1 = end AND PERIODID <= p) OR YEAR1 < end). The OR branch is added
			// only when a start period exists.
			@where.Append("((");

			var filters = new List<FilterInfo<string>>();
			var table = (AdoTableInfo)Schema.Tables["GL10110"];

			filters.Add(new FilterInfo<string>(table.Fields["YEAR1"], info.EndPeriod.Year.ToString()));
			filters.Add(new FilterInfo<string>(table.Fields["PERIODID"], "<=" + info.EndPeriod.Period));
			@where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));

			@where.Append(")");

			if (info.StartPeriod != null)
			{
				@where.Append(" OR ");

				filters.Clear();

				filters.Add(new FilterInfo<string>(table.Fields["YEAR1"], "<" + info.EndPeriod.Year.ToString()));
				@where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));
			}

			@where.Append(")");
		}

		/// <summary>
		/// Builds a where caluse designed to select all periodic data contained in years spanning two specified years.
		/// </summary>
		protected void AppendMiddleYearPeriodWhere(Telrirex.Data.Shared.GpGLInfo info, StringBuilder @where)
		{
			// Selects the years strictly between the start and end years, leaving out period zero.
			// A side with no year is left open. With neither year, every year's non-zero periods
			// match.
			@where.Append("(");

			var filters = new List<FilterInfo<string>>();
			var table = (AdoTableInfo)Schema.Tables["GL10110"];
			if (Telrirex.Data.Shared.GpGLPeriod.SpecifiesYear(info.StartPeriod))
			{
				filters.Add(new FilterInfo<string>(table.Fields["YEAR1"], ">" + info.StartPeriod.Year.ToString()));
			}
			if (Telrirex.Data.Shared.GpGLPeriod.SpecifiesYear(info.EndPeriod))
			{
				filters.Add(new FilterInfo<string>(table.Fields["YEAR1"], "<" + info.EndPeriod.Year.ToString()));
			}
			// PERIODID > 0 keeps period-zero rows out of the middle years.
			filters.Add(new FilterInfo<string>(table.Fields["PERIODID"], ">0"));

			@where.Append(WhereTerm.Build(filters, null, FieldFormats.Default));

			@where.Append(")");
		}

		#endregion

		#region Account Methods

		/// <summary>
		/// Adds the appopriate account filters to the specified filter collection given the account
		/// type flags.
		/// </summary>
		protected void AddAccountFilter(Telrirex.Data.Shared.StringFilterCollection filters, GpAccountTypes accountTypes)
		{
			StringBuilder sb = new StringBuilder();

			var accts = Accounts.AsEnumerable();

			// When both flags are set, every account is kept. When neither is set, nothing passes,
			// no filter is added, and the query is left unrestricted by account.
			if (accountTypes != (GpAccountTypes.ProfitAndLoss | GpAccountTypes.BalanceSheet))
			{
				accts = accts.Where(a =>
					((accountTypes & GpAccountTypes.ProfitAndLoss) != 0 && a.IsPnLAccount) ||
					((accountTypes & GpAccountTypes.BalanceSheet) != 0 && !a.IsPnLAccount));
			}

			// Sorted so that runs can be found by walking forward through the schema's sorted
			// index list.
			var indexes = accts.OrderBy(a => a.AccountIndex).Select(a => a.AccountIndex).ToArray();

			// Group the indexes into ranges to make a SQL friendly filter.
			int i = 0;
			while (i < indexes.Length)
			{
				var startValue = indexes[i++];
				var endValue = startValue;
				// The position of the run's first index in the schema list. Each later selected
				// index must occupy the following position.
				var indexInSortedIndexes = Schema.Accounts.SortedAccountIndexes.IndexOf(endValue);
				while (i < indexes.Length)
				{
					if (indexes[i] != Schema.Accounts.SortedAccountIndexes[++indexInSortedIndexes]) break;
					endValue = indexes[i];
					i++;
				}

				if (sb.Length > 0)
				{
					sb.Append("|");
				}

				if (endValue == startValue)
				{
					sb.Append(endValue);
				}
				else
				{
					sb.Append(startValue);
					sb.Append("..");
					sb.Append(endValue);
				}
			}

			if (sb.Length > 0)
			{
				// With no selected accounts, no ACTINDX filter is added at all.
				filters.Add("ACTINDX", sb.ToString());
			}
		}

		#endregion

		#region Segment Methods

		/// <summary>
		/// Determines if there is a filter applied to any of the account segments.
		/// </summary>
		protected bool SegmentsFiltered()
		{
			// Any non-empty segment filter among segments 1 to 10 counts.
			if (!string.IsNullOrEmpty(Info.Segment1Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment2Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment3Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment4Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment5Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment6Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment7Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment8Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment9Filter))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(Info.Segment10Filter))
			{
				return true;
			}

			return false;
		}

		#endregion

		#region Sql Building

		/// <summary>
		/// Builds a 'SELECT ... FROM ... JOIN ... ON ...' string.
		/// </summary>
		protected static string BuildSelect(Telrirex.Data.Shared.QueryTypes type, AdoDataSourceSchema schema, AdoTableInfo table,
											 string fields, int limit, bool distinct, bool allowBinary)
		{
			var select = new StringBuilder();
			// The TOP text goes in front of the field list inside the select format. When the
			// limit gives no TOP clause, only the fields are inserted. The table and allowBinary
			// arguments are not used here.
			string top = BuildTopClause(schema, limit);

			if (!string.IsNullOrEmpty(top))
			{
				select.AppendFormat(GetSelectFormatString(type, distinct, false),
									string.Format("{0} {1}", top, fields));
			}
			else
			{
				select.AppendFormat(GetSelectFormatString(type, distinct, false), fields);
			}
			return select.ToString();
		}

		/// <summary>
		/// Builds a 'FROM x JOIN y ON z' string.
		/// </summary>
		protected string BuildJoin(AdoTableInfo table1, AdoTableInfo table2, FieldInfo field1, FieldInfo field2)
		{
			string tableName1 = Schema.QualifyTable(table1, true, false, null);
			string tableName2 = Schema.QualifyTable(table2, true, false, null);
			string fieldName1 = Schema.FormatField(table1, field1);
			string fieldName2 = Schema.FormatField(table2, field2);

			return string.Format("FROM {0} JOIN {1} ON {2} = {3}",
								 tableName1, tableName2, fieldName1, fieldName2);
		}

		#endregion

		/// <summary>
		/// Adds the segment filters specified in the GraphInfo object to the filters collection.
		/// </summary>
		protected void AddSegmentFilters(Telrirex.Data.Shared.StringFilterCollection filters)
		{
			// Segments are added in order 1 to 10, each only when its filter is non-empty.
			if (!string.IsNullOrEmpty(Info.Segment1Filter))
			{
				AddSegmentFilter("ACTNUMBR_1", Info.Segment1Filter, filters, 1);
			}

			if (!string.IsNullOrEmpty(Info.Segment2Filter))
			{
				AddSegmentFilter("ACTNUMBR_2", Info.Segment2Filter, filters, 2);
			}

			if (!string.IsNullOrEmpty(Info.Segment3Filter))
			{
				AddSegmentFilter("ACTNUMBR_3", Info.Segment3Filter, filters, 3);
			}

			if (!string.IsNullOrEmpty(Info.Segment4Filter))
			{
				AddSegmentFilter("ACTNUMBR_4", Info.Segment4Filter, filters, 4);
			}

			if (!string.IsNullOrEmpty(Info.Segment5Filter))
			{
				AddSegmentFilter("ACTNUMBR_5", Info.Segment5Filter, filters, 5);
			}

			if (!string.IsNullOrEmpty(Info.Segment6Filter))
			{
				AddSegmentFilter("ACTNUMBR_6", Info.Segment6Filter, filters, 6);
			}

			if (!string.IsNullOrEmpty(Info.Segment7Filter))
			{
				AddSegmentFilter("ACTNUMBR_7", Info.Segment7Filter, filters, 7);
			}

			if (!string.IsNullOrEmpty(Info.Segment8Filter))
			{
				AddSegmentFilter("ACTNUMBR_8", Info.Segment8Filter, filters, 8);
			}

			if (!string.IsNullOrEmpty(Info.Segment9Filter))
			{
				AddSegmentFilter("ACTNUMBR_9", Info.Segment9Filter, filters, 9);
			}

			if (!string.IsNullOrEmpty(Info.Segment10Filter))
			{
				AddSegmentFilter("ACTNUMBR_10", Info.Segment10Filter, filters, 10);
			}
		}

		#region Budget Methods

		/// <summary>
		/// Builds a where caluse that represents the period filter clause of the
		/// Info object for the budget subquery.
		/// </summary>
		protected string BuildBudgetPeriodFilterString(FieldFormats fieldFormat)
		{
			// The result is "(" plus one "(...)" group per budget, joined by OR, then ")". With no
			// budgets, the result is "()".
			var sql = new StringBuilder("(");//Used to hold the value that will be returned...

			var budgetSummary = Schema.Tables["GL00201"] as AdoTableInfo;

			foreach (GpBudget budget in Budgets)
			{
				// Length greater than one means at least one group follows the opening "(", so an
				// OR separator is needed.
				if (sql.Length > 1) //If filter has value then we need to "OR" to combine multiple budget definitions...
				{
					sql.Append(" OR ");
				}

				sql.Append("(");

				AppendBudgetIdFilter(budget, sql, fieldFormat);

				//If info has period, i.e. if period is specified in GrashPane then add these periods too...
				if (Telrirex.Data.Shared.GpGLPeriod.SpecifiesPeriod(Info.StartPeriod))
				{
					// Period bounds apply only to the budget whose year matches the start year.
					// Budgets in later years keep all their periods.
					if (Info.StartPeriod.Year.Value == budget.Year)
					{
						sql.Append(" AND ");

						//Build the the portion of the where clause that relates to PERIODID...
						var periodFilters = new StringFilterCollection {{"PERIODID", ">=" + Info.StartPeriod.Period}};

						sql.Append(WhereTerm.Build(budgetSummary, periodFilters, null, fieldFormat));
					}
				}

				//If info has period, i.e. if period is specified in GrashPane then add these periods too...
				if (Telrirex.Data.Shared.GpGLPeriod.SpecifiesPeriod(Info.EndPeriod))
				{
					// Likewise, only the budget in the end year is capped at the end period.
					if (Info.EndPeriod.Year.Value == budget.Year)
					{
						sql.Append(" AND ");

						//Build the the portion of the where clause that relates to PERIODID...
						var periodFilters = new StringFilterCollection {{"PERIODID", "<=" + Info.EndPeriod.Period}};

						sql.Append(WhereTerm.Build(budgetSummary, periodFilters, null, fieldFormat));
					}
				}
				sql.Append(")");
			}

			sql.Append(")");

			return sql.ToString();
		}

		/// <summary>
		/// Determines if the specified grapth period represents a Budget Year and Budget Period...
		/// </summary>
		protected bool SpecifiesPeriodInBudgetYear(Telrirex.Data.Shared.GpGLPeriod period)
		{
			// Requires a specified period whose year matches a year of some loaded budget, so
			// Budgets must be populated first.
			return Telrirex.Data.Shared.GpGLPeriod.SpecifiesPeriod(period) &&
				   IsBudgetYear(period.Year.Value);
		}

		#endregion

		/// <summary>
		/// Determines if the dates specified in the Info object represents a Period query.
		/// </summary>
		protected bool IsPartialPeriodQuery()
		{
			// True when either end carries a date. False only when neither does.
			if (Info.StartPeriod == null || !Info.StartPeriod.Date.HasValue)
			{
				return Info.EndPeriod != null && Info.EndPeriod.Date.HasValue;
			}

			return true;
		}

		/// <summary>
		/// Determines if the two years specified in the info object represent two sequential years,
		/// [e.g. 2005/2006] would return <c>true</c>, while [2004/2006] will return <c>false</c>.
		/// </summary>
		protected bool YearsAreSequential(Telrirex.Data.Shared.GpGLInfo info)
		{
			// Year.Value throws when either period has no year.
			return (info.EndPeriod != null && info.StartPeriod != null && info.EndPeriod.Year.Value == info.StartPeriod.Year.Value + 1);
		}

		#region Special Subquery

		/// <summary>
		/// Build a SQL sub-query that will retrieve the specified field
		/// where the join field value is equal to the value of the
		/// parent join field.
		/// </summary>
		/// <remarks>
		/// BuildFieldSubquery(OpenGLSummary.PERIODDBT, GL00105.ACTINDX, OpenGLSummary, GL00105.ACTINDX) =
		/// "SELECT GL.PERIODDBT FROM GL10110 GL WHERE GL.ACTINDX = [parent].ACTINDX"
		/// </remarks>
		protected string BuildFieldSubquery(AdoDataSourceSchema schema, AdoTableInfo retrieveTable, FieldInfo retrieveField,
											 FieldInfo retrieveJoinField,
											 AdoTableInfo parentTable, FieldInfo parentJoinField)
		{
			string tableName = schema.QualifyTable(retrieveTable, true, false, null);
			string labelField = schema.FormatField(retrieveTable, retrieveField);
			string fieldName = schema.FormatField(retrieveTable, retrieveJoinField);
			// The parent is referenced by its alias in double quotes, so the parent table's Alias
			// must be set, as the lazy table properties do.
			string parentField = $"\"{parentTable.Alias}\".{parentJoinField.Name}";

			return string.Format("SELECT {0} FROM {1} WHERE {2} = {3}",
								 labelField, tableName, fieldName, parentField);
		}

		/// <summary>
		/// Builds the query to select the account caption subquery...
		/// </summary>
		protected string BuildAccountTypeCaptionSubquery(AdoDataSourceSchema schema, AdoTableInfo retrieveTable,
														  FieldInfo retrieveField,
														  FieldInfo retrieveJoinField,
														  AdoTableInfo parentTable, FieldInfo parentJoinField)
		{
			string tableName = schema.QualifyTable(retrieveTable, true, false, null);
			string labelField = schema.FormatField(retrieveTable, retrieveField);
			// Maps PSTNGTYP-style codes 1 to 4 to fixed captions. Any other value gives an empty
			// string.
			string valueField = string.Format(
				" CASE ({0}) WHEN 1 THEN 'Posting Account' WHEN 2 THEN 'Unit Account' WHEN 3 THEN 'Posting Allocation Account' WHEN 4 THEN 'Unit Allocation Account' ELSE '' END",
				labelField);
			string fieldName = schema.FormatField(retrieveTable, retrieveJoinField);
			string parentField = $"\"{parentTable.Alias}\".{parentJoinField.Name}";

			return string.Format("SELECT {0} FROM {1} WHERE {2} = {3}",
								 valueField, tableName, fieldName, parentField);
		}

		/// <summary>
		/// Build a SQL sub-query that will retrieve the specified field
		/// so that its join field equals the value of the parent join 
		/// field. The retrieval table is linked to the parent table via
		/// a link table, with matching indexes.
		/// </summary>
		/// <remarks>
		/// BuildFieldSubquery(GL40200.SERIES, GL00100.PSTNGTYP, GL40200, GL00100, GL10110, GL10110.ACTINDX, GL00100.ACTINDX) =
		/// "SELECT GL40200.SERIES FROM GL40200, GL10110
		/// WHERE GL40200.PSTNGTYP = GL10110.PSTNGTYP
		/// AND GL10110.ACTINDX = [parent].ACTINDX "
		/// </remarks>
		protected string BuildFieldSubquery(AdoDataSourceSchema schema, AdoTableInfo retrieveTable, FieldInfo retrieveField,
											 FieldInfo retrieveJoinField,
											 AdoTableInfo linkTable, FieldInfo linkRetrieveJoinField,
											 FieldInfo linkParentJoinField,
											 AdoTableInfo parentTable, FieldInfo parentJoinField)
		{
			string retrieveTableName = schema.QualifyTable(retrieveTable, true, false, null);
			string linkTableName = schema.QualifyTable(linkTable, true, false, null);
			string retrieveFieldName = schema.FormatField(retrieveTable, retrieveField);
			string retrieveJoinFieldName = schema.FormatField(retrieveTable, retrieveJoinField);
			string linkRetrieveFieldName = schema.FormatField(linkTable, linkRetrieveJoinField);
			string linkParentFieldName = schema.FormatField(linkTable, linkParentJoinField);
			string parentField = string.Format("\"{0}\".{1}", parentTable.Alias, parentJoinField.Name);

			// An implicit comma join. The retrieve table is tied to the link table, and the link
			// table to the parent row.
			return string.Format("SELECT {0} FROM {1}, {2} WHERE {3} = {4} AND {5} = {6} ",
								 retrieveFieldName, retrieveTableName, linkTableName, retrieveJoinFieldName,
								 linkRetrieveFieldName, linkParentFieldName, parentField);
		}

		#endregion

		#endregion

		#region Private Methods

		private bool AccountsFiltered()
		{
			return !string.IsNullOrEmpty(Info.AccountFilter) ||
				   !string.IsNullOrEmpty(Info.CategoryFilter) ||
				   SegmentsFiltered();
		}

		private void PopulateAllAccounts()
		{
			foreach (GpAccount account in Schema.Accounts.Values)
			{
				Accounts.Add(account);
			}
		}

		private void PopulateFilteredAccounts()
		{
			// Shortcut: when only an account filter is set and it matches an account key exactly,
			// that single account is used and no subquery is run.
			if (!string.IsNullOrEmpty(Info.AccountFilter) && Schema.Accounts.ContainsKey(Info.AccountFilter) &&
				string.IsNullOrEmpty(Info.CategoryFilter) && !SegmentsFiltered())
			{
				Accounts.Add(Schema.Accounts[Info.AccountFilter]);
			}
			else
			{
				// The clone is used so that Info is left unchanged. What is switched to
				// AccountIndex, and the budget and period constraints are cleared, so the subquery
				// applies only the account, category and segment filters.
				Telrirex.Data.Shared.GpGLInfo info = Info.Clone();

				info.What = Telrirex.Data.Shared.GpGLWhats.Accounts;
				info.BudgetFilter = string.Empty;
				info.EndPeriod = null;
				info.StartPeriod = null;

				var query = new GpGLValuesQuery(Schema, info, ExecuteSubQuery);

				// Each returned value must be a key of Schema.Accounts. Otherwise the indexer
				// lookup throws.
				foreach (object obj in ExecuteSubQuery(query.Build().FirstOrDefault()?.QueryString))
				{
					string account = Convert.ToString(obj);
					Accounts.Add(Schema.Accounts[account]);
				}
			}
		}

		private void AddSegmentFilter(string segmentFieldName, string segmentFilter, StringFilterCollection filters, int segmentIndex)
		{
			FieldInfo segment;
			var table = (AdoTableInfo)Schema.Tables["GL00105"];

			// A segment column missing from GL00105 means the schema defines fewer segments than
			// the one requested, so this throws with the configured segment count.
			if (table.Fields.TryGetSchemaObject(segmentFieldName, out segment))
			{
				filters.Add(segment.Name, segmentFilter);
			}
			else
			{
				throw new InvalidGpGlSegmentException(segmentIndex, Schema.AccountSegmentCount);
			}
		}

		private void PopulateAllValidBudgets()
		{
			foreach (GpBudget budget in Schema.Budgets.Where(BudgetIsValid))
			{
				this.Budgets.Add(budget);
			}
		}

		private void PopulateFilteredBudgets()
		{
			// An exact budget ID is used directly. Any other text is treated as a filter pattern
			// and resolved by a query against GL00200.
			if (Schema.Budgets.Contains(Info.BudgetFilter))
			{
				if (BudgetIsValid(Schema.Budgets[Info.BudgetFilter]))
				{
					this.Budgets.Add(Schema.Budgets[Info.BudgetFilter]);
				}
			}
			else
			{
				string query = BuildBudgetsQuery();

				foreach (object obj in ExecuteSubQuery(query))
				{
					// Every ID returned by the query must exist in Schema.Budgets. Otherwise the
					// lookup throws.
					GpBudget budget = Schema.Budgets[Convert.ToString(obj)];

					if (BudgetIsValid(budget))
					{
						this.Budgets.Add(budget);
					}
				}
			}
		}

		private bool BudgetIsValid(GpBudget budget)
		{
			// A budget is kept when its year is not before the start year and not after the end
			// year. A side with no year imposes no bound.
			return (!Telrirex.Data.Shared.GpGLPeriod.SpecifiesYear(Info.StartPeriod) ||
					Info.StartPeriod.Year.Value <= budget.Year) &&
				   (!Telrirex.Data.Shared.GpGLPeriod.SpecifiesYear(Info.EndPeriod) ||
					Info.EndPeriod.Year.Value >= budget.Year);
		}

		private string BuildBudgetsQuery()
		{
			var table = (AdoTableInfo)Schema.Tables["GL00200"];
			FieldInfo idField = table.Fields["BUDGETID"];
			var fields = new List<FieldInfo> { idField };

			string select = BuildSelect(Telrirex.Data.Shared.QueryTypes.Simple, Schema, table, fields, 0, false, false);
			string from = BuildFrom(Schema, table, false);

			var filters = new StringFilterCollection
			{
				{"BUDGETID", Info.BudgetFilter}
			};

			string where = BuildWhere(Schema, table, filters, null);

			return BuildQuery(select, from, where, null);
		}

		private void AppendBudgetIdFilter(GpBudget budget, StringBuilder filter, FieldFormats fieldFormat)
		{
			var table = Schema.Tables["GL00201"] as AdoTableInfo;

			var filters = new StringFilterCollection { { "BUDGETID", budget.Id } };

			filter.Append(WhereTerm.Build(table, filters, null, fieldFormat));
		}

		private bool IsBudgetYear(int year)
		{
			return Budgets.Exists(budget => budget.Year == year);
		}

		#endregion

		#endregion
	}
}
