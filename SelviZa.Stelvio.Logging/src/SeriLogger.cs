using System;
using Serilog.Core;
using AbstractionsLevel = SelviZa.Stelvio.Logging.Abstractions.LogEventLevel;

namespace SelviZa.Stelvio.Logging
{
    /// <summary>
    /// Application logger over a Serilog logger. The minimum level lives in the level switch, so
    /// changing it here changes every logger that shares the switch.
    /// </summary>
    public class SeriLogger : Abstractions.ILogger
    {
        private readonly Serilog.ILogger _logger;
        private readonly LoggingLevelSwitch _levelSwitch;

        public SeriLogger(Serilog.ILogger logger, LoggingLevelSwitch levelSwitch)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _levelSwitch = levelSwitch ?? throw new ArgumentNullException(nameof(levelSwitch));
        }

        public AbstractionsLevel MinimumLevel
        {
            get => _levelSwitch.MinimumLevel.MapToApplication();
            set => _levelSwitch.MinimumLevel = value.MapToSerilog();
        }

        public void Exception(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            _logger.Error(exception, messageTemplate, propertyValues);
        }

        public Abstractions.ILogger ForContext(string context)
        {
            return new SeriLogger(_logger.ForContext(Serilog.Core.Constants.SourceContextPropertyName, context), _levelSwitch);
        }

        /// <summary>
        /// The property reaches events only when the logger is enriched from the log context.
        /// </summary>
        public IDisposable PushProperty(string name, object value, bool destructureObjects = true)
        {
            return Serilog.Context.LogContext.PushProperty(name, value, destructureObjects);
        }

        public bool IsEnabledForLevel(AbstractionsLevel level)
        {
            return _logger.IsEnabled(level.MapToSerilog());
        }

        public void Write(AbstractionsLevel level, string messageTemplate, params object[] propertyValues)
        {
            _logger.Write(level.MapToSerilog(), messageTemplate, propertyValues);
        }

        public void Dispose()
        {
            (_logger as IDisposable)?.Dispose();
        }
    }
}
