/*
 * Drives the wizard step where the user picks a data source, then a company if that source has
 * them, then a table. Setting DataSourceInfo reloads the company list and sets Company to the
 * source's default, and setting Company in turn reloads the table list, so one assignment cascades
 * through both loaders synchronously. Each loader opens and closes its own data source through
 * DataSourceManager. IsBusy and the wait cursor are raised while loading and feed
 * IsCompanyDropdownDisabled. StoreValues takes a snapshot of the selection, RestoreValues puts it
 * back, and ValuesChanged compares the current selection with that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using TalbeTia.UI;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Framework;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class DataSourceStepViewModel : StepViewModel
    {
        #region Fields
        ObservableCollection<TableViewModel> myTables;
        DataSourceInfo myDataSourceInfo;
        /// <summary>
        /// Lazily opened data source behind the DataSource property; once nulled, the next read
        /// opens one by the current name.
        /// </summary>
        ITelrirexDataSource myDataSource;
        string myCompany;
        TableViewModel myTable;
        bool myIsBusy;
        ObservableCollection<string> myCompanies;
        bool myIsMaxFilterWarningVisible;
        /// <summary>
        /// Copy of Companies taken by StoreValues, used by RestoreValues to rebuild the list
        /// without reloading it.
        /// </summary>
        List<string> myPreviousCompanies;
        bool myIsCompanyDropdownDisabled;
        #endregion Fields

        #region Public Properties
        public TelrirexDataSourceSettings DataSources { get { return TelrirexDataSourceSettings.DataSources; } }
        public DataSourceInfo DataSourceInfo
        {
            get { return myDataSourceInfo; }
            set
            {
                if(myDataSourceInfo != value)
                {
                    myDataSourceInfo = value;

                    // The limit message is recomputed on every data source change; CanAddItem is
                    // the delegate given to the constructor.
                    ErrorText = !CanAddItem() ? StringResources.MaximumFilterCountReachedMessage : string.Empty;

                    //We need to reset the data source so that it's refreshed with the correct name (the data source name might have changed)
                    //For ex: We changed an Excel file to an XML file. In this case, the name of the data source needs to change
                    myDataSource = null;
                    OnPropertyChanged(nameof(DataSourceInfo));
                    // SupportsCompanies raises no change notification of its own, so
                    // AllowCompanySelection is raised by hand after it is updated; a null info
                    // yields false.
                    SupportsCompanies = value?.SupportsCompanies ?? false;
                    OnPropertyChanged(nameof(AllowCompanySelection));
                    // LoadCompanies sets Company, and that setter loads the tables, so this line
                    // refreshes both lists.
                    LoadCompanies();
                }
            }
        }
        public ObservableCollection<string> Companies
        {
            get { return myCompanies ?? (myCompanies = new ObservableCollection<string>()); }
        }
        public bool SupportsCompanies { get; set; }

        /// <summary>
        /// Selection is only offered when the settings hold more than one data source.
        /// </summary>
        public bool AllowDataSourceSelection { get { return DataSources.Count > 1; } }
        /// <summary>
        /// True only for a company-aware source with at least two companies; with a single company
        /// there is nothing to choose.
        /// </summary>
        public bool AllowCompanySelection { get { return SupportsCompanies && Companies.Count > 1; } }
        public string Company
        {
            get { return myCompany; }
            set
            {
                if(myCompany != value)
                {
                    myCompany = value;

                    ErrorText = !CanAddItem() ? StringResources.MaximumFilterCountReachedMessage : string.Empty;

                    // The table is cleared through the field, so Table is raised by hand on the
                    // next lines before LoadTables refills Tables.
                    myTable = null;
                    OnPropertyChanged(nameof(Company));
                    OnPropertyChanged(nameof(Table));
                    LoadTables();
                }
            }
        }
        public ObservableCollection<TableViewModel> Tables
        {
            get { return myTables ?? (myTables = new ObservableCollection<TableViewModel>()); }
        }
        public TableViewModel Table
        {
            get { return myTable; }
            set
            {
                if(myTable != value)
                {
                    myTable = value;
                    OnPropertyChanged(nameof(Table));
                }
            }
        }
        public bool IsBusy
        {
            get { return myIsBusy; }
            set
            {
                if(myIsBusy != value)
                {
                    myIsBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                    // The dropdown is disabled only while loading or while the filter-limit
                    // warning shows, and only if the current company equals the default company of
                    // the default data source. For example, IsBusy true with Company equal to that
                    // default gives true; with any other company it gives false.
                    IsCompanyDropdownDisabled = (myIsBusy || IsMaxFilterWarningVisible) && Company == TelrirexDataSourceSettings.DataSources.Default?.DefaultCompany;
                }
            }
        }
        public bool IsCompanyDropdownDisabled
        {
            get { return myIsCompanyDropdownDisabled; }
            set
            {
                if(myIsCompanyDropdownDisabled != value)
                {
                    myIsCompanyDropdownDisabled = value;
                    OnPropertyChanged(nameof(IsCompanyDropdownDisabled));
                }
            }
        }
        public bool IsMaxFilterWarningVisible
        {
            get { return myIsMaxFilterWarningVisible; }
            set
            {
                if(myIsMaxFilterWarningVisible != value)
                {
                    myIsMaxFilterWarningVisible = value;
                    OnPropertyChanged(nameof(IsMaxFilterWarningVisible));
                    // Same rule as in IsBusy, recomputed here so that a change to either flag
                    // updates it.
                    IsCompanyDropdownDisabled = (IsBusy || myIsMaxFilterWarningVisible) && Company == TelrirexDataSourceSettings.DataSources.Default?.DefaultCompany;
                }
            }
        }
        #endregion Public Properties

        #region Public Properties
        public DataSourceInfo PreviousDataSourceInfo { get; private set; }
        public string PreviousCompany { get; private set; }
        public TableViewModel PreviousTable { get; private set; }
        #endregion Public Properties

        #region Properties
        /// <summary>
        /// Opened on first read and kept until DataSourceInfo changes; LoadTables reads it only
        /// after checking that DataSourceInfo is not null.
        /// </summary>
        ITelrirexDataSource DataSource { get { return myDataSource ?? (myDataSource = DataSourceManager.Instance.OpenDataSource(DataSourceInfo.Name, false)); } }
        Func<bool> CanAddItem { get; set; }
        List<string> PreviousCompanies { get { return myPreviousCompanies ?? (myPreviousCompanies = new List<string>()); } }
        #endregion Properties

        #region C'Tors
        public DataSourceStepViewModel(Func<bool> canAddItem)
            : base(StringResources.DataSourceCaption, "", StringResources.DataSourcePageCaption, StringResources.DataSourcePageMessage)
        {
            CanAddItem = canAddItem ?? throw new ArgumentNullException(nameof(canAddItem));
            // CanAddItem must be assigned first because the DataSourceInfo setter calls it; this
            // assignment also loads companies and tables for the default source during
            // construction.
            DataSourceInfo = TelrirexDataSourceSettings.DataSources.Default;
        }
        #endregion C'Tors

        #region Methods
        public void StoreValues()
        {
            PreviousDataSourceInfo = DataSourceInfo;
            
            PreviousCompany = Company;
            
            PreviousTable = Table;
            PreviousCompanies.Clear();
            // The companies are copied rather than referenced, since later loads clear and refill
            // the same collection.
            PreviousCompanies.AddRange(Companies);
        }
        public void RestoreValues()
        {
            // Order matters here. This setter reloads companies and resets Company to the default,
            // so the saved company list and company are put back afterwards. Table goes last
            // because the Company setter and LoadTables both clear it. If the info equals the
            // current one, the setter does nothing and nothing is reloaded.
            DataSourceInfo = PreviousDataSourceInfo;
            Companies.Clear();
            Companies.AddRange(PreviousCompanies);
            Company = PreviousCompany;
            Table = PreviousTable;
        }
        public bool ValuesChanged()
        {
            // A table change counts only when a previous table was stored. With PreviousTable
            // null, picking a table alone returns false; with PreviousTable T1 and Table T2 it
            // returns true.
            return DataSourceInfo != PreviousDataSourceInfo ||
                Company != PreviousCompany ||
                (!(Table == PreviousTable || PreviousTable == null));
        }
        #endregion Methods

        #region Private Methods
        void LoadTables()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            IsBusy = true;
            try
            {
                if(DataSourceInfo != null)
                {
                    // A company-aware source needs a non-empty company before its schema is read;
                    // otherwise the table list is left as it was.
                    if(!DataSourceInfo.SupportsCompanies || (DataSourceInfo.SupportsCompanies && !string.IsNullOrEmpty(Company)))
                    {
                        // The cached DataSource is read only for its name; the schema comes from a
                        // fresh instance, which the finally below closes.
                        ITelrirexDataSource dataSource = DataSourceManager.Instance.OpenDataSource(DataSource.Info.Name, false);
                        try
                        {
                            Tables.Clear();
                            if(dataSource.Info.SupportsCompanies)
                                dataSource.OpenCompany(Company);
                            // Each schema table is wrapped in a TableViewModel, and the selection
                            // is cleared because the old table may not be in the new list.
                            Tables.AddRange(dataSource.Schema.Tables.Select(t => new TableViewModel(t)));
                            Table = null;
                        }
                        catch(Exception ex)
                        {
                            // On failure the list is emptied so that no tables from the previous
                            // source remain, and the error is shown to the user rather than
                            // rethrown.
                            Tables.Clear();
                            ErrorHandler.ShowError(ex);
                        }
                        finally
                        {
                            if(dataSource != null)
                                dataSource.Close();
                        }
                    }
                }
            }
            finally
            {
                // Runs even when no load happened, so the busy state and the cursor are always
                // restored.
                IsBusy = false;
                Mouse.OverrideCursor = null;
            }
        }
        void LoadCompanies()
        {
            // Returns before touching the cursor or IsBusy, leaving Companies and Company
            // unchanged.
            if(DataSourceInfo == null)
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            IsBusy = true;
            try
            {
                ITelrirexDataSource dataSource = DataSourceManager.Instance.OpenDataSource(DataSourceInfo.Name, false);
                try
                {
                    Companies.Clear();
                    if (DataSourceInfo.SupportsCompanies)
                    {
                        // A source without companies keeps an empty list, which keeps
                        // AllowCompanySelection false.
                        Companies.AddRange(dataSource.GetCompanies());
                    }
                    // This assignment runs LoadTables within this call, while the data source
                    // opened here is still open. If DefaultCompany equals the current Company, the
                    // setter does nothing and the tables are not reloaded.
                    Company = DataSourceInfo.DefaultCompany;
                }
                finally
                {
                    // Closed only when still open; the AllowCompanySelection notification follows
                    // in any case because the company count may have changed.
                    if(dataSource != null && dataSource.State == DataSourceState.Open)
                    {
                        dataSource.Close();
                    }
                    OnPropertyChanged(nameof(AllowCompanySelection));
                }
            }
            catch(Exception ex)
            {
                // Both lists are emptied so the view shows no stale companies or tables for a
                // source that failed to load.
                Companies.Clear();
                Tables.Clear();
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                IsBusy = false;
                Mouse.OverrideCursor = null;
            }
        }
        #endregion Private Methods
    }
}
