/*
 * Base class for the PrinoRio cmdlets. ProcessRecord creates a logger only when -Verbose was
 * passed, then calls the Execute that each subclass supplies. Shared helpers stop, start and
 * restart Windows services with timeouts, check whether a TCP port is in use and find
 * ServiceSettings.config.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceProcess;
using System.Management.Automation;
using Telrirex.Services.Management.Logging;
using GartaDex;
using Environment = System.Environment;

namespace Telrirex.Services.Management
{
    public abstract class JetPsCmdletBase : PSCmdlet
    {
        protected abstract void Execute();

        protected Telrirex.Services.Management.Logging.IServicesManagementLogger Logger { get; private set; }

        protected override void ProcessRecord()
        {
            // BoundParameters holds "Verbose" whenever the switch was given, including as
            // -Verbose:$false.
            Logger = MyInvocation.BoundParameters.ContainsKey("Verbose") ? new ServicesManagementLogger() : null;
            Execute();
        }

        /// <summary>
        ///     Restarts a service and waits for the service to report a status.
        /// </summary>
        protected void RestartService(string serviceName, int timeoutMilliseconds)
        {
            var tickCount = Environment.TickCount;
            var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            StopService(serviceName, timeout);

            var tickCount2 = Environment.TickCount;
            // The start step gets whatever time remains. Example: 60000 ms in total and a stop
            // taking 15000 ms leaves 45000 ms. Int subtraction of the two tick counts still gives
            // the elapsed time if TickCount wraps in between.
            timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (tickCount2 - tickCount));

            StartService(serviceName, timeout);
        }

        /// <summary>
        /// Stops the service and waits for it to report stopped status.
        /// </summary>
        protected void StopService(string serviceName, TimeSpan timeout)
        {
            var serviceController = new ServiceController(serviceName);
            // Stop is sent only to a service that isn't already stopped. For one that is, the wait
            // below returns at once.
            if (serviceController.Status != ServiceControllerStatus.Stopped)
            {
                serviceController.Stop();
            }

            // WaitForStatus throws a timeout exception if the status isn't reached in time.
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
        }

        /// <summary>
        /// Starts the service and waits for it to report running status
        /// </summary>
        protected void StartService(string serviceName, TimeSpan timeout)
        {
            var serviceController = new ServiceController(serviceName);
            // Start is called with no status check, unlike StopService.
            serviceController.Start();
            serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
        }

        /// <summary>
        /// A port counts as taken if any active TCP connection uses it as its local port or any
        /// listener is bound to it. UDP is not checked.
        /// </summary>
        protected bool IsPortAvailable(int port)
        {
            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            foreach (var activeConn in ipGlobalProperties.GetActiveTcpConnections())
            {
                if (activeConn.LocalEndPoint.Port == port)
                    return false;
            }

            foreach (var listeningPort in ipGlobalProperties.GetActiveTcpListeners())
            {
                if (listeningPort.Port == port)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Looks in three places in order: the assembly's folder, its parent folder, then the
        /// folder of the service tier path. Returns an empty string if none holds the file.
        /// </summary>
        protected string GetServiceSettingsPath()
        {
            var location = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"ServiceSettings.config");

            if (File.Exists(location))
            {
                return location;
            }

            location = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\ServiceSettings.config");

            if (File.Exists(location))
            {
                return location;
            }

            if (EnvironmentUtility.TryGetServiceTierPath(out var tierPath))
            {
                location = Path.Combine(Path.GetDirectoryName(tierPath.Replace("\"","")), @"ServiceSettings.config");
                if (File.Exists(location))
                {
                    return location;
                }
            }

            return string.Empty;
        }
    }
}
