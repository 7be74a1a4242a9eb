/*
 * Backs the batch list wizard tab, where the user picks a data source, a company, a table and a
 * field, and adds string filter items through the base class. Setting DataSourceInfo resets every
 * dependent selection. TestConnection opens a short-lived data source and times OpenCompany, then
 * LoadCompanies fills Companies and sets Company, which runs LoadTables. Selecting a Table runs
 * LoadFields and then LoadFilters. Each load shows the wait cursor, opens and closes its own data
 * source, and sets the shared IsConnectedWithDatasource flag. That flag, together with
 * IsMaxFilterWarningVisible, decides whether the company dropdown is disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

using JetExcel = Telrirex.Excel;

namespace Telrirex.Scheduler.ViewModels
{
	[Obfuscation(Exclude = true)]
	class BatchListTabViewModel : ReportFilterItemsViewModelBase
	{
		ObservableCollection<TableViewModel> myTables;
		ObservantCollection<FieldViewModel> myFields;

		/// <summary>
		/// The selected source description; the setter resets the table, field and connection state
		/// whenever it changes.
		/// </summary>
		DataSourceInfo myDataSourceInfo;
		/// <summary>
		/// Cached handle that the DataSource property opens on first use; the DataSourceInfo setter
		/// nulls it so it is reopened for a newly chosen source.
		/// </summary>
		Data.IJetDataSource myDataSource;
		string myCompany;

		TableViewModel myTable;
		FieldViewModel myField;
		bool myIsConnectedWithDatasource;

		public Telrirex.Framework.JetDataSourceSettings DataSources => Telrirex.Framework.JetDataSourceSettings.DataSources;
		public DataSourceInfo DataSourceInfo
		{
			get { return myDataSourceInfo; }
			set
			{
				// Dropping the old tables, fields and connection flag keeps choices from a
				// previous source from surviving a switch; the user must test the new source
				// before tables load again.
				if (myDataSourceInfo != value)
				{
					myDataSourceInfo = value;
					myDataSource = null;
					// The test command is enabled only while a source is selected.
					CanTestConnection = myDataSourceInfo != null;
					Tables.Clear();
					Table = null;
					Fields.Clear();
					Field = null;
					IsConnectedWithDatasource = false;
					IsCompanyDropdownDisabled = true;
					IsDatasourceConnectionErrorTipVisible = true;
					OnPropertyChanged("DataSourceInfo");

					// AllowCompanySelection is computed from SupportsCompanies, so it is raised by
					// hand after SupportsCompanies is updated; a null source counts as not
					// supporting companies.
					this.SupportsCompanies = (value != null) ? value.SupportsCompanies : false;
					OnPropertyChanged("AllowCompanySelection");
				}
			}
		}

		ObservableCollection<string> myCompanies;
		public ObservableCollection<string> Companies => myCompanies ?? (myCompanies = new ObservableCollection<string>());

		public bool SupportsCompanies { get; set; }
		public bool AllowDataSourceSelection => Telrirex.Framework.JetDataSourceSettings.DataSources.Count > 1;
		/// <summary>
		/// Needs a company-aware source with more than one company: two companies gives true, while
		/// a single company gives false.
		/// </summary>
		public bool AllowCompanySelection => SupportsCompanies && Companies.Count > 1;
		public string Company {
			get { return myCompany; }
			set
			{
				if (myCompany != value)
				{
					myCompany = value;
					OnPropertyChanged("Company");
					// Table is raised because LoadTables clears it; through the Table setter that
					// clearing also empties Fields and refreshes the filters.
					OnPropertyChanged("Table");
					LoadTables();
				}
			}
		}

		public ObservableCollection<TableViewModel> Tables => myTables ?? (myTables = new ObservableCollection<TableViewModel>());
		public ObservantCollection<FieldViewModel> Fields => myFields ?? (myFields = new ObservantCollection<FieldViewModel>());
		public TableViewModel Table
		{
			get { return myTable; }
			set
			{
				if (myTable != value)
				{
					myTable = value;
					// Fields must be loaded before LoadFilters, because LoadFilters passes the
					// freshly loaded Fields to the base Refresh.
					OnPropertyChanged("Table");
					OnPropertyChanged("Field");
					LoadFields();
					LoadFilters();
				}
			}
		}
		public FieldViewModel Field
		{
			get { return myField; }
			set
			{
				if (myField != value)
				{
					myField = value;
					OnPropertyChanged("Field");
				}
			}
		}

		public bool IsConnectedWithDatasource {
			get { return myIsConnectedWithDatasource; }
			set
			{
				if (myIsConnectedWithDatasource != value)
				{
					myIsConnectedWithDatasource = value;
					OnPropertyChanged("IsConnectedWithDatasource");
					// The dropdown is disabled only when the company still equals the default
					// source's default company and the tab is either disconnected or showing the
					// max-filter warning. For example, a disconnected tab with a non-default
					// company leaves it enabled.
					IsCompanyDropdownDisabled = (!myIsConnectedWithDatasource || this.IsMaxFilterWarningVisible)
						&& this.Company == Telrirex.Framework.JetDataSourceSettings.DataSources.Default?.DefaultCompany;
					IsDatasourceConnectionErrorTipVisible = !myIsConnectedWithDatasource;
					OnPropertyChanged("IsDatasourceConnectionErrorTipVisible");
				}
			}
		}
		bool myIsCompanyDropdownDisabled;
		public bool IsCompanyDropdownDisabled
		{
			get { return myIsCompanyDropdownDisabled; }
			set
			{
				if (myIsCompanyDropdownDisabled != value)
				{ 
					myIsCompanyDropdownDisabled = value;
					OnPropertyChanged("IsCompanyDropdownDisabled");
				}
			}
		}

		bool myIsMaxFilterWarningVisible;
		public bool IsMaxFilterWarningVisible
		{
			get { return myIsMaxFilterWarningVisible; }
			set
			{
				if (myIsMaxFilterWarningVisible != value)
				{
					myIsMaxFilterWarningVisible = value;
					OnPropertyChanged("IsMaxFilterWarningVisible");
					// Applies the same rule as the IsConnectedWithDatasource setter, so a change
					// in either input recomputes the dropdown state.
					IsCompanyDropdownDisabled = (!IsConnectedWithDatasource || myIsMaxFilterWarningVisible)
						&& this.Company == Telrirex.Framework.JetDataSourceSettings.DataSources.Default?.DefaultCompany;
				}
			}
		}

		bool myIsDatasourceConnectionErrorTipVisible;
		public bool IsDatasourceConnectionErrorTipVisible
		{
			get { return myIsDatasourceConnectionErrorTipVisible; }
			set
			{
				if (myIsDatasourceConnectionErrorTipVisible != value)
				{
					myIsDatasourceConnectionErrorTipVisible = value;
					OnPropertyChanged("IsDatasourceConnectionErrorTipVisible");
				}
			}
		}

		/// <summary>
		/// Opened by name through DataSourceManager on first access and cached in myDataSource. It
		/// needs DataSourceInfo to be set, because reading its Name on null throws.
		/// </summary>
		Data.IJetDataSource DataSource => myDataSource ?? (myDataSource = Telrirex.Framework.DataSourceManager.Instance.OpenDataSource(DataSourceInfo.Name, false));

		public ICommand TestConnectionCommand
		{
			get
			{
				if (myTestConnectionCommand == null)
				{
					// CanExecute reads CanTestConnection, which the DataSourceInfo setter keeps in
					// step with whether a source is selected.
					myTestConnectionCommand = new Command(() => TestConnection(), 
						_ => CanTestConnection);
				}
				return myTestConnectionCommand;
			}
		}

		ICommand myTestConnectionCommand;
		bool myCanTestConnection;
		public bool CanTestConnection
		{
			get { return myCanTestConnection; }
			set
			{
				if (myCanTestConnection != value)
				{
					myCanTestConnection = value;
					OnPropertyChanged("CanTestConnection");
				}
			}
		}

		/// <summary>
		/// canAddItem is the predicate the owning wizard supplies to cap how many filter items can
		/// be added.
		/// </summary>
		public BatchListTabViewModel(Func<bool> canAddItem) :
			base(canAddItem, StringResources.BatchListCaption, string.Empty, StringResources.BatchListPageCaption, StringResources.BatchListPageMessage)
		{
			this.IsConnectedWithDatasource = false;
			this.IsDatasourceConnectionErrorTipVisible = true;
			// If the default source is null, the setter sees no change and does nothing, so
			// CanTestConnection stays false.
			this.DataSourceInfo = Telrirex.Framework.JetDataSourceSettings.DataSources.Default;
		}

		/// <summary>
		/// Returns true only when the test open, the company load and the table load all succeed.
		/// Every failure leaves IsConnectedWithDatasource false and shows an error instead of
		/// throwing.
		/// </summary>
		public bool TestConnection(bool showError = true)
		{
			// The wait cursor is set before any work, and the finally block always clears it.
			Mouse.OverrideCursor = Cursors.Wait;

			try
			{
				var stopWatch = new Stopwatch();
				// Clear the values first to guarantee update happens later.
				ClearTableField();

				using (new WpfWaitCursor())
					TestConnection(stopWatch);

				// Companies load only after the test connection succeeds; setting the default
				// company here also reloads the tables. A load that failed has already shown its
				// error and cleared IsConnectedWithDatasource.
				LoadCompanies();
				if (!IsConnectedWithDatasource)
					return false;

				// The reported time covers only the timed OpenCompany call inside the protected
				// overload, not the company or table loads that follow.
				var message = StringResources.TestConnectionSucceededMessage + "\n\n" + string.Format(StringResources.ResponseTimeCaption, stopWatch.ElapsedMilliseconds);
				JetMessageBoxNoHeader.Show(message, null, JetDialogIcon.Ok, null, null, StringResources.TestConnectionSucceededCaption);
				IsConnectedWithDatasource = true;

				return true;
			}
			catch (RemoteDataServiceCertificateValidationException ex)
			{
				// Certificate validation failures go to ErrorHandler.Handle; every other exception
				// goes to ShowError.
				IsConnectedWithDatasource = false;
				ErrorHandler.Handle(ex);
			}
			catch (Exception ex)
			{
				IsConnectedWithDatasource = false;
				ErrorHandler.ShowError(ex);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}

			return false;
		}

		/// <summary>
		/// Opens a fresh data source built from DataSourceInfo and times only its OpenCompany call;
		/// the using block disposes the source afterwards.
		/// </summary>
		protected virtual void TestConnection(Stopwatch stopWatch)
		{
			// OR-ing adds TLS 1.2 and 1.3 to the process-wide protocol set without removing
			// protocols already enabled.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

			using (var dataSource = JetDataSourceFactory.CreateDataSource(DataSourceInfo, false, null))
			{
				Telrirex.Framework.DataSourceManager.Instance.OpenDataSource(dataSource);
				// Started after registration with DataSourceManager, so only the company open is
				// measured.
				stopWatch.Start();
				// Opens the company and provider.
				dataSource.OpenCompany();
				stopWatch.Stop();
			}
		}

		public override void AddItem()
		{
			// Each filter receives its own list copy of the current fields and the position
			// Items.Count + 1, so with three items the new filter is numbered 4.
			var filter = new StringFilterViewModel(Fields.ToList(), Items.Count + 1, RemoveCommand, Table, this.DataSourceName);
			AddItem(filter);
		}

		void LoadTables()
		{
			Mouse.OverrideCursor = Cursors.Wait;

			try
			{
                Tables.Clear();
                // Clearing Table through its setter also clears the fields and refreshes the
                // filters when a table was previously selected.
                Table = null;

                // && binds tighter than ||, so the load stops when no source is selected, or when
                // the source uses companies but none is chosen yet.
                if (DataSourceInfo == null || DataSourceInfo.SupportsCompanies && string.IsNullOrEmpty(Company))
					return;

				// A separate instance is opened by the cached source's name and closed in the
				// finally block, so the cached handle is never left with a company opened on it.
				var dataSource = Telrirex.Framework.DataSourceManager.Instance.OpenDataSource(this.DataSource.Info.Name, false);
				try
				{
					if (dataSource.Info.SupportsCompanies)
						dataSource.OpenCompany(Company);

					Tables.AddRange(dataSource.Schema.Tables.Select(t => new TableViewModel(t)));
					IsConnectedWithDatasource = true;

				}
				catch (Exception ex)
				{
					// On failure the tables are emptied and the error is shown, but the exception
					// is not rethrown; callers check IsConnectedWithDatasource instead.
					Tables.Clear();
					IsConnectedWithDatasource = false;
					ErrorHandler.ShowError(ex);
				}
				finally
				{
					dataSource?.Close();
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		void LoadFields()
		{
			Mouse.OverrideCursor = Cursors.Wait;

			try
			{
				Fields.Clear();
				Field = null;

                if (DataSourceInfo == null || DataSourceInfo.SupportsCompanies && string.IsNullOrEmpty(Company))
                    return;

				// With no table selected, the fields stay empty after being cleared above.
				if (Table == null)
					return;

				var dataSource = Telrirex.Framework.DataSourceManager.Instance.OpenDataSource(this.DataSource.Info.Name, false);
				try
				{
					if (dataSource.Info.SupportsCompanies)
						dataSource.OpenCompany(Company);

					// The table is looked up by name in the schema of the newly opened instance,
					// not in any previously loaded schema.
					var tableInfo = dataSource.Schema.Tables[Table.Name];
					if (dataSource.Info.Type == DataSourceType.Cube)
					{
						// For cube sources, only dimension and measure members that are not binary
						// become selectable fields.
						var filteredFields = tableInfo.Fields
							.Where(f => (((Data.Cubes.CubeMemberInfo)f).MemberType == MemberType.Dimension
									|| ((Data.Cubes.CubeMemberInfo)f).MemberType == MemberType.Measure)
								&& !dataSource.Schema.FieldIsBinary(f));

						foreach (var fieldInfo in filteredFields)
							Fields.Add(new FieldViewModel(fieldInfo));
					}
					else
					{
						// For all other source types, every non-binary field is offered.
						foreach (var fieldInfo in tableInfo.Fields.Where(f => !dataSource.Schema.FieldIsBinary(f)))
							Fields.Add(new FieldViewModel(fieldInfo));
					}

					IsConnectedWithDatasource = true;
				}
				catch (Exception ex)
				{
					Fields.Clear();
					IsConnectedWithDatasource = false;
					ErrorHandler.ShowError(ex);
				}
				finally
				{
					dataSource?.Close();
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

        void LoadFilters()
        {
            try
            {
                // The base Refresh receives new FieldViewModel instances built around the same
                // Field objects, so the filters do not share view models with the Fields
                // collection.
                Refresh(
                    this.DataSourceInfo.Name,
                    this.Company,
                    this.Table,
                    this.Fields.Select(f => new FieldViewModel(f.Field)));

                this.IsConnectedWithDatasource = true;
            }
            catch (Exception ex)
            {
                this.IsConnectedWithDatasource = false;
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        void LoadCompanies()
        {
            if (DataSourceInfo == null)
                return;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Set to true up front; any failure in this method or in the LoadTables call it
                // triggers sets it back to false, which TestConnection checks afterwards.
                IsConnectedWithDatasource = true;
                var dataSource = Telrirex.Framework.DataSourceManager.Instance.OpenDataSource(DataSourceInfo.Name, false);

                try
                {
                    Companies.Clear();
                    // Only company-aware sources fill Companies; for other sources the list stays
                    // empty.
                    if (DataSourceInfo.SupportsCompanies)
                        Companies.AddRange(dataSource.GetCompanies());

                    // For a source without companies, Companies stays empty and Company is still
                    // set to the default; the tables load even when the company is unchanged.
                    if (Company == DataSourceInfo.DefaultCompany)
                        LoadTables();
                    else
                        Company = DataSourceInfo.DefaultCompany;
                }
                finally
                {
                    // The source is closed only if it is still open, and AllowCompanySelection is
                    // raised because the company count may have changed.
                    if (dataSource != null && dataSource.State == DataSourceState.Open)
                        dataSource.Close();

                    OnPropertyChanged("AllowCompanySelection");
                }
            }
            catch (Exception ex)
            {
                // A failure while opening or listing leaves both the companies and the tables
                // empty.
                Companies.Clear();
                Tables.Clear();
                IsConnectedWithDatasource = false;
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Run at the start of TestConnection. It clears the selections and marks the tab
        /// disconnected, so the later loads raise real change notifications, then refreshes the
        /// filters with no table. DataSourceInfo must be non-null here.
        /// </summary>
        void ClearTableField()
        {
            Table = null;
			Field = null;
			this.IsConnectedWithDatasource = false;
			this.IsCompanyDropdownDisabled = true;
			this.Refresh(
					this.DataSourceInfo.Name,
					this.Company,
					this.Table,
					this.Fields.Select(f => new FieldViewModel(f.Field)));
		}
	}
}
