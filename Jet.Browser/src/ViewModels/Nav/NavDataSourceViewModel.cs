/*
 * Exposes the companies of a NAV data source as schema set view models and tracks which one is
 * current. GetCompanies opens the data source, wraps each company, subscribes to its busy event
 * and closes the source again; any failure sets LastOpenFailed and yields no companies. That flag
 * is handed to every schema set as a setter and a getter delegate, so one failed open makes later
 * table loads in all sets return empty. DefaultSchemaSet finds or creates the configured default
 * company in Companies on first use.
 */
using System.Collections.Generic;
using System.Linq;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Browser.ViewModels.Nav
{
    class NavDataSourceViewModel : DataSourceViewModel
    {
        private NavSchemaSetViewModel myDefaultSchemaSet;
        private NavSchemaSetViewModel myCurrentSchemaSet;
        private bool myDetailsVisible;

        protected override SchemaSetViewModel DefaultSchemaSet
        {
            get
            {
                // Resolved once and then cached; with no DefaultCompany configured it stays null.
                if (myDefaultSchemaSet == null && !string.IsNullOrEmpty(Info.DefaultCompany))
                {
                    myDefaultSchemaSet = Companies.FirstOrDefault(schemaSet => schemaSet.Name == Info.DefaultCompany) as NavSchemaSetViewModel;

                    if (myDefaultSchemaSet == null)
                    {
                        // If the configured company is not in the list (for example because the
                        // company list failed to load), a set for it is created and appended so it
                        // can still be used.
                        myDefaultSchemaSet = new NavSchemaSetViewModel(Info, Info.DefaultCompany, SetLastOpenFailed, GetLastOpenFailed);
                        myDefaultSchemaSet.IsBusy += Company_IsBusy;
                        Companies.Add(myDefaultSchemaSet);
                    }
                }

                return myDefaultSchemaSet;
            }
        }

        public override bool SupportsDetails
        {
            get
            {
                // Details are offered only while a NAV schema set is current.
                return CurrentSchemaSet != null;
            }
        }

        public NavDataSourceViewModel(NavDataSourceInfoBase info) : base(info)
        {
        }

        public override SchemaSetViewModel CurrentSchemaSet
        {
            get { return myCurrentSchemaSet; }
            set
            {
                if (value != myCurrentSchemaSet)
                {
                    // The as-cast means a set that is not a NavSchemaSetViewModel leaves the
                    // current set null, yet the change notification below is still raised.
                    myCurrentSchemaSet = value as NavSchemaSetViewModel;

                    if (myCurrentSchemaSet != null)
                    {
                        // Favorites are saved before the newly current set reloads its own.
                        SaveFavorites();
                        myCurrentSchemaSet.IsBusy += Company_IsBusy;
                        myCurrentSchemaSet.ReloadFavorites();
                    }

                    OnPropertyChanged("CurrentSchemaSet");
                }
            }
        }

        public override bool DetailsVisible
        {
            get { return myDetailsVisible; }
            set
            {
                if (myDetailsVisible != value)
                {
                    myDetailsVisible = value;
                    OnPropertyChanged("DetailsVisible");
                }
            }
        }

        protected override IEnumerable<SchemaSetViewModel> GetCompanies()
        {
            OnIsBusy(true);
            INavDataSource dataSource = null;

            try
            {
                dataSource = (INavDataSource)DataSourceManager.Instance.OpenDataSource(Info.Name);
                var companies = dataSource.GetCompanies().Select(company => new NavSchemaSetViewModel(Info, company, SetLastOpenFailed, GetLastOpenFailed)).ToList();
                companies.ForEach(company => company.IsBusy += Company_IsBusy);
                return companies;
            }
            catch
            {
                // Any exception, including a failed cast to INavDataSource, ends here; the flag is
                // then read by every schema set through GetLastOpenFailed.
                LastOpenFailed = true;
                return new SchemaSetViewModel[] { };
            }
            finally
            {
                // The null check covers an OpenDataSource call that threw before assignment; busy
                // is cleared on every path.
                dataSource?.Close();
                OnIsBusy(false);
            }
        }

        /// <summary>
        /// This method and GetLastOpenFailed are passed to schema sets as delegates, so they can
        /// set and read this view model's LastOpenFailed without holding a reference to it.
        /// </summary>
        private void SetLastOpenFailed()
        {
            LastOpenFailed = true;
        }

        private bool GetLastOpenFailed()
        {
            return LastOpenFailed;
        }
    }
}
