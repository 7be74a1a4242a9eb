/*
 * View model for the caption editor window. Reading DataSources the first time loads a filtered
 * list of data sources and selects one. It also exposes Import and Export commands and a public
 * Save. All three share one lazily created BackgroundWorker: each calls StartOperation (busy flag,
 * status text, wait cursor), attaches its own DoWork handler and starts the worker.
 * RunWorkerCompleted then detaches every DoWork handler, calls EndOperation and shows any error
 * the work threw. The commands are disabled while IsBusy is set, which keeps them from starting
 * the shared worker while it is still running.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telrirex.Framework;
using Telrirex.Data;
using GartaDex;
using GartaDex.Resources;
using MessageBox = System.Windows.MessageBox;
using TalbeTia;
using TalbeTia.UI;
using Telrirex.Data.Shared;
using Telrirex.Services.Client.Clients;

namespace Telrirex.CaptionEditor.ViewModels
{
    internal class CaptionEditorViewModel : INotifyPropertyChanged
    {
        #region Members

        #region Data

        /// <summary>
        /// Import, export and GetCurrentField all start from this selection and walk through its
        /// company, language, table and field.
        /// </summary>
        private DataSourceViewModel myCurrentDataSource;
        /// <summary>
        /// Stays null until the DataSources getter is first read, which is where loading happens.
        /// </summary>
        private ObservableCollection<DataSourceViewModel> myDataSources;

        #endregion Data

        #region Commands

        private Command myExportCommand;
        private Command myImportCommand;

        #endregion Commands

        #region Background Worker

        /// <summary>
        /// Import, export and save all run on this one worker; the DoWork handler for each run is
        /// attached just before it starts.
        /// </summary>
        private BackgroundWorker myBackgroundWorker;

        #endregion Background Worker

        #region Status Bar

        private bool myIsBusy;
        private string myStatusMessage;

        #endregion Status Bar

        #endregion Members

        #region Events

        /// <summary>
        /// Raised from the save's DoWork, so it fires on the worker thread; the value is true only
        /// if every data source saved.
        /// </summary>
        public event EventHandler<Shared.EventArgs<bool>> SaveCompleted;

        #endregion Events

        #region Properties

        #region Data

        /// <summary>
        /// The first read loads the data sources and also sets CurrentDataSource, so
        /// PropertyChanged fires from inside this getter.
        /// </summary>
        public ObservableCollection<DataSourceViewModel> DataSources
        {
            get
            {
                if (myDataSources == null)
                {
                    using (new WpfWaitCursor())
                    {
                        // A failed connection test is only shown to the user; loading still
                        // continues with the reloaded settings.
                        TestServiceConnection();
                        JetDataSourceSettings.DataSources.Reload();
                        // Keeps only ADO data sources that support friendly names, excluding the
                        // OLE, MySQL and PostgreSQL providers and cube sources; each match is
                        // wrapped in a DataSourceViewModel.
                        var dataSources = JetDataSourceSettings.DataSources
                            .Where(dataSource => dataSource.SupportsFriendlyNames &&
                                                 (dataSource as Data.Shared.Ado.AdoDataSourceInfo).Provider !=
                                                 Data.Shared.Ado.DataProviders.Ole &&
                                                 (dataSource as Data.Shared.Ado.AdoDataSourceInfo).Provider !=
                                                 Data.Shared.Ado.DataProviders.MySql &&
                                                 (dataSource as Data.Shared.Ado.AdoDataSourceInfo).Provider !=
                                                 Data.Shared.Ado.DataProviders.PostgreSql &&
                                                 !(dataSource is Data.Shared.Cubes.CubeDataSourceInfo))
                            .Select(dataSource => new DataSourceViewModel(dataSource as Data.Shared.Ado.AdoDataSourceInfo));

                        myDataSources = new ObservableCollection<DataSourceViewModel>(dataSources);

                        // Prefers the configured default data source and falls back to the first
                        // one. If no data source passes the filter, none is selected.
                        CurrentDataSource = dataSources.Any(dataSource => dataSource.Name == JetDataSourceSettings.DataSources.Default.Name)
                            ? myDataSources.Where(dataSource => JetDataSourceSettings.DataSources.Default.Name == dataSource.Name).First()
                            : myDataSources.FirstOrDefault();
                    }
                }

                return myDataSources;
            }
        }

        public DataSourceViewModel CurrentDataSource
        {
            get { return myCurrentDataSource; }
            set
            {
                // Matches by Name, not by reference: assigning another instance with the same Name
                // leaves the current one in place and raises nothing.
                if ((myCurrentDataSource == null) || (myCurrentDataSource.Name != value.Name))
                {
                    myCurrentDataSource = value;
                    OnPropertyChanged("CurrentDataSource");
                }
            }
        }

        #endregion Data

        #region Status Bar

        public bool IsBusy
        {
            get { return myIsBusy; }
            // Only StartOperation and EndOperation change this; both command can-execute checks
            // read it.
            private set
            {
                if (myIsBusy != value)
                {
                    myIsBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public string StatusMessage
        {
            get { return myStatusMessage; }
            set
            {
                if (myStatusMessage != value)
                {
                    myStatusMessage = value;
                    OnPropertyChanged("StatusMessage");
                }
            }
        }

        #endregion Status Bar

        #region Commands

        public ICommand ImportCommand
        {
            get
            {
                if (myImportCommand == null)
                {
                    // Import can run whenever no operation is in progress.
                    myImportCommand = new Command(Import, param => IsBusy == false);
                }

                return myImportCommand;
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                if (myExportCommand == null)
                {
                    // Export is blocked while busy or while the selected field has invalid value
                    // captions; if no field is selected (any link in the chain is null) it is
                    // allowed.
                    myExportCommand = new Command(Export,
                        param =>
                        {
                            if (IsBusy)
                            {
                                return false;
                            }

                            var viewModel = GetCurrentField();
                            return (viewModel == null) || (viewModel.HasInvalidValueCaptions() == false);
                        });
                }

                return myExportCommand;
            }
        }

        #endregion Commands

        #region Background Worker

        private BackgroundWorker BackgroundWorker
        {
            get
            {
                if (myBackgroundWorker == null)
                {
                    myBackgroundWorker = new BackgroundWorker();
                    // The completion handler is attached only once, when the worker is created, so
                    // it is never attached twice.
                    BackgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
                }

                return myBackgroundWorker;
            }
        }

        #endregion Background Worker

        #endregion Properties

        #region Methods

        #region Data

        /// <summary>
        /// Reading DataSources here loads the list if it has not been loaded yet.
        /// </summary>
        public bool CaptionsHaveChanged()
        {
            return DataSources.Any(dataSource => dataSource.HasChanged);
        }

        /// <summary>
        /// The outcome arrives through SaveCompleted, not a return value. The worker must be idle,
        /// because BackgroundWorker.RunWorkerAsync throws if a run is already in progress.
        /// </summary>
        public void Save(bool showMessage)
        {
            StartOperation(StringResources.SavingStatusMessage);
            BackgroundWorker.DoWork += BackgroundWorker_DoWorkSave;
            BackgroundWorker.RunWorkerAsync(showMessage);
        }

        #endregion Data
        
        #region Commands

        /// <summary>
        /// StartOperation runs before any checks, so every path must either start the worker (whose
        /// completion ends the operation) or call EndOperation itself.
        /// </summary>
        private void Import(object parameter)
        {
            StartOperation(StringResources.ImportingStatusMessage);

            if ((CurrentDataSource != null) && (CurrentDataSource.CurrentCompany != null))
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    CheckPathExists = true,
                    Multiselect = false,
                    Title = StringResources.ImportCaptionsCaption,
                    Filter = string.Format(StringResources.CaptionEditorImportFileFilterCaption, "(*.bin, *.xml)|*.bin;*.xml")
                };
                // ShowDialog returns a nullable bool; only true counts, so false or null both end
                // the operation.
                if (dialog.ShowDialog() == true)
                {
                    BackgroundWorker.DoWork += BackgroundWorker_DoWorkImport;
                    BackgroundWorker.RunWorkerAsync(dialog.FileName);
                }
                else
                {
                    EndOperation();
                }
            }
            else
            {
                EndOperation();
            }
        }

        private void Export(object parameter)
        {
            StartOperation(StringResources.ExportingStatusMessage);
            var viewModel = GetCurrentField();
            // The selected field's invalid value captions are removed before the dialog opens,
            // even if the user then cancels.
            viewModel?.RemoveInvalidValueCaptions();

            if ((CurrentDataSource != null) && (CurrentDataSource.CurrentCompany != null))
            {
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = StringResources.ExportCaptionsCaption,
                    Filter = StringResources.BinaryFileFilterCaption + "|" + StringResources.XmlFileFilterCaption,
                    DefaultExt = ".bin",
                    AddExtension = true,
                    OverwritePrompt = true,
                    ValidateNames = true
                };
                if (dialog.ShowDialog() == true)
                {
                    BackgroundWorker.DoWork += BackgroundWorker_DoWorkExport;
                    BackgroundWorker.RunWorkerAsync(dialog.FileName);
                }
                else
                {
                    EndOperation();
                }
            }
            else
            {
                EndOperation();
            }
        }

        /// <summary>
        /// Returns null when any link from data source down to table is missing, instead of
        /// throwing.
        /// </summary>
        private FieldCaptionViewModel GetCurrentField()
        {
            if ((CurrentDataSource == null) || (CurrentDataSource.CurrentCompany == null) ||
                (CurrentDataSource.CurrentCompany.CurrentLanguage == null) ||
                (CurrentDataSource.CurrentCompany.CurrentLanguage.CurrentTable == null))
            {
                return null;
            }

            return CurrentDataSource.CurrentCompany.CurrentLanguage.CurrentTable.CurrentField;
        }

        #endregion Commands

        #region Status Bar

        /// <summary>
        /// Paired with EndOperation, which runs from RunWorkerCompleted, when the file dialog is
        /// cancelled or when no data source or company is selected.
        /// </summary>
        private void StartOperation(string statusMessage)
        {
            IsBusy = true;
            StatusMessage = statusMessage;

            // The override cursor applies to the whole application until EndOperation clears it.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void EndOperation()
        {
            IsBusy = false;
            Mouse.OverrideCursor = null;
        }

        #endregion Status Bar

        private void TestServiceConnection()
        {
            // The test runs only when centralized settings are in use; errors are shown and not
            // rethrown.
            if (!JetSettings.Instance.UseCentralizedSettings)
                return;

            try
            {
                using (var settingsClient = JetSettingsServiceClientProvider.Instance.GetSystemServiceClient())
                    settingsClient.TestServiceConnection(false);
            }
            catch (Exception exc)
            {
                ErrorHandler.ShowError(exc);
            }
        }

        #endregion Methods

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members

        #region Events

        protected virtual void OnSaveCompleted(EventArgs<bool> e)
        {
            SaveCompleted?.Invoke(this, e);
        }

        #endregion Events

        #region Background Worker

        private void BackgroundWorker_DoWorkSave(object sender, DoWorkEventArgs e)
        {
            var success = true;
            var showMessage = (bool) e.Argument;
            // Sources are saved in list order and stop at the first failure. Example: with three
            // sources where the second returns false, the third is never saved and the result is
            // false.
            foreach (var dataSource in DataSources)
            {
                if (success)
                {
                    success = dataSource.Save();
                }
            }

            if (success && showMessage)
            {
                // The confirmation appears only if every save succeeded and the caller asked for
                // it.
                Mediator.Instance.NotifyAction<string>(MediatorNotifications.Message, StringResources.CaptionsSavedMessage);
            }

            // Raised on the worker thread before RunWorkerCompleted runs on the caller's side.
            OnSaveCompleted(new EventArgs<bool>(success));
        }

        private void BackgroundWorker_DoWorkImport(object sender, DoWorkEventArgs e)
        {
            var fileName = (string) e.Argument;
            // Any exception from the import reaches RunWorkerCompleted as e.Error.
            CurrentDataSource.CurrentCompany.Import(fileName);
        }

        private void BackgroundWorker_DoWorkExport(object sender, DoWorkEventArgs e)
        {
            var fileName = (string) e.Argument;

            StatusMessage = StringResources.SavingStatusMessage;
         
            // First, save the dataset, if necessary
            var success = true;
            foreach (var dataSource in DataSources)
                success = success && dataSource.Save();

            // If a save fails, no export happens and the worker still completes with no error.
            if (success)
            {
                // Then export the data
                StatusMessage = StringResources.ExportingStatusMessage;
                CurrentDataSource.CurrentCompany.Export(fileName);
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // All three are removed because only one was attached for this run; removing a handler
            // that is not attached does nothing.
            BackgroundWorker.DoWork -= BackgroundWorker_DoWorkSave;
            BackgroundWorker.DoWork -= BackgroundWorker_DoWorkExport;
            BackgroundWorker.DoWork -= BackgroundWorker_DoWorkImport;

            EndOperation();

            // Exceptions thrown inside any DoWork handler arrive here.
            if (e.Error != null)
            {
                ErrorHandler.ShowError(e.Error);
            }
        }

        #endregion Background Worker
    }
}
