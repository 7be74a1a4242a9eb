/*
 * Hosts the program as a Windows service: Main hands a single WindowsService instance to
 * ServiceBase.Run, which blocks while the service control manager drives it. The three internal
 * helpers are not called from Main. One clears the scheduler and fills it again, one registers the
 * account and group event handlers on the shared in-memory publisher, and one starts a background
 * custom-installer request built from settings values.
 */
#region Using Directives

using System;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using Telrirex.Services.DomainEvents;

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

    /// <summary>
    /// Exceptions raised here are logged rather than rethrown, so a scheduling failure does not
    /// stop the caller.
    /// </summary>
    internal static void RescheduleEvents()
    {
      try
      {
        // Clear is waited on before anything is scheduled, so jobs added by the next two calls
        // cannot be removed by a clear that is still running.
        ScheduledEventMaster.Scheduler.Clear().GetAwaiter().GetResult();
        ScheduledEventMaster.ScheduleScheduledTasksAsync();
        ScheduledEventMaster.ScheduleBudgetNotificationsAsync();
      }
      catch (Exception ex)
      {
        ServiceLogger.LogException(ex);
      }
    }

    /// <summary>
    ///   Subscribes the handlers that carry account events into the service database.
    /// </summary>
    internal static void SubscribeEventHandlers()
    {
      // The connection string is read once and given to every handler.
      string connectionString = ServiceSettings.Instance.GetEntityConnectionString();
      InMemoryPublisher publisher = InMemoryPublisher.Instance;
      publisher.Subscribe(new AccountsDeprovisionedEventHandler(connectionString));
      publisher.Subscribe(new AccountsProvisionedEventHandler(connectionString));
      publisher.Subscribe(new GroupPermissionsUpdatedEventHandler(connectionString));
      publisher.Subscribe(new GroupRoleUpdatedEventHandler(connectionString));
      publisher.Subscribe(new GroupsDeletedEventHandler(connectionString));
      publisher.Subscribe(new GroupsProvisionedEventHandler(connectionString));
      publisher.Subscribe(new LoginDeletedEventHandler(connectionString));
      publisher.Subscribe(new LoginUpdatedEventHandler(connectionString));
      publisher.Subscribe(new UserPermissionsUpdatedEventHandler(connectionString));
      publisher.Subscribe(new UserProfileUpdatedEventHandler(connectionString));
      publisher.Subscribe(new UserRoleUpdatedEventHandler(connectionString));
    }

    /// <summary>
    /// Settings are read on the caller's thread, so a missing or non-numeric HttpsPort makes
    /// int.Parse throw here. The request itself runs on the thread pool, and this method returns
    /// without waiting for it.
    /// </summary>
    internal static void GetCustomInstaller()
    {
      Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
      string host = ServiceSettings.Instance["ServiceTierHost"];
      int port = int.Parse(ServiceSettings.Instance["HttpsPort"]);
      string telrirexHubUrl = ServiceSettings.Instance["TelrirexHubUrl"];

      Task.Run(() => CustomInstallerManager.GetCustomInstallerAsync(assemblyVersion, host, port, telrirexHubUrl));
    }
  }
}
