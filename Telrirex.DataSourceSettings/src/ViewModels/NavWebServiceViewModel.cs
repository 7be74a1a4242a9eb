/*
 * Builds the settings pages for a Nav web-service data source and tests its connection. GetPages
 * creates the pages in display order and skips the general page when IsTelrirexFinancials is set.
 * It then wires the authentication page to the connection and drilldown pages, so that picking
 * Windows authentication turns SSL on. TestConnection opens the data source and times only the
 * opening of the company.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavWebServiceViewModel : DataSourceViewModel
    {
        /// <summary>
        /// Casts the base Info, which throws if the object passed to the constructor is not a
        /// NavWebServiceDataSourceInfo.
        /// </summary>
        public NavWebServiceDataSourceInfo Info => (NavWebServiceDataSourceInfo)base.Info;


        public NavWebServiceViewModel(NavDataSourceInfoBase info) : base(info) { }


        protected override IEnumerable<IPageViewModel> GetPages()
        {
            var pages = new List<IPageViewModel>();

            if (!ProductManager.Instance.IsTelrirexFinancials)
            {
                pages.Add(new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption));
            }

            var authenticationViewModel = new NavWebServiceAuthenticationViewModel(Info);
            pages.Add(authenticationViewModel);

            var connectionViewModel = new NavWebServiceConnectionViewModel(Info, StringResources.WebServiceHeader, StringResources.WebServiceCaption);
            pages.Add(connectionViewModel);

            pages.Add(new NavRtcDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption));

            var drilldownViewModel = new NavRtcDrilldownViewModel(Info, StringResources.RtcDrilldownHeader, StringResources.DrilldownCaption);
            pages.Add(drilldownViewModel);

            pages.Add(new NavWebServiceAdvancedViewModel(Info, StringResources.AdvancedDataSourcesSettingsHeader, StringResources.AdvancedCaption));

            // Subscribed only after all pages exist, because the handler reaches into the
            // connection and drilldown pages.
            authenticationViewModel.CurrentAuthenticationType.ValueChanging += (sender, e) =>
            {
                if (e.Value.AuthenticationType == NavWebServiceAuthenticationType.Windows)
                {
                    connectionViewModel.UseSsl.Value = true;
                    if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
                    {
                        // Setting the type first makes SetDrilldownViewModel build a new sub-view
                        // model. The next line then casts that sub-view model to the web-client
                        // kind.
                        drilldownViewModel.DrilldownType.Value = NavDrilldownType.WebClient;
                        ((WebClientDrilldownViewModel)drilldownViewModel.DrilldownViewModel).UseSsl.Value = true;
                    }
                }
            };

            return pages;
        }

        protected override void TestConnection(Stopwatch stopWatch)
        {
            // Adds TLS 1.2 and 1.3 to the process-wide protocol set with a bitwise OR, so
            // protocols that are already enabled stay on.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            using (var dataSource = JetDataSourceFactory.CreateDataSource(Info))
            {
                DataSourceManager.Instance.OpenDataSource(dataSource);

                // The stopwatch starts after OpenDataSource, so the measured time covers only
                // OpenCompany.
                stopWatch.Start();

                dataSource.OpenCompany();

                stopWatch.Stop();
            }
        }
    }
}
