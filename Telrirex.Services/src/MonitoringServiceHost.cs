/*
 * Keeps a WCF service host running. The constructor builds the host and subscribes to Faulted. On
 * a fault, the handler aborts and detaches the old host, builds a fresh one from the same builder,
 * resubscribes and opens it. Any exception from the abort step is ignored so the rebuild still
 * happens.
 */
using System;
using System.ServiceModel;

namespace Telrirex.Services
{
    internal class MonitoringServiceHost
    {
        private IServiceHostBuilder Builder { get; }

        private ServiceHost Host { get; set; }

        public MonitoringServiceHost(IServiceHostBuilder serviceHostBuilder)
        {
            Builder = serviceHostBuilder ?? throw new ArgumentNullException(nameof(serviceHostBuilder));
            Host = Builder.Build();
            Host.Faulted += Host_Faulted;
        }

        public void Open()
        {
            Host.Open();
        }

        public void Close()
        {
            Host.Close();
        }

        private void Host_Faulted(object sender, EventArgs e)
        {
            try
            {
                Host.Abort();
                Host.Faulted -= Host_Faulted;
            }
            catch
            {

            }

            Host = Builder.Build();
            Host.Faulted += Host_Faulted;
            Host.Open();
        }
    }
}
