/*
 * Assembles the settings pages for a SQL data source and gives them behaviour that needs the whole
 * Info object. GetPages builds the page list on each call, wires authentication changes to the
 * connection page's reload flags, and hands GetDatabases and GetApplicationDatabases to the
 * connection page as delegates. Both database methods pick a login path from an authentication
 * type setting and run the same server query under it. TestConnection opens the source through the
 * data source manager and times only that step.
 */
using TalbeTia.UI;
using GartaDex;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavSqlViewModel : DataSourceViewModel
    {
        #region Properties
        /// <summary>
        /// A direct cast, so a base Info of another type throws InvalidCastException here rather
        /// than giving null.
        /// </summary>
        public NavSqlDataSourceInfo Info => (NavSqlDataSourceInfo)base.Info;
        #endregion

        #region Constructors
        public NavSqlViewModel(NavSqlDataSourceInfo info)
            : base(info)
        {
        }
        #endregion

        #region Methods
        protected override IEnumerable<IPageViewModel> GetPages()
        {
            // Pages
            var pages = new List<IPageViewModel>
            {
                new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption),
            };

            // Listening to both the page and its current authentication type means either kind of
            // change invalidates the connection page's lists.
            var authenticationPage = new NavSqlAuthenticationViewModel(Info);
            authenticationPage.PropertyChanged += AuthenticationViewModel_PropertyChanged;
            authenticationPage.CurrentAuthenticationType.PropertyChanged += AuthenticationViewModel_PropertyChanged;
            pages.Add(authenticationPage);

            pages.Add(
                new NavSqlConnectionViewModel(Info,
                StringResources.ConnectionHeader,
                StringResources.ConnectionCaption,
                GetDatabases,
                GetApplicationDatabases));
            pages.Add(new NavRtcDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption));
            pages.Add(new NavRtcDrilldownViewModel(Info, StringResources.RtcDrilldownHeader, StringResources.DrilldownCaption));

            // The web service page is left out in both the express and the simulated express
            // product modes.
            if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
            {
                pages.Add(new WebServiceViewModel(Info, StringResources.WebServiceHeader, StringResources.WebServiceCaption));
            }

            pages.Add(new NavSqlAdvancedViewModel(Info));
            return pages;
        }

        protected override void TestConnection(Stopwatch stopWatch)
        {
            // Addin (strong cipher)
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            using (var dataSource = JetDataSourceFactory.CreateDataSource(Info, false))
            {
                // The stopwatch covers only opening the source; OpenCompany runs after Stop, so
                // its time is not reported.
                stopWatch.Start();
                DataSourceManager.Instance.OpenDataSource(dataSource);
                stopWatch.Stop();
                dataSource.OpenCompany();
            }
        }

        private IEnumerable<string> GetDatabases()
        {
            var result = new List<string>();
            try
            {
                using (new WpfWaitCursor())
                {
                    // The authentication type decides how the server is contacted. SQL Server
                    // logins pass the stored user id and password, current-user mode uses the
                    // process identity, and other-user mode impersonates the stored Windows
                    // account for the query. Any other type leaves the list empty.
                    switch (Info.AuthenticationType.Value)
                    {
                        case NavSqlAuthenticationType.SqlServer:
                            result.AddRange(DatabaseUtility.GetSqlDatabases(Info.Server.Value, false, Info.UserId.Value, Info.Password.Value, null));
                            break;
                        case NavSqlAuthenticationType.WindowsCurrentUser:
                            result.AddRange(DatabaseUtility.GetSqlDatabases(Info.Server.Value));
                            break;
                        case NavSqlAuthenticationType.WindowsOtherUser:
                            // The impersonation scope is disposed before the impersonator, so the
                            // whole query runs under the other account.
                            using (var userImpersonator = new WindowsUserImpersonator(Info.Domain.Value, Info.UserId.Value, Info.Password.Value))
                            {
                                using (userImpersonator.Impersonate())
                                {
                                    result.AddRange(DatabaseUtility.GetSqlDatabases(Info.Server.Value));
                                }
                            }
                            break;
                    }
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
            }

            return result;
        }

        /// <summary>
        /// Mirrors GetDatabases but reads every value from the MultitenantApp settings, so the
        /// application database can sit on another server with its own login.
        /// </summary>
        private IEnumerable<string> GetApplicationDatabases()
        {
            var result = new List<string>();
            try
            {
                using (new WpfWaitCursor())
                {
                    switch (Info.MultitenantAppAuthenticationType.Value)
                    {
                        case NavSqlAuthenticationType.SqlServer:
                            result.AddRange(DatabaseUtility.GetSqlDatabases(Info.MultitenantAppServer.Value, false, Info.MultitenantAppUserId.Value, Info.MultitenantAppPassword.Value, null));
                            break;
                        case NavSqlAuthenticationType.WindowsCurrentUser:
                            result.AddRange(DatabaseUtility.GetSqlDatabases(Info.MultitenantAppServer.Value));
                            break;
                        case NavSqlAuthenticationType.WindowsOtherUser:
                            using (var userImpersonator = new WindowsUserImpersonator(Info.MultitenantAppDomain.Value, Info.MultitenantAppUserId.Value, Info.MultitenantAppPassword.Value))
                            {
                                using (userImpersonator.Impersonate())
                                {
                                    result.AddRange(DatabaseUtility.GetSqlDatabases(Info.MultitenantAppServer.Value));
                                }
                            }
                            break;
                    }
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
            }
            return result;
        }

        private void AuthenticationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The connection page is found by its type, so its position in the page list does
            // not matter. If it is absent, nothing is flagged for reload.
            var connectionViewModel = Pages.OfType<NavSqlConnectionViewModel>().FirstOrDefault();
            if (connectionViewModel != null)
            {
                // Only the company and database flags are raised; ReloadMultitenantDatabases keeps
                // its current value.
                connectionViewModel.ReloadCompanies = true;
                connectionViewModel.ReloadDatabases = true;
            }
        }
        #endregion
    }
}
