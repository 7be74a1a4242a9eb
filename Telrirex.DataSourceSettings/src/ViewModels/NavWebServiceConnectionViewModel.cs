/*
 * Drives the connection page of a web-service data source. Company, WebServiceCodeunit and
 * TenantId wrap Info settings and write edits back. Companies and WebServiceCodeunits start with
 * just the current value and are refilled by their commands, which open a data source built from
 * Info. ReloadCompanies marks the company list stale: it is set when the list is first created and
 * whenever server, instance, port, SSL or tenant change, and it is cleared after every fetch
 * attempt, so the command queries the server only after such a change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavWebServiceConnectionViewModel : WebServiceViewModel
    {
        private SettingViewModel<string> myCompany;
        private ICommand myGetCompaniesCommand;
        private IEnumerable<string> myCompanies;
        private ICommand myGetWebServiceCodeunitsCommand;
        private IEnumerable<string> myWebServiceCodeunits;

        /// <summary>
        /// Created on first read; every edit goes straight to Info.DefaultCompany.
        /// </summary>
        public SettingViewModel<string> Company
        {
            get
            {
                if (myCompany == null)
                {
                    myCompany = new SettingViewModel<string>()
                    {
                        Value = Info.DefaultCompany.Value,
                        IsShared = Info.DefaultCompany.Scope == SettingScope.Server
                    };
                    myCompany.ValueChanging += (sender, e) =>
                    {
                        Info.DefaultCompany.Value = e.Value;
                    };
                }
                return myCompany;
            }
        }

        /// <summary>
        /// Until fetched, the list holds a single entry, the current company (possibly null), so
        /// the bound list can show the saved value. Creating it sets ReloadCompanies, so the first
        /// command run queries the server.
        /// </summary>
        public IEnumerable<string> Companies
        {
            get
            {
                if (myCompanies == null)
                {
                    myCompanies = new List<string>(new[] { Company.Value });
                    ReloadCompanies = true;
                }
                return myCompanies;
            }
            // Raises PropertyChanged so the bound list refreshes after a fetch.
            private set
            {
                myCompanies = value;
                OnPropertyChanged(nameof(Companies));
            }
        }

        public ICommand GetCompaniesCommand
        {
            get
            {
                if (myGetCompaniesCommand == null)
                {
                    // Fetches only when ReloadCompanies is set and otherwise keeps the current
                    // list. The command can always execute.
                    myGetCompaniesCommand = new Command((executeParameter) =>
                    {
                        if (ReloadCompanies)
                        {
                            Companies = GetCompanies();
                        }
                    },
                    (canExecuteParameter) => true);
                }
                return myGetCompaniesCommand;
            }
        }

        private SettingViewModel<string> myWebServiceCodeunit;

        public SettingViewModel<string> WebServiceCodeunit
        {
            get
            {
                if (myWebServiceCodeunit == null)
                {
                    myWebServiceCodeunit = new SettingViewModel<string>()
                    {
                        Value = Info.WebServiceCodeunit.Value,
                        IsShared = Info.WebServiceCodeunit.Scope == SettingScope.Server
                    };
                    myWebServiceCodeunit.ValueChanging += (sender, e) =>
                    {
                        Info.WebServiceCodeunit.Value = e.Value;
                    };
                }
                return myWebServiceCodeunit;
            }
        }

        public IEnumerable<string> WebServiceCodeunits
        {
            get
            {
                // Starts with a single entry like Companies. ReloadCodeUnits is set only here,
                // when the list is first created, so in this class the code-unit list is fetched
                // at most once per view model.
                if (myWebServiceCodeunits == null)
                {
                    myWebServiceCodeunits = new List<string>(new[] { WebServiceCodeunit.Value });
                    ReloadCodeUnits = true;
                }
                return myWebServiceCodeunits;
            }
            private set
            {
                myWebServiceCodeunits = value;
                OnPropertyChanged(nameof(WebServiceCodeunits));
            }
        }

        public ICommand GetWebServiceCodeunitsCommand
        {
            get
            {
                if (myGetWebServiceCodeunitsCommand == null)
                {
                    myGetWebServiceCodeunitsCommand = new Command((executeParameter) =>
                    {
                        if (ReloadCodeUnits)
                        {
                            WebServiceCodeunits = GetWebServiceCodeUnits();
                        }
                    },
                    (canExecuteParameter) => true);
                }
                return myGetWebServiceCodeunitsCommand;
            }
        }

        private SettingViewModel<string> myTenantId;

        public SettingViewModel<string> TenantId
        {
            get
            {
                if (myTenantId == null)
                {
                    myTenantId = new SettingViewModel<string> { Value = Info.TenantId.Value, IsShared = Info.TenantId.Scope == SettingScope.Server };
                    // A tenant change marks the company list stale but not the code units.
                    myTenantId.ValueChanging += (sender, e) =>
                    {
                        Info.TenantId.Value = e.Value;
                        ReloadCompanies = true;
                    };
                }
                return myTenantId;
            }
        }

        public bool UseSslEnabled
        {
            get
            {
                // SSL can be edited only when the setting is not server-shared and the
                // authentication type is not Dynamics365.
                return !UseSsl.IsShared && Info.AuthenticationType.Value != NavWebServiceAuthenticationType.Dynamics365;
            }
        }

        private bool ReloadCompanies { get; set; }
        private bool ReloadCodeUnits { get; set; }

        private NavWebServiceDataSourceInfo Info
        {
            // Gives a typed view of the base class's Info; the cast relies on the
            // NavWebServiceDataSourceInfo passed to the constructor.
            get { return (NavWebServiceDataSourceInfo)base.Info; }
        }

        public NavWebServiceConnectionViewModel(NavWebServiceDataSourceInfo info, string header, string caption)
            : base(info, header, caption)
        {

            // When the drilldown server equals Server.Value or is empty, it takes the incoming
            // value e.Value, so it follows the server unless it was set to something else. Any
            // server change marks the company list stale.
            Server.ValueChanging += (sender, e) =>
                {
                    if (Server.Value == Info.DrilldownServer.Value || string.IsNullOrEmpty(Info.DrilldownServer))
                    {
                        Info.DrilldownServer.Value = e.Value;
                    }
                    ReloadCompanies = true;
                };
            // Instance, port and SSL are connection settings too, so each edit marks the company
            // list stale.
            Instance.ValueChanging += (sender, e) =>
            {
                ReloadCompanies = true;
            };
            Port.ValueChanging += (sender, e) =>
            {
                ReloadCompanies = true;
            };
            UseSsl.ValueChanging += (sender, e) =>
            {
                ReloadCompanies = true;
            };
        }


        /// <summary>
        /// Just to sync up WebServiceInstance when loading settings.
        /// </summary>
        public void UpdateViewModel()
        {
            // Assigning Instance raises its ValueChanging handler, which also marks the company
            // list stale.
            Instance.Value = Info.WebServiceInstance.Value;
        }

        private ICommand _SoapOrOdataInformationCommand;
        /// <summary>
        /// Created on first read; running it opens a fixed web page through Process.Start.
        /// </summary>
        public ICommand AddSoapOrOdataInformationCommand => _SoapOrOdataInformationCommand ??
            (_SoapOrOdataInformationCommand = new Command(() => { System.Diagnostics.Process.Start("https://go.vendor.example/SoapOrOdata"); }));

        /// <summary>
        /// Opens a data source from the current Info, collects its companies and returns them
        /// sorted case-insensitively. A saved company missing from the results is replaced by the
        /// first name as returned, before sorting. For example, a saved "Old" with results ["Zeta",
        /// "Beta"] becomes "Zeta" and the list returned is ["Beta", "Zeta"]; with no results it
        /// becomes empty.
        /// </summary>
        private IEnumerable<string> GetCompanies()
        {
            using (new WpfWaitCursor())
            {
                var companies = new List<string>();

                try
                {
                    using (var source = (INavDataSource)JetDataSourceFactory.CreateDataSource(Info))
                    {
                        source.Open();
                        companies.AddRange(source.GetCompanies());
                    }
                    if (!string.IsNullOrEmpty(Company.Value) && !companies.Contains(Company.Value))
                    {
                        Company.Value = (companies.Count == 0) ? string.Empty : companies[0];
                    }
                }
                catch (BelroTiaException ex)
                {
                    // The saved company stays selectable and the user is told why the list is
                    // incomplete.
                    if (!string.IsNullOrEmpty(Company.Value) && !companies.Contains(Company.Value))
                    {
                        companies.Add(Company.Value);
                    }

                    TalbeTia.ErrorHandler.ShowError(ex);
                }
                finally
                {
                    // Cleared even on failure, so the command does not retry until a connection
                    // setting changes. Exceptions other than BelroTiaException still propagate
                    // after this runs.
                    ReloadCompanies = false;
                }


                companies.Sort(StringComparer.OrdinalIgnoreCase);
                return companies;
            }
        }

        /// <summary>
        /// Lists the code units of a freshly opened data source. On BelroTiaException the returned
        /// list holds whatever was added before the failure, and no error is shown; ReloadCodeUnits
        /// is cleared either way.
        /// </summary>
        private IEnumerable<string> GetWebServiceCodeUnits()
        {
            using (new WpfWaitCursor())
            {
                var list = new List<string>();


                try
                {
                    using (var source = (NavWebServiceDataSource)JetDataSourceFactory.CreateDataSource(Info))
                    {
                        source.Open();

                        list.AddRange(source.Codeunits);
                    }
                }
                catch (BelroTiaException)
                {
                }
                finally
                {
                    ReloadCodeUnits = false;
                }

                return list;
            }
        }
    }
}
