#region Using Directives

using System;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;

#endregion

namespace Telrirex.Services
{
  internal static class Program
  {
    /// <summary>
    ///   The main entry point for the application.
    /// </summary>
    public static void Main(string[] args)
    {
      var servicesToRun = new ServiceBase[] { new WindowsService() };
      ServiceBase.Run(servicesToRun);
    }

    internal static void RescheduleEvents()
    {
      try
      {
        // Clearing first means tasks and notices are scheduled afresh, not added beside existing
        // ones.
        ScheduledEventMaster.Scheduler.Clear().GetAwaiter().GetResult();
        ScheduledEventMaster.ScheduleScheduledTasksAsync();
        ScheduledEventMaster.ScheduleBudgetNotificationsAsync();
      }
      catch (Exception ex)
      {
        // The exception is logged, not rethrown.
        ServiceLogger.LogException(ex);
      }
    }

    internal static void GetCustomInstaller()
    {
      Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
      string host = ServiceSettings.Instance["ServiceTierHost"];
      int port = int.Parse(ServiceSettings.Instance["HttpsPort"]);
      string telrirexHubUrl = ServiceSettings.Instance["TelrirexHubUrl"];

      // The settings are read on the calling thread, and this method returns without waiting for
      // the download.
      Task.Run(() => CustomInstallerManager.GetCustomInstallerAsync(assemblyVersion, host, port, telrirexHubUrl));
    }
  }
}
