/*
 * Holds process-wide logging state in a singleton: the dependency container, two flags, and a
 * fallback logger. The fallback logger writes failures of the logging framework itself to
 * logErrors.txt in the logs folder. Initialize must supply the container before OnLogException
 * runs, because the fallback logger is built lazily from an IApplicationPath resolved there.
 */
using System;
using System.IO;
using SelviZa.Stelvio.Core.IO;
using SelviZa.Stelvio.Core.Module;
using SelviZa.Stelvio.Logging.Abstractions;
using Serilog;
using Serilog.Core;

namespace SelviZa.Stelvio.Logging
{
    public class LogContext : ILogContext
    {
        public const string LOGGER_ERROR_LOG_FILENAME = "logErrors.txt";
        private const string ERROR_APPLICATION_PATH_MISSING = "Expected IApplicationPath to be registered.";

        private const string LOG_EXCEPTION_MESSAGE = "Unhandled exception thrown by logging framework: ";
        private Logger _logExceptionLogger;


        public bool IsDevMode { get; set; }

        public void OnLogException(object sender, UnhandledExceptionEventArgs eventArgs)
        {
            // The file logger is created on the first reported failure, not at startup.
            if (_logExceptionLogger == null) ConstructLogExceptionLogger();

            // IsSubclassOf is false for an instance of exactly System.Exception, so such an object
            // takes the else branch and is written as text through its ToString.
            if (eventArgs.ExceptionObject.GetType().IsSubclassOf(typeof(Exception)))
            {
                var exception = (Exception) eventArgs.ExceptionObject;
                _logExceptionLogger.Error(exception, LOG_EXCEPTION_MESSAGE);
            }
            else
            {
                _logExceptionLogger.Write(Serilog.Events.LogEventLevel.Error,
                    LOG_EXCEPTION_MESSAGE + eventArgs?.ExceptionObject);
            }
        }

        public IContainerProvider Container { get; private set; }
        /// <summary>
        /// Shared instance through which CustomSinkExtensions reaches the container.
        /// </summary>
        public static LogContext Instance { get; } = new LogContext();
        public bool IsLogFileSharingEnabled { get; set; } = true;

        public void Initialize(IContainerProvider container)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
        }

        private void ConstructLogExceptionLogger()
        {
            // A null resolve result is turned into an InvalidOperationException with a clear
            // message.
            var applicationPath = Container.Resolve<IApplicationPath>() ??
                                  throw new InvalidOperationException(ERROR_APPLICATION_PATH_MISSING);

            var logPath = applicationPath.GetFolder(Constants.LogsDirectoryName);

            var errorLogPath = Path.Combine(logPath, LOGGER_ERROR_LOG_FILENAME);

            // With Serilog's file sink, once this size limit is reached further events are
            // dropped, because rolling on size is not enabled here.
            _logExceptionLogger = new LoggerConfiguration()
                .WriteTo.File(errorLogPath, fileSizeLimitBytes: 1024 * 1024 * 1024) // 1 GB
                .CreateLogger();
        }
    }
}
