using System;
using System.Collections.Generic;
using SelviZa.Stelvio.Logging.Abstractions;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;

namespace SelviZa.Stelvio.Logging.Extensions
{
    public static class LoggingExtensions
    {
        /// <summary>
        /// Logs an exception thrown by a method together with the call's arguments, the target's
        /// properties and the environment; null dictionaries are written as null.
        /// </summary>
        public static void LogException(this ILog log, Exception exception, string className, string methodName,
            Dictionary<string, object> parameters, Dictionary<string, object> properties, Dictionary<string, object> environment)
        {
            if (log == null) throw new ArgumentNullException(nameof(log));

            log.Exception(exception, "EXCEPTION: {className:l}.{methodName:l} {parameters} {properties} {environment}",
                className, methodName, parameters, properties, environment);
        }

        /// <summary>
        /// Tags the logger's events with the given source context.
        /// </summary>
        public static Serilog.ILogger ForContext(this Serilog.ILogger logger, string sourceContext)
        {
            return logger.ForContext(Serilog.Core.Constants.SourceContextPropertyName, sourceContext);
        }

        /// <summary>
        /// Tags every event with the given source context.
        /// </summary>
        public static LoggerConfiguration WithSourceContext(this LoggerEnrichmentConfiguration enrich, string sourceContext)
        {
            return enrich.WithProperty(Serilog.Core.Constants.SourceContextPropertyName, sourceContext);
        }
    }
}
