using System;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Core;

namespace SelviZa.Stelvio.Logging
{
    /// <summary>
    /// Builds Serilog loggers from a logging configuration ("Serilog" section).
    /// </summary>
    public static class SeriLoggerFactory
    {
        /// <summary>
        /// The logger gets its own level switch, set from the configuration's minimum level.
        /// </summary>
        public static SeriLogger CreateLogger(bool enrichFromLogContext, IConfiguration config, Func<LoggerConfiguration, LoggerConfiguration> configure = null)
        {
            var levelSwitch = new LoggingLevelSwitch();
            var loggerConfiguration = ConfigureSerilog(new LoggerConfiguration(), config, levelSwitch);
            if (enrichFromLogContext)
            {
                loggerConfiguration = loggerConfiguration.Enrich.FromLogContext();
            }

            loggerConfiguration = configure?.Invoke(loggerConfiguration) ?? loggerConfiguration;
            return new SeriLogger(loggerConfiguration.CreateLogger(), levelSwitch);
        }

        /// <summary>
        /// Reads sinks and enrichers from the configuration and hands the minimum level to the
        /// switch, so it can be changed while the logger runs.
        /// </summary>
        public static LoggerConfiguration ConfigureSerilog(LoggerConfiguration loggerConfiguration, IConfiguration config, LoggingLevelSwitch levelSwitch)
        {
            if (loggerConfiguration == null) throw new ArgumentNullException(nameof(loggerConfiguration));
            if (config == null) throw new ArgumentNullException(nameof(config));
            if (levelSwitch == null) throw new ArgumentNullException(nameof(levelSwitch));

            levelSwitch.MinimumLevel = config.ReadLogLevelOrDefault();
            return loggerConfiguration
                   .ReadFrom.Configuration(config)
                   .MinimumLevel.ControlledBy(levelSwitch);
        }
    }
}
