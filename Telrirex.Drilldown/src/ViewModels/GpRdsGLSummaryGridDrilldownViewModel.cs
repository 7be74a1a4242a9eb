using System;
using System.Data;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex.Resources;

namespace Telrirex.Drilldown.ViewModels
{
	/// <summary>
	/// Contains the drilldown data and the drilldown meta data.
	/// </summary>
	internal class GpRdsGLSummaryGridDrilldownViewModel : GpGLSummaryGridDrilldownViewModel
	{
		/// <summary>
		/// Constructor that takes the source query, the drilldown info for year/period/account summary. Also takes the drilldown info for rolled-up transactions.
		/// </summary>
		public GpRdsGLSummaryGridDrilldownViewModel(QueryInfo query, GpRemoteServiceDataSource dataSource, string companyName, AdoQueryStringInfo summaryQueryStringInfo, AdoQueryStringInfo transactionsQueryStringInfo) : base(query, dataSource, companyName, summaryQueryStringInfo, transactionsQueryStringInfo)
		{
		}

		protected override void FillDataFromDataSource()
		{
			var summaryRecords = new DataTable("Summary");

			// Clear out the existing data
			this.Data.Clear();
			try
			{
				// Rows are gathered in a staging table and loaded into Data in one step, so a
				// failure partway leaves Data cleared, not half filled.
				this.AddSummaryRecords((GpRemoteServiceDataSource)this.DataSource, summaryRecords);
				
				// Get the number of rows fetched, so far.
				var rowCount = summaryRecords.Rows.Count;

				if (TransactionsDrilldownInfo != null)
				{
					// If there's drilldown info for transactions, add rolled-up transactions to the summary
					AddRolledUpTransactionRecords((GpRemoteServiceDataSource)this.DataSource, summaryRecords);
					// The record count adds the rolled-up records, which may differ from the
					// number of rows in the staging table.
					rowCount += RolledUpSummaryRecordInfo.Count;
				}
				
				// Copy the temp table into the already existing table. 
				this.Data.Load(summaryRecords.CreateDataReader());

				// Apply the default sort
				this.ApplyDefaultSort();

				RecordCount = rowCount;
			}
			catch (Exception ex)
			{
				lock (this.Data)
				{
					this.Data.Clear();
				}
				this.Error = ex;
			}
			finally
			{
				summaryRecords.Clear();
				summaryRecords.Dispose();
				// The source is closed here whether the fetch succeeded or failed.
				if (this.DataSource.State == DataSourceState.Open)
				{
					this.DataSource.Close();
				}
			}
		}

		/// <summary>
		/// Creates a GL Transaction drilldown with the given source query, the drilldown info for year/period/account rolled-up transaction
		/// </summary>
		public override GpGLTransactionGridDrilldownViewModel DrilldownIntoRolledUpTransactionData(QueryInfo query, AdoDataSource dataSource, string companyName, string account,
		                                                 GpGLPeriod gpPeriod, string title)
		{
			// The transaction drilldown receives TransactionData already fetched, so no second
			// remote query runs for rolled-up transactions.
			return new GpRdsGLTransactionGridDrilldownViewModel(query, (GpRemoteServiceDataSource) dataSource, companyName, this.TransactionsDrilldownInfo, this.TransactionData, account, (int)gpPeriod.Year, (int)gpPeriod.Period, title);
		}

		private void AddSummaryRecords(GpRemoteServiceDataSource rds, DataTable stagingTable)
		{
			DataTable remoteData = rds.ExecuteRemoteDrilldownQuery(this.Query, this.DrilldownInfo);
			var columnMap = new string[remoteData.Columns.Count];
			foreach (DataColumn column in remoteData.Columns)
			{
				var columnName = this.UseCustomColumnNames() ? GetGLFieldCaption(column.ColumnName) : column.ColumnName;
				columnMap[column.Ordinal] = columnName;
				if (!stagingTable.Columns.Contains(columnName))
				{
					stagingTable.Columns.Add(columnName, column.DataType);
				}
			}

			foreach (DataRow row in remoteData.Rows)
			{
				var columnData = row.ItemArray;
				NormalizeDecimalValues(columnData);
				row.ItemArray = columnData;
				// Two remote columns that map to the same caption share one column.
				var newRow = stagingTable.NewRow();
				for (int i = 0; i < columnData.Length; i++)
				{
					if (newRow[columnMap[i]] == DBNull.Value)
					{
						newRow[columnMap[i]] = columnData[i];
					}
				}
				stagingTable.Rows.Add(newRow);
			}
		}

		private void AddRolledUpTransactionRecords(GpRemoteServiceDataSource rds, DataTable stagingTable)
		{
			using (DataTable remoteData = rds.ExecuteRemoteDrilldownQuery(this.Query, this.TransactionsDrilldownInfo))
			{
				using (IDataReader reader = remoteData.CreateDataReader())
				{
					// Reading stops early on a query error or cancel; rows already read stay in
					// TransactionData.
					while (reader.Read() && !this.QueryErrored && !this.CancelQuery)
					{
						var recordData = new object[reader.FieldCount];
						reader.GetValues(recordData);

						lock (this.TransactionData)
						{
							// If the column count doesn't match, we've got new data columns we don't have yet, so add them
							if (this.TransactionData.Columns.Count < reader.FieldCount)
							{
								this.AddDataColumns(reader, this.TransactionData);
							}

							// If the column count still doesn't match, we've got duplicate column names, so we'll need to remove the duplicates
							if (this.TransactionData.Columns.Count < recordData.Length)
							{
								recordData = this.RemoveDuplicateRecordData(reader, recordData, this.TransactionData);
							}

							var postedColumnIndex = this.TransactionData.Columns.IndexOf(StringResources.PostedCaption);
							// The Posted value is cast to string and compared with "Yes"; any
							// other value shows as the No caption.
							recordData[postedColumnIndex] = (string)recordData[postedColumnIndex] == "Yes" ? StringResources.YesCaption : StringResources.NoCaption;
							NormalizeDecimalValues(recordData);
							// When the summary query is one of these two placeholder queries,
							// transaction columns are cleared and no rows are added or rolled up.
							if (this.DrilldownInfo.QueryString == "SELECT 0" || this.DrilldownInfo.QueryString == "SELECT ''")
							{
								this.TransactionData.Columns.Clear();
								continue;
							}

							// Add the new transaction record
							this.TransactionData.Rows.Add(recordData);

							// If this transaction's account and time period match, roll it up
							this.RollUpTransactionRecord(recordData);
						}
					}
				}
				// Add the rolled-up records to the summary table
				this.AddRolledUpRecordsToTable(stagingTable);
			}
		}
	}
}
