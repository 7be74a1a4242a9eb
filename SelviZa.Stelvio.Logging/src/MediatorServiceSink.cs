using System;
using System.Collections.Generic;
using System.IO;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace SelviZa.Stelvio.Logging
{
    /// <summary>
    /// Sink for the remote log collection of the hosted service, tagged with the service, source
    /// and environment. No collector is reachable from here, so events are formatted (to keep
    /// formatting faults visible) and then dropped.
    /// </summary>
    public class MediatorServiceSink : ILogEventSink
    {
        private readonly ITextFormatter _formatter;

        public MediatorServiceSink(ITextFormatter formatter, string serviceName, string sourceName, LogEnvironment logEnvironment)
        {
            _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
            ServiceName = serviceName;
            SourceName = sourceName;
            LogEnvironment = logEnvironment;
        }

        public LogEnvironment LogEnvironment { get; }
        public string ServiceName { get; }
        public string SourceName { get; }
        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public void Emit(LogEvent logEvent)
        {
            using (var writer = new StringWriter())
            {
                _formatter.Format(logEvent, writer);
            }
        }
    }
}
