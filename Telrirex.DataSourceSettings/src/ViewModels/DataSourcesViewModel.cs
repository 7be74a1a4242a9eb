/*
 * Backs a data source settings window: it builds one view model per configured data source from
 * the shared JetDataSourceSettings.DataSources store, tracks the selected one, and exposes lazily
 * created commands to set the default, add, remove, copy, rename, import, export and change the
 * type of a source. Each change is made on the shared store first and saved. ReloadDataSources
 * then disposes and empties the cached list, so the next DataSources read rebuilds it, and
 * SetCurrentDataSource selects the entry by name. Owner is the parent of every dialog and message
 * box and is passed to some per-source view models. Each selection change resets the store's AI
 * assist flags, and a handler hooked up in the constructor watches them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Telrirex.AI;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Views;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.CloudConnector;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.SynapseWithFandSC;
using Telrirex.DataSourceSettings.Views;
using Telrirex.Framework;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;
using Microsoft.Win32;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    class DataSourcesViewModel : ViewModelBase
    {
        #region Constants

        public const string CFrontParameter = "CFront";
        public const string WebServiceParameter = "WebService";
        public const string NavSqlParameter = "NavSql";
        public const string NavSqlMultitenantParameter = "NavSqlMultitenant";
        public const string NavRemoteDataServiceParameter = "NavRemoteDataService";
        public const string GpParameter = "GP";
        public const string GpRemoteDataServiceParameter = "GpRemoteDataService";

        #endregion

        #region Fields

        /// <summary>
        /// Cache of per-source view models built by GetDataSources; an empty collection means
        /// stale, because ReloadDataSources clears it and the DataSources getter then rebuilds it.
        /// </summary>
        ObservableCollection<DataSourceViewModel> myDataSources;
        /// <summary>
        /// Selected entry; after ReloadDataSources it can still point to a disposed view model
        /// until SetCurrentDataSource assigns a new one.
        /// </summary>
        DataSourceViewModel myCurrentDataSource;

        /// <summary>
        /// Each command field below stays null until its property is first read, and from then on
        /// the same instance is returned.
        /// </summary>
        ICommand mySetDefaultCommand;
        ICommand myRemoveDataSourceCommand;
        ICommand myAddDataSourceCommand;
        ICommand myExportDataSourcesCommand;
        ICommand myImportDataSourcesCommand;
        ICommand myExportFavoriteTablesCommand;
        ICommand myCopyDataSourceCommand;
        ICommand myRenameDataSourceCommand;

        /// <summary>
        /// Commands that replace the current source with a new one of a fixed type; each expects
        /// the new source's name as its command parameter.
        /// </summary>
        ICommand myNav2009Command;
        ICommand myNavWebServicesCommand;
        ICommand myNavSqlCommand;
        ICommand myNavSqlMultitenantCommand;
        ICommand myNavRemoteDataServiceCommand;
        ICommand myGpCommand;
        ICommand myGpRemoteDataServiceCommand;

        /// <summary>
        /// Filled on first read and never recomputed, so a later change of edition does not change
        /// the caption.
        /// </summary>
        string myDataSourcesTabCaption;
        /// <summary>
        /// Written at most once: by the getter's formatted default or by the private setter,
        /// whichever runs first.
        /// </summary>
        string myJetBasicsDataSourceName;

        #endregion

        #region Properties

        public ObservableCollection<DataSourceViewModel> DataSources
        {
            get
            {
                // Rebuilds on null and on empty, so if the store itself holds no sources, every
                // read enumerates the store again.
                if (myDataSources == null || myDataSources.Count == 0)
                {
                    myDataSources = GetDataSources();
                }

                return myDataSources;
            }
        }

        public DataSourceViewModel CurrentDataSource
        {
            get
            {
                // Falls back to the default source on first read or after the field is cleared;
                // GetDefaultDataSource throws if no entry carries the default's name.
                myCurrentDataSource = myCurrentDataSource ?? GetDefaultDataSource();
                return myCurrentDataSource;
            }
            set
            {
                // Reference comparison; after a reload the entries are new instances, so selecting
                // by name always counts as a change even when the name is the same.
                if (myCurrentDataSource != value)
                {
                    using (new WpfWaitCursor())
                    {
                        myCurrentDataSource = value;
                        // IsNoDataSource is derived from CurrentDataSource, so its binding is
                        // refreshed together with it.
                        OnPropertyChanged("CurrentDataSource");
                        OnPropertyChanged("IsNoDataSource");
                        // Switching sources ends any pending AI assist configuration on the shared
                        // store; this also raises IsDataSourceEnabled through the handler set up
                        // in the constructor, if the store fires its event on this change.
                        JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist = false;
                        JetDataSourceSettings.DataSources.ConfigureAIAuthorAssistMessage = string.Empty;
                    }
                }
            }
        }

        public ICommand SetDefaultCommand
        {
            get
            {
                if (mySetDefaultCommand == null)
                {
                    mySetDefaultCommand = new Command(
                        delegate(object executeParameter)
                        {
                            SetDefault(CurrentDataSource);
                        },
                        delegate(object canExecuteParameter)
                        {
                            // Enabled only for a real source that is not already the default; for
                            // a NoDataSource placeholder the command stays disabled.
                            return
                                !IsNoDataSource &&
                                CanSetDefault();
                        }
                    );
                }

                return mySetDefaultCommand;
            }
        }

        public ICommand RemoveDataSourceCommand
        {
            get
            {
                if (myRemoveDataSourceCommand == null)
                {
                    myRemoveDataSourceCommand = new Command(
                        delegate(object executeParameter)
                        {
                            RemoveDataSource();
                        },
                        delegate(object canExecuteParameter)
                        {
                            // Counts the names in the store, not the cached view models, so the
                            // command is disabled while only one source remains.
                            var dataSourceCount = JetDataSourceSettings.DataSources.GetNames(true)
                                                                       .Count();
                            // Shared sources can never be removed here, whatever the count.
                            return !CurrentDataSource.IsShared && dataSourceCount > 1;
                        }
                    );
                }

                return myRemoveDataSourceCommand;
            }
        }

        public ICommand AddDataSourceCommand
        {
            get
            {
                if (myAddDataSourceCommand == null)
                {
                    myAddDataSourceCommand = new Command(
                        delegate(object executeParameter)
                        {
                            AddDataSource();
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myAddDataSourceCommand;
            }
        }

        public ICommand ExportDataSourcesCommand
        {
            get
            {
                if (myExportDataSourcesCommand == null)
                {
                    myExportDataSourcesCommand = new Command(
                        delegate(object executeParameter)
                        {
                            ExportDataSources();
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myExportDataSourcesCommand;
            }
        }

        public ICommand ImportDataSourcesCommand
        {
            get
            {
                if (myImportDataSourcesCommand == null)
                {
                    myImportDataSourcesCommand = new Command(
                        delegate(object executeParameter)
                        {
                            ImportDataSources();
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myImportDataSourcesCommand;
            }
        }

        public ICommand ExportFavoriteTablesCommand
        {
            get
            {
                if (myExportFavoriteTablesCommand == null)
                {
                    myExportFavoriteTablesCommand = new Command(
                        delegate(object executeParameter)
                        {
                            ExportFavoriteTables();
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myExportFavoriteTablesCommand;
            }
        }

        public ICommand RenameDataSourceCommand
        {
            get
            {
                if (myRenameDataSourceCommand == null)
                {
                    myRenameDataSourceCommand = new Command(
                        delegate(object executeParameter)
                        {
                            RenameDataSource();
                        },
                        delegate(object canExecuteParameter)
                        {
                            // Shared sources and the NoDataSource placeholder cannot be renamed.
                            return !IsNoDataSource && !CurrentDataSource.IsShared;
                        }
                    );
                }

                return myRenameDataSourceCommand;
            }
        }

        public ICommand CopyDataSourceCommand
        {
            get
            {
                if (myCopyDataSourceCommand == null)
                {
                    myCopyDataSourceCommand = new Command(
                        delegate(object executeParameter)
                        {
                            CopyDataSource();
                        },
                        delegate(object canExecuteParameter)
                        {
                            // Every real source can be copied, shared ones included, because the
                            // copy is a new local entry.
                            return !IsNoDataSource;
                        }
                    );
                }

                return myCopyDataSourceCommand;
            }
        }

        public ICommand Nav2009Command
        {
            get
            {
                if (myNav2009Command == null)
                {
                    // The commands in this block follow one pattern: when the current type already
                    // matches they do nothing; otherwise, after the user confirms, they hand the
                    // parameter cast to string and the target type to
                    // ChangeExpressDataSourceVersion, which throws if the parameter is not a
                    // string.
                    myNav2009Command = new Command(
                        delegate(object executeParameter)
                        {
                            if (CurrentDataSource.Info.Type != DataSourceType.Navision)
                            {
                                // Answering No leaves the store untouched.
                                if (JetMessageBoxNoHeader.Show(StringResources.ChangeDataSourceTypeMessage, Owner,
                                                         JetDialogIcon.Warning,
                                                         null, null, null,
                                                         JetDialogButtons.YesNo) == JetDialogResult.Yes)
                                {
                                    ChangeExpressDataSourceVersion((string)executeParameter, DataSourceType.Navision);
                                }
                            }
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myNav2009Command;
            }
        }

        public ICommand NavWebServicesCommand
        {
            get
            {
                if (myNavWebServicesCommand == null)
                {
                    myNavWebServicesCommand = new Command(
                        delegate(object executeParameter)
                        {
                            if (CurrentDataSource.Info.Type != DataSourceType.NavisionWebService)
                            {
                                if (JetMessageBoxNoHeader.Show(StringResources.ChangeDataSourceTypeMessage,
                                                         Owner,
                                                         JetDialogIcon.Warning,
                                                         null, null, null,
                                                         JetDialogButtons.YesNo) == JetDialogResult.Yes)
                                {
                                    ChangeExpressDataSourceVersion((string)executeParameter, DataSourceType.NavisionWebService);
                                }
                            }
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myNavWebServicesCommand;
            }
        }

        public ICommand NavSqlCommand
        {
            get
            {
                if (myNavSqlCommand == null)
                {
                    myNavSqlCommand = new Command(
                        delegate(object executeParameter)
                        {
                            if (CurrentDataSource.Info.Type != DataSourceType.NavisionSql)
                            {
                                if (JetMessageBoxNoHeader.Show(StringResources.ChangeDataSourceTypeMessage, Owner,
                                                         JetDialogIcon.Warning,
                                                         null, null, null,
                                                         JetDialogButtons.YesNo) == JetDialogResult.Yes)
                                {
                                    ChangeExpressDataSourceVersion((string)executeParameter, DataSourceType.NavisionSql);
                                }
                            }
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myNavSqlCommand;
            }
        }

        public ICommand NavSqlMultitenantCommand
        {
            get
            {
                if (myNavSqlMultitenantCommand == null)
                {
                    myNavSqlMultitenantCommand = new Command(
                        delegate(object executeParameter)
                        {
                            if (CurrentDataSource.Info.Type != DataSourceType.NavisionSqlMultitenant)
                            {
                                if (JetMessageBoxNoHeader.Show(StringResources.ChangeDataSourceTypeMessage, Owner,
                                                         JetDialogIcon.Warning,
                                                         null, null, null,
                                                         JetDialogButtons.YesNo) == JetDialogResult.Yes)
                                {
                                    ChangeExpressDataSourceVersion((string)executeParameter,
                                                                   DataSourceType.NavisionSqlMultitenant);
                                }
                            }
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myNavSqlMultitenantCommand;
            }
        }

        public ICommand NavRemoteDataServiceCommand
        {
            get
            {
                if (myNavRemoteDataServiceCommand == null)
                {
                    myNavRemoteDataServiceCommand = new Command(
                        delegate(object executeParameter)
                        {
                            if (CurrentDataSource.Info.Type != DataSourceType.NavisionRemoteDataService)
                            {
                                if (JetMessageBoxNoHeader.Show(StringResources.ChangeDataSourceTypeMessage, Owner,
                                                         JetDialogIcon.Warning,
                                                         null, null, null,
                                                         JetDialogButtons.YesNo) == JetDialogResult.Yes)
                                {
                                    ChangeExpressDataSourceVersion((string)executeParameter,
                                                                   DataSourceType.NavisionRemoteDataService);
                                }
                            }
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myNavRemoteDataServiceCommand;
            }
        }

        public ICommand GpCommand
        {
            get
            {
                if (myGpCommand == null)
                {
                    myGpCommand = new Command(
                        delegate(object executeParameter)
                        {
                            if (CurrentDataSource.Info.Type != DataSourceType.GreatPlains)
                            {
                                if (JetMessageBoxNoHeader.Show(StringResources.ChangeDataSourceTypeMessage, Owner,
                                                         JetDialogIcon.Warning,
                                                         null, null, null, JetDialogButtons.YesNo) ==
                                    JetDialogResult.Yes)
                                {
                                    ChangeExpressDataSourceVersion((string)executeParameter, DataSourceType.GreatPlains);
                                }
                            }
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myGpCommand;
            }
        }

        public ICommand GpRemoteDataServiceCommand
        {
            get
            {
                if (myGpRemoteDataServiceCommand == null)
                {
                    myGpRemoteDataServiceCommand = new Command(
                        delegate(object executeParameter)
                        {
                            if (CurrentDataSource.Info.Type != DataSourceType.GreatPlainsRemoteDataService)
                            {
                                if (JetMessageBoxNoHeader.Show(StringResources.ChangeDataSourceTypeMessage, Owner,
                                                         JetDialogIcon.Warning,
                                                         null, null, null,
                                                         JetDialogButtons.YesNo) == JetDialogResult.Yes)
                                {
                                    ChangeExpressDataSourceVersion((string)executeParameter,
                                                                   DataSourceType.GreatPlainsRemoteDataService);
                                }
                            }
                        },
                        delegate(object canExecuteParameter)
                        {
                            return true;
                        }
                    );
                }

                return myGpRemoteDataServiceCommand;
            }
        }

        public bool IsExpress
        {
            // True for the real and the simulated express mode; only the first two of the four
            // checks in IsExpressOrJetFinancials.
            get { return ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress; }
        }

        public bool IsExpressOrJetFinancials
        {
            get
            {
                return ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress ||
                       ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials;
            }
        }

        public bool IsSimulatedExpress
        {
            get { return ProductManager.Instance.IsSimulatedExpress; }
        }

        public bool IsSimplifiedRibbon
        {
            // Any edition other than Professional counts as simplified; this picks the singular or
            // plural tab caption below.
            get { return ProductManager.Instance.EditionType != EditionType.Professional; }
        }

        public string DataSourcesTabCaption
        {
            get
            {
                // The edition is read only on the first call; the result is cached in the field.
                myDataSourcesTabCaption = myDataSourcesTabCaption ??
                                          (IsSimplifiedRibbon
                                               ? StringResources.DataSourceCaption
                                               : StringResources.DataSourcesCaption);
                return myDataSourcesTabCaption;
            }
        }

        public string JetBasicsDataSourceName
        {
            get
            {
                // Reading this property first locks the value: after that the private setter
                // cannot change it.
                if (myJetBasicsDataSourceName == null)
                {
                    myJetBasicsDataSourceName = string.Format(StringResources.ProductDataSourceName, "Jet Basics");
                }
                return myJetBasicsDataSourceName;
            }
            private set
            {
                // Only the first assignment sticks. For example, if AddDataSource sets "Sales"
                // before any read, the getter returns "Sales" from then on; a later call with
                // another name is ignored.
                if (myJetBasicsDataSourceName == null)
                {
                    myJetBasicsDataSourceName = value;
                }
            }
        }

        public bool IsNoDataSource
        {
            // Reading this property can run the default lookup in CurrentDataSource, which throws
            // if the default is not in the list.
            get { return (CurrentDataSource.Info.Type == DataSourceType.NoDataSource); }
        }

        /// <summary>
        /// Set by the caller before ShowAddDataSource; when true, cancelling the add dialog closes
        /// Owner.
        /// </summary>
        public bool IsAddDataSourceDefault
        {
            get; set;
        }

        /// <summary>
        /// Set by the caller before ShowImport; when false ShowImport does nothing.
        /// </summary>
        public bool IsImportDefault
        {
            get; set;
        }

        public System.Windows.Window Owner { get; set; }

        public bool IsDataSourceEnabled
        {
            get
            {
                // Source editing is disabled while AI assist configuration is in progress on the
                // shared store.
                return !JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist;
            }
        }

        #endregion
    

        #region Constructors

        public DataSourcesViewModel(System.Windows.Window owner)
        {
            Owner = owner;
            // The lambda refreshes IsDataSourceEnabled each time the store's AI assist flag
            // changes, including the resets made in the CurrentDataSource setter.
            JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssistChanged += () => OnPropertyChanged("IsDataSourceEnabled");
        }

        #endregion

        #region Public Methods

        public void Save()
        {
            using (new WpfWaitCursor())
            {
                // Writes the shared store; nothing in the cached view models is rebuilt here.
                JetDataSourceSettings.DataSources.Save();
            }
        }

        public void ShowAddDataSource()
        {
            if (IsAddDataSourceDefault)
            {
                // The Financials modes skip the dialog and add a web service source under the
                // default caption.
                if (ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials)
                {
                    AddDataSource(StringResources.DefaultDataSourceCaption, DataSourceType.NavisionWebService);
                }
                else
                {
                    // Goes through the command so the dialog path runs, where cancelling closes
                    // Owner because IsAddDataSourceDefault is true.
                    AddDataSourceCommand.Execute(null);
                }
            }
        }

        public void ShowImport()
        {
            if (IsImportDefault)
            {
                ImportDataSources();
            }
        }

        public void ImportDataSources()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_ImportDataSources", false), false);
            // Offers XML files first and any file second.
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = $@"{StringResources.DataSourcesCaption} (*.xml)|*.xml|{StringResources.AllFilesCaption} (*.*)|*.*" };
            bool? result = openFileDialog.ShowDialog();

            // Cancelling the file dialog ends the import with no change.
            if (result == true)
            {
                try
                {
                    // Reads the names from the chosen file before the selection dialog; a
                    // BelroTiaException from this read goes to the outer catch and ends the
                    // import.
                    string[] importNames = JetDataSourceSettings.DataSources.GetNames(openFileDialog.FileName);
                    // The same selection view model is reused on every pass of the loop below, so
                    // a retry after an error shows the dialog again for the same file.
                    ImportExportDataSourcesViewModel viewModel = new ImportExportDataSourcesViewModel(importNames);

                    // Set only after a pass completes without a BelroTiaException, including when
                    // the selection dialog is cancelled.
                    bool done = false;

                    while (!done)
                    {
                        // this try is here to catch exceptions (with ShowError being the last step) before ShowDialog
                        // that would break the loop and dismiss the dialog window as all exceptions do
                        // this is done for a specific scenario but behavior should be harmless anyway
                        try
                        {
                            System.Windows.Window importWindow = new ImportExportDataSourcesWindow(viewModel, true) { Owner = Owner };
                            result = importWindow.ShowDialog();

                            if (result == true)
                            {
                                importNames = viewModel.SelectedDataSources;

                                // Because && binds tighter than ||, the import runs when nothing
                                // clashes, or when settings are not centralized and the user
                                // agrees to overwrite. With centralized settings, any clash has
                                // already been reported as an error inside the helper and the
                                // import is skipped.
                                if (!ImportOverwritesExistingDataSource(importNames) ||
                                    !JetSettings.Instance.UseCentralizedSettings &&
                                    JetMessageBoxNoHeader.Show(StringResources.OverwriteDataSourcesMessage, Owner, JetDialogIcon.Warning, null, null, null, JetDialogButtons.YesNo) == JetDialogResult.Yes)
                                {
                                    using (new WpfWaitCursor())
                                    {
                                        // The NoDataSource placeholder is not saved before the
                                        // import, so it does not end up stored alongside the
                                        // imported sources.
                                        if (JetDataSourceSettings.DataSources.Default.Type != DataSourceType.NoDataSource)
                                        {
                                            JetDataSourceSettings.DataSources.Save();
                                        }

                                        JetDataSourceSettings.DataSources.Import(openFileDialog.FileName, importNames);

                                        // If the default is still the placeholder after the
                                        // import, it is removed so only the real sources remain.
                                        if (JetDataSourceSettings.DataSources.Default.Type == DataSourceType.NoDataSource)
                                        {
                                            JetDataSourceSettings.DataSources.Delete(JetDataSourceSettings.DataSources.Default.Name);
                                        }

                                        // Clears the cached list so the next read picks up the
                                        // imported sources.
                                        ReloadDataSources();
                                        // Drops null or empty names so that index zero is a real
                                        // name; for example ["A", "", "B"] becomes ["A", "B"] and
                                        // "A" is selected.
                                        importNames = CleanUpImportDataSourceList(importNames);

                                        if (importNames.Length > 0)
                                        {
                                            SetCurrentDataSource(importNames[0]);
                                        }
                                    }
                                    JetMessageBoxNoHeader.Show(StringResources.ImportCompleteMessage, Owner, JetDialogIcon.Information, null, null, null, JetDialogButtons.OK);
                                }
                            }

                            done = true;
                        }
                        catch(BelroTiaException ex)
                        {
                            ErrorHandler.ShowError(ex);
                        }
                    }
                }
                catch (BelroTiaException ex)
                {
                    ErrorHandler.ShowError(ex);
                }
            }
        }

        #endregion

        #region Private Methods

        private string[] CleanUpImportDataSourceList(string[] importDataSourceList)
        {
            // Returns a new array; for example ["", "HR"] becomes ["HR"], and an all-empty input
            // gives an empty array.
            return importDataSourceList.Where(ds => !string.IsNullOrEmpty(ds)).ToArray();
        }

        private bool ImportOverwritesExistingDataSource(string[] importNames)
        {
            // With true, GetNames gives the same list that RemoveDataSourceCommand counts; names
            // are compared below ignoring case under the current culture.
            List<string> existingNames = new List<string>(JetDataSourceSettings.DataSources.GetNames(true));

            int index = 0;
            int overwriteCount = 0;
            // Changes behaviour: without centralized settings the first clash returns true at
            // once, with the array unchanged, so the caller can ask to overwrite; with centralized
            // settings every clash is collected and reported.
            bool collectionMode = JetSettings.Instance.UseCentralizedSettings;
            StringBuilder overwriteNames = new StringBuilder();

            foreach (string name in importNames)
            {
                if (existingNames.Contains(name, StringComparer.CurrentCultureIgnoreCase))
                {
                    if (!collectionMode)
                    {
                        return true;
                    }

                    if (overwriteNames.Length > 0)
                    {
                        overwriteNames.Append(", ");
                    }

                    // Builds a comma-separated list of the clashing names, each passed through
                    // Quote, for the error message.
                    overwriteNames.Append(name.Quote("\""));
                    // Blanks the clashing entry in the caller's array in place. For example, with
                    // "Sales" already stored, ["sales", "HR"] becomes ["", "HR"] and the count is
                    // 1.
                    importNames[index] = string.Empty;
                    ++overwriteCount;
                }

                ++index;
            }

            if (overwriteNames.Length > 0)
            {
                // One clash uses the singular message and more use the plural one; either way the
                // result is true.
                if (overwriteCount <= 1)
                {
                    JetMessageBoxNoHeader.Show(string.Format(StringResources.CannotImportDataSourceMessage, overwriteNames.ToString()), Owner, JetDialogIcon.Error, null, null, null, JetDialogButtons.OK);
                }
                else
                {
                    JetMessageBoxNoHeader.Show(string.Format(StringResources.CannotImportDataSourcesMessage, overwriteNames.ToString()), Owner, JetDialogIcon.Error, null, null, null, JetDialogButtons.OK);
                }

                return true;
            }

            // No clash in either mode.
            return false;
        }

        private void ExportDataSources()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_ExportDataSources", false), false);
            // Offers every source in the store for selection, shared ones included.
            ImportExportDataSourcesViewModel viewModel = new ImportExportDataSourcesViewModel(JetDataSourceSettings.DataSources.GetNames(true));
            System.Windows.Window exportWindow = new ImportExportDataSourcesWindow(viewModel, false) { Owner = Owner };
            // Cancelling the selection stops before anything is saved or written.
            bool? result = exportWindow.ShowDialog();

            if (result == true)
            {
                try
                {
                    //Save data sources just in case settings are stored in RDS or File.
                    JetDataSourceSettings.DataSources.Save();

                    SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = $@"{StringResources.DataSourcesCaption} (*.xml)|*.xml|{StringResources.AllFilesCaption} (*.*)|*.*" };
                    // Cancelling the save dialog after the store has been saved writes no file and
                    // shows no message.
                    result = saveFileDialog.ShowDialog();

                    if (result == true)
                    {
                        using (new WpfWaitCursor())
                        {
                            // Writes only the names ticked in the selection dialog.
                            JetDataSourceSettings.DataSources.Export(saveFileDialog.FileName, viewModel.SelectedDataSources);
                        }

                        JetMessageBoxNoHeader.Show(StringResources.ExportCompleteMessage, Owner, JetDialogIcon.Information, null, null, null, JetDialogButtons.OK);
                    }
                }
                catch (BelroTiaException ex)
                {
                    ErrorHandler.ShowError(ex);
                }
            }
        }

        private void ExportFavoriteTables()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_ExportFavoriteTables", false), false);
            // The file filter has no caption text, and the .xml extension is added when the user
            // types none.
            var dialog = new SaveFileDialog
            {
                Filter = "(*.xml)|*.xml",
                Title = StringResources.ExportFavoriteTablesCaption,
                AddExtension = true,
                DefaultExt = ".xml"
            };

            var result = dialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    var fileName = dialog.FileName;
                    // Uses the selected source, not the default one.
                    var dataSourceInfo = CurrentDataSource.Info;
                    using (new WpfWaitCursor())
                    {
                        // With centralized metadata the table list is written from memory as UTF-8
                        // XML; otherwise the per-source file on disk is copied.
                        if (dataSourceInfo.UseCentralizedMetadata)
                        {
                            var writer = new System.Xml.XmlTextWriter(fileName, Encoding.UTF8);
                            try
                            {
                                dataSourceInfo.FavoriteTables.Write(writer);
                            }
                            finally
                            {
                                // Closing in finally releases the file even when writing fails.
                                writer.Close();
                            }
                        }
                        else
                        {
                            // If no favorite tables file exists, no file is written, yet the
                            // success message below is still shown.
                            if (File.Exists(dataSourceInfo.FavoriteTablesPath))
                            {
                                // The third argument overwrites a file the user picked in the save
                                // dialog.
                                File.Copy(dataSourceInfo.FavoriteTablesPath, fileName, true);
                            }
                        }
                    }

                    JetMessageBoxNoHeader.Show(StringResources.FavoriteTablesSuccessfullyExportedMessage, Owner,
                                         JetDialogIcon.Information,
                                         null, null, null,
                                         JetDialogButtons.OK);
                }
                catch (Exception ex)
                {
                    ErrorHandler.ShowError(ex);
                }
            }
        }

        private ObservableCollection<DataSourceViewModel> GetDataSources()
        {
            using (new WpfWaitCursor())
            {
                List<DataSourceViewModel> dataSourceViewModels = new List<DataSourceViewModel>();

                foreach (DataSourceInfo dataSourceInfo in JetDataSourceSettings.DataSources)
                {
                    // Each case casts to the concrete info class for its type; an info object of
                    // another class throws InvalidCastException. Several types share one view
                    // model, and Owner goes only to the GP, Warehouse and ADO view models.
                    switch (dataSourceInfo.Type)
                    {
                        case DataSourceType.Navision:
                            dataSourceViewModels.Add(new NavCFrontViewModel((NavCFrontDataSourceInfo)dataSourceInfo));
                            break;
                        case DataSourceType.GreatPlains:
                            dataSourceViewModels.Add(new GpViewModel((GpDataSourceInfo)dataSourceInfo, Owner));
                            break;
                        case DataSourceType.Warehouse:
                            dataSourceViewModels.Add(new WarehouseViewModel((WarehouseDataSourceInfo)dataSourceInfo, Owner));
                            break;
                        case DataSourceType.WarehouseRemoteDataService:
                            dataSourceViewModels.Add(new WarehouseRemoteServiceViewModel((WarehouseRemoteServiceDataSourceInfo)dataSourceInfo));
                            break;
                        case DataSourceType.Cube:
                            dataSourceViewModels.Add(new CubeViewModel((CubeDataSourceInfo)dataSourceInfo));
                            break;
                        case DataSourceType.NavisionWebService:
                        case DataSourceType.BusinessCentralWebServicesOnPrem:
                        case DataSourceType.BusinessCentralWebServicesCloud:
                            dataSourceViewModels.Add(new NavWebServiceViewModel((NavDataSourceInfoBase)dataSourceInfo));
                            break;
                        case DataSourceType.NavisionSql: 
                        case DataSourceType.NavisionSqlMultitenant:
                        case DataSourceType.BusinessCentralSql:
                        case DataSourceType.BusinessCentralSqlMultitenant:
                            dataSourceViewModels.Add(new NavSqlViewModel((NavSqlDataSourceInfo)dataSourceInfo));
                            break;
                        case DataSourceType.NavisionRemoteDataService:
                            dataSourceViewModels.Add(new NavRemoteServiceViewModel((NavRemoteServiceDataSourceInfo)dataSourceInfo));
                            break;
                        case DataSourceType.NoDataSource:
                            dataSourceViewModels.Add(new NoDataSourceViewModel((NoDataSourceInfo)dataSourceInfo));
                            break;
                        case DataSourceType.GreatPlainsRemoteDataService:
                            dataSourceViewModels.Add(new GpRemoteServiceViewModel((GpRemoteServiceDataSourceInfo)dataSourceInfo));
                            break;
                        case DataSourceType.CloudConnector:
                            dataSourceViewModels.Add(new CloudConnectorViewModel((CloudConnectorDataSourceInfo)dataSourceInfo));
                            break;
                        case DataSourceType.SynapseWithFandSC:
                            dataSourceViewModels.Add(new SynapseWithFandSCViewModel((SynapseWithFandSCDataSourceInfo)dataSourceInfo));
                            break;
                        // Every type not listed above is treated as an ADO source.
                        default:
                            dataSourceViewModels.Add(new AdoViewModel((AdoDataSourceInfo)dataSourceInfo, Owner));
                            break;
                    }
                }

                return new ObservableCollection<DataSourceViewModel>(dataSourceViewModels);
            }
        }

        private DataSourceViewModel GetDefaultDataSource()
        {
            // Matches on exact, case-sensitive name equality, unlike the case-insensitive check
            // during import; First throws if nothing matches.
            return DataSources.First(dataSource => dataSource.Info.Name == JetDataSourceSettings.DataSources.Default.Name);
        }

        private void SetDefault(DataSourceViewModel currentDataSource)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_SetDefault", false), false);
            // Updates the store only; nothing is saved here.
            JetDataSourceSettings.DataSources.SetDefault(currentDataSource.Info.Name);
        }

        private void RemoveDataSource()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_RemoveDataSource", false), false);
            // Counts the cached view models, while CanExecute counts the store's names.
            if (DataSources.Count == 1)
            {
                //This should never occur given CanExecute logic, just a fail safe.
                JetMessageBoxNoHeader.Show(string.Format(StringResources.CannotRemoveLastDataSourceMessage, CurrentDataSource.Info.Name), Owner, JetDialogIcon.Error, null, null, null, JetDialogButtons.OK);
            }
            else if (JetMessageBoxNoHeader.Show(string.Format(StringResources.DeleteDataSourceConfirmMessage, CurrentDataSource.Info.Name),
                                         Owner,
                                         JetDialogIcon.Warning,
                                         null,
                                         null,
                                         null,
                                         JetDialogButtons.YesNo) == JetDialogResult.Yes)
            {
                using (new WpfWaitCursor())
                {
                    // Only the plain web service type is checked for a linked AI collection; for
                    // other types no collection is deleted.
                    if (CurrentDataSource.Info.Type == DataSourceType.NavisionWebService)
                    {
                        var dataSourceInfo = (NavWebServiceDataSourceInfo)CurrentDataSource.Info;
                        // The empty string is converted to SettingValue so the comparison uses
                        // that type's operator; the collection is deleted only when an id is set.
                        if (dataSourceInfo.AICollectionId != (SettingValue<string>)string.Empty)
                        {
                            AiAssistManager.DeleteCollection((string)dataSourceInfo.AICollectionId);
                        }
                    }

                    // The order matters: delete and save, rebuild the list, select whatever the
                    // store now reports as default, then set it as default again explicitly; this
                    // last step also logs the SetDefault click event.
                    JetDataSourceSettings.DataSources.Delete(CurrentDataSource.Info.Name);
                    JetDataSourceSettings.DataSources.Save();
                    ReloadDataSources();
                    SetCurrentDataSource(GetDefaultDataSource().Info.Name);
                    SetDefault(CurrentDataSource);
                }
            }
        }

        private void AddDataSource()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_AddDataSource", false), false);
            // The dialog's arguments come from the current license token.
            AddNewDataSourceViewModel viewModel = new AddNewDataSourceViewModel(false, LicenseManager.Instance.GetTokenCopy(), true, null);
            AddNewDataSourceWindow wdw = new AddNewDataSourceWindow { DataContext = viewModel, Owner = Owner };
            wdw.ShowDialog();

            // A closed or cancelled dialog leaves DialogResult false or null, and nothing is
            // added.
            if (wdw.DialogResult.HasValue && wdw.DialogResult.Value)
            {
                using (new WpfWaitCursor())
                {
                    AddDataSource(wdw.DataSourceName, wdw.DataSourceType);
                }
            }
            else
            {
                if (IsAddDataSourceDefault)
                {
                    // When the window was opened just to add a source, cancelling closes the whole
                    // window.
                    Owner.Close();
                }
            }
        }

        private void AddDataSource(string dataSourceName, DataSourceType dataSourceType)
        {
            // Records the first added name for ChangeExpressDataSourceVersion; after the first
            // assignment or read this call has no effect.
            JetBasicsDataSourceName = dataSourceName;

            DataSourceInfo newDataSource = DataSourceInfo.Create(dataSourceName, dataSourceType, false);
            JetDataSourceSettings.DataSources.Add(newDataSource);

            // Runs before any reload, so it checks the previously selected entry; if that was the
            // placeholder, the initial placeholder is removed from the store.
            if (IsNoDataSource)
            {
                JetDataSourceSettings.DataSources.Delete(JetDataSourceSettings.InitialDataSourceName);
            }

            try
            {
                JetDataSourceSettings.DataSources.Save();
            }
            catch
            {
                // On a failed save the store is reloaded to drop the unsaved add, and the
                // exception is rethrown.
                JetDataSourceSettings.DataSources.Reload();
                throw;
            }
            finally
            {
                // Runs whether or not the save succeeded, so the list always matches the store as
                // it now stands.
                ReloadDataSources();
            }

            // Not reached when the save throws, so the selection is then left unchanged.
            SetCurrentDataSource(dataSourceName);

            if (dataSourceType == DataSourceType.NavisionWebService)
            {
                // Only for Windows authentication: the selected view model moves to its second
                // page, which must exist or ElementAt throws.
                if (newDataSource is NavWebServiceDataSourceInfo navDs && navDs.AuthenticationType.Value == NavWebServiceAuthenticationType.Windows)
                {
                    CurrentDataSource.CurrentPage = CurrentDataSource.Pages.ElementAt(1);

                    try
                    {
                        JetDataSourceSettings.DataSources.Save();
                        // The main settings are saved too; if either save fails both stores are
                        // reloaded and the exception is rethrown.
                        JetSettings.Instance.Save(false);
                    }
                    catch
                    {
                        JetDataSourceSettings.DataSources.Reload();
                        JetSettings.Instance.Reload();
                        throw;
                    }
                }
            }
        }

        private void ReloadDataSources()
        {
            using (new WpfWaitCursor())
            {
                // Disposes a snapshot of the entries before clearing them, so the loop never runs
                // over the collection it empties.
                DataSources.ToList().ForEach(dataSource => dataSource.Dispose());
                DataSources.Clear();

                // Bindings then read DataSources again, and the empty cache makes the getter
                // rebuild it from the store.
                OnPropertyChanged("DataSources");
            }
        }

        private void CopyDataSource()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_CopyDataSource", false), false);
            // The dialog is opened in copy mode with the current type and name.
            AddNewDataSourceViewModel viewModel = new AddNewDataSourceViewModel(CurrentDataSource.Info.Type, CurrentDataSource.Info.Name, NewDataSourceOperationType.Copy);
            AddNewDataSourceWindow wdw = new AddNewDataSourceWindow { DataContext = viewModel, Owner = Owner };
            wdw.ShowDialog();

            if (wdw.DialogResult.HasValue && wdw.DialogResult.Value)
            {
                using (new WpfWaitCursor())
                {
                    // The copy returned by the store is what gets selected after the reload.
                    DataSourceInfo newDataSource = JetDataSourceSettings.DataSources.Copy(CurrentDataSource.Info, wdw.DataSourceName);
                    JetDataSourceSettings.DataSources.Save();
                    ReloadDataSources();
                    SetCurrentDataSource(newDataSource.Name);
                }
            }
        }

        private void RenameDataSource()
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("DataSourceSettings_RenameDataSource", false), false);
            // Same dialog in rename mode; the store returns the renamed info, whose name is then
            // selected.
            AddNewDataSourceViewModel viewModel = new AddNewDataSourceViewModel(CurrentDataSource.Info.Type, CurrentDataSource.Info.Name, NewDataSourceOperationType.Rename);
            AddNewDataSourceWindow wdw = new AddNewDataSourceWindow { DataContext = viewModel, Owner = Owner };
            wdw.ShowDialog();

            if (wdw.DialogResult.HasValue && wdw.DialogResult.Value)
            {
                using (new WpfWaitCursor())
                {
                    DataSourceInfo newDataSource = JetDataSourceSettings.DataSources.Rename(CurrentDataSource.Info, wdw.DataSourceName);
                    JetDataSourceSettings.DataSources.Save();
                    ReloadDataSources();
                    SetCurrentDataSource(newDataSource.Name);
                }
            }
        }

        private void SetCurrentDataSource(string dataSourceName)
        {
            // Exact name match; throws if the name is not in the rebuilt list, so callers reload
            // first.
            CurrentDataSource = DataSources.First(dataSource => dataSource.Info.Name == dataSourceName);
        }

        private bool CanSetDefault()
        {
            // Reads CurrentDataSource, which can run the default lookup.
            return !CurrentDataSource.IsDefault;
        }

        private void ChangeExpressDataSourceVersion(string name, DataSourceType type)
        {
            using (new WpfWaitCursor())
            {
                // The new source first gets the name from the command parameter, then the old
                // default is deleted, which in this flow is the source being replaced.
                DataSourceInfo newDataSource = DataSourceInfo.Create(name, type, false);
                JetDataSourceSettings.DataSources.Add(newDataSource);
                JetDataSourceSettings.DataSources.Delete(JetDataSourceSettings.DataSources.Default.Name);

                // DataSources is still the cached list built before the deletion, so its first
                // entry shows the old state. For example, with an old first source "Sales" and the
                // name field not yet set, the field becomes "Sales".
                if (DataSources.Any() && DataSources[0].Name != JetDataSourceSettings.InitialDataSourceName)
                {
                    JetBasicsDataSourceName = DataSources[0].Name;
                }

                // Renaming to the recorded name lets the new type keep the old name; if the getter
                // ran first, the formatted default name is used.
                JetDataSourceSettings.DataSources.Rename(newDataSource, JetBasicsDataSourceName);
                JetDataSourceSettings.DataSources.Save();
                ReloadDataSources();
                // Selects by newDataSource.Name after the rename and reload; the store's Rename
                // result is not used.
                SetCurrentDataSource(newDataSource.Name);
            }
        }

        #endregion
    }
}
