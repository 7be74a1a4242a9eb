/*
 * Builds the application's ILog from two Serilog-backed loggers, one for events and one for
 * activity. The event logger reuses an injected Serilog logger when one is given. Otherwise it is
 * configured from eventLogConfig.json under the shared level switch. The activity logger is always
 * configured from activityLogConfig.json, and both files are located through the config-manager
 * factory delegate.
 */
using System;
using System.IO.Abstractions;
using SelviZa.Stelvio.Core;
using SelviZa.Stelvio.Core.IO;
using SelviZa.Stelvio.Logging;
using SelviZa.Stelvio.Logging.Delegates;
using SelviZa.Stelvio.Logging.Extensions;
using Serilog;
using Serilog.Core;

namespace SelviZa.Stelvio.Common.Logging.Unity
{
    class LogFactory
    {
        private const string DEFAULT_SOURCE_NAME = "SelviZa.Stelvio.CloudConnector";
        private readonly SeriLoggerConfigManagerFactory _configManagerFactory;
        private readonly ILogger _logger;
        private readonly LoggingLevelSwitch _loggingLevelSwitch;

        public LogFactory(SeriLoggerConfigManagerFactory configManagerFactory, LoggingLevelSwitch loggingLevelSwitch, ILogger logger = null)
        {
            _configManagerFactory = configManagerFactory ?? throw new ArgumentNullException(nameof(configManagerFactory));
            _loggingLevelSwitch = loggingLevelSwitch ?? throw new ArgumentNullException(nameof(loggingLevelSwitch));
            _logger = logger;
        }

        public SelviZa.Stelvio.Logging.Abstractions.ILog CreateLog()
        {
            try
            {
                // Each call adds another handler to the static UnhandledException event,
                // forwarding to the process-wide LogContext.
                SelviZa.Stelvio.Logging.Log.UnhandledException += (sender, eventArgs) =>
                {
                    LogContext.Instance.OnLogException(sender, eventArgs);
                };
                return new SelviZa.Stelvio.Logging.Log(CreateEventLogger(), CreateActivityLogger());
            }
            catch (Exception ex)
            {
                // A build failure is reported to LogContext as terminating and then rethrown, so
                // the caller's resolve still fails.
                LogContext.Instance.OnLogException(null, new UnhandledExceptionEventArgs(ex, true));
                throw;
            }
        }

        private SelviZa.Stelvio.Logging.Abstractions.ILogger CreateActivityLogger()
        {
            var config = _configManagerFactory.Invoke("activityLogConfig.json").GetLoggerConfigFromFile();
            // The activity logger is enriched with the default source name as its source context,
            // so activity entries carry it.
            return SeriLoggerFactory.CreateLogger(false, config, loggerConfiguration => loggerConfiguration.Enrich.WithSourceContext(DEFAULT_SOURCE_NAME));
        }

        private SeriLogger CreateEventLogger()
        {
            var logLevel = _loggingLevelSwitch;
            ILogger logger;
            if (_logger != null)
            {
                logger = _logger;
                // The debug line is written to the chosen logger itself and records which branch
                // supplied it.
                logger.Debug("Using existing serilog logger");
            }
            else
            {
                logger = CreateSerilogLogger();
                logger.Debug("Created new serilog logger");
            }
            logger = logger.ForContext(DEFAULT_SOURCE_NAME);
            // The SeriLogger gets the same level switch instance that also configures a newly
            // created Serilog pipeline.
            return new SeriLogger(logger, logLevel);
        }

        private ILogger CreateSerilogLogger()
        {
            var eventLogConfigFile = "eventLogConfig.json";
            var config = _configManagerFactory.Invoke(eventLogConfigFile).GetLoggerConfigFromFile();
            return SeriLoggerFactory.ConfigureSerilog(new LoggerConfiguration(), config, _loggingLevelSwitch).CreateLogger();
        }
    }
}
