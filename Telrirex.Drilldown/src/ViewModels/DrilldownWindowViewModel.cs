/*
 * Backs a drilldown window that holds a set of grid tabs and can export them to Excel. Tabs are
 * built from ADO query string infos, with the view model type picked by the info's table name and
 * by the kind of data source. Every tab passes through AddTabItem, which first makes its title a
 * sheet name that no other tab already uses. Summary tabs raise a drilldown event, and the handler
 * builds a transactions tab for the summary's selected row and selects it. Export writes the
 * selected tab, or every tab in order, into a new workbook, with one sheet and one table per tab.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.CloudConnector;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Drilldown.ViewModels {
	internal class DrilldownWindowViewModel : ViewModelBase, IDisposable {
		#region fields

		private ObservableCollection<GridDrilldownViewModelBase> myTabItems;
		private GridDrilldownViewModelBase mySelectedTab;
		private Command myExportCurrentTabToExcelCommand;
		private Command myExportAllTabsToExcelCommand;

		#endregion fields

		#region properties

		public ObservableCollection<GridDrilldownViewModelBase> TabItems {
			// Created on first access, so the constructors can add tabs before anything else
			// touches the collection.
			get { return myTabItems ?? (myTabItems = new ObservableCollection<GridDrilldownViewModelBase>()); }
		}

		public GridDrilldownViewModelBase SelectedTab {
			get => mySelectedTab;
			set {
				if (mySelectedTab != value) {
					mySelectedTab = value;
					OnPropertyChanged("SelectedTab");
				}
			}
		}

		public Command ExportCurrentTabToExcelCommand {
			get { return myExportCurrentTabToExcelCommand ?? (myExportCurrentTabToExcelCommand = new Command(ExportCurrentTabToExcel, CanExportToExcel)); }
		}

		public Command ExportAllTabsToExcelCommand {
			get { return myExportAllTabsToExcelCommand ?? (myExportAllTabsToExcelCommand = new Command(ExportAllTabsToExcel, CanExportToExcel)); }
		}

		public bool IsJetExpress {
			get { return ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress; }
		}

		/// <summary>
		/// Formatted once, when the instance is created, with the product edition.
		/// </summary>
		public string ExportNotAvailableMessage { get; } = string.Format(StringResources.ExportToExcelNotAvailableInJetExpressV2, ProductManager.Instance.Edition);

		#endregion properties

		#region implementation

		public DrilldownWindowViewModel(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo[] drilldownInfos) {
			AddTabs(query, dataSource, companyName, drilldownInfos);
		}

		public DrilldownWindowViewModel(GridDrilldownViewModelBase viewModel) {
			AddTab(viewModel);
		}

		public void AddTab(GridDrilldownViewModelBase viewModel) {
			AddTabItem(viewModel);
			SelectedTab = viewModel;
		}

		public void AddTabs(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo[] drilldownInfos) {
			// The count before adding is the index of the first new tab. For example, with 2
			// existing tabs and 3 new ones, the tab at index 2 is selected. If no tab is added,
			// this index is out of range and the indexer throws.
			var oldCount = TabItems.Count;
			CreateAdoTabs(query, dataSource, companyName, drilldownInfos);
			SelectedTab = TabItems[oldCount];
		}

		/// <summary>
		/// Each tab is disposed, but the collection itself is left as it is.
		/// </summary>
		public void Dispose() {
			foreach (var tab in TabItems) {
				tab.Dispose();
			}
		}

		private void CreateAdoTabs(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo[] drilldownInfos) {
			foreach (var info in drilldownInfos) {
				// A summary tab is paired with the transactions info found anywhere in the same
				// array, or with null if there is none. A transactions info gets its own tab only
				// when the array has no summary, because a summary tab builds transaction tabs on
				// demand.
				if (info.Table == "Summary") {
					CreateGpGLSummaryTab(query, dataSource, companyName, info, Array.Find(drilldownInfos, di => di.Table == "Transactions"));
				}
				else if (info.Table == "Transactions") {
					// if there are no summaries to be drilled into, then this only contains a single AdoQueryString for the transactions query
					if (Array.TrueForAll(drilldownInfos, di => di.Table != "Summary")) {
						CreateGpGLTransactionsTab(query, dataSource, companyName, info);
					}
				}
				else {
					CreateAdoTab(query, dataSource, companyName, info);
				}
			}
		}

		private void CreateAdoTab(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo info, string title = null) {
			AdoGridDrilldownViewModel viewModel;
			// The remote check runs before the CloudConnector type test, so a remote source always
			// gets the universal remote view model.
			if (GetIsRemoteDataSource(dataSource)) {
				viewModel = new UniversalRemoteGridDrilldownViewModel(query, dataSource, companyName, info, title);
			}
			else if (dataSource is CloudConnectorDataSource cloudConnectorDataSource) {
				viewModel = new CloudConnectorDrilldownViewModel(query, cloudConnectorDataSource, companyName, info, title);
			}
			else {
				viewModel = new AdoGridDrilldownViewModel(query, dataSource, companyName, info, title);
			}

			AddTabItem(viewModel);
		}

		private void CreateGpGLSummaryTab(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo summaryDrilldownInfo, AdoQueryStringInfo transactionDrilldownInfo) {
			AdoGridDrilldownViewModel viewModel;
			if (GetIsRemoteDataSource(dataSource)) {
				viewModel = new GpRdsGLSummaryGridDrilldownViewModel(query, (GpRemoteServiceDataSource)dataSource, companyName, summaryDrilldownInfo, transactionDrilldownInfo);
			}
			else {
				viewModel = new GpGLSummaryGridDrilldownViewModel(query, dataSource, companyName, summaryDrilldownInfo, transactionDrilldownInfo);
			}

			// Only summary tabs are subscribed. Their drilldown button ends in
			// ViewModel_DrilldownEvent, which adds a transactions tab.
			viewModel.DrilldownEvent += ViewModel_DrilldownEvent;

			AddTabItem(viewModel);
		}

		private AdoGridDrilldownViewModel CreateGpGLTransactionsTab(QueryInfo query, AdoDataSource dataSource, string companyName, AdoQueryStringInfo drilldownInfo) {
			AdoGridDrilldownViewModel viewModel;
			if (GetIsRemoteDataSource(dataSource)) {
				viewModel = new GpRdsGLTransactionGridDrilldownViewModel(query, (GpRemoteServiceDataSource)dataSource, companyName, drilldownInfo);
			}
			else {
				viewModel = new GpGLTransactionGridDrilldownViewModel(query, dataSource, companyName, drilldownInfo);
			}

			AddTabItem(viewModel);
			return viewModel;
		}

		private AdoGridDrilldownViewModel CreateGpGLTransactionsTab() {
			// This cast requires the selected tab to be a summary tab, which holds when the call
			// comes from a summary tab's drilldown event.
			GpGLSummaryGridDrilldownViewModel summaryViewModel = (GpGLSummaryGridDrilldownViewModel)SelectedTab;

			var dataSource = (AdoDataSource)summaryViewModel.DataSource;
			var remote = GetIsRemoteDataSource(dataSource);
			var companyName = summaryViewModel.CompanyName;
			var query = summaryViewModel.Query;

			// check to see if the selectd row is a rolled up row
			AdoGridDrilldownViewModel viewModel;
			// A row counts as rolled up when one of the recorded rolled-up rows matches its item
			// array element by element.
			if (summaryViewModel.RolledUpRows.Any(r => r.SequenceEqual(summaryViewModel.SelectedRow.ItemArray))) {
				var account = summaryViewModel.SelectedAccount;
				var period = summaryViewModel.SelectedPeriod.Clone();
				var title = GetTransactionTabTitle(account, period);

				viewModel = remote
					? ((GpRdsGLSummaryGridDrilldownViewModel)summaryViewModel).DrilldownIntoRolledUpTransactionData(query, dataSource, companyName, account, period, title)
					: summaryViewModel.DrilldownIntoRolledUpTransactionData(query, dataSource, companyName, account, period, title);
			}
			else {
				// The cloned query is narrowed to the selected account and to one period, because
				// start and end are equal. It is also set to return transactions instead of the
				// summary.
				var transactionQuery = query.Clone();

				transactionQuery.GpGLInfo.AccountFilter = summaryViewModel.SelectedAccount;
				transactionQuery.GpGLInfo.StartPeriod = summaryViewModel.SelectedPeriod.Clone();
				transactionQuery.GpGLInfo.EndPeriod = summaryViewModel.SelectedPeriod.Clone();
				transactionQuery.GpGLInfo.ReturnTransactions = true;

				// The source's state is remembered so that the finally block closes it only if it
				// was closed before. The close still runs if opening or querying throws.
				var oldState = dataSource.State;

				AdoQueryStringInfo[] infos;
				try {
					dataSource.Open();
					dataSource.OpenCompany(companyName);
					// The first query string info returned becomes the query for the new
					// transactions tab.
					infos = (AdoQueryStringInfo[])dataSource.ExecuteQuery(transactionQuery);
				}
				finally {
					if (oldState == DataSourceState.Closed) {
						dataSource.Close();
					}
				}

				var title = GetTransactionTabTitle(summaryViewModel.SelectedAccount, summaryViewModel.SelectedPeriod);
				viewModel = remote
					? new GpRdsGLTransactionGridDrilldownViewModel(query, (GpRemoteServiceDataSource)dataSource, companyName, infos[0], title)
					: new GpGLTransactionGridDrilldownViewModel(query, dataSource, companyName, infos[0], title);
			}

			AddTabItem(viewModel);
			return viewModel;
		}

		private string GetTransactionTabTitle(string account, GpGLPeriod period) {
			// Joins the caption, the account, and year/period. For example, a caption
			// "Transactions", account "A1", year 7 and period 3 give "Transactions A1 7/3".
			return string.Format("{0} {1} {2}/{3}", StringResources.TransactionsCaption, account, period.Year, period.Period);
		}

		private bool GetIsRemoteDataSource(AdoDataSource dataSource) {
			// Only these two data source types count as remote.
			return dataSource.Info.Type == DataSourceType.GreatPlainsRemoteDataService || dataSource.Info.Type == DataSourceType.WarehouseRemoteDataService;
		}

		private void ExportCurrentTabToExcel() {
			ExportToExcel(all: false);
		}

		private void ExportAllTabsToExcel() {
			ExportToExcel(all: true);
		}

		private void ExportToExcel(bool all) {
			// Alerts, interactivity, events and calculation are switched off while writing. They
			// are restored in the finally block even when an export error propagates out of this
			// method.
			var excelApplication = ExcelContext.Instance.Application;

			excelApplication.DisableAlerts();
			excelApplication.DisableInteractivity();
			excelApplication.DisableEvents();
			excelApplication.DisableCalculation();

			string workSheetName = null;

			try {
				using (new WpfWaitCursor()) {
					using (var newWorkbook = excelApplication.AddWorkbook()) {
						using (var worksheets = newWorkbook.Worksheets) {
							using (var activeSheet = ((JetWorkbook)newWorkbook).ActiveWorksheet) {
								// This holds the new workbook's name, not a sheet name. It is read
								// after the workbook exists, so it stays null if AddWorkbook
								// throws, and no activation is tried then.
								workSheetName = newWorkbook.Name;
								if (all) {
									ExportAllTabsToExcel(worksheets, activeSheet);
								}
								else {
									ExportCurrentTabToExcel(worksheets, activeSheet);
								}
							}
						}
					}
				}
			}
			finally {
				excelApplication.RestoreAlerts();
				excelApplication.RestoreInteractivity();
				excelApplication.RestoreEvents();
				excelApplication.RestoreCalculation();

				if (workSheetName != null) {
					using (var wb = excelApplication.GetWorkbook(workSheetName)) {
						wb.Activate();
					}
				}
			}
		}

		private void ExportCurrentTabToExcel(IJetWorksheetCollection sheets, IJetWorksheet activeSheet) {
			// Only the active sheet is kept, so the workbook ends up with exactly one sheet per
			// exported tab.
			DeleteInactiveSheets(sheets, activeSheet);
			activeSheet.Name = SelectedTab.Title;
			WriteTabDataToExcel(activeSheet, SelectedTab);
		}

		private void ExportAllTabsToExcel(IJetWorksheetCollection sheets, IJetWorksheet activeSheet) {
			DeleteInactiveSheets(sheets, activeSheet);

			// The first tab reuses the active sheet, and each later tab gets a newly added sheet.
			// At least one tab must exist.
			var tab = TabItems[0];
			activeSheet.Name = tab.Title;
			WriteTabDataToExcel(activeSheet, tab);

			for (int i = 1; i < TabItems.Count; i++) {
				tab = TabItems[i];
				using (var worksheet = sheets.Add(null, false)) {
					worksheet.Name = tab.Title;
					WriteTabDataToExcel(worksheet, tab);
				}
			}
		}

		private void WriteTabDataToExcel(IJetWorksheet worksheet, GridDrilldownViewModelBase tab) {
			var data = tab.GetExportData();
			// Data larger than the sheet's row or column limit aborts the export with an
			// exception, which no code here catches.
			if (data.GetLength(0) > worksheet.MaxRows || data.GetLength(1) > worksheet.MaxColumns) {
				throw new Exception(StringResources.ExportToExcelFailedMessage);
			}

			// The range starts at A1 and ends at the cell given by the data's row count and column
			// count.
			var range = "$A$1:" + ExcelReference.GetString(string.Empty, data.GetLength(0), data.GetLength(1), true, true);
			using (var replicationRange = worksheet.GetReplicationRange(range)) {
				if (!replicationRange.TrySetFormulaList(data, false, true)) {
					throw new Exception(StringResources.ExportToExcelFailedMessage);
				}

				// The table is named after the tab being written.
				worksheet.AddTable(range, tab.Title);
			}
		}

		private void DeleteInactiveSheets(IJetWorksheetCollection sheets, IJetWorksheet activeSheet) {
			foreach (var worksheet in sheets) {
				// Every sheet that is enumerated is disposed, including the one that is kept; only
				// those whose name differs from the active sheet are deleted.
				using (worksheet) {
					if (worksheet.Name != activeSheet.Name) {
						worksheet.Delete();
					}
				}
			}
		}

		private bool CanExportToExcel(object parameter) {
			// Export is blocked in the express editions, while the selected tab is still loading,
			// and when the tab is showing its no-records message. A selected tab must exist.
			return !IsJetExpress && SelectedTab.LoadingComplete && !SelectedTab.ShowNoRecordsMessage;
		}

		private void AddTabItem(GridDrilldownViewModelBase viewModel) {
			// The predicate reports a clash with any existing tab title. This keeps titles unique
			// and valid as sheet names, which matters because export names both worksheets and
			// tables after them.
			var title = ExcelUtility.GetValidSheetName(viewModel.Title, (newTitle) => TabItems.Any(tab => tab.Title.IsEquivalentTo(newTitle)));
			viewModel.Title = title;
			TabItems.Add(viewModel);
		}

		private void ViewModel_DrilldownEvent(object sender, EventArgs e) {
			// The new transactions tab is appended at the end and made the selected tab.
			SelectedTab = CreateGpGLTransactionsTab();
		}

		#endregion implementation
	}
}
