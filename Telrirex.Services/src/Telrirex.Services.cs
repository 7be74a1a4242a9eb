/*
 * Builds and runs the group of WCF service hosts. The Hosts list is built lazily on first access.
 * Open opens each host, and Close closes each one and drops the list, because a closed WCF host
 * cannot be reopened and the next Open needs new ones. Every host exposes its contract at two
 * relative addresses under its base address. The binding factory gets true for the windows/v1.0
 * endpoint and false for v1.0.
 */
using Telrirex.Services.Client;
using Telrirex.Services.InstanceProviders;
using Telrirex.Services.Shared;
using BelviDor.Accounts.Wcf;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.WebBehaviors;
using MimeKit;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.ServiceProcess;
using Telrirex.Analytics;
using System.Web.UI.WebControls;

namespace Telrirex.Services
{
    class JetServiceHosts
    {
        private IReadOnlyList<MonitoringServiceHost> myHosts;

        /// <summary>
        /// Relative endpoint addresses, each added under every host's base address.
        /// </summary>
        const string WindowsV1 = "windows/v1.0";
        const string OAuthV1 = "v1.0";

        /// <summary>
        /// Each address is a format string with three placeholders, passed unformatted to
        /// GetHttpsUri. Only FileStreamService gets the stream flag set to true.
        /// </summary>
        private IReadOnlyList<MonitoringServiceHost> Hosts => myHosts ?? (myHosts = new List<MonitoringServiceHost>{
            GetSoapServiceHost<DataSourceService, IDataSourceService>("{0}://{1}:{2}/Jet.Services/DataSourceService/", false),
            GetSoapServiceHost<ActivationServiceProxy, IActivationServiceProxy>("{0}://{1}:{2}/Jet.Services/ActivationServiceProxy/", false),
            GetSoapServiceHost<DashboardService, IDashboardService>("{0}://{1}:{2}/Jet.Services/DashboardService/", false),
            GetSoapServiceHost<ReportService, IReportService>("{0}://{1}:{2}/Jet.Services/ReportService/", false),
            GetSoapServiceHost<BudgetService, IBudgetService>("{0}://{1}:{2}/Jet.Services/BudgetService/", false),
            GetSoapServiceHost<SystemService, ISystemService>("{0}://{1}:{2}/Jet.Services/SystemService/", false),
            GetSoapServiceHost<FileStreamService, IFileStreamService>("{0}://{1}:{2}/Jet.Services/FileStreamService/", true),
            GetWebServiceHost<AccountsApi, IAccountsApi, AccountsApiInstanceProvider>("{0}://{1}:{2}/Jet.Services/AccountsApi/"),
        });

        public void Open()
        {
            // Reading Hosts here creates the hosts if the list is still null.
            Hosts.ForEach(sh => sh.Open());
        }

        public void Close()
        {
            Hosts.ForEach(sh => sh.Close());
            // Clearing the field makes the next access to Hosts construct fresh host objects in
            // place of the closed ones.
            myHosts = null;
        }

        /// <summary>
        /// The stream flag goes to the bindings of both endpoints. Metadata exchange endpoints are
        /// added for SOAP hosts only.
        /// </summary>
        private static MonitoringServiceHost GetSoapServiceHost<TService, TContract>(string address, bool stream = false)
            where TService : TContract
        {
            return new MonitoringServiceHost(new ServiceHostBuilder<TService>(
                new[] { ServiceSettings.Instance.GetHttpsUri(address) }
            ).ConfigureContract<TContract>(configuration =>
            {
                configuration[WindowsV1] = JetServiceBindings.CreateBasicHttpsBinding(true, stream);
                configuration[OAuthV1] = JetServiceBindings.CreateBasicHttpsBinding(false, stream);
            }).AddMexEndpoints());
        }

        /// <summary>
        /// The REST accounts API takes its contract from TContract. Instances come from
        /// TServiceProvider through the web behavior.
        /// </summary>
        private static MonitoringServiceHost GetWebServiceHost<TService, TContract, TServiceProvider>(string address)
            where TService : TContract
            where TServiceProvider : IInstanceProvider
        {
            return new MonitoringServiceHost(new ServiceHostBuilder<TService>(
                new[] { ServiceSettings.Instance.GetHttpsUri(address) }
            ).ConfigureContract<TContract>(configuration =>
            {
                // Same two relative addresses as the SOAP hosts, but with web HTTP bindings and no
                // metadata exchange endpoints.
                configuration[WindowsV1] = JetServiceBindings.CreateWebHttpBinding(true);
                configuration[OAuthV1] = JetServiceBindings.CreateWebHttpBinding(false);
            }).AddServiceBehavior(new JetWebServiceBehavior<TServiceProvider>()));
        }
    }
}
