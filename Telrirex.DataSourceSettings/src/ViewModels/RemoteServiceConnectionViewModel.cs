/*
 * Connection page for a remote-service data source. Each setting for server, port, instance,
 * timeout and certificate thumbprint is lazily wrapped in a SettingViewModel that writes edits
 * straight back to the data source info. Edits to the server, port, instance or thumbprint set
 * ReloadCompanies, and GetCompaniesCommand refetches companies only while that flag is set.
 * GetCompanies keeps the chosen company valid against the fetched list and clears the flag
 * whatever happens. It returns a sorted list, which the private Companies setter publishes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Telrirex.Data;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class RemoteServiceConnectionViewModel : PageViewModel
    {
        public SettingViewModel<string> Server
        {
            get
            {
                if (myServer == null)
                {
                    myServer = new SettingViewModel<string> { Value = RemoteInfo.Server.Value, IsShared = RemoteInfo.Server.Scope == SettingScope.Jcm };
                    myServer.ValueChanging += (sender, e) =>
                    {
                        RemoteInfo.Server.Value = e.Value;
                        // Any change that can alter which server is reached marks the company list
                        // stale. Timeout does not.
                        ReloadCompanies = true;
                    };
                }
                return myServer;
            }
        }

        public SettingViewModel<int> Port
        {
            get
            {
                if (myPort == null)
                {
                    myPort = new SettingViewModel<int> { Value = RemoteInfo.Port.Value, IsShared = RemoteInfo.Port.Scope == SettingScope.Jcm };
                    myPort.ValueChanging += (sender, e) =>
                    {
                        RemoteInfo.Port.Value = e.Value;
                        ReloadCompanies = true;
                    };
                }
                return myPort;
            }
        }

        public SettingViewModel<string> Instance
        {
            get
            {
                if (myInstance == null)
                {
                    myInstance = new SettingViewModel<string> { Value = RemoteInfo.Instance.Value, IsShared = RemoteInfo.Instance.Scope == SettingScope.Jcm };
                    myInstance.ValueChanging += (sender, e) =>
                    {
                        RemoteInfo.Instance.Value = e.Value;
                        ReloadCompanies = true;
                    };
                }
                return myInstance;
            }
        }

        public SettingViewModel<string> Company
        {
            get
            {
                if (myCompany == null)
                {
                    // Company is backed by the general DataSourceInfo rather than the remote
                    // settings, so editing it does not set ReloadCompanies.
                    myCompany = new SettingViewModel<string> { Value = Info.DefaultCompany.Value, IsShared = Info.DefaultCompany.Scope == SettingScope.Jcm };
                    myCompany.ValueChanging += (sender, e) => Info.DefaultCompany.Value = e.Value;
                }
                return myCompany;
            }
        }

        public IEnumerable<string> Companies
        {
            get
            {
                // Before the first fetch the list holds only the saved company, so the selection
                // can be shown without contacting the server. The first read also sets
                // ReloadCompanies, so the next run of the command fetches the real list.
                if (myCompanies == null)
                {
                    myCompanies = new List<string> { Company.Value };
                    ReloadCompanies = true;
                }
                return myCompanies;
            }
            private set
            {
                myCompanies = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CanExecute always returns true. The command does nothing while ReloadCompanies is false,
        /// so repeated runs without edits keep the last list.
        /// </summary>
        public ICommand GetCompaniesCommand => myGetCompaniesCommand ?? (myGetCompaniesCommand = new Command(executeParameter =>
        {
            if (ReloadCompanies)
            {
                // Assigning through the private setter raises PropertyChanged for Companies.
                Companies = GetCompanies();
            }
        }, canExecuteParameter => true));

        public SettingViewModel<int> Timeout
        {
            get
            {
                if (myTimeout == null)
                {
                    myTimeout = new SettingViewModel<int> { Value = RemoteInfo.Timeout.Value, IsShared = RemoteInfo.Timeout.Scope == SettingScope.Jcm };
                    myTimeout.ValueChanging += (sender, e) => RemoteInfo.Timeout.Value = e.Value;
                }
                return myTimeout;
            }
        }

        public SettingViewModel<string> AllowedCertificateThumbprint
        {
            get
            {
                if (myAllowedCertificateThumbprint == null)
                {
                    myAllowedCertificateThumbprint = new SettingViewModel<string> { Value = RemoteInfo.AllowedCertificateThumbprint.Value, IsShared = RemoteInfo.AllowedCertificateThumbprint.Scope == SettingScope.Jcm };
                    myAllowedCertificateThumbprint.ValueChanging += (sender, e) =>
                    {
                        RemoteInfo.AllowedCertificateThumbprint.Value = e.Value;
                        ReloadCompanies = true;
                    };
                }
                return myAllowedCertificateThumbprint;
            }
        }

        public bool ShowCompany { get; set; }

        public bool ReloadCompanies { get; set; }

        private DataSourceInfo Info { get; }

        /// <summary>
        /// Casts on each access and throws if Info does not implement IRemoteDataSourceInfo.
        /// </summary>
        private IRemoteDataSourceInfo RemoteInfo => (IRemoteDataSourceInfo)Info;


        public RemoteServiceConnectionViewModel(DataSourceInfo info, bool showCompany = true) : base(StringResources.NavRemoteServiceHeader, StringResources.ConnectionCaption)
        {
            Info = info;
            ShowCompany = showCompany;
        }


        /// <summary>
        /// Returns the server's companies sorted case-insensitively; if the data source fails, the
        /// error is reported and the saved company stays in the list.
        /// </summary>
        private IEnumerable<string> GetCompanies()
        {
            using (new WpfWaitCursor())
            {
                var result = new List<string>();
                try
                {
                    using (var dataSource = JetDataSourceFactory.CreateDataSource(Info))
                    {
                        dataSource.Open();
                        result.AddRange(dataSource.GetCompanies());
                    }
                    // If the saved company is missing from the fetched list, it is replaced by the
                    // server's first company, or by an empty string when none came back. An empty
                    // saved company is left alone. For example, with saved "A" and fetched ["C",
                    // "B"], Company becomes "C".
                    if (!string.IsNullOrEmpty(Company.Value) && !result.Contains(Company.Value))
                    {
                        Company.Value = result.Count == 0 ? string.Empty : result[0];
                    }
                }
                catch (BelroTiaException ex)
                {
                    // The saved company stays selectable and the user is told why the list is
                    // incomplete.
                    if (!string.IsNullOrEmpty(Company.Value) && !result.Contains(Company.Value))
                    {
                        // If the failure came before any company was read, the list ends up
                        // holding only the saved company.
                        result.Add(Company.Value);
                    }

                    TalbeTia.ErrorHandler.ShowError(ex);
                }
                finally
                {
                    // Cleared in finally, so a failed fetch is not retried until a connection
                    // setting changes again.
                    ReloadCompanies = false;
                }
                // Sorting happens after Company.Value has been chosen, so a replacement company is
                // the server's first entry, not the alphabetically first one.
                result.Sort(StringComparer.OrdinalIgnoreCase);
                return result;
            }
        }


        private SettingViewModel<string> myServer;
        private SettingViewModel<int> myPort;
        private SettingViewModel<string> myInstance;
        private SettingViewModel<string> myCompany;
        private SettingViewModel<int> myTimeout;
        private SettingViewModel<string> myAllowedCertificateThumbprint;
        private ICommand myGetCompaniesCommand;
        private IEnumerable<string> myCompanies;
    }
}
