/*
 * Adds a Serilog sink configuration method that takes MediatorServiceSink from the container held
 * by LogContext.Instance and attaches it at Verbose.
 */
using SelviZa.Stelvio.Core.Module;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace SelviZa.Stelvio.Logging
{
    public static class CustomSinkExtensions
    {
        public static LoggerConfiguration MediatorServiceSink(this
            LoggerSinkConfiguration loggerConfiguration)
        {
            // LogContext.Instance.Initialize must have run first, or Container is null here.
            var container = LogContext.Instance.Container;

            var instance = container.Resolve<MediatorServiceSink>();

            return loggerConfiguration.Sink(instance, LogEventLevel.Verbose);
        }
    }
}
