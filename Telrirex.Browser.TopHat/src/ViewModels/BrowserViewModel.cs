using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telrirex.Browser.ViewModels;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Drilldown;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Browser.TopHat.ViewModels
{
    /// <summary>
    /// The view model of the browser window: the data sources and schema sets to browse, the tables
    /// of the current schema set, the fields of the current table, what a drop writes, and the
    /// details pane.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class BrowserViewModel : ViewModelBase
    {
        private ObservableCollection<DataSourceViewModel> myDataSources;
        private DataSourceViewModel myCurrentDataSource;
        private SchemaSetViewModel myCurrentSchemaSet;
        private ObservableCollection<TableViewModel> myTables = new ObservableCollection<TableViewModel>();
        private TableViewModel myCurrentTable;
        private ActionTypeViewModel myCurrentAction;
        private DropResultTypeViewModel myCurrentDropResultType;
        private object myDetails;
        private bool myIsBusy;
        private bool myIsLoadingFields;
        private bool myIsDataSourceConnectionError;
        private bool myFieldSelected;
        private bool myDetailsOpen;
        private bool myClosedSelectionMessage;
        private bool myChildNodeSelected;
        private bool myParentNodeSelected;
        private int mySelectedFieldCount;

        public ObservableCollection<DataSourceViewModel> DataSources =>
            myDataSources ??= new ObservableCollection<DataSourceViewModel>(TelrirexDataSourceSettings.DataSources.GetNames(true)
                .Select(name => new DataSourceViewModel(TelrirexDataSourceSettings.DataSources[name])));

        /// <summary>
        /// A new data source brings its own default schema set, and with it that set's tables.
        /// </summary>
        public DataSourceViewModel CurrentDataSource
        {
            get => myCurrentDataSource;
            set
            {
                if (SetProperty(ref myCurrentDataSource, value))
                {
                    OnPropertyChanged(nameof(SchemaSets));
                    CurrentSchemaSet = value?.CurrentSchemaSet;
                }
            }
        }

        public ObservableCollection<SchemaSetViewModel> SchemaSets =>
            CurrentDataSource?.SchemaSets ?? new ObservableCollection<SchemaSetViewModel>();

        public SchemaSetViewModel CurrentSchemaSet
        {
            get => myCurrentSchemaSet;
            set
            {
                if (SetProperty(ref myCurrentSchemaSet, value))
                {
                    LoadTables();
                }
            }
        }

        public ObservableCollection<TableViewModel> Tables
        {
            get => myTables;
            private set => SetProperty(ref myTables, value);
        }

        /// <summary>
        /// Choosing a table loads its fields in the background; IsLoadingFields is true meanwhile.
        /// </summary>
        public TableViewModel CurrentTable
        {
            get => myCurrentTable;
            set
            {
                if (SetProperty(ref myCurrentTable, value) && value != null)
                {
                    LoadFields(value);
                }
            }
        }

        public ObservableCollection<ActionTypeViewModel> Actions { get; } = new ObservableCollection<ActionTypeViewModel>(new[]
        {
            new ActionTypeViewModel(TagResources.First, ActionTypes.First),
            new ActionTypeViewModel(TagResources.Rows, ActionTypes.Rows),
            new ActionTypeViewModel(TagResources.Columns, ActionTypes.Columns),
            new ActionTypeViewModel(TagResources.Sheets, ActionTypes.Sheets),
            new ActionTypeViewModel(TagResources.Table, ActionTypes.Table)
        });

        /// <summary>
        /// Rows, columns and tables write records; every other action writes the values of one
        /// field.
        /// </summary>
        public ActionTypeViewModel CurrentAction
        {
            get => myCurrentAction;
            set
            {
                if (SetProperty(ref myCurrentAction, value) && value != null)
                {
                    bool records = value.Action == ActionTypes.Rows || value.Action == ActionTypes.Columns || value.Action == ActionTypes.Table;
                    CurrentDropResultType = DropResultTypes.First(type => type.DropResultType == (records ? Telrirex.Framework.DropResultTypes.Records : Telrirex.Framework.DropResultTypes.Values));
                }
            }
        }

        public ObservableCollection<DropResultTypeViewModel> DropResultTypes { get; } = new ObservableCollection<DropResultTypeViewModel>(new[]
        {
            new DropResultTypeViewModel(TagResources.Records, Telrirex.Framework.DropResultTypes.Records),
            new DropResultTypeViewModel(TagResources.Values, Telrirex.Framework.DropResultTypes.Values)
        });

        public DropResultTypeViewModel CurrentDropResultType
        {
            get => myCurrentDropResultType;
            set => SetProperty(ref myCurrentDropResultType, value);
        }

        public object Details
        {
            get => myDetails;
            set => SetProperty(ref myDetails, value);
        }

        public bool IsBusy
        {
            get => myIsBusy;
            private set => SetProperty(ref myIsBusy, value);
        }

        public bool IsLoadingFields
        {
            get => myIsLoadingFields;
            private set => SetProperty(ref myIsLoadingFields, value);
        }

        /// <summary>
        /// True when the current schema set's data source could not be opened.
        /// </summary>
        public bool IsDataSourceConnectionError
        {
            get => myIsDataSourceConnectionError;
            private set => SetProperty(ref myIsDataSourceConnectionError, value);
        }

        public bool FieldSelected
        {
            get => myFieldSelected;
            set => SetProperty(ref myFieldSelected, value);
        }

        public bool DetailsOpen
        {
            get => myDetailsOpen;
            private set => SetProperty(ref myDetailsOpen, value);
        }

        /// <summary>
        /// Set once the user has picked a data source or schema set, so showing the window again
        /// keeps that choice.
        /// </summary>
        public bool SchemaSourceSelected { get; set; }

        public bool ClosedSelectionMessage
        {
            get => myClosedSelectionMessage;
            set => SetProperty(ref myClosedSelectionMessage, value);
        }

        public bool ChildNodeSelected
        {
            get => myChildNodeSelected;
            set => SetProperty(ref myChildNodeSelected, value);
        }

        public bool ParentNodeSelected
        {
            get => myParentNodeSelected;
            set => SetProperty(ref myParentNodeSelected, value);
        }

        public int SelectedFieldCount
        {
            get => mySelectedFieldCount;
            set => SetProperty(ref mySelectedFieldCount, value);
        }

        /// <summary>
        /// Selects the default data source of the settings (or the first one), its default schema
        /// set, and the Rows action.
        /// </summary>
        public void SetDefaultConfiguration()
        {
            string defaultName = TelrirexDataSourceSettings.DataSources.Default?.Name;
            CurrentDataSource = DataSources.FirstOrDefault(dataSource => dataSource.Name == defaultName) ?? DataSources.FirstOrDefault();
            CurrentAction = Actions.First(action => action.Action == ActionTypes.Rows);
        }

        /// <summary>
        /// Fields may be dropped when at least one leaf field is selected, and only one when the
        /// drop writes values.
        /// </summary>
        public bool FieldDragDropAllowed(IEnumerable<FieldViewModel> fields)
        {
            int leafCount = fields.Count(field => !field.HasChildren);
            return leafCount > 0
                   && (leafCount == 1 || CurrentDropResultType?.DropResultType != Telrirex.Framework.DropResultTypes.Values);
        }

        /// <summary>
        /// Opens or closes the details pane; it opens on the current table unless a field is
        /// selected, whose details the window sets.
        /// </summary>
        public void ToggleDetails(bool fieldSelected)
        {
            DetailsOpen = !DetailsOpen;
            if (DetailsOpen && !fieldSelected)
            {
                Details = CurrentTable?.Details;
            }
        }

        /// <summary>
        /// Loads what the details pane shows: a field's sample values are read when its details
        /// are shown.
        /// </summary>
        public void LoadDetails(bool fieldSelected)
        {
            if (fieldSelected && Details is FieldViewModel field)
            {
                field.ValuesDisplayed = true;
            }
        }

        public async Task DrilldownAsync(string tableName)
        {
            IsBusy = true;
            try
            {
                var query = new QueryInfo(QueryTypes.Drilldown, tableName);
                string dataSourceName = CurrentDataSource.Name;
                string company = CurrentDataSource.SupportsCompanies ? CurrentSchemaSet?.Name : null;
                // The drilldown window runs on its own UI thread.
                await Task.Run(() => DrilldownManager.Instance.Drilldown(query, dataSourceName, company));
            }
            catch (BelroTiaException ex)
            {
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Lists the tables of the schema set in the open data source, by display name.
        /// </summary>
        private void LoadTables(IJetDataSource dataSource, string schemaSetName)
        {
            if (dataSource.Info.SupportsCompanies)
            {
                dataSource.OpenCompany(schemaSetName);
            }

            CurrentTable = null;
            Tables = new ObservableCollection<TableViewModel>(dataSource.Schema.Tables
                .OrderBy(table => table.DisplayName)
                .Select(table => new TableViewModel(table, dataSource, schemaSetName)));
        }

        private void LoadTables()
        {
            IJetDataSource dataSource = null;
            IsBusy = true;
            try
            {
                IsDataSourceConnectionError = false;
                if (CurrentDataSource == null || CurrentSchemaSet == null)
                {
                    CurrentTable = null;
                    Tables = new ObservableCollection<TableViewModel>();
                    return;
                }

                dataSource = DataSourceManager.Instance.OpenDataSource(CurrentDataSource.Name);
                LoadTables(dataSource, CurrentSchemaSet.Name);
            }
            catch (BelroTiaException ex)
            {
                IsDataSourceConnectionError = true;
                CurrentTable = null;
                Tables = new ObservableCollection<TableViewModel>();
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                dataSource?.Close();
                IsBusy = false;
            }
        }

        private async void LoadFields(TableViewModel table)
        {
            IsLoadingFields = true;
            try
            {
                await Task.Run(() => table.Fields);
            }
            catch (BelroTiaException ex)
            {
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                IsLoadingFields = false;
            }
        }
    }
}
