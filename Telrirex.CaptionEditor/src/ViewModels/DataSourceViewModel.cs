/*
 * Wraps one ADO data source for the caption editor. It lists the source's companies, or a single
 * connection when the source has no companies, and records which connection and language pairs
 * were edited so they can be saved. The company list is built the first time Companies is read:
 * that opens the source, builds the connection view models, picks a current one and closes the
 * source again. Each connection's Changed event feeds CompanyChanged, which adds a pair to the
 * change list. Save works through that list, and HasChanged reports whether anything is still
 * pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using TalbeTia;
using TalbeTia.UI;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.CaptionEditor.ViewModels
{
    class DataSourceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set while the companies load and afterwards by the view; every assignment raises
        /// PropertyChanged, even when the value does not change.
        /// </summary>
        private ConnectionViewModel myCurrentCompany;

        private ObservableCollection<ConnectionViewModel> myCompanies;
        /// <summary>
        /// Pending saves, one per distinct connection and language pair; the list is created on
        /// demand through ChangedList.
        /// </summary>
        private List<KeyValuePair<ConnectionViewModel, LanguageViewModel>> myChangedList;

        public bool SupportsCompanies
        {
            get { return DataSource.SupportsCompanies; }
        }

        public ObservableCollection<ConnectionViewModel> Companies
        {
            get
            {
                // Loading runs only once, on the first read, and hooks CompanyChanged on each
                // connection loaded here.
                if (myCompanies == null)
                {
                    myCompanies = GetConnections();
                    myCompanies.ForEach(connection => connection.Changed += CompanyChanged);
                }
                return myCompanies;
            }
        }

        public ConnectionViewModel CurrentCompany
        {
            get { return myCurrentCompany; }
            set
            {
                myCurrentCompany = value;
                OnPropertyChanged("CurrentCompany");
            }
        }

        public string Name
        {
            get { return DataSource.Name; }
        }

        public bool HasChanged
        {
            // True while at least one edited pair has not been saved successfully.
            get { return ChangedList.Count > 0; }
        }

        List<KeyValuePair<ConnectionViewModel, LanguageViewModel>> ChangedList
        {
            get { return myChangedList ?? (myChangedList = new List<KeyValuePair<ConnectionViewModel, LanguageViewModel>>()); }
        }

        AdoDataSourceInfo DataSource { get; set; }

        public DataSourceViewModel(AdoDataSourceInfo dataSource)
        {
            DataSource = dataSource;
        }

        public bool Save()
        {
            // Saves each pending pair. A successful entry is removed and i is stepped back, so the
            // next entry, now shifted into slot i, is not skipped. A pair whose save throws
            // BelroTiaException stays in the list, its message goes through the mediator and the
            // loop moves on. Example: three entries where only the second fails leave one entry,
            // and the method returns false.
            for (int i = 0; i < ChangedList.Count; i++)
            {
                try
                {
                    ChangedList[i].Key.Save(ChangedList[i].Value);
                    ChangedList.RemoveAt(i);
                    i--;
                }
                catch (BelroTiaException ex)
                {
                    Mediator.Instance.NotifyAction(MediatorNotifications.Message, ex.GetErrorMessage(false));
                }
            }
            return ChangedList.Count == 0;
        }

        private ObservableCollection<ConnectionViewModel> GetConnections()
        {
            // The source is closed in finally even if reading fails. After a BelroTiaException,
            // whatever companies were gathered are returned, possibly none.
            using (new WpfWaitCursor())
            {
                ObservableCollection<ConnectionViewModel> companies = new ObservableCollection<ConnectionViewModel>();
                IJetDataSource dataSource = null;
                try
                {
                    dataSource = DataSourceManager.Instance.OpenDataSource(DataSource.Name, false);

                    if (DataSource.SupportsCompanies)
                    {
                        GetCompanyConnections(dataSource, companies);
                    }
                    else
                    {
                        GetDataSourceConnection(companies);
                    }
                }
                catch (BelroTiaException ex)
                {
                    ErrorHandler.ShowError(ex);
                }
                finally
                {
                    if (dataSource != null)
                        dataSource.Close();
                }

                return companies;
            }
        }

        private void GetDataSourceConnection(ObservableCollection<ConnectionViewModel> companies)
        {
            // Without company support the data source itself is the only connection; it is named
            // after the source and becomes current.
            companies.Add(ConnectionViewModel.CreateConnectionViewModel(DataSource.Name, DataSource));
            CurrentCompany = companies[0];
        }

        private void GetCompanyConnections(IJetDataSource dataSource, ObservableCollection<ConnectionViewModel> companies)
        {
            // The connection view models get the opened source's own info, cast to
            // AdoDataSourceInfo, rather than the wrapped DataSource.
            dataSource.GetCompanies().ToList().ForEach(company => companies.Add(ConnectionViewModel.CreateConnectionViewModel(company, dataSource.Info as AdoDataSourceInfo)));

            // Prefer the company whose name equals the data source's default company.
            ConnectionViewModel connection = companies.FirstOrDefault(company => company.Name == DataSource.DefaultCompany);

            if (connection != null)
            {
                CurrentCompany = connection;
            }
            else
            {
                // Otherwise fall back to the first company and store its name as the new default
                // on the data source info. With no companies, CurrentCompany becomes null and the
                // default is left unchanged.
                CurrentCompany = companies.FirstOrDefault();
                if (CurrentCompany != null)
                {
                    DataSource.DefaultCompany = CurrentCompany.Name;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }


        void CompanyChanged(object sender, EventArgs e)
        {
            ConnectionViewModel connection = sender as ConnectionViewModel;

            if(connection != null)
            {
                // KeyValuePair compares by value, so Contains matches only when both the
                // connection and its current language are equal. Editing the same connection under
                // a second language adds a second entry, while repeated edits in one language add
                // nothing.
                KeyValuePair<ConnectionViewModel, LanguageViewModel> changedEntry = new KeyValuePair<ConnectionViewModel, LanguageViewModel>(connection, connection.CurrentLanguage);

                if (!ChangedList.Contains(changedEntry))
                {
                    ChangedList.Add(changedEntry);
                }
            }
        }
    }
}
