/*
 * Backs the connection page of the updater. It lets the user pick a saved Great Plains data
 * source, edit its server, credentials and Dynamics database, and choose a company. The server,
 * database, authentication, user and password properties read and write straight through to
 * CurrentDataSource. Editing them sets the ReloadCompanies and ReloadAvailableDatabases flags
 * instead of querying at once. The Companies and AvailableDatabases getters run the query on their
 * next read, which the view triggers by calling UpdateCompanyList or UpdateAvailableDatabasesList.
 * The DataSource connection is created on demand from CurrentDataSource and is disposed after each
 * company query or when the view model is disposed.
 */
using TalbeTia.UI;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared.Ado;
using Telrirex.Framework;
using Telrirex.GpUpdater.Resources;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telrirex.GpUpdater.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class GpConnectionViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Backing field for CurrentDataSource. It is filled lazily, either by its own getter or
        /// through the setter when DataSources first loads.
        /// </summary>
        private GpDataSourceInfo myCurrentDataSource;
        public GpDataSourceInfo CurrentDataSource
        {
            get
            {
                // On the first read, DataSources loads the list, and its getter already assigns
                // CurrentDataSource through the setter. The FirstOrDefault here therefore only
                // matters if the list loads empty.
                if (myCurrentDataSource == null)
                {
                    myCurrentDataSource = DataSources.FirstOrDefault();
                }
                return myCurrentDataSource;
            }
            set
            {
                myCurrentDataSource = value;
                OnPropertyChanged("CurrentDataSource");
                // Switching the source refreshes every bound connection field and flags both the
                // company and the database lists for reload.
                UpdateConnectionInfo();
            }
        }

        private List<GpDataSourceInfo> myDataSources;
        public IEnumerable<GpDataSourceInfo> DataSources
        {
            get
            {
                if (myDataSources == null)
                {
                    // On this first load, the assignment below goes through the CurrentDataSource
                    // setter, so it also raises change notifications and sets both reload flags.
                    myDataSources = LoadDataSources();
                    CurrentDataSource = myDataSources.FirstOrDefault();
                }

                return myDataSources;
            }
        }

        private List<string> myCompanies;
        public IEnumerable<string> Companies
        {
            get
            {
                // Until a reload is flagged, the list stays empty. The first DataSources load
                // flags it, because that load runs UpdateConnectionInfo.
                if (myCompanies == null)
                {
                    myCompanies = new List<string>();
                }

                if (ReloadCompanies)
                {
                    // LoadCompanies opens a connection and resets CurrentCompany, so each flagged
                    // reload puts the selection back to the all-companies entry.
                    myCompanies = LoadCompanies();
                    ReloadCompanies = false;
                }

                return myCompanies;
            }
        }

        private string myCurrentCompany;
        public string CurrentCompany
        {
            get
            {
                return myCurrentCompany;
            }
            set
            {
                if (myCurrentCompany != value)
                {
                    myCurrentCompany = value;

                    // The all-companies caption is a display entry only and is never stored as the
                    // data source's default company.
                    if (myCurrentCompany != StringResources.AllCompaniesCaption)
                    {
                        CurrentDataSource.DefaultCompany = myCurrentCompany;
                    }

                    OnPropertyChanged("CurrentCompany");
                }
            }
        }

        public string DynamicsDb
        {
            get => CurrentDataSource.DynamicsDb;
            set
            {
                if (CurrentDataSource.DynamicsDb != value)
                {
                    CurrentDataSource.DynamicsDb = value;
                    OnPropertyChanged("DynamicsDb");
                    // Only the company list depends on the database name. The server's database
                    // list is left alone.
                    ReloadCompanies = true;
                }
            }
        }

        public bool UseWindowsAuthentication
        {
            get => CurrentDataSource.WindowsAuthentication;
            set
            {
                // Unlike the other setters, this one has no equality check, so assigning the same
                // value still raises the notification and flags both reloads.
                CurrentDataSource.WindowsAuthentication = value;
                OnPropertyChanged("UseWindowsAuthentication");
                ReloadAvailableDatabases = true;
                ReloadCompanies = true;
            }
        }

        public string UserName
        {
            get => CurrentDataSource.UserId;
            set
            {
                if (CurrentDataSource.UserId != value)
                {
                    CurrentDataSource.UserId = value;
                    OnPropertyChanged("UserName");
                    ReloadCompanies = true;
                    ReloadAvailableDatabases = true;
                }
            }
        }

        public string Password
        {
            get => CurrentDataSource.Password;
            set
            {
                if (CurrentDataSource.Password != value)
                {
                    CurrentDataSource.Password = value;
                    OnPropertyChanged("Password");
                    ReloadAvailableDatabases = true;
                    ReloadCompanies = true;
                }
            }
        }

        private ObservableCollection<string> myAvailableDatabases;
        public ObservableCollection<string> AvailableDatabases
        {
            get
            {
                if (myAvailableDatabases == null)
                {
                    myAvailableDatabases = new ObservableCollection<string>();
                }

                if (ReloadAvailableDatabases)
                {
                    // The collection is replaced rather than edited. Bindings only see the new
                    // list after AvailableDatabases raises PropertyChanged, which
                    // UpdateAvailableDatabasesList does.
                    myAvailableDatabases = new ObservableCollection<string>(DatabaseUtility.GetSqlDatabases(this.Server));
                    ReloadAvailableDatabases = false;
                }

                return myAvailableDatabases;
            }
        }

        public string Server
        {
            get => CurrentDataSource.Server;
            set
            {
                if (CurrentDataSource.Server != value)
                {
                    CurrentDataSource.Server = value;
                    OnPropertyChanged("Server");
                    ReloadAvailableDatabases = true;
                    ReloadCompanies = true;
                }
            }
        }

        private GpDataSource myDataSource;
        public GpDataSource DataSource
        {
            get
            {
                // A missing or disposed connection is rebuilt from whatever CurrentDataSource
                // holds at that moment. Edits made since the last company query therefore take
                // effect on the next access.
                if (myDataSource == null || myDataSource.Disposed)
                {
                    myDataSource = (GpDataSource)TelrirexDataSourceFactory.CreateDataSource(CurrentDataSource, false, null);
                }

                return myDataSource;
            }
            set
            {
                myDataSource = value;
            }
        }

        #region View states

        private bool myIsRunning;
        public bool IsRunning
        {
            get => myIsRunning;
            set
            {
                if (myIsRunning != value)
                {
                    myIsRunning = value;
                    OnPropertyChanged("IsRunning");
                }
            }
        }

        private bool myIsDataSourceSelectionVisible;
        public bool IsDataSourceSelectionVisible
        {
            get => myIsDataSourceSelectionVisible;
            private set
            {
                myIsDataSourceSelectionVisible = value;
                OnPropertyChanged("IsDataSourceSelectionVisible");
            }
        }

        #endregion

        private bool ReloadCompanies { get; set; }
        private bool ReloadAvailableDatabases { get; set; }
        /// <summary>
        /// Guards Dispose(bool) so that repeated calls, or the finalizer running after Dispose, do
        /// nothing a second time.
        /// </summary>
        private bool Disposed { get; set; }

        #region Constructors

        public GpConnectionViewModel()
        {
            // myCurrentCompany starts as null, so this assignment passes the inequality check and
            // raises the notification. It is equal to the caption, so nothing is written to a data
            // source.
            this.CurrentCompany = StringResources.AllCompaniesCaption;
        }

        #endregion

        #region Public Methods

        public void UpdateCompanyList()
        {
            OnPropertyChanged("Companies");
        }

        public void UpdateAvailableDatabasesList()
        {
            OnPropertyChanged("AvailableDatabases");
        }

        public void CloseConnection()
        {
            // This goes through the property, so if no open connection exists the getter builds
            // one first and this call disposes it.
            DataSource.Dispose();
        }

        #endregion

        #region Helper Methods

        private List<GpDataSourceInfo> LoadDataSources()
        {
            var userDefinedSources = new List<GpDataSourceInfo>();

            try
            {
                TelrirexDataSourceSettings.DataSources.Reload();
                // Only entries of the GreatPlains type are kept. Any failure while reloading or
                // filtering the settings is swallowed, leaving whatever was added so far.
                userDefinedSources.AddRange(TelrirexDataSourceSettings.DataSources.Where(ds => ds.Type == DataSourceType.GreatPlains).Cast<GpDataSourceInfo>());
            }
            catch (Exception)
            {
                // Do nothing
            }
            finally
            {
                // The finally block always appends the blank user-defined entry, so the list is
                // never empty. For example, two saved sources give a count of 3 and show the
                // selector, while none give a count of 1 and hide it.
                userDefinedSources.Add(new GpDataSourceInfo(GpUpdaterResources.UserDefinedCaption, false));
                IsDataSourceSelectionVisible = userDefinedSources.Count > 1;
            }

            return userDefinedSources;
        }

        private List<string> LoadCompanies()
        {
            // The all-companies entry is always first, so the list holds at least that entry even
            // when the query fails.
            List<string> companies = new List<string> { StringResources.AllCompaniesCaption };
            CurrentCompany = StringResources.AllCompaniesCaption;

            try
            {
                DataSource.Open();
                companies.AddRange(DataSource.GetCompanies());
                // The connection is closed and cleared after each query, so the next DataSource
                // access opens a fresh one.
                DataSource.Dispose();
                DataSource = null;
            }
            catch (BelroTiaException ex)
            {
                // Only BelroTiaException is caught here; others propagate to the dispatcher
                // handler. The field is checked rather than the property, so no new data source is
                // created just to dispose it.
                ErrorHandler.Handle(ex);
                if (myDataSource != null)
                {
                    myDataSource.Dispose();
                    myDataSource = null;
                }
            }

            return companies;
        }

        private void UpdateConnectionInfo()
        {
            // The setters for these properties are bypassed here. Only notifications are raised,
            // so bindings re-read the values from the newly selected source.
            OnPropertyChanged("Server");
            OnPropertyChanged("DynamicsDb");
            OnPropertyChanged("UseWindowsAuthentication");
            OnPropertyChanged("UserName");
            OnPropertyChanged("Password");
            ReloadCompanies = true;
            ReloadAvailableDatabases = true;
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // The managed connection is only released on the explicit Dispose path. The
                    // finalizer path passes false and leaves it alone.
                    myDataSource?.Dispose();
                }

                Disposed = true;
            }
        }

        ~GpConnectionViewModel()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        #endregion
    }
}
