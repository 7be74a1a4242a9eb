using SelviZa.Stelvio.Logging.Abstractions;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace SelviZa.Stelvio.Common.Services
{
    /// <summary>
    /// Provides info on services
    /// </summary>
    public class ServiceInfo
    {
        private readonly ILog _log;

        /// <summary>
        /// Constructor for the Service Info class
        /// </summary>
        /// <param name="log">A logger instance</param>
        public ServiceInfo(ILog log)
        {
            // The logger is required because GetInfo always reports its log level.
            _log = log ?? throw new ArgumentNullException("log");
        }

        /// <summary>
        /// Gets a service's info
        /// </summary>
        /// <param name="startupType">The type that contains the service configuration (eg the owin startup class)</param>
        /// <param name="serviceName">The name of the service (for example, BigQuery)</param>
        /// <returns></returns>
        public string GetInfo(Type startupType, string serviceName)
        {
            if (startupType == null)
            {
                throw new ArgumentNullException("startupType");
            }

            if (string.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentException("Invalid service name", "serviceName");
            }

            // Just get the startup type's assembly so we can retrieve file version info
            Assembly assembly = startupType.Assembly;
            // Assembly.Location is the path of the loaded file; it can be empty when the assembly
            // was loaded from bytes, and GetVersionInfo then throws.
            string filePath = assembly.Location;

            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(serviceName);
            // Both versions come from the file's version resource, so they show what was stamped
            // at build time rather than the assembly identity version.
            stringBuilder.AppendLine(" - File Version                  : " + fileVersionInfo.FileVersion);
            stringBuilder.AppendLine(" - Product Version               : " + fileVersionInfo.ProductVersion);
            // The log level is read from the injected logger each call, so the text reflects the
            // level at the time of the call.
            stringBuilder.AppendLine($" - Log Level                     : {this._log.LogLevel}");
            return stringBuilder.ToString();
        }
    }
}
