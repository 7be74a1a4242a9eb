using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.ExceptionServices;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Drilldown.ViewModels {
	/// <summary>
	/// Fills a drilldown grid from an ADO query string, turning coded values and ledger column
	/// names into readable captions.
	/// </summary>
	internal class AdoGridDrilldownViewModel : JetDataSourceGridDrilldownViewModelBase, ISavableDrilldownView {
		#region fields

		private string myTitle;

		#endregion fields

		#region events

		public event EventHandler<EventArgs> DrilldownEvent;

		#endregion events

		#region properties

		protected AdoQueryStringInfo DrilldownInfo { get; }
		protected bool CancelQuery { get; set; }

		#endregion properties

		#region public methods

		public AdoGridDrilldownViewModel(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo queryStringInfo, string title = null) : base(query, dataSource, companyName) {
			DrilldownInfo = queryStringInfo;
			myTitle = title;
		}

		#endregion public methods

		#region protected methods

		/// <summary>
		/// Columns are only added for fields in the query table, unless custom ledger captions are
		/// used, which add every field. An empty reader name falls back to the query field at the
		/// same position.
		/// </summary>
		protected void AddDataColumns(IDataReader reader, DataTable table) {
			for (var i = 0; i < reader.FieldCount; i++) {
				var columnName = reader.GetName(i);
				if (string.IsNullOrEmpty(columnName)) {
					columnName = Query.Fields[i];
				}

				var dataType = reader.GetFieldType(i);

				if (UseCustomColumnNames()) {
					// Use the custom column captions for the GpGLQuery column names
					table.Columns.Add(new DataColumn(GetGLFieldCaption(columnName), dataType));
				}
				else {
					FieldInfo fieldInfo;
					if (QueryTable != null && QueryTable.Fields.TryGetSchemaObject(columnName, out fieldInfo)) {
						// Create the drilldown table with value captions instead of their codes
						if (fieldInfo.HasValueCaptions) {
							dataType = typeof(string);
						}

						columnName = GetGLFieldCaption(columnName);

						// This does not add duplicat columns if the data contains them
						if (!table.Columns.Contains(columnName)) {
							table.Columns.Add(new DataColumn(columnName, dataType));
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks the reader names in step with the table columns and drops values whose column was
		/// skipped, then trims any trailing extras. For example 5 values against 4 columns lose the
		/// last value.
		/// </summary>
		protected object[] RemoveDuplicateRecordData(IDataReader reader, object[] recordData, DataTable table) {
			var recordList = new List<object>(recordData);

			// The Query table could contain more column captions, lets remove the recordData values they do no exist in the query table
			int readerIndex = 0;
			for (int i = 0; i < table.Columns.Count; i++) {
				var currentColumnName = reader.GetName(readerIndex++);
				// A column matches by its raw name or by its ledger caption.
				while (i < table.Columns.Count && table.Columns[i].ColumnName != currentColumnName && table.Columns[i].ColumnName != GetGLFieldCaption(currentColumnName)) {
					recordList.RemoveAt(i);
					currentColumnName = reader.GetName(readerIndex++);
				}
			}

			// The Query contains duplicate fields
			// We need to remove the last dupficate values from the record that the query return but the table does not contain
			while (recordList.Count > table.Columns.Count) {
				recordList.RemoveAt(recordList.Count - 1);
			}

			return recordList.ToArray();
		}

		public override string Title {
			get {
				// An empty or blank title falls back to the query table name and is kept from then
				// on.
				myTitle = string.IsNullOrWhiteSpace(myTitle) ? QueryTable?.ToString() : myTitle;
				return myTitle;
			}
			set {
				if (myTitle != value) {
					myTitle = value;
					OnPropertyChanged("Title");
				}
			}
		}

		public override bool IsDrilldownButtonVisible => IsGpGLSummaryDrilldown();

		public override void EndDrilldown() {
			if (LoadingData) {
				// Only sets a flag; the read loop stops at its next row.
				CancelQuery = true;
			}

			base.EndDrilldown();
		}

		public override bool UseCustomColumnNames() {
			return Query.GpGLInfo != null && (Query.GpGLInfo.What == GpGLWhats.Balance || Query.GpGLInfo.What == GpGLWhats.Summary);
		}

		public override string GetColumnName(string fieldName) {
			if (!UseCustomColumnNames())
				return base.GetColumnName(fieldName);

			return GetGLFieldCaption(fieldName);
		}

		/// <summary>
		/// The attribute lets the catch below also handle corrupted-state exceptions from the
		/// provider.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void FillDataFromDataSource() {
			int dateRowCount = 0;

			using (var command = ((AdoDataSource)DataSource).CreateCommand()) {
				command.CommandText = DrilldownInfo.QueryString;
				IDataReader reader = null;
				try {
					reader = command.ExecuteReader();

					object[] recordData;
					// A query error or a cancel stops reading between rows and keeps the rows
					// already added.
					while (reader.Read() && !QueryErrored && !CancelQuery) {
						// Get the record data as objects
						recordData = new object[reader.FieldCount];
						reader.GetValues(recordData);

						// Replace Value Codes with Value Captions
						if (QueryTable != null) {
							LoadValueCaptions(reader, recordData);
						}

						// Data is locked because it is filled on this loader while other code
						// reads it.
						lock (Data) {
							// This happens if the drilldown returns extra data that is not defined in the query table
							if (Data.Columns.Count < reader.FieldCount) {
								AddDataColumns(reader, Data);
							}

							// This happens when there are duplicate fields returned back in drilldown
							if (Data.Columns.Count < recordData.Length) {
								recordData = RemoveDuplicateRecordData(reader, recordData, Data);
							}

							if (UseCustomColumnNames() && Data.Columns.Contains(StringResources.PostedCaption)) {
								var postedIdx = Data.Columns.IndexOf(StringResources.PostedCaption);
								// The posted value is assumed to be a string; any value other than
								// "Yes" shows as the No caption.
								recordData[postedIdx] = ((string)recordData[postedIdx] == "Yes") ? StringResources.YesCaption : StringResources.NoCaption;
							}

							// Convert all decimal gp money values to double for better Excel Download results
							NormalizeDecimalValues(recordData);

							// If we get nothing we need to clear all the columns we have built as we don't want phantom columns
							if (DrilldownInfo.QueryString == "SELECT 0" || DrilldownInfo.QueryString == "SELECT ''") {
								// These query strings mark an empty result, so the row is dropped
								// and any columns built for it are removed.
								Data.Columns.Clear();
							}
							else {
								Data.Rows.Add(recordData);
								dateRowCount++;
							}
						}
					}
				}
				catch (Exception ex) {
					// On failure all loaded data is cleared so a partial grid is not shown, and
					// the error is kept for display.
					command.Cancel();
					lock (Data) {
						Data.Clear();
					}

					Error = ex;
				}
				finally {
					if (reader != null) {
						reader.Dispose();
					}
				}
			}

			RecordCount = dateRowCount;
		}

		protected override void Drilldown() {
			OnDrilldownEvent(EventArgs.Empty);
		}

		protected string GetGLFieldCaption(string columnName) {
			switch (columnName) {
			case "ACTNUMST":
				return StringResources.AccountCaption;
			case "ACTDESCR":
				return StringResources.AccountDescriptionCaption;
			case "ACCTTYPE":
				return StringResources.AccountTypeCaption;
			case "ACCATDSC":
				return StringResources.CategoryFilterCaption;
			case "PERIODID":
				return StringResources.PeriodCaption;
			case "YEAR1":
				return StringResources.YearCaption;
			case "DEBITAMT":
				return StringResources.DebitAmountCaption;
			case "CRDTAMNT":
				return StringResources.CreditAmountCaption;
			case "PERDBLNC":
				return StringResources.PeriodBalanceCaption;
			case "JRNENTRY":
				return StringResources.JournalEntryCaption;
			case "REFRENCE":
				return StringResources.ReferenceCaption;
			case "DSCRIPTN":
				return StringResources.DescriptionCaption;
			case "TRXDATE":
				return StringResources.TransactionDateCaption;
			case "SOURCDOC":
				return StringResources.SourceDocumentCaption;
			case "ORDOCNUM":
				return StringResources.OriginatingDocumentNumberCaption;
			case "ORMSTRID":
				return StringResources.OriginatingMasterIdCaption;
			case "ORMSTRNM":
				return StringResources.OriginatingMasterNameCaption;
			case "CURNCYID":
				return StringResources.CurrencyIdCaption;
			case "XCHGRATE":
				return StringResources.ExchangeRateCaption;
			case "ORDBTAMT":
				return StringResources.OriginatingDebitAmountCaption;
			case "ORCRDAMT":
				return StringResources.OriginatingCreditAmountCaption;
			case "BUDGETID":
				return StringResources.BudgetIdCaption;
			case "BUDGETAMT":
				return StringResources.BudgetAmountCaption;
			case "POSTED":
				return StringResources.PostedCaption;
			case "GLTABLE":
				return StringResources.TableCaption;
			default:
				return columnName;
			}
		}

		protected override TableInfo QueryTable {
			get {
				if (myTableInfo == null) {
					DataSource.Schema.Tables.TryGetSchemaObject(DrilldownInfo.Table, out myTableInfo);
				}

				return myTableInfo;
			}
		}

		#endregion protected methods

		#region private methods

		private void LoadValueCaptions(IDataReader reader, object[] recordData) {
			for (int j = 0; j < reader.FieldCount; j++) {
				// Make sure the field exists in the query table before adding the value caption
				// if it exists then it will be in the FieldInfo
				FieldInfo fieldInfo;
				if (QueryTable.Fields.TryGetSchemaObject(reader.GetName(j), out fieldInfo) && fieldInfo.HasValueCaptions && !Convert.IsDBNull(recordData[j])) {
					// Value captions assume integer codes; a non-numeric value makes Convert
					// throw, which ends the load through the catch in FillDataFromDataSource.
					int val = Convert.ToInt32(recordData[j]);

					var valueCaption = fieldInfo.GetValueCaption(val);
					// When a code has no caption, the raw value is kept.
					if (!string.IsNullOrEmpty(valueCaption)) {
						recordData[j] = valueCaption;
					}
				}
			}
		}

		private bool IsGpGLSummaryDrilldown() {
			return Query.GpGLInfo != null && (Query.GpGLInfo.What == GpGLWhats.Summary && DrilldownInfo.Table == "Summary");
		}

		protected virtual void OnDrilldownEvent(EventArgs e) {
			DrilldownEvent?.Invoke(this, e);
		}

		#endregion private methods
	}
}
