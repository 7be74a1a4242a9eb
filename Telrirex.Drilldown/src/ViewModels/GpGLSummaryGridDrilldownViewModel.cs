/*
 * Builds a GpGL summary grid. The base class receives the summary query and fills first. When a
 * transactions query was given, each transaction row is also copied into TransactionData, and its
 * debit and credit amounts are summed per account, fiscal period and year. These totals are
 * appended to Data as extra rows and recorded in RolledUpRows. Selecting a row parses its account,
 * year and period, and a drilldown hands the transactions query and TransactionData to a
 * GpGLTransactionGridDrilldownViewModel, so FillDataFromDataSource must run before a drilldown has
 * transactions to show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;

using GartaDex;
using GartaDex.Resources;


namespace Telrirex.Drilldown.ViewModels
{
   class GpGLSummaryGridDrilldownViewModel : AdoGridDrilldownViewModel
   {
      public string SelectedAccount { get; set; }
      public GpGLPeriod SelectedPeriod { get; set; }
      /// <summary>
      /// Null unless a transactions query was given; it is passed on to the transaction drilldown
      /// model.
      /// </summary>
      protected DataTable TransactionData { get; set; }
      protected AdoQueryStringInfo TransactionsDrilldownInfo { get; set; }
      private GpDataSourceSchema Schema { get { return (GpDataSourceSchema)DataSource.Schema; } }
      public List<object[]> RolledUpRows { get; } = new List<object[]>();
      /// <summary>
      /// Running totals per group; lookups depend on SummaryRecordKey's value equality.
      /// </summary>
      protected Dictionary<SummaryRecordKey, SummaryRecordData> RolledUpSummaryRecordInfo { get; } = new Dictionary<SummaryRecordKey, SummaryRecordData>();


      public GpGLSummaryGridDrilldownViewModel(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo summaryQueryStringInfo, AdoQueryStringInfo transactionsQueryStringInfo)
         : base(query, dataSource, companyName, summaryQueryStringInfo, StringResources.SummaryCaption)
      {
         if (transactionsQueryStringInfo != null)
         {
            TransactionData = new DataTable("Transactions");
            TransactionsDrilldownInfo = transactionsQueryStringInfo;
         }
      }

      protected override void FillDataFromDataSource()
      {
         // Transaction roll-up below only adds to what the base fill put in Data and RecordCount.
         base.FillDataFromDataSource();

         if (TransactionsDrilldownInfo != null)
         {
            using (var command = ((AdoDataSource)DataSource).CreateCommand())
            {
               LoadingData = true;
               command.CommandText = this.TransactionsDrilldownInfo.QueryString;

               IDataReader reader = null;
               try
               {
                  reader = command.ExecuteReader();
                  while (reader.Read() && !QueryErrored && !CancelQuery)
                  {
                     var data = new object[reader.FieldCount];
                     reader.GetValues(data);
                     lock (TransactionData)
                     {
                        // Columns are created from the reader on the first row, and again on any
                        // later row after being cleared below.
                        if (TransactionData.Columns.Count < reader.FieldCount)
                        {
                           AddDataColumns(reader, TransactionData);
                        }
                        if (TransactionData.Columns.Count < data.Length)
                        {
                           data = RemoveDuplicateRecordData(reader, data, TransactionData);
                        }

                        // The Posted value must be a string. Exactly "Yes" becomes the Yes caption
                        // and anything else the No caption. A missing Posted column (index -1) or
                        // a non-string value throws into the catch below.
                        var postedIndex = TransactionData.Columns.IndexOf(StringResources.PostedCaption);
                        data[postedIndex] = ((string) data[postedIndex]) == "Yes" ? StringResources.YesCaption : StringResources.NoCaption;

                        NormalizeDecimalValues(data);

                        // When the base's DrilldownInfo query text is exactly SELECT 0 or SELECT
                        // '', the transaction columns are dropped and the row is neither stored
                        // nor totaled.
                        if (DrilldownInfo.QueryString == "SELECT 0" || DrilldownInfo.QueryString == "SELECT ''")
                        {
                           TransactionData.Columns.Clear();
                        }
                        else
                        {
                           TransactionData.Rows.Add(data);
                           RollUpTransactionRecord(data);
                        }
                     }
                  }

                  AddRolledUpRecordsToTable(Data);
               }
               catch (Exception e)
               {
                  command.Cancel();
                  lock (Data)
                  {
                     Data.Clear();
                  }
                  Error = e;
               }
               finally
               {
                  reader?.Dispose();
               }
            }
            // Each rolled-up group counts as one record, even after a failure, since the
            // dictionary keeps whatever was summed before it.
            RecordCount += RolledUpSummaryRecordInfo.Count;
         }

         if (RecordCount == 0)
         {
            ShowNoRecordsMessage = true;
            NoRecordsMessage = StringResources.NoSummaryDetailsMessage;
         }

         if (!ShowNoRecordsMessage)
         {
            ApplyDefaultSort();
         }
      }

      /// <summary>
      /// SelectedPeriod changes only when both year and period parse as integers, so an unparsable
      /// row keeps the previous period. A DBNull cell converts to an empty string and fails to
      /// parse.
      /// </summary>
      protected override void SelectedRowChanged()
      {
         if (SelectedRow != null)
         {
            this.SelectedAccount = Convert.ToString(SelectedRow[StringResources.AccountCaption]).Trim();
            var yearString = Convert.ToString(SelectedRow[StringResources.YearCaption]).Trim();
            var periodString = Convert.ToString((SelectedRow[StringResources.PeriodCaption])).Trim();
            int periodInt;
            int yearInt;
            if (int.TryParse(yearString, out yearInt) && int.TryParse(periodString, out periodInt))
            {
               SelectedPeriod = new GpGLPeriod { Year = yearInt, Period = periodInt };
            }
         }
      }

      /// <summary>
      /// Drilldown needs a selected row, a parsed period, and a period other than 0.
      /// </summary>
      protected override bool CanDrilldown(object parameter)
      {
         return SelectedRow != null && SelectedPeriod != null && SelectedPeriod.Period != 0;
      }

      #region Properties

      /// <summary>
      /// Built once and cached. A configured view named "GpGL" plus the transactions caption is
      /// used when present; otherwise one field is created per column Data has at first access.
      /// </summary>
      public override DrilldownTableView DrilldownView
      {
         get
         {
            if (myDrilldownView == null)
            {
               string drilldownViewName = "GpGL" + StringResources.TransactionsCaption;
               if (ContainsTableView(drilldownViewName))
               {
                  myDrilldownView = DrilldownDataSourceView.First(tableView => drilldownViewName.IsEquivalentTo(tableView.Name));
               }
               else
               {
                  DrilldownTableView drilldownTableView = new DrilldownTableView(drilldownViewName);
                  foreach (var column in Data.Columns)
                  {
                     drilldownTableView.Add(new DrilldownFieldView(column.ToString()));
                  }
                  myDrilldownView = drilldownTableView;
               }
            }

            return myDrilldownView;
         }
      }

      #endregion

      /// <summary>
      /// Passes the stored transactions query and TransactionData on. A gpPeriod whose Year or
      /// Period has no value makes .Value throw InvalidOperationException.
      /// </summary>
      public virtual GpGLTransactionGridDrilldownViewModel DrilldownIntoRolledUpTransactionData(QueryInfo query, AdoDataSource dataSource, string companyName, string account, GpGLPeriod gpPeriod, string title)
      {
         return new GpGLTransactionGridDrilldownViewModel(query, dataSource, companyName, TransactionsDrilldownInfo, TransactionData, account, gpPeriod.Year.Value, gpPeriod.Period.Value, title);
      }

      protected void ApplyDefaultSort()
      {
         ApplySorting(new SortDescription(StringResources.YearCaption, ListSortDirection.Ascending),
                      new SortDescription(StringResources.PeriodCaption, ListSortDirection.Ascending),
                      new SortDescription(StringResources.AccountCaption, ListSortDirection.Ascending));
      }

      /// <summary>
      /// A table without columns first gets ten columns in the order GetRolledUpRecord fills them.
      /// A table that already has columns gets the values by position, so its columns must follow
      /// that order. Each call adds every group again, so it runs once per fill.
      /// </summary>
      protected void AddRolledUpRecordsToTable(DataTable table)
      {
         lock (table)
         {
            if (table.Columns.Count == 0)
            {
               table.Columns.Add(StringResources.AccountCaption, typeof(string));
               table.Columns.Add(StringResources.AccountDescriptionCaption, typeof(string));
               table.Columns.Add(StringResources.AccountTypeCaption, typeof(string));
               table.Columns.Add(StringResources.CategoryFilterCaption, typeof(string));
               table.Columns.Add(StringResources.PeriodCaption, typeof(int));
               table.Columns.Add(StringResources.YearCaption, typeof(int));
               table.Columns.Add(StringResources.DebitAmountCaption, typeof(decimal));
               table.Columns.Add(StringResources.CreditAmountCaption, typeof(decimal));
               table.Columns.Add(StringResources.PeriodBalanceCaption, typeof(decimal));
               table.Columns.Add(StringResources.TableCaption, typeof(string));
            }

            if (RolledUpSummaryRecordInfo.Count > 0)
            {
               // Rolled-up rows make the grid non-empty even when the summary query returned
               // nothing.
               ShowNoRecordsMessage = false;
            }
            foreach (var summaryEntry in RolledUpSummaryRecordInfo)
            {
               var row = table.Rows.Add(GetRolledUpRecord(summaryEntry.Key, summaryEntry.Value));
               RolledUpRows.Add(row.ItemArray);
            }
         }
      }

      /// <summary>
      /// Account must be a string and the transaction date a DateTime, or the casts throw. A date
      /// outside every fiscal period yields no key, so the transaction stays in TransactionData but
      /// is not totaled.
      /// </summary>
      protected void RollUpTransactionRecord(object[] data)
      {
         var account = (string)data[TransactionData.Columns.IndexOf(StringResources.AccountCaption)];
         var date = (DateTime)data[TransactionData.Columns.IndexOf(StringResources.TransactionDateCaption)];

         var key = GetSummaryRecordKey(account, date);

         if (key != null)
         {
            if (RolledUpSummaryRecordInfo.ContainsKey(key))
            {
               UpdateSummaryRecordInfo(key, data);
            }
            else
            {
               AddSummaryRecordInfo(key, data);
            }
         }
      }

      /// <summary>
      /// The first transaction of a group supplies its description, type, category and table, and
      /// later ones only add to the amounts. The amounts must be boxed decimals for the unboxing
      /// casts to succeed.
      /// </summary>
      private void AddSummaryRecordInfo(SummaryRecordKey key, object[] data)
      {
         var description = (string)data[TransactionData.Columns.IndexOf(StringResources.AccountDescriptionCaption)];
         var type = (string)data[TransactionData.Columns.IndexOf(StringResources.AccountTypeCaption)];
         var category = (string)data[TransactionData.Columns.IndexOf(StringResources.CategoryFilterCaption)];
         var debitAmount = (decimal)data[TransactionData.Columns.IndexOf(StringResources.DebitAmountCaption)];
         var creditAmount = (decimal)data[TransactionData.Columns.IndexOf(StringResources.CreditAmountCaption)];
         var table = (string)data[TransactionData.Columns.IndexOf(StringResources.TableCaption)];

         RolledUpSummaryRecordInfo.Add(key, new SummaryRecordData(description, type, category, debitAmount, creditAmount, table));
      }

      /// <summary>
      /// Example: debits 100 and 50 with credits 0 and 30 give DebitAmount 150, CreditAmount 30 and
      /// PeriodBalance 120.
      /// </summary>
      private void UpdateSummaryRecordInfo(SummaryRecordKey key, object[] data)
      {
         RolledUpSummaryRecordInfo[key].DebitAmount += (decimal)data[TransactionData.Columns.IndexOf(StringResources.DebitAmountCaption)];
         RolledUpSummaryRecordInfo[key].CreditAmount += (decimal)data[TransactionData.Columns.IndexOf(StringResources.CreditAmountCaption)];
      }

      /// <summary>
      /// Takes the first schema fiscal year containing the date and its first period containing the
      /// date, keying by the period's Id and the year's Year. Returns null when no period matches.
      /// </summary>
      private SummaryRecordKey GetSummaryRecordKey(string account, DateTime date)
      {
         var key = (from fiscalYear in Schema.FiscalYears where fiscalYear.ContainsDate(date)
                    from fiscalPeriod in fiscalYear.Periods where fiscalPeriod.ContainsDate(date)
                    select new SummaryRecordKey(account, fiscalPeriod.Id, fiscalYear.Year))
                    .FirstOrDefault();
         return key;
      }

      /// <summary>
      /// The value order must match the columns created in AddRolledUpRecordsToTable.
      /// </summary>
      private object[] GetRolledUpRecord(SummaryRecordKey summaryKey, SummaryRecordData summaryData)
      {
         return new object[]
         {
            summaryKey.Account,
            summaryData.AccountDescription,
            summaryData.AccountType,
            summaryData.Category,
            summaryKey.Period,
            summaryKey.Year,
            summaryData.DebitAmount,
            summaryData.CreditAmount,
            summaryData.PeriodBalance,
            summaryData.Table
         };
      }

      /// <summary>
      /// Two keys are equal when account (ordinal, case-sensitive), period and year all match,
      /// which lets the dictionary merge transactions of one group.
      /// </summary>
      protected class SummaryRecordKey
      {
         public string Account { get; private set; }
         public int Period { get; private set; }
         public int Year { get; private set; }

         public SummaryRecordKey(string account, int period, int year)
         {
            this.Account = account;
            this.Period = period;
            this.Year = year;
         }

         public override bool Equals(object obj)
         {
            if (obj == null || this.GetType() != obj.GetType())
            {
               return false;
            }
            var key = (SummaryRecordKey)obj;
            if (!this.Account.Equals(key.Account))
            {
               return false;
            }
            if (!this.Period.Equals(key.Period))
            {
               return false;
            }
            if (!this.Year.Equals(key.Year))
            {
               return false;
            }
            return true;
         }

         public override int GetHashCode()
         {
            // Summing the parts' hashes gives equal keys equal hashes; collisions between
            // different keys only slow lookups.
            return 0 + this.Account.GetHashCode() + this.Period.GetHashCode() + this.Year.GetHashCode();
         }
      }

      protected class SummaryRecordData
      {
         public string AccountDescription { get; private set; }
         public string AccountType { get; private set; }
         public string Category { get; private set; }
         public decimal DebitAmount { get; set; }
         public decimal CreditAmount { get; set; }
         /// <summary>
         /// Computed on every read, so it follows the current debit and credit totals.
         /// </summary>
         public decimal PeriodBalance { get { return this.DebitAmount - this.CreditAmount; } }
         public string Table { get; set; }

         public SummaryRecordData(string accountDescription, string accountType, string category, decimal debitAmount, decimal creditAmount, string table)
         {
            this.AccountDescription = accountDescription;
            this.AccountType = accountType;
            this.Category = category;
            this.DebitAmount = debitAmount;
            this.CreditAmount = creditAmount;
            this.Table = table;
         }
      }
   }
}
