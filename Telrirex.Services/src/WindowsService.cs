using System;
using System.ServiceProcess;

namespace Telrirex.Services
{
    /// <summary>
    /// The Windows service "Jet.Services": starting subscribes the account event handlers, opens
    /// every service host, schedules the stored tasks and budget notifications, and fetches the
    /// custom installer; stopping closes the hosts
    /// and the scheduler.
    /// </summary>
    internal class WindowsService : ServiceBase
    {
        private JetServiceHosts Hosts { get; } = new JetServiceHosts();

        public WindowsService()
        {
            ServiceName = "Jet.Services";
        }

        protected override void OnStart(string[] args)
        {
            if (JetServicesSettings.Instance.EnableVerboseLogging)
            {
                ServiceLogger.AddListener();
            }

            Program.SubscribeEventHandlers();
            Hosts.Open();
            Program.RescheduleEvents();
            Program.GetCustomInstaller();
        }

        protected override void OnStop()
        {
            Hosts.Close();
            try
            {
                ScheduledEventMaster.Scheduler.Shutdown().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                ServiceLogger.LogException(ex, nameof(WindowsService), nameof(OnStop));
            }

            ServiceLogger.Flush();
        }
    }
}
