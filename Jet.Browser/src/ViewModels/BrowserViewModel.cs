/*
 * Keeps one shared browser state: the list of configured data sources, the selected source, the
 * actions it offers, and how dropped fields are returned. The first read of Instance runs the
 * constructor, which loads the sources from settings, selects the default one, test-opens it, and
 * then picks the Rows action with Records results. Choosing an action fixes the drop result type
 * and the two Allow flags that the view binds to. A data source's IsBusy events set the shared
 * busy flag. Reset saves favorites, closes and disposes every source, and drops the instance so
 * that the next read builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telrirex.Browser.ViewModels.Cubes;
using Telrirex.Data;
using Telrirex.Framework;
using TalbeTia.UI;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Browser.ViewModels
{
    internal class BrowserViewModel : ViewModelBase
    {
        private readonly ObservableCollection<DataSourceViewModel> myDataSources;
        private ActionTypeViewModel myCurrentAction;
        private ObservableCollection<DropResultTypeViewModel> myDropResultTypes;
        private DropResultTypeViewModel myCurrentDropResultType;
        private DataSourceViewModel myCurrentDataSource;
        private DataSourceViewModel myDefaultDataSource;
        private bool myIsBusy;
        private bool myAllowFieldMultiSelect;
        private bool myAllowDropResultTypeSelection;
        private ObservableCollection<ActionTypeViewModel> myActions;

        private static BrowserViewModel myInstance;
        /// <summary>
        /// Built on first read; after Reset clears it, the next read runs the constructor again and
        /// reloads everything.
        /// </summary>
        public static BrowserViewModel Instance
        {
            get
            {
                return myInstance ?? (myInstance = new BrowserViewModel());
            }
            private set
            {
                myInstance = value;
            }
        }

        /// <summary>
        /// Reading Instance creates the instance, so this check stays false only until something
        /// reads Instance.
        /// </summary>
        public static bool Initialized
        {
            get
            {
                return myInstance != null;
            }
        }

        public static bool IsClosed { get; set; }

        public ObservableCollection<DataSourceViewModel> DataSources
        {
            get
            {
                // Loads only once per instance; Reset clears the flag. The Contains check keeps a
                // source from being added twice.
                if (!DataSourcesLoaded)
                {
                    LoadDataSources().ToList().ForEach(dataSource =>
                    {
                        if (!myDataSources.Contains(dataSource))
                        {
                            myDataSources.Add(dataSource);
                        }
                    });

                    DataSourcesLoaded = true;
                }

                return myDataSources;
            }
        }

        public DataSourceViewModel CurrentDataSource
        {
            // Until a source is chosen, this falls back to the settings' default source and stores
            // it as the current one.
            get { return myCurrentDataSource ?? (myCurrentDataSource = DefaultDataSource); }
            set
            {
                if (value != myCurrentDataSource)
                {
                    // Collapses the sample values of the source being left before switching away
                    // from it.
                    if (myCurrentDataSource != null && myCurrentDataSource.CurrentSchemaSet != null)
                    {
                        myCurrentDataSource.CurrentSchemaSet.SampleValuesExpanded = false;
                    }

                    myCurrentDataSource = value;

                    if (myCurrentDataSource != null)
                    {
                        myCurrentDataSource.IsBusy += DataSource_IsBusy;
                    }

                    // Actions is rebuilt because cube sources and other sources offer different
                    // action sets.
                    Actions = GetAvailableActions(myCurrentDataSource);

                    // The first source ever set is only recorded, and the constructor opens it
                    // itself. Each later source that has not been seen yet is test-opened once and
                    // closed again. If that open fails, LastOpenFailed is set, so the open is not
                    // tried again for that source.
                    if (!DataSourcesLoadedList.Any())
                    {
                        DataSourcesLoadedList.Add(myCurrentDataSource);
                    }
                    else if (!DataSourcesLoadedList.Contains(myCurrentDataSource))
                    {
                        DataSourcesLoadedList.Add(myCurrentDataSource);

                        ITelrirexDataSource telrirexDataSource = null;
                        try
                        {
                            if (!CurrentDataSource.LastOpenFailed)
                            {
                                telrirexDataSource = DataSourceManager.Instance.OpenDataSource(CurrentDataSource.Name);

                                if (telrirexDataSource.Info.SupportsCompanies)
                                {
                                    telrirexDataSource.OpenCompany();
                                }
                            }
                        }
                        catch (BelroTiaException ex)
                        {
                            CurrentDataSource.LastOpenFailed = true;
                            ErrorHandler.ShowError(ex);
                        }
                        finally
                        {
                            if (telrirexDataSource != null)
                            {
                                telrirexDataSource.Close();
                            }
                        }
                    }

                    OnPropertyChanged("CurrentDataSource");
                }
            }
        }

        public ObservableCollection<ActionTypeViewModel> Actions
        {
            get { return myActions; }
            private set
            {
                if (myActions != value)
                {
                    myActions = value;

                    // Keeps the selected action if the new list has the same kind. Otherwise it
                    // falls back to Rows. For example, with CubeValue selected, switching to a
                    // non-cube source gives Rows. Both action lists contain Rows, so the fallback
                    // always finds one. During the constructor CurrentAction is still null, so
                    // nothing is selected here.
                    if (CurrentAction != null)
                    {
                        var foundAction = myActions.FirstOrDefault(action => action.Action == CurrentAction.Action);
                        if (foundAction != null)
                        {
                            CurrentAction = foundAction;
                        }
                        else
                        {
                            CurrentAction = myActions.FirstOrDefault(action => action.Action == ActionTypes.Rows);
                        }
                    }

                    OnPropertyChanged("Actions");
                }
            }
        }

        public ActionTypeViewModel CurrentAction
        {
            get { return myCurrentAction; }
            set
            {
                if (myCurrentAction != value)
                {
                    myCurrentAction = value;

                    OnPropertyChanged("CurrentAction");

                    // Rows and Columns return Records and let the user switch the result type.
                    // Table returns Records with that choice locked. Every other action (Count,
                    // Sum, First, CubeValue, Sheets) returns a single field as Values.
                    switch (myCurrentAction.Action)
                    {
                        case ActionTypes.Rows:
                        case ActionTypes.Columns:
                            CurrentDropResultType = DropResultTypes.First(dropResult => dropResult.DropResultType == Telrirex.Framework.DropResultTypes.Records);
                            AllowFieldMultiSelect = true;
                            AllowDropResultTypeSelection = true;
                            break;
                        case ActionTypes.Table:
                            CurrentDropResultType = DropResultTypes.First(dropResult => dropResult.DropResultType == Telrirex.Framework.DropResultTypes.Records);
                            AllowFieldMultiSelect = true;
                            AllowDropResultTypeSelection = false;
                            break;
                        default:
                            CurrentDropResultType = DropResultTypes.First(dropResult => dropResult.DropResultType == Telrirex.Framework.DropResultTypes.Values);
                            AllowFieldMultiSelect = false;
                            AllowDropResultTypeSelection = false;
                            break;
                    }
                }
            }
        }

        public ObservableCollection<DropResultTypeViewModel> DropResultTypes
        {
            get
            {
                // Built lazily with two entries, Records and Values. The CurrentAction setter
                // relies on both being present because it calls First on them.
                if (myDropResultTypes == null)
                {
                    myDropResultTypes = new ObservableCollection<DropResultTypeViewModel>(new[] {
                        new DropResultTypeViewModel(TagResources.Records, Telrirex.Framework.DropResultTypes.Records),
                        new DropResultTypeViewModel(TagResources.Values, Telrirex.Framework.DropResultTypes.Values) });
                }

                return myDropResultTypes;
            }
        }

        public DropResultTypeViewModel CurrentDropResultType
        {
            get { return myCurrentDropResultType; }
            set
            {
                if (myCurrentDropResultType != value)
                {
                    myCurrentDropResultType = value;
                    OnPropertyChanged("CurrentDropResultType");

                    // Values return one field, so multi-select is switched off. Records turn it
                    // back on, even when the action set it before.
                    if (myCurrentDropResultType.DropResultType == Telrirex.Framework.DropResultTypes.Values)
                    {
                        AllowFieldMultiSelect = false;
                    }
                    else
                    {
                        AllowFieldMultiSelect = true;
                    }
                }
            }
        }

        public HelpCommand HelpCommand
        {
            // A new command is created on each read; it only opens the browser help topic.
            get { return new HelpCommand(() => Help()); }
        }

        public bool IsBusy
        {
            get { return myIsBusy; }
            private set
            {
                // Follows whichever data source raised IsBusy last, so the most recent event wins.
                if (value != myIsBusy)
                {
                    myIsBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public bool AllowFieldMultiSelect
        {
            get { return myAllowFieldMultiSelect; }
            private set
            {
                if (value != myAllowFieldMultiSelect)
                {
                    myAllowFieldMultiSelect = value;
                    OnPropertyChanged("AllowFieldMultiSelect");
                }
            }
        }

        public bool AllowDropResultTypeSelection
        {
            get { return myAllowDropResultTypeSelection; }
            private set
            {
                if (value != myAllowDropResultTypeSelection)
                {
                    myAllowDropResultTypeSelection = value;
                    OnPropertyChanged("AllowDropResultTypeSelection");
                }
            }
        }

        /// <summary>
        /// Plain flags without change notification, so the view reads them but is not told when
        /// they change.
        /// </summary>
        public bool KeysExpanded { get; set; }
        public bool Table_TableRelationsExpanded { get; set; }
        public bool CalcFormulaExpanded { get; set; }
        public bool UsedFieldsExpanded { get; set; }
        public bool Field_TableRelationsExpanded { get; set; }

        private bool DataSourcesLoaded { get; set; }
        private List<DataSourceViewModel> DataSourcesLoadedList { get; set; }

        private DataSourceViewModel DefaultDataSource
        {
            get
            {
                if (myDefaultDataSource == null)
                {
                    // Cached after the first lookup. First throws if no loaded source has the name
                    // set as default in the settings.
                    myDefaultDataSource = DataSources.First(datasource => datasource.Name == TelrirexDataSourceSettings.DataSources.Default.Name);
                }

                return myDefaultDataSource;
            }
        }

        private BrowserViewModel()
        {
            myDataSources = new ObservableCollection<DataSourceViewModel>();
            DataSourcesLoadedList = new List<DataSourceViewModel>();

            // Sets the current source before Actions because GetAvailableActions picks the list by
            // the source's type. DataSourcesLoadedList is empty at this point, so the setter only
            // records the source and the open below is the only open attempt.
            CurrentDataSource = DefaultDataSource;
            if (!CurrentDataSource.LastOpenFailed)
            {
                ITelrirexDataSource telrirexDataSource = null;
                try
                {
                    telrirexDataSource = DataSourceManager.Instance.OpenDataSource(CurrentDataSource.Name);

                    if (CurrentDataSource.SupportsCompanies)
                    {
                        telrirexDataSource.OpenCompany();
                    }
                }
                catch (BelroTiaException ex)
                {
                    CurrentDataSource.LastOpenFailed = true;
                    ErrorHandler.ShowError(ex);
                }
                finally
                {
                    if (telrirexDataSource != null)
                    {
                        // The source is opened only as a check and is always closed again.
                        // Failures are shown and remembered through LastOpenFailed.
                        telrirexDataSource.Close();
                    }
                }
            }

            IsClosed = true;
            Actions = GetAvailableActions(CurrentDataSource);
            // Selecting Rows through the setter also sets the drop result type to Records, so the
            // next line finds it unchanged and raises no second change event.
            CurrentAction = Actions.First(action => action.Action == ActionTypes.Rows);
            CurrentDropResultType = DropResultTypes.First(dropResultType => dropResultType.DropResultType == Telrirex.Framework.DropResultTypes.Records);
        }

        private void DataSource_IsBusy(object sender, BusyEventArgs e)
        {
            IsBusy = e.IsBusy;
        }

        public void CloseDataSources()
        {
            DataSourceManager.Instance.CloseAll();
        }

        public void SaveFavorites()
        {
            DataSources.ToList().ForEach(dataSource =>
            {
                try
                {
                    // Saving one source's favorites failing with a BelroTiaException
                    // doesn't stop the others being saved.
                    dataSource.SaveFavorites();
                }
                catch (BelroTiaException)
                {
                }
            });
        }

        public void Reset()
        {
            SaveFavorites();
            CloseDataSources();

            // Unsubscribes before disposing so that the disposed sources no longer drive IsBusy.
            DataSources.ForEach(dataSource =>
            {
                dataSource.IsBusy -= DataSource_IsBusy;
                dataSource.Dispose();
            });
            DataSources.Clear();

            myCurrentDataSource = null;
            myDefaultDataSource = null;
            DataSourcesLoaded = false;
            // Clears the singleton so that the next read of Instance builds a fresh view model.
            Instance = null;
        }

        private IEnumerable<DataSourceViewModel> LoadDataSources()
        {
            IsBusy = true;

            try
            {
                // GetNames(true) supplies the names, and each name's settings entry becomes a view
                // model whose busy events update IsBusy.
                var dataSources = TelrirexDataSourceSettings.DataSources.GetNames(true).Select(dataSourceName => DataSourceViewModel.Create(TelrirexDataSourceSettings.DataSources[dataSourceName]));

                dataSources.ToList().ForEach(dataSource => dataSource.IsBusy += DataSource_IsBusy);

                return dataSources;
            }
            finally
            {
                // Clears the busy flag even when reading the settings throws.
                IsBusy = false;
            }
        }

        private void Help()
        {
            TelrirexHelpManager.ShowHelp(TelrirexHelpTopics.Browser);
        }

        private ObservableCollection<ActionTypeViewModel> GetAvailableActions(DataSourceViewModel dataSource)
        {
            // Cube sources get CubeValue instead of Count, Sum and First. Both lists share Rows,
            // Columns, Sheets and Table.
            if (dataSource is CubeDataSourceViewModel)
            {
                return new ObservableCollection<ActionTypeViewModel>(new[] {
                    new ActionTypeViewModel(TagResources.CubeValue, ActionTypes.CubeValue),
                    new ActionTypeViewModel(TagResources.Rows, ActionTypes.Rows),
                    new ActionTypeViewModel(TagResources.Columns, ActionTypes.Columns),
                    new ActionTypeViewModel(TagResources.Sheets, ActionTypes.Sheets),
                    new ActionTypeViewModel(TagResources.Table, ActionTypes.Table) });
            }
            else
            {
                return new ObservableCollection<ActionTypeViewModel>(new[] {
                    new ActionTypeViewModel(TagResources.Count, ActionTypes.Count),
                    new ActionTypeViewModel(TagResources.Sum, ActionTypes.Sum),
                    new ActionTypeViewModel(TagResources.First, ActionTypes.First),
                    new ActionTypeViewModel(TagResources.Rows, ActionTypes.Rows),
                    new ActionTypeViewModel(TagResources.Columns, ActionTypes.Columns),
                    new ActionTypeViewModel(TagResources.Sheets, ActionTypes.Sheets),
                    new ActionTypeViewModel(TagResources.Table, ActionTypes.Table) });
            }
        }
    }
}
